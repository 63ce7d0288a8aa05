using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.HelloWorkOfficeSearch;

/// <summary>管轄安定所マスタの検索。</summary>
public interface IHelloWorkOfficeSearchService : IOfficeSearchService<HelloWorkOfficeDto>
{
}
