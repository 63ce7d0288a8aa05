/*
 * Searches local governments and resolves their codes to names over HTTP, with one code-to-name
 * map per instance that all three methods fill and read. SearchAsync writes every returned row
 * into the map, and the two name lookups check it first, so only uncached codes cause requests.
 * Codes the API reports as missing are stored as null, so repeated lookups of unknown codes stay
 * local, while transport or parse failures store nothing and are retried on the next call. Search
 * failures are rethrown, but name lookups log the failure and return null or a partial result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;

namespace Lanletro.Domain.GALLENO.Services.Geography;

/// <summary>
/// 地方公共団体検索のAPIクライアント実装。
/// 団体コード→団体名はプロセス内メモリにキャッシュする（再起動で失われてよい）。
/// </summary>
public class ApiGeographyService : ApiClientBase, IGeographyService
{
    private readonly ILogger<ApiGeographyService> _logger;
    /// <summary>
    /// A null value is a cached miss (a 404, or a code absent from a batch response), and a lookup
    /// that hits it returns null without a request. The shown code never removes entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, string?> _nameCache = new();

    /// <param name="httpClient">送信に使用する <see cref="System.Net.Http.HttpClient"/>。</param>
    /// <param name="logger">ログ出力に使用する <see cref="Microsoft.Extensions.Logging.ILogger"/>。</param>
    public ApiGeographyService(HttpClient httpClient, ILogger<ApiGeographyService> logger)
        : base(httpClient)
    {
        _logger = logger;
    }

    /// <summary>地方公共団体をキーワードで検索する。取得結果は団体コード→団体名のメモリキャッシュに反映する。失敗時は例外を再スローする。</summary>
    /// <param name="keyword">検索キーワード（団体コードまたは団体名）。</param>
    /// <param name="mode">検索方式。既定は <c>any</c>。</param>
    public async Task<IReadOnlyList<GeographyOptionDto>> SearchAsync(string keyword, string mode = "any")
    {
        // A null keyword is sent as an empty value. Both parameters are escaped, so "a b" becomes
        // "a%20b".
        var url = $"api/system-db/local-government-masters/search?keyword={Uri.EscapeDataString(keyword ?? "")}&mode={Uri.EscapeDataString(mode)}";
        _logger.LogInformation("地方公共団体検索 GET");
        _logger.LogDebug("地方公共団体検索 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            // GetFromJsonAsync throws on a non-success status, so any HTTP error reaches the catch
            // and is rethrown.
            var list = await _httpClient.GetFromJsonAsync<List<GeographyOptionDto>>(url);
            _logger.LogInformation("地方公共団体検索 成功 Count={Count}", list?.Count ?? 0);
            // Entries are overwritten, so a search result can replace a null cached earlier by a
            // miss.
            if (list is not null) foreach (var row in list) _nameCache[row.団体コード] = row.団体名;
            // A JSON body of null yields an empty list rather than null.
            return list ?? new List<GeographyOptionDto>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "地方公共団体検索に失敗");
            throw;
        }
    }

    /// <summary>団体コードから団体名を解決する（キャッシュ優先。失敗時は null）。</summary>
    public async Task<string?> GetNameAsync(string 団体コード)
    {
        // A null or empty code returns null without a request and leaves the cache unchanged.
        if (string.IsNullOrEmpty(団体コード)) return null;
        // A hit returns at once, even when the cached value is null.
        if (_nameCache.TryGetValue(団体コード, out var cached)) return cached;
        var url = $"api/system-db/local-government-masters/{Uri.EscapeDataString(団体コード)}";
        _logger.LogDebug("地方公共団体名解決 URL={Base}{Url}", _httpClient.BaseAddress, url);
        try
        {
            var response = await _httpClient.GetAsync(url);
            // 404 is the only status cached as missing. Other failure statuses throw at
            // EnsureSuccessStatusCode, and the catch returns null without caching, so a later call
            // retries.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound) { _nameCache[団体コード] = null; return null; }
            response.EnsureSuccessStatusCode();
            // A null body and a null name both end up cached as null.
            var name = (await response.Content.ReadFromJsonAsync<GeographyOptionDto>())?.団体名;
            _nameCache[団体コード] = name;
            return name;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "地方公共団体名の解決に失敗 団体コード={Code}", 団体コード);
            return null;
        }
    }

    /// <summary>複数の団体コードの団体名を一括解決する。キャッシュに無いコードのみ <c>POST /by-codes</c> へ送る。</summary>
    public async Task<IReadOnlyDictionary<string, string?>> GetNamesAsync(IEnumerable<string> 団体コード群)
    {
        var result = new Dictionary<string, string?>();
        // Empty codes are dropped, then duplicates are removed with case-sensitive equality, e.g.
        // ["13101","","13101","13102"] becomes ["13101","13102"].
        var codes = System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Where(団体コード群, c => !string.IsNullOrEmpty(c))).ToList();
        if (codes.Count == 0) return result;
        var miss = new List<string>();
        foreach (var c in codes)
        {
            if (_nameCache.TryGetValue(c, out var cached)) result[c] = cached;
            else miss.Add(c);
        }
        // When every code is cached, no request is sent.
        if (miss.Count == 0) return result;
        try
        {
            var response = await _httpClient.PostAsJsonAsync("api/system-db/local-government-masters/by-codes", miss);
            response.EnsureSuccessStatusCode();
            // Rows for codes that were not requested are still cached and added to the result.
            foreach (var dto in await response.Content.ReadFromJsonAsync<List<GeographyOptionDto>>() ?? new List<GeographyOptionDto>())
            {
                _nameCache[dto.団体コード] = dto.団体名;
                result[dto.団体コード] = dto.団体名;
            }
            // Requested codes missing from the response become cached nulls. E.g. misses
            // ["13101","99999"] with only 13101 returned gives 99999 → null.
            foreach (var m in miss) if (!result.ContainsKey(m)) { _nameCache[m] = null; result[m] = null; }
        }
        catch (Exception ex) { _logger.LogWarning(ex, "地方公共団体名の一括解決に失敗 件数={Count}", miss.Count); }
        return result;
    }
}

/// <summary>地方公共団体マスタから返却される DTO。</summary>
public class GeographyOptionDto
{
    /// <summary>団体コード。既定値 <c>""</c>。</summary>
    public string 団体コード { get; set; } = "";
    /// <summary>団体名。既定値 <c>null</c>。</summary>
    public string? 団体名 { get; set; }
}
