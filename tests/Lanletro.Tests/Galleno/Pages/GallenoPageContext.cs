using Bunit;
using Lanletro.ApiStub;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Menu.Wpf.OfficeSelect;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Tests.CMN;
using Lanletro.Tests.Shared.Components;
using Lanletro.Tests.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace Lanletro.Tests.Galleno.Pages;

/// <summary>
/// The GALLENO pages in SkipLogin mode: AddSharedServices and the host's registrations (<see cref="AddHostServices"/>),
/// or in normal mode against the API stand-in when one is given. The host's own windows, hubs and sign-in are
/// do-nothing stand-ins.
/// </summary>
public abstract class GallenoPageContext : MudTestContext
{
    private readonly StubServer? _api;

    protected GallenoPageContext(StubServer? api = null)
    {
        _api = api;
        var endpoint = api?.BaseAddress.ToString() ?? "http://localhost/";
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiEndpoints:SystemDbApi"] = endpoint,
            ["ApiEndpoints:CustomerDbApi"] = endpoint,
            ["SignalR:Enabled"] = "false",
        }).Build();
        Services.AddSingleton<IConfiguration>(config);
        Services.AddLogging();
        Services.AddSharedServices();
        Services.AddGallenoPermissionClients(config);
        // As the host's feature and domain registrations: the permission dialog's user directory and office clients.
        Services.AddAdminUserDomainServices(config, false);
        Services.AddNextGenOfficeSelect(config);

        if (api is null) AddHostServices(Services);
        else Services.AddWpfDomainModules();

        SharedServicesHost.AddHostFakes(Services, typeof(ISubWindowService), typeof(INotificationHubClient),
            typeof(IOfficeAuthorityHubClient), typeof(ISessionTokenService), typeof(IAuthService), typeof(IAdminStatusProvider),
            typeof(IMainWindowActivator), typeof(IArgumentResolver), typeof(IDomainMenuService),
            typeof(IFileOpenService), typeof(IImportDndService), typeof(IExternalLauncher), typeof(ILegacySystemService));
        if (api is not null) CmnTestHost.AddApiServices(Services, api);
    }

    protected override async ValueTask DisposeAsyncCore()
    {
        await base.DisposeAsyncCore();
        if (_api is not null) await _api.DisposeAsync();
    }

    /// <summary>
    /// The GALLENO services as the host registers them with Auth:SkipLogin: 001's AddWpfDomainModules (the domain
    /// modules, the master change notifier, the copy hub client and coordinator) and AddGallenoCmnMasterServices.
    /// </summary>
    internal static IServiceCollection AddHostServices(IServiceCollection services) => services.AddWpfDomainModules()
        .AddGallenoCmnMasterServices(new HostApiEndpoints("", "", ""), new AuthConfig { SkipLogin = true }, isE2EMode: false);

    protected IOfficeService Offices => Services.GetRequiredService<IOfficeService>();

    /// <summary>Where dialogs and message boxes are drawn.</summary>
    protected IRenderedComponent<MudDialogProvider> Dialogs { get; private set; } = default!;

    /// <summary>Renders the component beside a dialog provider, as the window host does.</summary>
    protected IRenderedComponent<TComponent> RenderInWindow<TComponent>(Action<ComponentParameterCollectionBuilder<TComponent>>? parameters = null)
        where TComponent : IComponent
    {
        Dialogs ??= Render<MudDialogProvider>();
        return Render(parameters ?? (_ => { }));
    }

    /// <summary>The first button of the rendered markup whose text is exactly <paramref name="text"/>.</summary>
    protected static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.WaitForElements("button").First(b => b.TextContent.Trim() == text);

    protected async Task<IRenderedComponent<GallenoOfficeCrossDomainWindow>> RenderDetailAsync(string code)
    {
        var office = (await Offices.GetListAsync()).Single(o => o.事業所コード == code);
        var cut = RenderInWindow<GallenoOfficeCrossDomainWindow>(p => p.Add(x => x.Office, office));
        cut.WaitForAssertion(() => Assert.Contains("data-ns-field=\"Name\"", cut.Markup));
        return cut;
    }
}
