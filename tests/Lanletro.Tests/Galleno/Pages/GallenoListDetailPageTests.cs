using Bunit;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Shared.Context;
using Lanletro.Shared.Navigation;
using Lanletro.Tests.Home;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>
/// The sub-master lists on NsListPageBase of the office selected in the header: a row opened from the list is
/// edited in its detail window (the sub-window the list asks the host for), saved, and seen in the list.
/// </summary>
public sealed class GallenoListDetailPageTests : GallenoPageContext
{
    public GallenoListDetailPageTests() => Services.GetRequiredService<ISelectedGallenoSeqService>().SetSelectedGallenoSeq(1, "株式会社デモテスト");

    /// <summary>Renders the page the list last asked the host to open in a sub-window, with the list's parameters.</summary>
    private IRenderedComponent<TPage> RenderOpenedWindow<TPage>() where TPage : IComponent
    {
        var open = ((Fake)(object)Services.GetRequiredService<ISubWindowService>()).Calls.Last(c => c.Method == nameof(ISubWindowService.OpenWindow));
        Assert.Equal(typeof(TPage), open.Args[0]);
        var parameters = ((Dictionary<string, object?>)open.Args[2]!).ToDictionary(p => p.Key, p => p.Value!);
        var host = Render<DynamicComponent>(p => p.Add(x => x.Type, typeof(TPage)).Add(x => x.Parameters, parameters));
        return host.FindComponent<TPage>();
    }

    private static void DoubleClickRow<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.WaitForElements("tbody tr").First(r => r.TextContent.Contains(text)).Click(new MouseEventArgs { Detail = 2 });

    [Fact]
    public void Trans_bank_opened_from_the_list_is_saved_with_a_new_account_name_and_listed_with_it()
    {
        var list = RenderInWindow<GallenoNsj006Page>();
        DoubleClickRow(list, "サンプル商事");

        var detail = RenderOpenedWindow<GallenoNsj006DetailPage>();
        detail.WaitForAssertion(() => Assert.Equal("サンプル商事", detail.Find("[data-ns-field='AccountName'] input").GetAttribute("value")));
        detail.Find("[data-ns-field='AccountName'] input").Input("サンプル物産");
        Button(detail, "保存").Click();
        Dialogs.WaitForAssertion(() => Button(Dialogs, "はい").Click());

        list.WaitForAssertion(() => Assert.Contains("サンプル物産", list.Markup));
        Assert.DoesNotContain("サンプル商事", list.Markup);
    }
}
