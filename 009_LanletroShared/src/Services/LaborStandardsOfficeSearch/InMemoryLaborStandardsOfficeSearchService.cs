/*
 * Serves a fixed list of six labor standards offices to InMemoryOfficeSearchServiceBase, which
 * does the searching, and defines the office row DTO shared with the HTTP implementation's generic
 * type.
 */
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.LaborStandardsOfficeSearch;

/// <summary>
/// <see cref="ILaborStandardsOfficeSearchService"/> のインメモリモック実装。
/// 固定サンプルの監督署DTOを保持し、InMemoryOfficeSearchServiceBase のロジックに委譲する。
/// </summary>
public class InMemoryLaborStandardsOfficeSearchService : InMemoryOfficeSearchServiceBase<LaborStandardsOfficeDto>, ILaborStandardsOfficeSearchService
{
    /// <summary>
    /// The list is static, so every instance shares these same six rows.
    /// </summary>
    private static readonly IReadOnlyList<LaborStandardsOfficeDto> Rows = new List<LaborStandardsOfficeDto>
    {
        new LaborStandardsOfficeDto { 監督署コード = "0111", 監督署名称 = "札幌",     都道府県コード = "01", 都道府県名 = "北海道" },
        new LaborStandardsOfficeDto { 監督署コード = "1301", 監督署名称 = "中央",     都道府県コード = "13", 都道府県名 = "東京都" },
        new LaborStandardsOfficeDto { 監督署コード = "1302", 監督署名称 = "上野",     都道府県コード = "13", 都道府県名 = "東京都" },
        new LaborStandardsOfficeDto { 監督署コード = "1303", 監督署名称 = "三田",     都道府県コード = "13", 都道府県名 = "東京都" },
        new LaborStandardsOfficeDto { 監督署コード = "1411", 監督署名称 = "横浜北",   都道府県コード = "14", 都道府県名 = "神奈川県" },
        new LaborStandardsOfficeDto { 監督署コード = "2711", 監督署名称 = "大阪中央", 都道府県コード = "27", 都道府県名 = "大阪府" },
    };

    protected override IReadOnlyList<LaborStandardsOfficeDto> Samples => Rows;

    /// <summary>
    /// Only the office code, prefecture name and office name are handed to the base search; 都道府県コード
    /// is left out of this list, so it is never among the searched values.
    /// </summary>
    protected override IEnumerable<string?> SearchableColumns(LaborStandardsOfficeDto row)
        => new[] { row.監督署コード, row.都道府県名, row.監督署名称 };
}

/// <summary>
/// 管轄監督署マスタの行。
/// </summary>
public class LaborStandardsOfficeDto
{
    /// <summary>
    /// Every column defaults to an empty string, so a row built without a value never holds null.
    /// </summary>
    public string 監督署コード { get; set; } = string.Empty;
    public string 監督署名称 { get; set; } = string.Empty;
    public string 都道府県コード { get; set; } = string.Empty;
    public string 都道府県名 { get; set; } = string.Empty;
}
