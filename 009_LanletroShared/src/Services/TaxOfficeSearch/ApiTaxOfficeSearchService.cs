/*
 * Tax-office search over the API. All the behaviour lives in the shared base class, which this
 * class sets up with the "tax-office-masters" resource name and a Japanese operation label.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.TaxOfficeSearch;

/// <summary>
/// API 経由で管轄税務署マスタを検索する ITaxOfficeSearchService の実装
/// (api/system-db/tax-office-masters/search)。
/// </summary>
public class ApiTaxOfficeSearchService : ApiOfficeSearchServiceBase<TaxOfficeDto>, ITaxOfficeSearchService
{
    public ApiTaxOfficeSearchService(HttpClient httpClient, ILogger<ApiTaxOfficeSearchService> logger)
        : base(httpClient, logger, "tax-office-masters", "管轄税務署検索")
    {
    }
}
