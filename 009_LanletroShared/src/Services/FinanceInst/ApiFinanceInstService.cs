/*
 * Looks up bank and branch master data over HTTP and keeps resolved names in two per-instance
 * caches shared by all methods. Search calls fill the caches from their results, and single
 * lookups check the cache before a GET. Batch lookups serve cached codes first and send only the
 * rest in one POST. A 404, or a code missing from a batch reply, is cached as null so it is not
 * asked for again, while transport or server errors are not cached. Search failures are logged and
 * rethrown; name-resolution failures are logged and become null or a partial result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http.Json;

namespace Lanletro.Shared.Services.FinanceInst;

/// <summary>
/// [API連携] 金融機関系マスタ (銀行/支店) をバックエンド API から取得する実装。
///
/// エンドポイント:
///   GET  api/system-db/financial-institution-masters/search?keyword={検索語}&amp;mode={any|all}  → List&lt;BankOptionDto&gt;
///   GET  api/system-db/financial-institution-masters/{code}                                        → BankOptionDto
///   POST api/system-db/financial-institution-masters/by-codes                                      → List&lt;BankOptionDto&gt;
///   GET  api/system-db/financial-institution-branch-masters/search?zenginCode={x}&amp;keyword={検索語}&amp;mode={any|all} → List&lt;BranchOptionDto&gt;
///   GET  api/system-db/financial-institution-branch-masters/{zenginCode}/{branchCode}             → BranchOptionDto
///   POST api/system-db/financial-institution-branch-masters/by-codes                               → List&lt;BranchOptionDto&gt;
/// </summary>
public class ApiFinanceInstService : ApiClientBase, IFinanceInstService
{
    private readonly ILogger<ApiFinanceInstService> _logger;

    /// <summary>銀行の全銀コードで解決した名称のキャッシュ (未解決の場合も null を保持し再照会しない)</summary>
    private readonly ConcurrentDictionary<string, string?> _bankNameCache = new();

    /// <summary>支店コードペアで解決した名称のキャッシュ (未解決の場合も null を保持し再照会しない)</summary>
    private readonly ConcurrentDictionary<string, string?> _branchNameCache = new();

    public ApiFinanceInstService(HttpClient httpClient, ILogger<ApiFinanceInstService> logger)
        : base(httpClient)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BankOptionDto>> SearchBanksAsync(string keyword, string mode = "any")
    {
        // A null keyword is sent as an empty value; both parameters are escaped so spaces or
        // ampersands in the search text stay inside their own query field.
        var url = $"api/system-db/financial-institution-masters/search?keyword={Uri.EscapeDataString(keyword ?? "")}&mode={Uri.EscapeDataString(mode)}";
        _logger.LogInformation("金融機関検索 GET");
        _logger.LogDebug("金融機関検索 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<BankOptionDto>>(url);
            _logger.LogInformation("金融機関検索 成功 Count={Count}", result?.Count ?? 0);
            if (result != null)
            {
                // 検索結果の名称をキャッシュに投入
                foreach (var b in result) _bankNameCache[b.全銀コード] = b.金融機関名称;
            }
            // A null JSON body yields an empty list, so callers never receive null.
            return result ?? new List<BankOptionDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "金融機関検索に失敗");
            // Rethrowing keeps search errors visible to the caller, unlike the name lookups below.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<string?> GetBankNameAsync(string 全銀コード)
    {
        if (string.IsNullOrEmpty(全銀コード)) return null;
        // A cached null counts as a hit: a code that once answered 404 returns null here without
        // another request.
        if (_bankNameCache.TryGetValue(全銀コード, out var cached)) return cached;

        var url = $"api/system-db/financial-institution-masters/{Uri.EscapeDataString(全銀コード)}";
        _logger.LogDebug("金融機関名解決 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var res = await _httpClient.GetAsync(url);
            // The 404 check comes before EnsureSuccessStatusCode so an unknown code is cached as
            // null instead of being logged as a failure. Other non-success codes throw and land in
            // the catch, which caches nothing, so the next call retries.
            if (res.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _bankNameCache[全銀コード] = null;
                return null;
            }
            res.EnsureSuccessStatusCode();
            var dto = await res.Content.ReadFromJsonAsync<BankOptionDto>();
            var name = dto?.金融機関名称;
            _bankNameCache[全銀コード] = name;
            return name;
        }
        catch (Exception ex)
        {
            // 名称列の取得失敗は読込全体を阻害せず null でフォールバック。
            _logger.LogWarning(ex, "金融機関名の解決に失敗 全銀コード={Code}", 全銀コード);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, string?>> GetBankNamesAsync(
        IEnumerable<string> 全銀コード群, bool throwOnFailure = false)
    {
        var result = new Dictionary<string, string?>();
        // Empty codes are dropped and duplicates collapsed so each code is looked up and sent at
        // most once; e.g. ["0001", "", "0001"] becomes ["0001"].
        var uniq = 全銀コード群.Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
        if (uniq.Count == 0) return result;

        var miss = new List<string>();
        foreach (var c in uniq)
        {
            if (_bankNameCache.TryGetValue(c, out var cached)) result[c] = cached;
            else miss.Add(c);
        }
        // When every code is already cached, no request is made.
        if (miss.Count == 0) return result;

        try
        {
            // Only the uncached codes are posted, as a JSON array of strings.
            var res = await _httpClient.PostAsJsonAsync("api/system-db/financial-institution-masters/by-codes", miss);
            res.EnsureSuccessStatusCode();
            var dtos = await res.Content.ReadFromJsonAsync<List<BankOptionDto>>() ?? new List<BankOptionDto>();
            foreach (var d in dtos)
            {
                _bankNameCache[d.全銀コード] = d.金融機関名称;
                result[d.全銀コード] = d.金融機関名称;
            }
            // Requested codes absent from the reply are recorded as null in both cache and result.
            // For example, posting ["0001", "9999"] and getting back only 0001 leaves 9999 mapped
            // to null, and it is never requested again.
            foreach (var c in miss)
            {
                if (!result.ContainsKey(c)) { _bankNameCache[c] = null; result[c] = null; }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "金融機関名の一括解決に失敗 件数={Count}", miss.Count);
            // Without throwOnFailure the caller gets whatever was filled in so far. Codes not yet
            // resolved are missing from the dictionary rather than mapped to null.
            if (throwOnFailure) throw;
        }
        return result;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BranchOptionDto>> SearchBranchesAsync(string 全銀コード, string keyword, string mode = "any")
    {
        // An empty bank code returns an empty list without a request, since branch searches are
        // scoped to one bank.
        if (string.IsNullOrEmpty(全銀コード)) return new List<BranchOptionDto>();

        var url = $"api/system-db/financial-institution-branch-masters/search?zenginCode={Uri.EscapeDataString(全銀コード)}&keyword={Uri.EscapeDataString(keyword ?? "")}&mode={Uri.EscapeDataString(mode)}";
        _logger.LogInformation("支店検索 GET");
        _logger.LogDebug("支店検索 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<BranchOptionDto>>(url);
            _logger.LogInformation("支店検索 成功 Count={Count}", result?.Count ?? 0);
            if (result != null)
            {
                // 支店側は親 (銀行) コードを含めたキーで投入
                foreach (var b in result) _branchNameCache[$"{b.全銀コード}-{b.全銀支店コード}"] = b.金融機関支店名称;
            }
            return result ?? new List<BranchOptionDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "支店検索に失敗");
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<string?> GetBranchNameAsync(string 全銀コード, string 全銀支店コード)
    {
        if (string.IsNullOrEmpty(全銀コード) || string.IsNullOrEmpty(全銀支店コード)) return null;

        // Branch cache keys join bank and branch codes with a hyphen, e.g. "0005-100"; the batch
        // method returns results under the same keys.
        var key = $"{全銀コード}-{全銀支店コード}";
        if (_branchNameCache.TryGetValue(key, out var cached)) return cached;

        var url = $"api/system-db/financial-institution-branch-masters/{Uri.EscapeDataString(全銀コード)}/{Uri.EscapeDataString(全銀支店コード)}";
        _logger.LogDebug("支店名解決 URL={Base}{Url}", _httpClient.BaseAddress, url);

        try
        {
            var res = await _httpClient.GetAsync(url);
            // Same rule as the bank lookup: a 404 caches null, and other failures return null
            // without caching.
            if (res.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _branchNameCache[key] = null;
                return null;
            }
            res.EnsureSuccessStatusCode();
            var dto = await res.Content.ReadFromJsonAsync<BranchOptionDto>();
            var name = dto?.金融機関支店名称;
            _branchNameCache[key] = name;
            return name;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "支店名の解決に失敗 全銀コード={Z} 支店コード={B}", 全銀コード, 全銀支店コード);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<string, string?>> GetBranchNamesAsync(
        IEnumerable<(string zCode, string bCode)> ペア群, bool throwOnFailure = false)
    {
        var result = new Dictionary<string, string?>();
        // Pairs with either code empty are skipped; Distinct compares the tuples by value, so
        // repeated pairs are sent once.
        var uniq = ペア群.Where(p => !string.IsNullOrEmpty(p.zCode) && !string.IsNullOrEmpty(p.bCode)).Distinct().ToList();
        if (uniq.Count == 0) return result;

        var miss = new List<(string zCode, string bCode)>();
        foreach (var p in uniq)
        {
            var key = $"{p.zCode}-{p.bCode}";
            if (_branchNameCache.TryGetValue(key, out var cached)) result[key] = cached;
            else miss.Add(p);
        }
        if (miss.Count == 0) return result;

        try
        {
            // Each pair is projected to an object so the posted JSON carries named zCode and bCode
            // properties.
            var body = miss.Select(p => new { zCode = p.zCode, bCode = p.bCode }).ToList();
            var res = await _httpClient.PostAsJsonAsync("api/system-db/financial-institution-branch-masters/by-codes", body);
            res.EnsureSuccessStatusCode();
            var dtos = await res.Content.ReadFromJsonAsync<List<BranchOptionDto>>() ?? new List<BranchOptionDto>();
            foreach (var d in dtos)
            {
                var key = $"{d.全銀コード}-{d.全銀支店コード}";
                _branchNameCache[key] = d.金融機関支店名称;
                result[key] = d.金融機関支店名称;
            }
            foreach (var p in miss)
            {
                var key = $"{p.zCode}-{p.bCode}";
                // Pairs the reply left out are cached as null under their hyphenated key.
                if (!result.ContainsKey(key)) { _branchNameCache[key] = null; result[key] = null; }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "支店名の一括解決に失敗 件数={Count}", miss.Count);
            if (throwOnFailure) throw;
        }
        return result;
    }
}

/// <summary>
/// [API連携] 銀行オプション DTO。
/// 全銀コードは「数字4桁」。
/// </summary>
public class BankOptionDto
{
    /// <summary>
    /// This code is the bank-name cache key; the name may be null and is then cached as null.
    /// </summary>
    public string 全銀コード { get; set; } = "";
    public string? 金融機関名称 { get; set; }
    public string? 金融機関カナ名 { get; set; }
}

/// <summary>
/// [API連携] 支店オプション DTO。
/// 全銀支店コードは「数字3桁」。
/// </summary>
public class BranchOptionDto
{
    /// <summary>
    /// Together with the branch code, this forms the hyphenated branch cache key.
    /// </summary>
    public string 全銀コード { get; set; } = "";
    public string 全銀支店コード { get; set; } = "";
    public string? 金融機関支店名称 { get; set; }
    public string? 金融機関支店カナ名 { get; set; }
}
