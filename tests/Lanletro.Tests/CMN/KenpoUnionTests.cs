/*
 * Exercises the CmnNsc002DetailPage union detail page through bUnit. One test creates union 31
 * with a single rate card, renames it and deletes it, checking the service after each step and
 * that the open list page picks up the change. The other leaves the name empty and checks that
 * validation stops the save. host.Windows.Closed collects every window the host closes, so its
 * count grows 1, 2, 3 across the three detail pages of the first test.
 */
using Bunit;
using Lanletro.Domain.CMN.Pages.SubContents;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.CMN;

public sealed class KenpoUnionTests
{
    [Fact]
    public async Task Union_created_with_a_rate_card_then_edited_and_deleted()
    {
        await using var host = new CmnTestHost();
        var service = host.Get<IKenpoUnionService>();
        var code = KenpoUnionCode.FromRaw("31");
        var list = host.Ctx.Render<CmnNsc002Page>();
        list.WaitForAssertion(() => Assert.Contains("東京デモ健康保険組合", list.Markup));

        var create = host.Open<CmnNsc002DetailPage>();
        create.WaitForAssertion(() => create.Find("[data-ns-field=Code] input"));
        create.Find("[data-ns-field=Code] input").Input("31");
        // The blur is sent right after the code is typed and before the other fields are filled,
        // as when a user leaves the code field.
        create.Find("[data-ns-field=Code] input").Blur();
        create.Find("[data-ns-field=Name] input").Input("テスト健康保険組合");
        // the postal code fills prefecture and address through the address search
        create.Find("[data-ns-field=PostalCode] input").Input("1000005");
        // Waiting for the looked-up address keeps the rate card and the save from racing the
        // postal-code search.
        create.WaitForAssertion(() => Assert.Contains("丸の内", create.Markup));
        create.Find("button.cmn-rate-add-btn").Click();
        // The rate dialog is accepted with OK without edits, which gives the single card asserted
        // next.
        host.Answer("OK");
        create.WaitForAssertion(() => Assert.Single(create.FindAll(".cmn-rate-card")));
        create.Find("button.ns-enter-nav-submit").Click();
        host.Answer("はい");
        create.WaitForAssertion(() => Assert.Single(host.Windows.Closed));
        Assert.Equal("テスト健康保険組合", (await service.GetAsync(code)).健保組合名称);
        // Exactly one stored rate shows that the card added on the page was saved with the union.
        Assert.Single(await service.GetRatesAsync(code));
        // the list reloads on the detail's change event
        list.WaitForAssertion(() => Assert.Contains("テスト健康保険組合", list.Markup));

        var edit = host.Open<CmnNsc002DetailPage>("31");
        edit.WaitForAssertion(() => Assert.Contains("テスト健康保険組合", edit.Markup));
        edit.Find("[data-ns-field=Name] input").Input("テスト健保（改）");
        edit.Find("button.ns-enter-nav-submit").Click();
        host.Answer("はい");
        edit.WaitForAssertion(() => Assert.Equal(2, host.Windows.Closed.Count));
        Assert.Equal("テスト健保（改）", (await service.GetAsync(code)).健保組合名称);

        var delete = host.Open<CmnNsc002DetailPage>("31");
        delete.WaitForAssertion(() => Assert.Contains("テスト健保（改）", delete.Markup));
        // The delete button is found by its exact trimmed text; the following 削除 answers the
        // confirmation dialog.
        delete.FindAll("button").First(b => b.TextContent.Trim() == "削除").Click();
        host.Answer("削除");
        delete.WaitForAssertion(() => Assert.Equal(3, host.Windows.Closed.Count));
        // After the delete, GetAsync returns null for the code.
        Assert.Null(await service.GetAsync(code));
    }

    [Fact]
    public async Task Empty_name_is_reported_on_its_field_and_nothing_is_saved()
    {
        await using var host = new CmnTestHost();
        var service = host.Get<IKenpoUnionService>();
        var before = (await service.GetListAsync()).Count;

        var page = host.Open<CmnNsc002DetailPage>();
        page.WaitForAssertion(() => page.Find("[data-ns-field=Code] input"));
        page.Find("[data-ns-field=Code] input").Input("32");
        page.Find("[data-ns-field=Code] input").Blur();
        page.Find("[data-ns-field=PostalCode] input").Input("1000005");
        // The address lookup is awaited here too, so the only gap left on the form is the empty
        // name.
        page.WaitForAssertion(() => Assert.Contains("丸の内", page.Markup));
        page.Find("button.ns-enter-nav-submit").Click();

        // With the name missing, the save stops at validation: the message sits next to the Name
        // field, the snackbar reports the error, no dialog with buttons opens, the stored count is
        // unchanged and no window closes.
        page.WaitForAssertion(() => Assert.Contains("入力は必須です。", page.Find("[data-ns-field=Name]").Parent!.TextContent));
        Assert.Contains("入力内容に誤りがあります。", host.Snackbars.Markup);
        Assert.Empty(host.Dialogs.FindAll("button"));
        Assert.Equal(before, (await service.GetListAsync()).Count);
        Assert.Empty(host.Windows.Closed);
    }
}
