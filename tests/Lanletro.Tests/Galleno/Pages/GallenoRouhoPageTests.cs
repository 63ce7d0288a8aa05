/*
 * Tests the 労働保険 list of the office detail: adding an entry through its dialog, and adding a
 * location in the 事業場確認 window that the dialog opens through the sub-window service. The office
 * service is the in-memory one wrapped in the recording proxy, so the tests read the arguments
 * SaveDetailAsync received. The window service keeps the windows asked for, so a test can render
 * one itself.
 */
using System.Reflection;
using Bunit;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Navigation;
using Lanletro.Tests.CMN;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>The 労働保険 rows of the office detail: the rouho entry dialog and the 事業場確認 window it opens.</summary>
public sealed class GallenoRouhoPageTests : GallenoPageContext
{
    /// <summary>
    /// Every office call passes through this proxy to the in-memory service and is recorded.
    /// </summary>
    private readonly GallenoOfficeCopyTests.Recording<IOfficeService> _offices;
    private readonly HostWindows _windows = new();

    public GallenoRouhoPageTests()
    {
        var offices = DispatchProxy.Create<IOfficeService, GallenoOfficeCopyTests.Recording<IOfficeService>>();
        _offices = (GallenoOfficeCopyTests.Recording<IOfficeService>)(object)offices;
        // Set before registering, so the proxy forwards from the very first call.
        _offices.Inner = new InMemoryOfficeService();
        Services.AddSingleton(offices);
        // Keeps the pages and parameters the dialog asks to open, so the test can render them.
        Services.AddSingleton<ISubWindowService>(_windows);
    }

    /// <summary>Opens the add dialog of the office's 労働保険 list and enters a code, a name and a 成立区分.</summary>
    private async Task<IRenderedComponent<Domain.GALLENO.Pages.SubContents.GallenoOfficeCrossDomainWindow>> AddRouhoAsync(string name, string seiritsu)
    {
        var cut = await RenderDetailAsync("000010");
        Button(cut, "追加").Click();
        // WaitForElement on the first field waits for the entry dialog to render; the later fields
        // are then read at once.
        Dialogs.WaitForElement("[data-ns-field='Code'] input").Input("05");
        Dialogs.Find("[data-ns-field='Name'] input").Input(name);
        Dialogs.Find("[data-ns-field='Seiritsu'] .mud-input-control").MouseDown();
        Popovers.WaitForElements(".mud-list-item").First(i => i.TextContent.Contains(seiritsu)).Click();
        return cut;
    }

    /// <summary>The arguments of the office save: the detail and the staged locations.</summary>
    private (OfficeDetailWork Work, IReadOnlyList<LocationDto> Provisional) SaveOffice<T>(IRenderedComponent<T> cut) where T : IComponent
    {
        Button(cut, "保存").Click();
        Dialogs.WaitForAssertion(() => Button(Dialogs, "はい").Click());
        // Waits until SaveDetailAsync has been called, since it runs only after the confirmation.
        cut.WaitForAssertion(() => Assert.Contains(_offices.Calls, c => c.Name == nameof(IOfficeService.SaveDetailAsync)));
        // Read by position: argument 0 is the detail work and argument 2 the staged locations.
        var args = _offices.Calls.Single(c => c.Name == nameof(IOfficeService.SaveDetailAsync)).Args;
        return ((OfficeDetailWork)args[0]!, (IReadOnlyList<LocationDto>)args[2]!);
    }

    [Fact]
    public async Task Rouho_entry_confirmed_in_its_dialog_is_listed_and_saved_with_the_office()
    {
        var cut = await AddRouhoAsync("本社労働保険", "非加入");
        Button(Dialogs, "OK").Click();

        cut.WaitForAssertion(() => Assert.Contains("本社労働保険", cut.Find("#jgyof-rouho-host").TextContent));
        var entry = Assert.Single(SaveOffice(cut).Work.RouhoList, e => e.労働保険名称 == "本社労働保険");
        // The code is kept as "05", and choosing 非加入 stores 労保関係成立区分 as "0".
        Assert.Equal(("05", "0"), (entry.事業所労保コード, entry.労保関係成立区分));
    }

    [Fact]
    public async Task Location_added_in_the_location_check_window_is_staged_and_saved_with_the_office()
    {
        var cut = await AddRouhoAsync("本社労働保険", "個別");
        Button(Dialogs, "事業場確認").Click();
        // Exactly one window was requested; its page type and parameters are used to render it
        // here.
        var (page, parameters) = Assert.Single(_windows.Opened);

        // DynamicComponent renders the requested page type with its parameters.
        var window = Render<DynamicComponent>(p => p.Add(x => x.Type, page).Add(x => x.Parameters, parameters!));
        Button(window, "追加").Click();
        Dialogs.WaitForElements(".mud-dialog").Last().QuerySelector("[data-ns-field='Name'] input")!.Input("新潟工場"); // the next free code is offered
        // Dialogs stack, so Last() reaches the location dialog opened over the 労働保険 dialog.
        Dialogs.WaitForElements(".mud-dialog").Last().QuerySelectorAll("button").First(b => b.TextContent.Trim() == "OK").Click();

        window.WaitForAssertion(() => Assert.Contains("新潟工場", window.Markup));
        // Cancelling the 労働保険 dialog asks for confirmation, and the staged location still goes out
        // with the office save.
        Button(Dialogs, "キャンセル").Click();
        Dialogs.WaitForAssertion(() => Button(Dialogs, "はい").Click());
        Assert.Equal("新潟工場", Assert.Single(SaveOffice(cut).Provisional).事業場名称);
    }
}
