/*
 * Sends the address search to the web API and maps the JSON list to AddressDto. Any exception,
 * such as a non-success HTTP status or a JSON parse error, is logged and becomes an empty list.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Lanletro.Shared.Services.AddressSearch;

/// <summary>
/// <see cref="IAddressSearchService"/> の本番実装。検索は WEB API へ委ねる。
///
/// 呼び出し先: GET api/system-db/postal-code-masters/search
/// • キーワードは前後の空白を除き、全角スペースを半角に置き換えて送信する。
/// • 条件 <c>mode</c> は <c>any</c>（いずれか）または <c>all</c>（すべて）。
/// • 取得件数の上限は 200 件。
///
/// 通信失敗等はログを記録し、空の結果を返す。
/// </summary>
public class ApiAddressSearchService : ApiClientBase, IAddressSearchService
{
    private readonly ILogger<ApiAddressSearchService> _logger;

    public ApiAddressSearchService(System.Net.Http.HttpClient httpClient, ILogger<ApiAddressSearchService> logger)
        : base(httpClient)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<AddressDto>> SearchAsync(string keyword, string mode = "any")
    {
        // A blank or null keyword returns an empty list without calling the API.
        if (string.IsNullOrWhiteSpace(keyword)) return System.Array.Empty<AddressDto>();

        try
        {
            var kw = keyword!.Trim().Replace('　', ' ');
            var url = $"api/system-db/postal-code-masters/search" +
                      $"?keyword={System.Uri.EscapeDataString(kw)}" +
                      $"&mode={System.Uri.EscapeDataString(mode)}&take=200";

            var result = await _httpClient.GetFromJsonAsync<List<AddressDto>>(url);
            // A JSON null body gives an empty list instead of null.
            return result ?? new List<AddressDto>();
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "住所検索に失敗 keyword={Keyword}", keyword);
            return System.Array.Empty<AddressDto>();
        }
    }
}
