/*
 * Searches labor standards offices over HTTP, with all behavior inherited from
 * ApiOfficeSearchServiceBase; this class supplies only the DTO type and the two strings the base
 * constructor takes.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.LaborStandardsOfficeSearch;

/// <summary>
/// <see cref="ILaborStandardsOfficeSearchService"/> の HTTP クライアント実装。
/// 処理は ApiOfficeSearchServiceBase から継承する。
/// </summary>
public class ApiLaborStandardsOfficeSearchService : ApiOfficeSearchServiceBase<LaborStandardsOfficeDto>, ILaborStandardsOfficeSearchService
{
    public ApiLaborStandardsOfficeSearchService(
        HttpClient httpClient,
        ILogger<ApiLaborStandardsOfficeSearchService> logger)
        : base(httpClient, logger, "labor-standards-office-masters", "管轄監督署検索")
    {
    }
}
