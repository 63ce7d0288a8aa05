/*
 * Searches an office master over HTTP for a DTO type that a subclass chooses. The subclass
 * supplies the resource path segment and a log label. SearchAsync builds the query URL and reads
 * the JSON list. Any failure is logged and turned into an empty list, so callers never see an
 * exception.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;

namespace Lanletro.Shared.Services.OfficeSearch;

/// <summary>
/// 公開 REST API 経由でシステム DB の事業所マスタを検索する基底実装。
/// </summary>
public abstract class ApiOfficeSearchServiceBase<TDto> : ApiClientBase, IOfficeSearchService<TDto>
{
    private readonly ILogger _logger;
    private readonly string _resource;
    private readonly string _label;
    /// <summary>
    /// Sent as take=1000 on every request; the server may still return fewer rows.
    /// </summary>
    private const int Take = 1000;

    protected ApiOfficeSearchServiceBase(HttpClient httpClient, ILogger logger, string resource, string label)
        : base(httpClient)
    {
        _logger = logger;
        _resource = resource;
        _label = label;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TDto>> SearchAsync(string keyword, string mode = "any")
    {
        try
        {
            // 全角空白を半角空白に正規化する。
            var normalized = (keyword ?? "").Trim().Replace('　', ' ');
            var url = $"api/system-db/{_resource}/search" +
                      $"?keyword={Uri.EscapeDataString(normalized)}&mode={Uri.EscapeDataString(mode)}&take={Take}";

            var result = await _httpClient.GetFromJsonAsync<List<TDto>>(url);
            // A response body of JSON null deserializes to null and becomes an empty list.
            return result ?? [];
        }
        catch (Exception ex)
        {
            // Logs the keyword as the caller passed it, before normalization, so a null keyword is
            // logged as null.
            _logger.LogError(ex, "{Label}に失敗 keyword={Keyword} mode={Mode}", _label, keyword, mode);
            return [];
        }
    }
}
