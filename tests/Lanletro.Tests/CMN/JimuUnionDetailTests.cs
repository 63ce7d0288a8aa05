/*
 * Drives the detail page for union code 01 through a name-only edit and save, then checks through
 * the service that the name changed, while the two linked lists read before the edit come back
 * with the same values in the same order.
 */
using Bunit;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Pages.SubContents;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.CMN;

public sealed class JimuUnionDetailTests
{
    [Fact]
    public async Task Master_only_save_keeps_the_labour_insurance_numbers_and_bank_accounts()
    {
        await using var host = new CmnTestHost();
        var service = host.Get<IJimuUnionService>();
        var code = JimuUnionCode.FromRaw("01");
        // Both lists are read before the page opens, so the comparisons after the save have a
        // baseline.
        var (roho, banks) = (await service.GetRohoNumbersAsync(code), await service.GetBankAccountsAsync(code));
        var changed = new List<CmnMasterChangedEvent>();
        // The subscription is made before the page opens, so no change event raised by the save
        // can be missed.
        host.Get<IAppEventBus>().Subscribe<CmnMasterChangedEvent>(changed.Add);

        var page = host.Open<CmnNsc004DetailPage>("01");
        page.WaitForAssertion(() => Assert.Contains("東京労働保険事務組合", page.Markup));
        page.Find("[data-ns-field=Name] input").Input("東京労働保険事務組合（改）");
        page.Find("button.ns-enter-nav-submit").Click();
        host.Answer("はい");

        // The save runs after the confirmation answer, so the test waits until exactly one change
        // event has arrived before reading the service.
        page.WaitForAssertion(() => Assert.Single(changed));
        Assert.Equal("東京労働保険事務組合（改）", (await service.GetAsync(code)).事務組合名称);
        Assert.Equal(roho.Select(r => r.労保番号4), (await service.GetRohoNumbersAsync(code)).Select(r => r.労保番号4));
        Assert.Equal(banks.Select(b => b.口座番号), (await service.GetBankAccountsAsync(code)).Select(b => b.口座番号));
        Assert.Single(host.Windows.Closed);
    }
}
