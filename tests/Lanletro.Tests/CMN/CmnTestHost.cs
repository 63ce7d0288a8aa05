using Bunit;
using Xunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Lanletro.ApiStub;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.Home;
using Lanletro.Tests.Shared.Services;

namespace Lanletro.Tests.CMN;

/// <summary>
/// A bUnit context with the CMN pages' services as the host registers them under Auth:SkipLogin
/// (Shared services, MudBlazor, the in-memory masters), or in normal mode against the API stand-in, and the dialog
/// provider rendered. The WPF host's window and file services are replaced by <see cref="HostWindows"/>, its menu and
/// launcher by do-nothing fakes.
/// </summary>
internal sealed class CmnTestHost : IAsyncDisposable
{
    public BunitContext Ctx { get; } = new();
    public HostWindows Windows { get; } = new();
    public IRenderedComponent<MudDialogProvider> Dialogs { get; }
    public IRenderedComponent<MudSnackbarProvider> Snackbars { get; }

    public CmnTestHost(StubServer? api = null)
    {
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Saves go through message boxes and reloads; give a loaded CI machine time to render them.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var s = Ctx.Services;
        s.AddLogging();
        s.AddMudServices();
        s.AddSharedServices();
        // 001 Hosting as AppHostBuilder calls it: the domain modules and the SkipLogin branch of the master services
        s.AddWpfDomainModules();
        if (api is null) s.AddGallenoCmnMasterServices(new HostApiEndpoints("", "", ""), new AuthConfig { SkipLogin = true }, false);
        else AddApiServices(s, api);
        s.AddSingleton<ISubWindowService>(Windows);
        s.AddSingleton<IFileOpenService>(Windows);
        SharedServicesHost.AddHostFakes(s, typeof(IDomainMenuService), typeof(IExternalLauncher), typeof(IArgumentResolver), typeof(ILegacySystemService), typeof(IImportDndService));
        // Signed in as the stand-in's seeded admin: the Api clients send the user with each write.
        if (api is not null) Get<IAppSettingsInitializer>().SetUserInfo(CustomerId.FromRaw(api.Store.CustomerId), UserId.FromRaw(api.Store.DefaultUserId), "管理者 太郎");
        Ctx.Render<MudPopoverProvider>();
        Dialogs = Ctx.Render<MudDialogProvider>();
        Snackbars = Ctx.Render<MudSnackbarProvider>();
    }

    /// <summary>
    /// The Api branch of the master services against the stand-in, with the host's bearer handlers (AddWpfAuthServices)
    /// over a signed-in session: its sign-in is MSAL's, answered here.
    /// </summary>
    internal static void AddApiServices(IServiceCollection s, StubServer api)
    {
        var url = api.BaseAddress.ToString();
        s.AddGallenoCmnMasterServices(new HostApiEndpoints(url, url, url), new AuthConfig(), false);
        s.AddTransient<BearerAuthHandler>().AddTransient<CustomerDbBearerAuthHandler>();
        s.AddSingleton(Fake.Of<IAuthService>(Task.FromResult<string?>("entra-token")));
        s.AddSingleton(Fake.Of<ISessionTokenService>(Task.FromResult("session-token")));
    }

    public T Get<T>() where T : notnull => Ctx.Services.GetRequiredService<T>();

    /// <summary>Renders a page in a sub-window of its own id.</summary>
    public IRenderedComponent<TPage> Open<TPage>(string code = "") where TPage : Microsoft.AspNetCore.Components.IComponent
        => Ctx.Render<TPage>(p => p.AddCascadingValue(Windows.NewWindowId()).TryAdd("Code", code));

    /// <summary>Clicks the button of the open message box or modal whose text is <paramref name="text"/>.</summary>
    public void Answer(string text)
    {
        Dialogs.WaitForAssertion(() => Assert.Contains(Dialogs.FindAll("button"), b => b.TextContent.Trim() == text));
        Dialogs.FindAll("button").First(b => b.TextContent.Trim() == text).Click();
    }

    public ValueTask DisposeAsync() => Ctx.DisposeAsync();
}

/// <summary>The WPF host's sub-window and file-open services, recorded instead of shown.</summary>
internal sealed class HostWindows : ISubWindowService, IFileOpenService
{
    public List<(Type Page, Dictionary<string, object?>? Parameters)> Opened { get; } = new();
    public List<Guid> Closed { get; } = new();
    public FileOpenResult? NextFile { get; set; }
    private Guid _last;

    public Guid NewWindowId() => _last = Guid.NewGuid();

    public SubWindowOpenOutcome OpenWindow(Type pageType, Type? layoutType = null, Dictionary<string, object?>? parameters = null, string? title = null, double? sizeRatio = null, string? singleInstanceKey = null, double? width = null, double? height = null, bool ownerless = false, Guid? ownerWindowId = null, double? clientWidth = null, double? clientHeight = null)
    {
        Opened.Add((pageType, parameters));
        return SubWindowOpenOutcome.Opened;
    }

    public void CloseWindow(Guid windowId) => Closed.Add(windowId);
    public void CloseCurrentWindow() => Closed.Add(_last);
    public void CloseWindowsWhere(Func<Type?, bool> pageTypeMatches) { }
    public void UpdateWindowTitle(Guid windowId, string title) { }
    public void UpdateSingleInstanceKey(Guid windowId, string? newKey) { }
    public void RefreshWindowParameters(string singleInstanceKey, Dictionary<string, object?>? parameters) { }
    public void CloseWindowByKey(string singleInstanceKey) { }
    public bool IsShuttingDown => false;
    public void BeginShutdown() { }
    public void RegisterCloseHandler(Guid windowId, ISubWindowCloseHandler handler) { }
    public void UnregisterCloseHandler(Guid windowId) { }
    public void RegisterChildWindow(Guid parentId, Guid childId) { }

    public Task<FileOpenResult?> OpenAsync() => Task.FromResult(NextFile);
}
