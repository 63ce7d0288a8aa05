/*
 * Holds bUnit tests of the HOME page widgets, built through HomeTest.Create with the
 * AddHomeServices registrations. Some tests replace single services with Fake.Of recorders, whose
 * calls the test counts or inspects. Launching HOME must land on a page holding one favourite,
 * menu, memo and notice widget. Widgets disposed while loading must stop reacting to change
 * events. The menu shows contract-bound domains only once a contract exists. A favourites reorder
 * reaches the repository, and opening a notice marks it read.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.Home.Extensions;
using Lanletro.Domain.Home.Features;
using Lanletro.Domain.Home.Features.Memo;
using Lanletro.Domain.Home.Features.Menu;
using Lanletro.Domain.Home.Features.Memo.Components;
using Lanletro.Domain.Home.Features.Favorite.Components;
using Lanletro.Domain.Home.Features.Menu.Components;
using Lanletro.Domain.Home.Features.Notice.Components;
using Lanletro.Domain.Home.Services;
using Lanletro.Domain.Home.Services.Stubs;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.Settings;
using Xunit;

namespace Lanletro.Tests.Home;

/// <summary>The menu, favourites and notice widgets through the SkipLogin services (AddHomeServices).</summary>
public sealed class HomeWidgetTests
{
    /// <summary>
    /// Returns the accordion header texts in rendered order, one per menu domain.
    /// </summary>
    private static IEnumerable<string> AccordionTitles(IRenderedComponent<MenuWidget> menu)
        => menu.FindAll(".accordion-title").Select(e => e.TextContent);

    [Fact]
    public async Task Home_button_launch_lands_on_the_home_page_holding_the_four_widgets()
    {
        await using var ctx = HomeTest.Create(s =>
        {
            s.AddHomeServices();
            // The real LaunchService is used, with only the external launcher faked, so the
            // navigation result below comes from it.
            s.AddScoped<ILaunchService, LaunchService>();
            s.AddSingleton(Fake.Of<IExternalLauncher>());
        });
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // The controller is given the test's NavigationManager before the launch whose resulting
        // URI is checked below.
        ctx.Services.GetRequiredService<IContentAreaController>().Initialize(nav);

        await ctx.Services.GetRequiredService<ILaunchService>().LaunchAsync(LaunchTarget.Page("HOME"));

        Assert.Equal(nav.BaseUri + "home", nav.Uri);
        // HomePage answers both "/" and "/home".
        Assert.Equal(["/", "/home"], typeof(HomePage).GetCustomAttributes<RouteAttribute>().Select(r => r.Template));
        var home = ctx.Render<HomePage>();
        Assert.Single(home.FindComponents<FavoriteWidget>());
        Assert.Single(home.FindComponents<MenuWidget>());
        Assert.Single(home.FindComponents<MemoWidget>());
        Assert.Single(home.FindComponents<NoticeWidget>());
    }

    [Fact]
    public async Task Widgets_closed_before_their_first_load_answers_stop_listening_to_changes()
    {
        // These sources keep the first memo and menu loads pending until the components are
        // disposed.
        var weekly = new TaskCompletionSource<IReadOnlyList<MemoListLabel>>();
        var filters = new TaskCompletionSource<IReadOnlyList<MemoFilterItem>>();
        var domains = new TaskCompletionSource<IReadOnlyList<HomeMenuDomain>>();
        await using var ctx = HomeTest.Create(s => s.AddHomeServices()
            .AddSingleton(Fake.Of<IMemoService>(weekly.Task, filters.Task, Task.FromResult<IReadOnlyList<MemoCalendarItem>>([])))
            .AddSingleton(Fake.Of<IHomeMenuService>(domains.Task)));
        ctx.Render<MemoWidget>();
        ctx.Render<MemoListPage>();
        ctx.Render<MenuWidget>();
        await ctx.DisposeComponentsAsync(); // the HOME page left and the memo list closed while loading
        var settings = ctx.Services.GetRequiredService<IAppSettingsInitializer>();
        // The pending loads finish only after disposal; a widget that subscribed on completing its
        // load would do so now.
        await ctx.Renderer.Dispatcher.InvokeAsync(() => { weekly.SetResult([]); filters.SetResult([]); domains.SetResult([]); });
        // Baseline call count taken once the late loads have completed.
        var calls = ctx.Recorder<IMemoService>().Calls.Count + ctx.Recorder<IHomeMenuService>().Calls.Count;

        // A memo change and a logout followed by a login would each make a still-subscribed widget
        // reload, adding calls.
        await ctx.Renderer.Dispatcher.InvokeAsync(() =>
        {
            ctx.Services.GetRequiredService<IMemoChangeNotifier>().NotifyChanged();
            settings.SetLoggedIn(false);
            settings.SetLoggedIn(true);
        });

        // No new calls means no disposed widget reacted.
        Assert.Equal(calls, ctx.Recorder<IMemoService>().Calls.Count + ctx.Recorder<IHomeMenuService>().Calls.Count);
    }

    [Fact]
    public async Task Menu_without_contract_shows_no_contract_bound_domain_until_one_is_contracted()
    {
        await using var ctx = HomeTest.Create(s => s.AddHomeServices());

        var menu = ctx.Render<MenuWidget>();
        menu.WaitForState(() => AccordionTitles(menu).Any());
        // With no contract, only the domain not bound to a contract is listed.
        Assert.Equal(["15 システム保守"], AccordionTitles(menu));

        ((StubContractService)ctx.Services.GetRequiredService<IContractService>()).Contract("WAGES");
        // A new MenuWidget is rendered after the contract; the test then expects 5 賃金管理 listed
        // before 15 システム保守.
        var contracted = ctx.Render<MenuWidget>();
        contracted.WaitForState(() => AccordionTitles(contracted).Count() == 2);
        Assert.Equal(["5 賃金管理", "15 システム保守"], AccordionTitles(contracted));
    }

    [Fact]
    public async Task Favourites_starred_in_the_menu_show_in_the_widget_and_a_reorder_is_saved()
    {
        await using var ctx = HomeTest.Create(s => s.AddHomeServices());
        var favourites = ctx.Render<FavoriteWidget>();
        var menu = ctx.Render<MenuWidget>();
        // Waits for the menu to finish loading, when the star icons appear.
        menu.WaitForState(() => menu.FindAll(".favorite-icon").Count > 0);

        menu.Find(".favorite-icon").Click();
        menu.Find(".tile-favorite").Click();

        string[] Cards() => favourites.FindAll("[data-menu-id]").Select(e => e.GetAttribute("data-menu-id")!).ToArray();
        // The two clicks star two menus, which the widget shows as HOSHU then ESIA.
        favourites.WaitForAssertion(() => Assert.Equal(["HOSHU", "ESIA"], Cards()));
        Assert.Contains("システム保守", favourites.Markup);

        // Calls the drag-end handler directly with the reversed order.
        await favourites.InvokeAsync(() => favourites.Instance.OnSortEnd(["ESIA", "HOSHU"]));

        favourites.WaitForAssertion(() => Assert.Equal(["ESIA", "HOSHU"], Cards()));
        var store = (MemoryFavorites)ctx.Services.GetRequiredService<IFavoriteRepository>();
        // The repository receives the new order, not just the rendered cards.
        favourites.WaitForAssertion(() => Assert.Equal(["ESIA", "HOSHU"], store.Saved));
    }

    [Fact]
    public async Task Notice_opened_from_the_unread_tab_is_read_and_gone_from_it_next_time()
    {
        await using var ctx = HomeTest.Create(s => s.AddHomeServices());
        // Renders a fresh NoticeList on each call, switches to the 未読 tab and returns the titles
        // shown there.
        IEnumerable<string> Unread()
        {
            var list = ctx.Render<NoticeList>();
            list.WaitForState(() => list.FindAll(".notice-item-row").Count > 0);
            list.FindAll(".tab-button").Single(b => b.TextContent == "未読").Click();
            return list.FindAll(".notice-title").Select(t => t.TextContent).ToList();
        }
        // Four notices start unread.
        Assert.Equal(4, Unread().Count());

        // Notice 1 of the second source; notice 1 of the first source stays unread.
        var list = ctx.Render<NoticeList>();
        list.WaitForState(() => list.FindAll(".notice-item-row").Count > 0);
        list.FindAll(".notice-item-row").Single(r => r.TextContent.Contains("バージョンアップ")).Click();

        var launches = ctx.Recorder<ILaunchService>().Calls;
        // Clicking the row opens the notice through ILaunchService; exactly one launch is
        // recorded.
        list.WaitForAssertion(() => Assert.Single(launches));
        var opened = (LaunchTarget)launches[0].Args[0]!;
        // The launch target's Destination is a file path, and that file holds the notice body.
        Assert.Contains("カスタム設定を追加しました", File.ReadAllText(opened.Destination));
        Assert.Equal(["年末年始のサポート窓口について", "定期メンテナンスのお知らせ", "印刷時の不具合を解消しました"], Unread());
        // The service's unread count drops from 4 to 3 along with the tab.
        Assert.Equal(3, ctx.Services.GetRequiredService<INoticesService>().UnreadCount);
    }
}
