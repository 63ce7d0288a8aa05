using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.TaxOfficeSearch;

/// <summary>管轄税務署マスタの検索。</summary>
public interface ITaxOfficeSearchService : IOfficeSearchService<TaxOfficeDto>
{
}
