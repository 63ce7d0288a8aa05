/*
 * Loads six code-to-name master tables from HTTP endpoints and keeps each one in memory for the
 * life of this instance. Each getter returns its cached map without locking once it is loaded.
 * Otherwise it waits on one semaphore shared by all six, checks again, and calls LoadMapAsync.
 * LoadMapAsync turns JSON rows into a dictionary, dropping deleted rows and rows with no key. A
 * failed load leaves the field null, so the next call tries again.
 */
using System.Net.Http.Json;
using Lanletro.Shared.ApiClient;
using Microsoft.Extensions.Logging;

namespace Lanletro.Domain.GALLENO.Services.MasterLookup;

public class ApiMasterLookupService : ApiClientBase, IMasterLookupService
{
    private readonly ILogger<ApiMasterLookupService> _logger;

    /// <summary>
    /// Each map field stays null until its first successful load and is never cleared afterwards.
    /// </summary>
    private IReadOnlyDictionary<string, string>? _pref;
    private IReadOnlyDictionary<string, string>? _nenkin;
    private IReadOnlyDictionary<string, string>? _zeimu;
    private IReadOnlyDictionary<string, string>? _rosai;
    private IReadOnlyDictionary<string, string>? _kantoku;
    private IReadOnlyDictionary<string, string>? _anteijo;
    /// <summary>
    /// One gate for all six maps, so at most one master load runs at a time; parallel callers, such
    /// as the startup cache's lookup tasks, are served one after another.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ApiMasterLookupService(HttpClient httpClient, ILogger<ApiMasterLookupService> logger)
        : base(httpClient)
    {
        _logger = logger;
    }

    public async Task<IReadOnlyDictionary<string, string>> GetPrefectureMapAsync()
    {
        // Fast path without the gate. After the first load, no call waits on the semaphore for
        // this map.
        if (_pref is not null) return _pref;
        await _gate.WaitAsync();
        try
        {
            // The ??= repeats the null check inside the gate, so a caller that waited while
            // another caller loaded the map reuses that result instead of fetching again.
            _pref ??= await LoadMapAsync<PrefRow>("api/system-db/prefecture-masters", "都道府県マスタ",
                r => r.都道府県コード, r => r.都道府県名, r => r.削除フラグ);
            return _pref;
        }
        finally { _gate.Release(); }
    }

    public async Task<IReadOnlyDictionary<string, string>> GetPensionOfficeMapAsync()
    {
        if (_nenkin is not null) return _nenkin;
        await _gate.WaitAsync();
        try
        {
            _nenkin ??= await LoadMapAsync<PensionRow>("api/system-db/pension-office-masters", "年金事務所マスタ",
                r => r.年金事務所コード, r => r.年金事務所名称, r => r.削除フラグ);
            return _nenkin;
        }
        finally { _gate.Release(); }
    }

    public async Task<IReadOnlyDictionary<string, string>> GetTaxOfficeMapAsync()
    {
        if (_zeimu is not null) return _zeimu;
        await _gate.WaitAsync();
        try
        {
            _zeimu ??= await LoadMapAsync<TaxRow>("api/system-db/tax-office-masters", "税務署マスタ",
                r => r.税務署コード, r => r.税務署名称, r => r.削除フラグ);
            return _zeimu;
        }
        finally { _gate.Release(); }
    }

    public async Task<IReadOnlyDictionary<string, string>> GetWorkersCompBizTypeMapAsync()
    {
        if (_rosai is not null) return _rosai;
        await _gate.WaitAsync();
        try
        {
            _rosai ??= await LoadMapAsync<RosaiRow>("api/system-db/workers-comp-business-type-masters", "労災事業種類マスタ",
                r => r.事業種類コード, r => r.事業種類名称, r => r.削除フラグ);
            return _rosai;
        }
        finally { _gate.Release(); }
    }

    public async Task<IReadOnlyDictionary<string, string>> GetLaborStandardsOfficeMapAsync()
    {
        if (_kantoku is not null) return _kantoku;
        await _gate.WaitAsync();
        try
        {
            _kantoku ??= await LoadMapAsync<KantokuRow>("api/system-db/labor-standards-office-masters", "労働基準監督署マスタ",
                r => r.監督署コード, r => r.監督署名称, r => r.削除フラグ);
            return _kantoku;
        }
        finally { _gate.Release(); }
    }

    public async Task<IReadOnlyDictionary<string, string>> GetHelloWorkOfficeMapAsync()
    {
        if (_anteijo is not null) return _anteijo;
        await _gate.WaitAsync();
        try
        {
            _anteijo ??= await LoadMapAsync<AnteijoRow>("api/system-db/hello-work-office-masters", "公共職業安定所マスタ",
                r => r.安定所コード, r => r.安定所名称, r => r.削除フラグ);
            return _anteijo;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Logs any failure (HTTP, JSON or selector) and rethrows it, so the caller's field stays null
    /// for a later retry and the caller does not take the failure for an empty master.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> LoadMapAsync<TRow>(
        string url, string label,
        Func<TRow, string?> keySel, Func<TRow, string?> nameSel, Func<TRow, string?> delSel)
    {
        try
        {
            _logger.LogInformation("{Label}取得 GET", label);
            _logger.LogDebug("{Label}取得 URL={Base}{Url}", label, _httpClient.BaseAddress, url);
            // A null JSON body is treated as zero rows, giving an empty map that is cached like
            // any other result.
            var rows = await _httpClient.GetFromJsonAsync<List<TRow>>(url) ?? new List<TRow>();
            var map = new Dictionary<string, string>();
            foreach (var r in rows)
            {
                // Only the exact string "1" counts as deleted; null or any other flag value keeps
                // the row.
                if (delSel(r) == "1") continue;
                var k = keySel(r);
                if (string.IsNullOrEmpty(k)) continue;
                // When a key appears more than once, the later row overwrites the earlier one, and
                // a null name is stored as "".
                map[k] = nameSel(r) ?? "";
            }
            _logger.LogInformation("{Label}取得 成功 Count={Count}", label, map.Count);
            return map;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Label}取得に失敗", label);
            throw;
        }
    }

    /// <summary>
    /// Row shapes for the JSON arrays; their properties are bound by name from the JSON fields, so
    /// renaming one drops that column's values.
    /// </summary>
    private sealed class PrefRow { public string? 都道府県コード { get; set; } public string? 都道府県名 { get; set; } public string? 削除フラグ { get; set; } }
    private sealed class PensionRow { public string? 年金事務所コード { get; set; } public string? 年金事務所名称 { get; set; } public string? 削除フラグ { get; set; } }
    private sealed class TaxRow { public string? 税務署コード { get; set; } public string? 税務署名称 { get; set; } public string? 削除フラグ { get; set; } }
    private sealed class RosaiRow { public string? 事業種類コード { get; set; } public string? 事業種類名称 { get; set; } public string? 削除フラグ { get; set; } }
    private sealed class KantokuRow { public string? 監督署コード { get; set; } public string? 監督署名称 { get; set; } public string? 削除フラグ { get; set; } }
    private sealed class AnteijoRow { public string? 安定所コード { get; set; } public string? 安定所名称 { get; set; } public string? 削除フラグ { get; set; } }
}
