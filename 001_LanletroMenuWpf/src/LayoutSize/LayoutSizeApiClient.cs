/*
 * Reads and writes one user's layout size setting through the same relative endpoint, keyed by the
 * URI-escaped user ID and resolved against the HttpClient base address. GetAsync returns null when
 * the status is non-success, the body is empty or the literal null, or the JSON cannot be parsed,
 * but rethrows transport exceptions. SaveAsync PUTs the value and only logs a non-success status,
 * so callers cannot tell it failed.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.LayoutSize;

/// <summary>
/// レイアウトサイズ設定を HTTP API 経由で取得・保存する API クライアントを表すクラス。
/// </summary>
public class LayoutSizeApiClient(HttpClient httpClient, ILogger<LayoutSizeApiClient> logger)
{
    private readonly HttpClient httpClient = httpClient;
    private readonly ILogger<LayoutSizeApiClient> logger = logger;

    /// <summary>
    /// Case-insensitive matching lets JSON keys bind to the DTO whatever their casing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// 保存済みのレイアウトサイズ設定値を取得する。
    /// 未登録時は null を返す。
    /// </summary>
    /// <param name="userId">ユーザーID</param>
    public async Task<int?> GetAsync(UserId userId)
    {
        var relative = $"api/customerdb/layout-settings?userId={Uri.EscapeDataString(userId.RequiredValue(nameof(userId)))}";
        // Built only for log messages. A null BaseAddress makes this constructor throw before any
        // request is sent.
        var requestUri = new Uri(this.httpClient.BaseAddress!, relative);

        this.logger.LogInformation("レイアウトサイズ設定取得開始");
        this.logger.LogDebug("レイアウトサイズ設定取得開始: {Uri}", requestUri);

        HttpResponseMessage response;
        try
        {
            // Only transport exceptions are logged and rethrown here. HTTP error statuses are
            // handled below.
            response = await this.httpClient.GetAsync(relative);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "レイアウトサイズ設定取得でHTTP例外: {Uri}", requestUri);
            throw;
        }

        // The body is read before the status check so that failure details can be logged.
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            this.logger.LogWarning("レイアウトサイズ設定取得失敗: Status={Status}", (int)response.StatusCode);
            this.logger.LogDebug("レイアウトサイズ設定取得失敗: Status={Status} Body={Body}", (int)response.StatusCode, body);
            return null;
        }

        // An empty body or the literal JSON null both mean no setting is stored.
        if (string.IsNullOrWhiteSpace(body) || body == "null")
        {
            this.logger.LogInformation("レイアウトサイズ設定未登録");
            this.logger.LogDebug("レイアウトサイズ設定未登録: UserId={UserId}", userId);
            return null;
        }

        LayoutSizeSettingDto? dto;
        try
        {
            dto = JsonSerializer.Deserialize<LayoutSizeSettingDto>(body, JsonOptions);
        }
        catch (JsonException ex)
        {
            this.logger.LogError(ex, "レイアウトサイズ設定JSONデシリアライズ失敗: Body={Body}", body);
            return null;
        }

        this.logger.LogInformation("レイアウトサイズ設定取得成功: Value={Value}", dto?.Value);
        // If the JSON lacks the setting property, the int default gives 0, not null. For example,
        // {"レイアウトサイズ設定": 3} returns 3.
        return dto?.Value;
    }

    /// <summary>
    /// レイアウトサイズ設定値を API 経由で保存する。
    /// </summary>
    /// <param name="userId">ユーザーID</param>
    /// <param name="value">レイアウトサイズ設定値</param>
    public async Task SaveAsync(UserId userId, int value)
    {
        var relative = $"api/customerdb/layout-settings?userId={Uri.EscapeDataString(userId.RequiredValue(nameof(userId)))}";

        this.logger.LogInformation("レイアウトサイズ設定保存開始: Value={Value}", value);
        this.logger.LogDebug("レイアウトサイズ設定保存開始: UserId={UserId} Value={Value}", userId, value);

        try
        {
            // The anonymous object is serialized as {"value": n}.
            var response = await this.httpClient.PutAsJsonAsync(relative, new { value });
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                this.logger.LogWarning("レイアウトサイズ設定保存失敗: Status={Status}", (int)response.StatusCode);
                this.logger.LogDebug("レイアウトサイズ設定保存失敗: Status={Status} Body={Body}", (int)response.StatusCode, body);
                return;
            }

            this.logger.LogInformation("レイアウトサイズ設定保存成功");
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "レイアウトサイズ設定保存でHTTP例外");
            throw;
        }
    }

    /// <summary>
    /// レイアウトサイズ設定取得のレスポンス DTO。
    /// </summary>
    private sealed class LayoutSizeSettingDto
    {
        public UserId? UserId { get; set; }

        /// <summary>
        /// The JSON key must match this property name, ignoring case. Value simply re-exposes it.
        /// </summary>
        public int レイアウトサイズ設定 { get; set; }

        public int Value => this.レイアウトサイズ設定;
    }
}
