using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.LaborStandardsOfficeSearch;

/// <summary>管轄監督署マスタの検索。</summary>
public interface ILaborStandardsOfficeSearchService : IOfficeSearchService<LaborStandardsOfficeDto>
{
}
