/*
 * Offline tax-office search over six fixed sample rows. The shared in-memory base does the
 * matching: Samples supplies the data, and SearchableColumns picks the fields of each row offered
 * for comparison. 都道府県コード is not among those fields.
 */
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.TaxOfficeSearch;

/// <summary>
/// SystemDB 未接続（InMemory モードまたはテスト環境）用のインメモリ サンプル実装。
/// </summary>
public class InMemoryTaxOfficeSearchService : InMemoryOfficeSearchServiceBase<TaxOfficeDto>, ITaxOfficeSearchService
{
    private static readonly IReadOnlyList<TaxOfficeDto> Rows =
    [
        new() { 税務署コード = "01101", 税務署名称 = "麹町", 都道府県コード = "13", 都道府県名 = "東京都" },
        new() { 税務署コード = "01102", 税務署名称 = "神田", 都道府県コード = "13", 都道府県名 = "東京都" },
        new() { 税務署コード = "01103", 税務署名称 = "日本橋", 都道府県コード = "13", 都道府県名 = "東京都" },
        new() { 税務署コード = "03101", 税務署名称 = "横浜中", 都道府県コード = "14", 都道府県名 = "神奈川県" },
        new() { 税務署コード = "07101", 税務署名称 = "札幌中", 都道府県コード = "01", 都道府県名 = "北海道" },
        new() { 税務署コード = "09101", 税務署名称 = "大阪東", 都道府県コード = "27", 都道府県名 = "大阪府" },
    ];

    /// <summary>
    /// Returns the same static list every time, so all instances share these rows.
    /// </summary>
    protected override IReadOnlyList<TaxOfficeDto> Samples => Rows;

    /// <summary>コード・都道府県名・税務署名称を検索する（画面の検索欄の案内と同じ）。</summary>
    protected override IEnumerable<string> SearchableColumns(TaxOfficeDto row) =>
        [row.税務署コード, row.都道府県名, row.税務署名称];
}
