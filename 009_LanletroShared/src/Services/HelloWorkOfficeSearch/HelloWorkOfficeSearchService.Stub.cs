/*
 * Supplies a fixed in-memory list of office rows to a shared in-memory search base class, with no
 * network access.
 */
using System.Collections.Generic;
using Lanletro.Shared.Services.OfficeSearch;

namespace Lanletro.Shared.Services.HelloWorkOfficeSearch {
    /// <summary>
    /// <see cref="IHelloWorkOfficeSearchService"/> の in-memory 実装 (API 不要)
    /// </summary>
    public class InMemoryHelloWorkOfficeSearchService
        : InMemoryOfficeSearchServiceBase<HelloWorkOfficeDto>, IHelloWorkOfficeSearchService {

        /// <summary>
        /// Static rows shared by all instances; each has an office code, office name, prefecture
        /// code and prefecture name.
        /// </summary>
        private static readonly IReadOnlyList<HelloWorkOfficeDto> Rows = new List<HelloWorkOfficeDto> {
            new() { 安定所コード = "0111", 安定所名称 = "札幌",     都道府県コード = "01", 都道府県名 = "北海道" },
            new() { 安定所コード = "1301", 安定所名称 = "飯田橋",   都道府県コード = "13", 都道府県名 = "東京都" },
            new() { 安定所コード = "1302", 安定所名称 = "上野",     都道府県コード = "13", 都道府県名 = "東京都" },
            new() { 安定所コード = "1303", 安定所名称 = "品川",     都道府県コード = "13", 都道府県名 = "東京都" },
            new() { 安定所コード = "1411", 安定所名称 = "横浜",     都道府県コード = "14", 都道府県名 = "神奈川県" },
            new() { 安定所コード = "2711", 安定所名称 = "大阪東",   都道府県コード = "27", 都道府県名 = "大阪府" },
        };

        protected override IReadOnlyList<HelloWorkOfficeDto> Samples => Rows;
        /// <summary>
        /// Only the office code, prefecture name and office name are handed to the base class as
        /// searchable columns; the prefecture code is not among them.
        /// </summary>
        protected override IEnumerable<string> SearchableColumns(HelloWorkOfficeDto row) =>
            new[] { row.安定所コード, row.都道府県名, row.安定所名称 };
    }
}
