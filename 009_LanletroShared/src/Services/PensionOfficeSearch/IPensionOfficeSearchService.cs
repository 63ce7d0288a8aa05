using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.PensionOfficeSearch;

/// <summary>管轄年金事務所マスタの検索。</summary>
public interface IPensionOfficeSearchService : IOfficeSearchService<PensionOfficeDto>
{
}
