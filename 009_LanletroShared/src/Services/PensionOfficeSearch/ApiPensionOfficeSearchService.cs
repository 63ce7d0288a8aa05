/*
 * Binds the shared API search base to the pension office master. Requests go to
 * api/system-db/pension-office-masters/search, and errors are logged under this label.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.PensionOfficeSearch;

/// <summary>
/// API 経由で管轄年金事務所マスタを検索する IPensionOfficeSearchService の実装。
/// </summary>
public class ApiPensionOfficeSearchService : ApiOfficeSearchServiceBase<PensionOfficeDto>, IPensionOfficeSearchService
{
    public ApiPensionOfficeSearchService(HttpClient httpClient, ILogger<ApiPensionOfficeSearchService> logger)
        : base(httpClient, logger, "pension-office-masters", "管轄年金事務所検索")
    {
    }
}
