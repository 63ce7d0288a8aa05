using Bunit;
using Lanletro.Domain.CMN.Pages.SubContents;
using Lanletro.Domain.CMN.Services.KikinOrg;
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
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".cmn-rate-card").Count));
        page.Find("[data-ns-field=Name] input").Input("東京総合厚生年金基金（改）");
        page.Find("button.ns-enter-nav-submit").Click();
        host.Answer("はい");

        list.WaitForAssertion(() => Assert.Contains("東京総合厚生年金基金（改）", list.Markup));
        Assert.Equal(2, (await service.GetRatesAsync(code)).Count);
    }
}
