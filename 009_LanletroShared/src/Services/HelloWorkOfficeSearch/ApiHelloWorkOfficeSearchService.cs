/*
 * Connects the shared office-search API base class to the hello-work-office-masters endpoint and
 * HelloWorkOfficeDto results. The constructor only forwards the HTTP client, the logger, the
 * endpoint name and the display label to that base.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.HelloWorkOfficeSearch;

/// <summary>
/// 管轄安定所検索の API 呼出実装(エンドポイント <c>hello-work-office-masters</c>)。
/// </summary>
public class ApiHelloWorkOfficeSearchService
    : ApiOfficeSearchServiceBase<HelloWorkOfficeDto>,IHelloWorkOfficeSearchService
{
    public ApiHelloWorkOfficeSearchService(
        HttpClient httpClient,
        ILogger<ApiHelloWorkOfficeSearchService> logger)
        : base(httpClient, logger, "hello-work-office-masters", "管轄安定所検索")
    {
    }
}
