/*
 * Tests the header's jobs under bUnit in the host's SkipLogin container. The constructor applies
 * the host registrations and then replaces the office list, the app lifecycle and the auth
 * service. The last two are CallRecorder proxies whose calls the tests read. RenderWithDialogs
 * renders the popover and dialog providers so that dialogs opened by services can appear. The
 * office-select and logout tests start an action that waits on a dialog, click in that dialog,
 * then await the result; the last test drives SubWindowRegistry directly.
 */
using Bunit;
using Lanletro.Menu.Wpf.Components.MainHeader;
using Lanletro.Menu.Wpf.Lifecycle;
using Lanletro.Menu.Wpf.OfficeSelect;
using Lanletro.Menu.Wpf.SubWindows;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Context;
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.DataMigration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace Lanletro.Tests.Host;

/// <summary>
/// The header's jobs through the shell's own services and components (bUnit, no WPF) in the host's SkipLogin
/// container: the legacy office select and logout. The host's outside pieces are answered: the office list
/// read from the legacy Access database, the sign-in and the app shutdown.
/// </summary>
public sealed class HostJobsTests : IAsyncDisposable
{
    private readonly BunitContext _ctx = new();
    private readonly CallRecorder<IAppLifecycleService> _lifecycle;
    private readonly CallRecorder<IAuthService> _auth;

    public HostJobsTests()
    {
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var s = _ctx.Services;
        // Host registrations first; the ones added below come later and are the ones resolved.
        HostServices.AddAsHost(s);
        s.AddSingleton<IGallenoListProvider>(new LegacyOffices());
        (var lifecycle, _lifecycle) = CallRecorder<IAppLifecycleService>.Create();
        (var auth, _auth) = CallRecorder<IAuthService>.Create();
        s.AddSingleton(lifecycle);
        s.AddSingleton(auth);
    }

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    private IRenderedComponent<Bunit.Rendering.ContainerFragment> RenderWithDialogs(Action<Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder>? content = null)
        => _ctx.Render(b =>
        {
            // The providers take sequence numbers 0 and 1, so extra content starts at 2.
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<MudDialogProvider>(1);
            b.CloseComponent();
            content?.Invoke(b);
        });

    [Fact]
    public async Task The_legacy_office_select_changes_the_current_office()
    {
        var cut = RenderWithDialogs();
        var officeSelect = _ctx.Services.GetRequiredService<IOfficeSelectService>();

        // Not awaited yet: the select only finishes once a row is chosen in the dialog it opens.
        var selecting = cut.InvokeAsync(() => officeSelect.SelectAsync(LegacyOfficeSelectSource.Header));
        cut.WaitForAssertion(() => Assert.Contains("二番商事", cut.Markup));
        await cut.InvokeAsync(() => cut.FindAll("tbody tr").Single(r => r.TextContent.Contains("二番商事"))
            .Click(new Microsoft.AspNetCore.Components.Web.MouseEventArgs { Detail = 2 }));
        // The timeout turns a dialog that never closes into a failure instead of a hang.
        var selected = await selecting.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal("二番商事", selected?.Name);
        // The chosen office becomes the current one with its code, 2.
        Assert.Equal(GallenoCode.FromRaw("2"), _ctx.Services.GetRequiredService<ICurrentGallenoService>().CurrentGalleno.Code);
    }

    [Fact]
    public async Task Logout_with_unsaved_changes_asks_first_and_a_no_keeps_the_window_open()
    {
        // Signing in and registering a tracker that always reports changes gives logout something
        // to warn about.
        var settings = _ctx.Services.GetRequiredService<IAppSettingsInitializer>();
        settings.SetUserInfo(CustomerId.FromRaw("C0001"), UserId.FromRaw("u1"), "C0001_利用者");
        settings.SetLoggedIn(true);
        _ctx.Services.GetRequiredService<IDirtyTrackerRegistry>().Register(new Unsaved(), Guid.NewGuid());
        var cut = RenderWithDialogs(b =>
        {
            b.OpenComponent<UserLoginInfo>(2);
            b.CloseComponent();
        });
        var trigger = _ctx.Services.GetRequiredService<ILogoutTrigger>();

        // The window's × asks the logout handler the header registered.
        var closing = cut.InvokeAsync(trigger.TriggerAsync);
        cut.WaitForAssertion(() => Assert.Contains("未保存の変更", cut.Markup));
        await cut.InvokeAsync(() => cut.FindAll("button").Last(b => b.TextContent.Trim() == "いいえ").Click());
        var mayClose = await closing.WaitAsync(TimeSpan.FromSeconds(10));

        // After No, closing is refused, SignOutAsync is never called, the lifecycle service gets
        // no call at all and the user stays signed in.
        Assert.False(mayClose);
        Assert.Empty(_auth.Calls.Where(c => c.Method == "SignOutAsync"));
        Assert.Empty(_lifecycle.Calls);
        Assert.True(_ctx.Services.GetRequiredService<IAppSettingsService>().IsLoggedIn);
    }

    [Fact]
    public async Task Sub_window_registry_keeps_one_window_per_key_and_asks_close_handlers_until_shutdown()
    {
        var windows = new SubWindowRegistry<string>();
        var (parent, child) = (Guid.NewGuid(), Guid.NewGuid());
        // The parent is registered under a key and the child without one.
        windows.Add(parent, "parent", typeof(string), "key");
        windows.Add(child, "child", typeof(int), null);
        windows.AddChild(parent, child);
        var handler = new Refuses();
        windows.SetHandler(parent, handler);

        Assert.Equal((parent, "parent"), windows.FindByKey("key"));
        // Looking up windows by type returns the child's id.
        Assert.Equal([child], windows.Where(t => t == typeof(int)));
        Assert.Same(handler, windows.HandlerToAsk(parent));
        // Only one close confirmation per window runs at a time.
        Assert.True(windows.TryStartConfirm(parent));
        Assert.False(windows.TryStartConfirm(parent)); // a second × while asking does not ask again
        // Ending the confirmation with the handler's refusal lets the next close ask again.
        windows.EndConfirm(parent, await handler.CanCloseAsync());
        Assert.Same(handler, windows.HandlerToAsk(parent)); // refused: the next close asks again

        // During shutdown no handler is asked.
        windows.IsShuttingDown = true;
        Assert.Null(windows.HandlerToAsk(parent));
        // Removing the parent returns its handler and children and frees its key.
        var (closedHandler, children) = windows.Remove(parent);
        Assert.Same(handler, closedHandler);
        Assert.Equal([child], children);
        Assert.Null(windows.FindByKey("key"));
    }

    /// <summary>
    /// Two offices, codes 1 and 2, for the select dialog to list.
    /// </summary>
    private sealed class LegacyOffices : IGallenoListProvider
    {
        public Task<IReadOnlyList<GallenoDto>> GetGallenoListAsync() => Task.FromResult<IReadOnlyList<GallenoDto>>(
        [
            new(Code: GallenoCode.FromRaw("1"), Name: "一番工業", Kana: "イチバンコウギョウ"),
            new(Code: GallenoCode.FromRaw("2"), Name: "二番商事", Kana: "ニバンショウジ"),
        ]);
    }

    /// <summary>
    /// Always reports unsaved changes.
    /// </summary>
    private sealed class Unsaved : IDirtyAware
    {
        public bool HasUnsavedChanges => true;
    }

    /// <summary>
    /// Always refuses to close.
    /// </summary>
    private sealed class Refuses : ISubWindowCloseHandler
    {
        public Task<bool> CanCloseAsync() => Task.FromResult(false);
    }
}
