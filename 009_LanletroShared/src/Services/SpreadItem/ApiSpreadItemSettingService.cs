/*
 * Calls the CustomerDb spread-item-settings endpoints to get, save, apply, delete and rename
 * display-item presets. Each public method builds its URL through Url, which adds the logged-in
 * user's ID to programId and listId as query parameters. Each request then goes through SendAsync,
 * which turns a non-success status into an HttpRequestException and logs any failure before
 * rethrowing it. Only GetAsync reads a response body.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.Models;
using Lanletro.Shared.Settings;

namespace Lanletro.Shared.Services.SpreadItem;

/// <summary>
/// 表示項目設定の API クライアント実装（CustomerDb）。ログイン中のユーザー ID を補って
/// api/customerdb/spread-item-settings/* を呼ぶ。失敗は記録して例外のまま返す（画面側で通知する）。
/// </summary>
public class ApiSpreadItemSettingService : ApiClientBase, ISpreadItemSettingService
{
    private const string Resource = "api/customerdb/spread-item-settings";
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<ApiSpreadItemSettingService> _logger;

    public ApiSpreadItemSettingService(
        HttpClient httpClient,
        IAppSettingsService appSettings,
        ILogger<ApiSpreadItemSettingService> logger)
        : base(httpClient)
    {
        _appSettings = appSettings;
        _logger = logger;
    }

    public async Task<SpreadItemSettingData> GetAsync(string programId, string listId)
    {
        var response = await SendAsync("表示項目設定取得", programId, listId,
            () => _httpClient.GetAsync(Url("", programId, listId)));
        // A JSON null body deserializes to null and is replaced by an empty settings object, so
        // callers never receive null.
        return await response.Content.ReadFromJsonAsync<SpreadItemSettingData>() ?? new SpreadItemSettingData();
    }

    public Task SaveAsync(string programId, string listId, SpreadItemSaveRequest request)
        => SendAsync("表示項目設定保存", programId, listId,
            () => _httpClient.PostAsJsonAsync(Url("", programId, listId), request));

    public Task SetAppliedAsync(string programId, string listId, int seq)
        => SendAsync("表示項目設定適用", programId, listId,
            () => _httpClient.PutAsJsonAsync(Url("/applied", programId, listId), new { seq }));

    public Task DeletePresetAsync(string programId, string listId, int seq)
        => SendAsync("表示項目設定削除", programId, listId,
            () => _httpClient.DeleteAsync(Url($"/{seq}", programId, listId)));

    public Task RenamePresetAsync(string programId, string listId, int seq, string name)
        => SendAsync("表示項目設定名称変更", programId, listId,
            () => _httpClient.PutAsJsonAsync(Url($"/{seq}/name", programId, listId), new { name }));

    private string Url(string path, string programId, string listId)
    {
        // Url runs inside each send lambda, so a missing user ID throws inside SendAsync's try
        // block and is logged like an HTTP failure.
        var userId = _appSettings.UserId.Value;
        if (string.IsNullOrWhiteSpace(userId))
            throw new InvalidOperationException("表示項目設定の操作にはログイン中のユーザーID (AppSettings.UserId) が必要ですが空でした。");
        // Every value is escaped with Uri.EscapeDataString, so an ID containing "&" cannot split
        // the query. The path goes between the resource and the query, e.g. "/5/name".
        return $"{Resource}{path}?programId={Uri.EscapeDataString(programId)}&listId={Uri.EscapeDataString(listId)}&userId={Uri.EscapeDataString(userId)}";
    }

    private async Task<HttpResponseMessage> SendAsync(
        string operation, string programId, string listId, Func<Task<HttpResponseMessage>> send)
    {
        try
        {
            var response = await send();
            if (!response.IsSuccessStatusCode)
            {
                // The error body is copied into the exception message so the server's reason
                // reaches both the log and the caller.
                var body = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"{operation} 失敗: HTTP {(int)response.StatusCode} {response.ReasonPhrase} - {body}");
            }
            return response;
        }
        catch (Exception ex)
        {
            // A bare throw rethrows the exception with its original stack trace after logging.
            _logger.LogError(ex, "{Operation}に失敗 ProgramId={ProgramId} ListId={ListId}", operation, programId, listId);
            throw;
        }
    }
}
