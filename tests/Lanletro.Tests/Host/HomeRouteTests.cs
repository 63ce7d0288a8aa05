using System.Collections;
using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Menu.Wpf;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Startup;
using Xunit;

namespace Lanletro.Tests.Host;

/// <summary>The main window's root component with the host's SkipLogin container: start, HOME, a legacy domain.</summary>
public class HomeRouteTests : BunitContext, IAsyncLifetime
{
    public HomeRouteTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        HostServices.AddAsHost(Services);
        // The menu view measures its category blocks in JS: one block a category of the first domain
        // opened, so that its menu is laid out in columns.
        var measurements = typeof(DomainMenuView).GetNestedType("CategoryMeasurement", BindingFlags.NonPublic)!;
        var list = typeof(List<>).MakeGenericType(measurements);
        var blocks = (IList)Activator.CreateInstance(list)!;
        foreach (var _ in Services.GetRequiredService<IDomainMenuService>().GetDomainMenuLayout("OLDJGY").DistinctBy(m => m.CategoryId))
            blocks.Add(Activator.CreateInstance(measurements, 100, 200.0));
        var setup = typeof(BunitJSInteropSetupExtensions).GetMethods()
            .Single(m => m.Name == nameof(BunitJSInteropSetupExtensions.Setup) && m.IsGenericMethodDefinition
                && m.GetParameters().Select(p => p.ParameterType).SequenceEqual([typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher)]))
            .MakeGenericMethod(list)
            .Invoke(null, [JSInterop, "menuLayoutHelper.getCategoryBlockMeasurements", (InvocationMatcher)(_ => true)])!;
        setup.GetType().GetMethod("SetResult")!.Invoke(setup, [blocks]);
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services are only asynchronously disposable.
    async Task IAsyncLifetime.DisposeAsync() => await DisposeAsync();

    [Fact]
    public async Task The_start_renders_HOME_inside_the_main_layout_and_each_legacy_domain_opens_its_own_menu()
    {
        var routes = Render<Routes>();

        // The start runs; without a valid contract (the SkipLogin session never has one) it stops
        // there, with HOME routed behind the overlay.
        var startup = Services.GetRequiredService<IStartupService>();
        await routes.WaitForStateAsync(() => startup.CurrentPhase == StartupPhase.ContractInvalid, TimeSpan.FromSeconds(10));
        routes.WaitForAssertion(() =>
        {
            Assert.NotNull(routes.Find(".home-page"));
            Assert.NotNull(routes.Find("nav.side-nav"));
            Assert.Contains("ご契約を確認できませんでした", routes.Markup);
        });

        // A sidebar domain button launches the page target: the legacy domain's menu page.
        await routes.InvokeAsync(() => Services.GetRequiredService<ILaunchService>().LaunchAsync(LaunchTarget.Page("OLDJGY")));
        routes.WaitForAssertion(() =>
        {
            Assert.EndsWith("/menu/OLDJGY", Services.GetRequiredService<NavigationManager>().Uri);
            Assert.Contains("事業所基本情報 新規登録", routes.Find(".dmv-columns").TextContent);
            Assert.Empty(routes.FindAll(".home-page"));
        });

        // The next domain, through the same route, lays out its own items.
        await routes.InvokeAsync(() => Services.GetRequiredService<ILaunchService>().LaunchAsync(LaunchTarget.Page("HOSHU")));
        routes.WaitForAssertion(() =>
        {
            Assert.Contains("データベースバックアップ", routes.Markup);
            Assert.DoesNotContain("事業所基本情報 新規登録", routes.Markup);
        });
    }
}
