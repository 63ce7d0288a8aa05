using Bunit;
using MudBlazor;
using MudBlazor.Services;
using Xunit;

namespace Lanletro.Tests.Shared.Components;

/// <summary>bUnit context with MudBlazor's services and popover host, JS calls answered loosely.</summary>
public abstract class MudTestContext : BunitContext, IAsyncLifetime
{
    protected MudTestContext()
    {
        Services.AddMudServices();
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Pages load and save through several awaited steps; the build machine is shared.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    /// <summary>Where popovers (menus, tooltips) are drawn.</summary>
    protected IRenderedComponent<MudPopoverProvider> Popovers { get; private set; } = default!;

    // After the derived constructors, which may still add services.
    Task IAsyncLifetime.InitializeAsync()
    {
        Popovers = Render<MudPopoverProvider>();
        return Task.CompletedTask;
    }

    // MudBlazor's services are only asynchronously disposable.
    async Task IAsyncLifetime.DisposeAsync() => await DisposeAsync();
}
