using Lanletro.Shared.Services.TaxOfficeSearch;
using Xunit;

namespace Lanletro.Tests.Shared.Import;

public class OfficeSearchTests
{
    [Fact]
    public async Task InMemory_tax_office_search_ands_tokens_over_code_prefecture_and_name()
    {
        ITaxOfficeSearchService search = new InMemoryTaxOfficeSearchService();

        var hit = Assert.Single(await search.SearchAsync("東京都　神田"));
        Assert.Equal(("01102", "神田"), (hit.税務署コード, hit.税務署名称));
        Assert.Equal(3, (await search.SearchAsync("東京")).Count);
        // "all" matches from the start of a column: "田" is inside 神田 but starts nothing.
        Assert.Empty(await search.SearchAsync("田", "all"));
        Assert.Equal("日本橋", Assert.Single(await search.SearchAsync("日", "all")).税務署名称);
    }
}
