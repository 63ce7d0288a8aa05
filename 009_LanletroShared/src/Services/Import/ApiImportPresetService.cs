/*
 * Calls the customer database's import-preset endpoints over HTTP to list, save and delete presets
 * for a master name, always adding the signed-in user's id from app settings to the query string.
 * Each public method builds its URL, logs the request and sends it on the base class's
 * _httpClient. Every response then goes through EnsureSuccessOrThrowAsync, which turns a
 * non-success status into an HttpRequestException carrying the status and body. Any exception is
 * logged with the master name and rethrown, so callers see failures rather than empty results.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Services.Import;

/// <summary>
/// インポート結付設定サービスの API クライアント実装
/// （userId パラメータを補填してから api/customerdb/import-presets/* を呼ぶ）。
/// </summary>
public class ApiImportPresetService : ApiClientBase, IImportPresetService
{
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiImportPresetService> _logger;

    public ApiImportPresetService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiImportPresetService> logger)
        : base(httpClient)
    {
        this._appSettings = appSettings;
        this._logger = logger;
    }

    /// <summary>リクエストのクエリに補填する UserId（欠落は例外）</summary>
    private UserId UserId
    {
        get
        {
            var userId = _appSettings.UserId;
            // The id is read each time a URL is built, so whoever is signed in at call time is
            // used. A null, empty or whitespace id throws before any HTTP call is made.
            if (string.IsNullOrWhiteSpace((string)userId))
                throw new InvalidOperationException(
                    "結付設定の操作にはログイン中のユーザーID (AppSettings.UserId) が必要ですが空でした。");
            return userId;
        }
    }

    /// <inheritdoc />
    public async Task<ImportPresetListResponse> GetPresetsAsync(string masterName)
    {
        // Both query values are escaped with Uri.EscapeDataString, so a master name such as "A&B"
        // is sent as "A%26B" and cannot split into an extra parameter.
        var url = $"api/customerdb/import-presets?masterName={Uri.EscapeDataString(masterName)}&userId={Uri.EscapeDataString(UserId.RequiredValue(nameof(UserId)))}";
        _logger.LogInformation("結付設定取得 GET masterName={MasterName}", masterName);
        try
        {
            var response = await _httpClient.GetAsync(url);
            await EnsureSuccessOrThrowAsync(response, "結付設定取得");
            var result = await response.Content.ReadFromJsonAsync<ImportPresetListResponse>();
            // A success response whose body is JSON null yields an empty list response instead of
            // null.
            return result ?? new ImportPresetListResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "結付設定取得に失敗 masterName={MasterName}", masterName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<int> SavePresetAsync(string masterName, SaveImportPresetRequest request)
    {
        // This is the same URL as the list call; only the verb differs, and the request object is
        // serialized as the JSON body.
        var url = $"api/customerdb/import-presets?masterName={Uri.EscapeDataString(masterName)}&userId={Uri.EscapeDataString(UserId.RequiredValue(nameof(UserId)))}";
        _logger.LogInformation("結付設定保存 POST masterName={MasterName} name={Name} shared={Shared}", masterName, request.PresetName, request.IsShared);
        try
        {
            var response = await _httpClient.PostAsJsonAsync(url, request);
            await EnsureSuccessOrThrowAsync(response, "結付設定保存");
            var result = await response.Content.ReadFromJsonAsync<SeqResult>();
            // A body like { "seq": 101 } returns 101, and a null body returns 0.
            return result?.Seq ?? 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "結付設定保存に失敗 masterName={MasterName}", masterName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task DeletePresetAsync(string masterName, int seq)
    {
        // The preset's seq goes in the path, so seq 101 gives
        // api/customerdb/import-presets/101?masterName=...&userId=...
        var url = $"api/customerdb/import-presets/{seq}?masterName={Uri.EscapeDataString(masterName)}&userId={Uri.EscapeDataString(UserId.RequiredValue(nameof(UserId)))}";
        _logger.LogInformation("結付設定削除 DELETE masterName={MasterName} seq={Seq}", masterName, seq);
        try
        {
            var response = await _httpClient.DeleteAsync(url);
            await EnsureSuccessOrThrowAsync(response, "結付設定削除");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "結付設定削除に失敗 masterName={MasterName} seq={Seq}", masterName, seq);
            throw;
        }
    }

    private async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operation)
    {
        if (response.IsSuccessStatusCode)
            return;

        string body = "";
        // A body that cannot be read stays empty, so the status is still logged and thrown.
        try { body = await response.Content.ReadAsStringAsync(); } catch { /* 読めなくても先へ */ }
        _logger.LogError("{Operation} が失敗: HTTP {Status} {Reason} Body={Body}",
            operation, (int)response.StatusCode, response.ReasonPhrase, body);
        // The calling method's catch block catches this exception, logs it a second time with the
        // master name, and rethrows it.
        throw new HttpRequestException($"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}");
    }

    /// <summary>保存 API の応答 { "seq": 101 }</summary>
    private sealed class SeqResult
    {
        /// <summary>
        /// This is bound from the "seq" property of the save response; ReadFromJsonAsync uses web
        /// defaults, which match property names case-insensitively.
        /// </summary>
        public int Seq { get; set; }
    }
}
