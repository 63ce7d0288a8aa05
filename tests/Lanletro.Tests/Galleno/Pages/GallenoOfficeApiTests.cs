/*
 * Runs the office detail window in normal mode. The page context is built against an API server
 * started in the constructor and disposed with the context, so the seeded office and the code
 * masters come over HTTP. One test saves the seeded office unchanged and expects the no-change
 * notice. The other fills every required field and one code-master select for a new office,
 * confirms the save and checks that the office list then holds the office with the chosen code.
 */
using Bunit;
using Lanletro.ApiStub;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Shared.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>The office detail window in normal mode, against the API stand-in's code masters and seeded office.</summary>
public sealed class GallenoOfficeApiTests() : GallenoPageContext(StubServer.StartAsync().GetAwaiter().GetResult())
{
    /// <summary>
    /// Reads the snackbar messages shown so far, so an assertion can wait for a notice by its text.
    /// </summary>
    private IEnumerable<string> Notices => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    [Fact]
    public async Task Seeded_office_passes_the_detail_checks_unchanged()
    {
        var cut = await RenderDetailAsync("1");

        Button(cut, "保存").Click();

        // The seeded data is expected to pass every detail check, so the save ends at the
        // no-change notice instead of at an error.
        cut.WaitForAssertion(() => Assert.Contains("変更がありません。", Notices));
    }

    [Fact]
    public async Task New_office_with_every_required_field_and_select_filled_is_saved_and_listed()
    {
        var cut = RenderInWindow<GallenoOfficeCrossDomainWindow>();
        cut.WaitForAssertion(() => Assert.Contains("data-ns-field=\"Name\"", cut.Markup));
        // The number, postcode and phone components are driven through their ValueChanged
        // callbacks inside InvokeAsync, so each change runs on the renderer's dispatcher; plain
        // text fields take input events instead.
        await cut.InvokeAsync(() => cut.FindComponent<NsNumber>().Instance.ValueChanged.InvokeAsync(900m));
        cut.Find("[data-ns-field='Name'] input").Input("新宿事業所");
        cut.Find("[data-ns-field='NameKana'] input").Input("ｼﾝｼﾞｭｸｼﾞｷﾞｮｳｼｮ");
        await cut.InvokeAsync(() => cut.FindComponent<NsPostNo>().Instance.ValueChanged.InvokeAsync("1600022"));
        cut.Find("[data-ns-field='Prefecture'] .mud-input-control").MouseDown();
        // MudBlazor draws select options in the popover host, so the option is looked for there
        // after MouseDown has opened the list.
        Popovers.WaitForElements(".mud-list-item").First(i => i.TextContent.Contains("東京都")).Click();
        cut.Find("[data-ns-field='Address1'] input").Input("新宿区新宿1-1");
        // The form's script reports each field the user tabs out of, 住所2 left empty among them.
        await cut.InvokeAsync(() => cut.FindComponent<NsBlurValidateScope>().Instance.OnFieldBlurred("Address2"));
        await cut.InvokeAsync(() => cut.FindComponent<NsTelBox>().Instance.ValueChanged.InvokeAsync("03-1111-2222"));
        cut.Find("[data-ns-field='RepName'] input").Input("新宿 花子");
        // A select of the code masters: 厚生年金の適用区分 (galleno_konen_id).
        var konen = cut.FindComponents<NsDropDown<string>>().Single(d => d.Instance.ToLabel("2") == "厚生年金基金");
        konen.Find(".mud-input-control").MouseDown();
        Popovers.WaitForElements(".mud-list-item").First(i => i.TextContent.Contains("厚生年金基金")).Click();

        Button(cut, "保存").Click();
        // The save asks for confirmation first; the click is retried until the dialog shows the
        // button.
        Dialogs.WaitForAssertion(() => Button(Dialogs, "保存して継続").Click());

        cut.WaitForAssertion(() => Assert.Contains("事業所詳細を保存しました。", Notices));
        // The code entered as 900m is listed as "900", with no zero padding.
        var office = Assert.Single(await Offices.GetListAsync(), o => o.事業所コード == "900");
        Assert.Equal(("新宿事業所", "2"), (office.事業所名称, office.厚年_適用区分));
    }
}
