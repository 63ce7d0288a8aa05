using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Menu.Wpf;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Navigation;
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
        // The menu view measures its category blocks in JS; here there are none to measure.
        var measurements = typeof(DomainMenuView).GetNestedType("CategoryMeasurement", BindingFlags.NonPublic)!;
        var list = typeof(List<>).MakeGenericType(measurements);
        var setup = typeof(BunitJSInteropSetupExtensions).GetMethods()
            .Single(m => m.Name == nameof(BunitJSInteropSetupExtensions.Setup) && m.IsGenericMethodDefinition
                && m.GetParameters().Select(p => p.ParameterType).SequenceEqual([typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher)]))
            .MakeGenericMethod(list)
            .Invoke(null, [JSInterop, "menuLayoutHelper.getCategoryBlockMeasurements", (InvocationMatcher)(_ => true)])!;
        setup.GetType().GetMethod("SetResult")!.Invoke(setup, [Activator.CreateInstance(list)]);
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services are only asynchronously disposable.
    async Task IAsyncLifetime.DisposeAsync() => await DisposeAsync();

    [Fact]
    public async Task The_start_renders_HOME_inside_the_main_layout_and_a_legacy_domain_opens_its_menu()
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
            Assert.Contains("事業所基本情報 新規登録", routes.Markup);
            Assert.Empty(routes.FindAll(".home-page"));
        });
    }
}
