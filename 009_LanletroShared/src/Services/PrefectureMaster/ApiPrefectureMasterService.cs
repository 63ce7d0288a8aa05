/*
 * Reads the whole prefecture list from one fixed endpoint as a JSON array. Any exception is logged
 * and an empty array is returned, so callers cannot tell a failure from an empty master.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ApiClient;

namespace Lanletro.Shared.Services.PrefectureMaster;

/// <summary>
/// REST API から都道府県マスタを取得する。
/// </summary>
public class ApiPrefectureMasterService : ApiClientBase, IPrefectureMasterService
{
    public ApiPrefectureMasterService(HttpClient httpClient, ILogger<ApiPrefectureMasterService> logger)
        : base(httpClient)
    {
        _logger = logger;
    }

    private readonly ILogger<ApiPrefectureMasterService> _logger;

    /// <summary>
    /// 都道府県マスタを取得する。
    /// </summary>
    public async Task<IReadOnlyList<PrefectureMasterDto>> GetAllAsync()
    {
        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<PrefectureMasterDto>>("api/system-db/prefecture-masters/kubun-options");
            // A JSON null body also yields an empty list rather than null.
            return result ?? [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "都道府県マスタの取得に失敗");
            return Array.Empty<PrefectureMasterDto>();
        }
    }
}
