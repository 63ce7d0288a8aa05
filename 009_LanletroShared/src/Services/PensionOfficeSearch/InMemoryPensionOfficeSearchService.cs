/*
 * Serves six fixed pension office rows through the in-memory search base. Only the office code,
 * prefecture name and office name are searched; the prefecture code is not.
 */
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.PensionOfficeSearch;

/// <summary>
/// SystemDB 未接続（InMemory モードまたはテスト環境）用のインメモリ サンプル実装。
/// システムデータベースを取得できなかった場合はこのサンプルデータを表示する。
/// </summary>
public class InMemoryPensionOfficeSearchService : InMemoryOfficeSearchServiceBase<PensionOfficeDto>, IPensionOfficeSearchService
{
    private static readonly IReadOnlyList<PensionOfficeDto> Rows =
    [
        new() { 年金事務所コード = "1001", 年金事務所名称 = "札幌東", 都道府県コード = "01", 都道府県名 = "北海道" },
        new() { 年金事務所コード = "1310", 年金事務所名称 = "千代田", 都道府県コード = "13", 都道府県名 = "東京都" },
        new() { 年金事務所コード = "1311", 年金事務所名称 = "中央", 都道府県コード = "13", 都道府県名 = "東京都" },
        new() { 年金事務所コード = "1312", 年金事務所名称 = "港", 都道府県コード = "13", 都道府県名 = "東京都" },
        new() { 年金事務所コード = "1420", 年金事務所名称 = "横浜西", 都道府県コード = "14", 都道府県名 = "神奈川県" },
        new() { 年金事務所コード = "2701", 年金事務所名称 = "大阪中央", 都道府県コード = "27", 都道府県名 = "大阪府" }
    ];

    protected override IReadOnlyList<PensionOfficeDto> Samples => Rows;

    /// <summary>
    /// Example: with "東京都 港" in the default mode, the rows 1310 to 1312 match 東京都, but only 1312
    /// also contains 港. With "13" in mode "all", code prefixes keep 1310, 1311 and 1312.
    /// </summary>
    protected override IEnumerable<string> SearchableColumns(PensionOfficeDto row) =>
        [row.年金事務所コード, row.都道府県名, row.年金事務所名称];
}
