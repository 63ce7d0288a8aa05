/*
 * Reads and writes a user's favorite menu entries through an HTTP favorites endpoint, as an
 * IFavoriteRepository. Both methods build the same relative path, with the user id escaped into
 * the query string. Reading turns a JSON array of DTOs into a FavoriteList, keeping each non-empty
 * JumpTarget in array order. Saving sends each item's MenuId together with its list position. HTTP
 * error statuses never throw: reading returns an empty list and saving returns false.
 */
namespace Lanletro.Menu.Wpf.Favorites;

using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

/// <summary>
/// お気に入りCustomerDBクライアント。
///
/// ASP.NET CoreのAPI（/api/customerdb/favorites）と
/// HTTP経由で通信し、お気に入りデータの取得・保存を行います。
/// レスポンスはNs01.SharedのFavoriteListとして返します。
/// </summary>
public class FavoriteApiClient : IFavoriteRepository
{
    /// <summary>
    /// Case-insensitive matching lets camelCase JSON property names bind to the PascalCase DTO
    /// properties; being static, the options are built once and shared by every instance.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _httpClient;
    private readonly ILogger<FavoriteApiClient> _logger;

    public FavoriteApiClient(HttpClient httpClient, ILogger<FavoriteApiClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// ユーザIDのお気に入りを取得します。
    ///
    /// API: GET /api/customerdb/favorites?userId={userId}
    /// APIが失敗を返した場合や応答を読み取れない場合は空のFavoriteListを返します。
    /// 通信時の例外は再スローします。
    /// </summary>
    /// <param name="userId">ユーザID</param>
    /// <returns>お気に入りリスト（必ずnon-null）</returns>
    public async Task<FavoriteList> FindByUserIdAsync(UserId userId)
    {
        var relativePath = $"api/customerdb/favorites?userId={Uri.EscapeDataString(userId.RequiredValue())}";
        // This absolute URI is used only in log messages, and building it requires BaseAddress to
        // be set.
        var requestUri = new Uri(_httpClient.BaseAddress!, relativePath);
        _logger.LogInformation("お気に入り取得開始");
        _logger.LogDebug("お気に入り取得開始: {Uri}", requestUri);

        var list = new FavoriteList();
        HttpResponseMessage response;
        try
        {
            // Transport exceptions are logged and rethrown, unlike in SaveAsync, so callers see
            // network failures but not HTTP error statuses.
            response = await _httpClient.GetAsync(relativePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "お気に入り取得でHTTP例外: {Uri}", requestUri);
            throw;
        }
        // The body is read before the status check so that error responses can also be logged.
        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("お気に入り取得失敗: Status={Status}", (int)response.StatusCode);
            _logger.LogDebug("お気に入り取得失敗: Status={Status} Body={Body}", (int)response.StatusCode, content);
            return list;
        }
        _logger.LogDebug("お気に入り取得レスポンス: Body={Body}", content);

        List<FavoriteApiDto>? apiList;
        try
        {
            // A JSON literal null deserializes to null rather than throwing, which the next check
            // handles.
            apiList = JsonSerializer.Deserialize<List<FavoriteApiDto>>(content, JsonOptions);
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "お気に入りJSONデシリアライズ失敗: Body={Body}", content);
            return list;
        }
        if (apiList is null)
        {
            _logger.LogWarning("お気に入りレスポンスがnullでした");
            return list;
        }
        // DisplayOrder and UserId from the response are not used; the array order sets the list
        // order, so [{A}, {""}, {B}] yields the list A, B.
        foreach (var item in apiList)
        {
            if (!string.IsNullOrEmpty(item.JumpTarget))
            {
                list.Add(item.JumpTarget);
            }
        }
        _logger.LogInformation("お気に入り取得成功: {Count}件", list.Items.Count);
        return list;
    }

    /// <summary>
    /// お気に入りリストを指定ユーザの分として保存し、成否を返します。
    ///
    /// API: PUT /api/customerdb/favorites?userId={userId}
    /// </summary>
    /// <param name="userId">ユーザID</param>
    /// <param name="list">保存するお気に入りリスト</param>
    /// <returns>保存に成功した場合はtrue、APIが失敗を返した場合または例外が発生した場合はfalse</returns>
    public async Task<bool> SaveAsync(UserId userId, FavoriteList list)
    {
        var relativePath = $"api/customerdb/favorites?userId={Uri.EscapeDataString(userId.RequiredValue())}";
        // FavoriteItemの構造はリクエスト側では不要なので、JumpTarget(文字列)+表示順のみ送る
        var body = list.Items.Select((item, index) => new { JumpTarget = item.MenuId, DisplayOrder = index }).ToList();
        // Each entry's display order is its index, so items with MenuIds X and Y are sent as X
        // with order 0 and Y with order 1.
        _logger.LogInformation("お気に入り保存開始: {Count}件", body.Count);
        try
        {
            var response = await _httpClient.PutAsJsonAsync(relativePath, body);
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("お気に入り保存失敗: Status={Status}", (int)response.StatusCode);
                _logger.LogDebug("お気に入り保存失敗: Status={Status} Body={Body}", (int)response.StatusCode, content);
                return false;
            }
            _logger.LogInformation("お気に入り保存成功");
            return true;
        }
        catch (Exception ex)
        {
            // This catch covers both sending the request and reading the body, so any exception
            // becomes a false result instead of reaching the caller.
            _logger.LogError(ex, "お気に入り保存でHTTP例外");
            return false;
        }
    }

    /// <summary>
    /// お気に入り取得APIのレスポンスDTO。
    /// </summary>
    private sealed class FavoriteApiDto
    {
        public UserId UserId { get; set; }

        public int DisplayOrder { get; set; }

        /// <summary>
        /// Defaulting to empty means a response entry without this property is skipped like an
        /// empty string.
        /// </summary>
        public string JumpTarget { get; set; } = string.Empty;
    }
}
