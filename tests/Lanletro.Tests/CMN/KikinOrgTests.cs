/*
 * Tests the fund pages in two ways. An edit of fund 01's name must leave its two stored rate cards
 * in place and reach the open list. A CSV import run against StubServer must match the file's 1 in
 * the 共済組合 column to the code master and store 1 as 共済区分.
 */
using System.Text;
using Bunit;
using Lanletro.ApiStub;
using Lanletro.Domain.CMN.Pages.SubContents;
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.CMN;

public sealed class KikinOrgTests
{
    [Fact]
    public async Task Fund_listed_then_its_name_edited_keeps_its_rate_cards()
    {
        await using var host = new CmnTestHost();
        var service = host.Get<IKikinOrgService>();
        var code = KikinOrgCode.FromRaw("01");
        var list = host.Ctx.Render<CmnNsc003Page>();
        list.WaitForAssertion(() => Assert.Contains("東京総合厚生年金基金", list.Markup));

        var page = host.Open<CmnNsc003DetailPage>("01");
        // Waiting for both rate cards ensures fund 01 has loaded before its name input is changed.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".cmn-rate-card").Count));
        page.Find("[data-ns-field=Name] input").Input("東京総合厚生年金基金（改）");
        page.Find("button.ns-enter-nav-submit").Click();
        host.Answer("はい");

        // No confirmation of a closed window is awaited; the renamed fund appearing in the list is
        // what shows the save finished.
        list.WaitForAssertion(() => Assert.Contains("東京総合厚生年金基金（改）", list.Markup));
        Assert.Equal(2, (await service.GetRatesAsync(code)).Count);
    }

    [Fact]
    public async Task Fund_imported_through_the_api_keeps_the_kyosai_flag_of_the_file()
    {
        await using var api = await StubServer.StartAsync();
        await using var host = new CmnTestHost(api);
        // This CSV has no UTF-8 byte order mark: one header line and one data row for code 07.
        host.Windows.NextFile = new FileOpenResult("基金団体.csv", Encoding.UTF8.GetBytes("基金団体コード,共済組合\r\n07,1\r\n"));
        var list = host.Ctx.Render<CmnNsc003Page>();

        // The click sits inside WaitForAssertion, so it is retried until the import button has
        // rendered.
        list.WaitForAssertion(() => list.FindAll("button").First(b => b.TextContent.Contains("インポート")).Click());
        host.Dialogs.WaitForElement(".import-dropzone").Click();
        host.Answer("次へ");
        // 共済組合's values: the file's 1 is matched to the code 1 (はい) of the code master.
        host.Dialogs.WaitForAssertion(() => Assert.Contains("はい", host.Dialogs.Find(".mud-dialog").TextContent));
        host.Answer("完了");
        host.Answer("取込開始");

        list.WaitForAssertion(() => Assert.Contains("はい", list.Find("tbody").TextContent));
        // Single means the API-backed list holds only the imported fund, stored with the raw code
        // 1 rather than its label.
        Assert.Equal("1", Assert.Single(await host.Get<IKikinOrgService>().GetListAsync()).共済区分);
    }
}
