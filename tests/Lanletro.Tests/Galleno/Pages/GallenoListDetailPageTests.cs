/*
 * Holds bUnit tests that drive the sub-master lists of the header-selected office through their
 * detail windows. A list renders, and a row double-click or the 新規作成 button makes it ask the faked
 * ISubWindowService to open a page. RenderOpenedWindow reads that recorded request and renders the
 * requested page with the same parameters, standing in for the host's sub-window. After 保存 and the
 * confirmation dialog, each test checks that the original list shows the saved values.
 */
using Bunit;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Context;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.Home;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>
/// The sub-master lists on NsListPageBase of the office selected in the header: a row opened from the list is
/// edited in its detail window (the sub-window the list asks the host for), saved, and seen in the list.
/// </summary>
public sealed class GallenoListDetailPageTests : GallenoPageContext
{
    /// <summary>
    /// Selects office 1 before any page renders, so each list loads that office's rows.
    /// </summary>
    public GallenoListDetailPageTests() => Services.GetRequiredService<ISelectedGallenoSeqService>().SetSelectedGallenoSeq(1, "株式会社デモテスト");

    /// <summary>Renders the page the list last asked the host to open in a sub-window, with the list's parameters.</summary>
    private IRenderedComponent<TPage> RenderOpenedWindow<TPage>() where TPage : IComponent
    {
        // The registered ISubWindowService is a recording fake; its Calls hold each method name
        // with its arguments.
        var calls = ((Fake)(object)Services.GetRequiredService<ISubWindowService>()).Calls;
        (string Method, object?[] Args) Opened() => Renderer.Dispatcher.InvokeAsync(() => calls.LastOrDefault(c => c.Method == nameof(ISubWindowService.OpenWindow))).Result;
        // The list asks for the window at the end of its (asynchronous) handler.
        SpinWait.SpinUntil(() => Equals(Opened().Args?[0], typeof(TPage)), TimeSpan.FromSeconds(10));
        var open = Opened();
        // Args[0] is the requested page type and Args[2] holds the parameters passed to it.
        Assert.Equal(typeof(TPage), open.Args[0]);
        // Copied into a Dictionary<string, object> because DynamicComponent's Parameters property
        // takes non-nullable values.
        var parameters = ((Dictionary<string, object?>)open.Args[2]!).ToDictionary(p => p.Key, p => p.Value!);
        // DynamicComponent renders the page with exactly the parameters the list supplied;
        // FindComponent then returns the inner page.
        var host = Render<DynamicComponent>(p => p.Add(x => x.Type, typeof(TPage)).Add(x => x.Parameters, parameters));
        return host.FindComponent<TPage>();
    }

    /// <summary>Answers the save confirmation once it is shown.</summary>
    private void ConfirmYes() => Dialogs.WaitForAssertion(() => Button(Dialogs, "はい").Click());

    /// <summary>
    /// Waits for a body row containing the text, then clicks it on the renderer's dispatcher with
    /// Detail = 2, the click count of a double click.
    /// </summary>
    private static void DoubleClickRow<T>(IRenderedComponent<T> cut, string text) where T : IComponent
    {
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tbody tr"), r => r.TextContent.Contains(text)));
        cut.InvokeAsync(() => cut.FindAll("tbody tr").First(r => r.TextContent.Contains(text)).Click(new MouseEventArgs { Detail = 2 }));
    }

    [Fact]
    public void Trans_bank_opened_from_the_list_is_saved_with_a_new_account_name_and_listed_with_it()
    {
        var list = RenderInWindow<GallenoNsj006Page>();
        DoubleClickRow(list, "サンプル商事");

        var detail = RenderOpenedWindow<GallenoNsj006DetailPage>();
        // The detail loads asynchronously, so this waits for the stored account name before typing
        // over it.
        detail.WaitForAssertion(() => Assert.Equal("サンプル商事", detail.Find("[data-ns-field='AccountName'] input").GetAttribute("value")));
        detail.Find("[data-ns-field='AccountName'] input").Input("サンプル物産");
        Button(detail, "保存").Click();
        ConfirmYes();

        list.WaitForAssertion(() => Assert.Contains("サンプル物産", list.Markup));
        // The old name must be gone, so the list row was replaced rather than a second row added.
        Assert.DoesNotContain("サンプル商事", list.Markup);
    }

    [Fact]
    public void Trans_bank_stored_without_a_zengin_code_is_listed_beside_the_others()
    {
        // Reaches into the private _rows list of the in-memory service so a row can hold a null
        // 全銀コード that no normal save would produce.
        var stored = (List<TransBankDto>)typeof(InMemoryTransBankService).GetField("_rows", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(Services.GetRequiredService<ITransBankService>())!;
        stored[0].全銀コード = null!;
        var list = RenderInWindow<GallenoNsj006Page>();

        // The list must still render every row, including the one with the null code.
        list.WaitForAssertion(() => Assert.Contains(list.FindAll("tbody tr"), r => r.TextContent.Contains("1234567")));
        Assert.Contains("サンプル商事", list.Markup);
    }

    [Fact]
    public void Municipality_found_by_the_detail_search_is_created_from_the_list_and_listed()
    {
        var list = RenderInWindow<GallenoNsj007Page>();
        list.WaitForAssertion(() => Assert.Contains("1400034567", list.Markup));
        Button(list, "新規作成").Click();

        var detail = RenderOpenedWindow<GallenoNsj007DetailPage>();
        // Waits for the loading text to clear so the search button in the Code field exists before
        // it is clicked.
        detail.WaitForAssertion(() => Assert.DoesNotContain("読み込み中", detail.Markup));
        detail.InvokeAsync(() => detail.Find("[data-ns-field='Code'] .ns-cns-btn").Click());
        // The search window is opened through the same sub-window request as the detail window.
        var search = RenderOpenedWindow<GallenoNsj007SearchPage>();
        search.Find(".ns-master-search-box input").Input("名古屋");
        DoubleClickRow(search, "名古屋市");

        // Picking 名古屋市 in the search window fills 23100 into the detail's Code field.
        detail.WaitForAssertion(() => Assert.Equal("23100", detail.Find("[data-ns-field='Code'] input").GetAttribute("value")));
        detail.Find("[data-ns-field='CollAgentNo'] input").Input("2300011111");
        Button(detail, "保存").Click();
        ConfirmYes();

        list.WaitForAssertion(() => Assert.Contains(list.FindAll("tbody tr"), r => r.TextContent.Contains("23100") && r.TextContent.Contains("2300011111")));
    }

    [Fact]
    public void Location_created_from_the_list_takes_the_offered_code_and_is_listed()
    {
        var list = RenderInWindow<GallenoNsm002Page>();
        list.WaitForAssertion(() => Assert.Contains("大阪支店", list.Markup));
        Button(list, "新規作成").Click();

        var detail = RenderOpenedWindow<GallenoNsm002DetailPage>();
        // The detail offers code 03 for a new location without any input.
        detail.WaitForAssertion(() => Assert.Equal("03", detail.Find("[data-ns-field='Code'] input").GetAttribute("value")));
        detail.Find("[data-ns-field='Name'] input").Input("福岡営業所");
        Button(detail, "保存").Click();
        ConfirmYes();

        list.WaitForAssertion(() => Assert.Contains(list.FindAll("tbody tr"), r => r.TextContent.Contains("03") && r.TextContent.Contains("福岡営業所")));
    }

    [Fact]
    public async Task Syotei_renamed_in_its_detail_window_is_listed_with_the_new_name_and_keeps_its_work_years()
    {
        var list = RenderInWindow<GallenoNsj002Page>();
        DoubleClickRow(list, "通常勤務");

        var detail = RenderOpenedWindow<GallenoNsj002DetailPage>();
        detail.WaitForAssertion(() => Assert.Contains("令和06年度", detail.Markup)); // its two work years are shown
        detail.Find("[data-ns-field='Name'] input").Input("日勤");
        Button(detail, "保存").Click();
        ConfirmYes();

        list.WaitForAssertion(() => Assert.Contains(list.FindAll("tbody tr"), r => r.TextContent.Contains("01") && r.TextContent.Contains("日勤")));
        // After the rename, syotei 1 of office 1 must still hold both work years.
        var years = await Services.GetRequiredService<ISyoteiWorkService>().GetAllAsync(GallenoSeq.Existing(1), SyoteiSeq.Existing(1));
        // Ordered before comparing, because the test does not rely on the order the service
        // returns the years in.
        Assert.Equal(["2024", "2025"], years.Select(y => y.Year.所定労働年度).Order());
    }
}
