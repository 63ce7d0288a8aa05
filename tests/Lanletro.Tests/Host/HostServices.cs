using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Menu.Wpf.Lifecycle;
using Lanletro.Menu.Wpf.Startup;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Tests.Shared.Services;

namespace Lanletro.Tests.Host;

/// <summary>
/// The container as AppHostBuilder builds it in SkipLogin mode: the embedded appsettings with
/// Auth:SkipLogin=true, then the same registration calls. AddWpfHostServices registers WPF windows,
/// so only its WPF-free part (MudBlazor, AddSharedServices, the startup service, the logout trigger) is
/// called here and the window-, OS- and hub-bound classes it registers are do-nothing fakes. A test's own
/// settings (another mode, the API stand-in's address) go over the embedded ones.
/// </summary>
internal static class HostServices
{
    public static readonly Type[] WpfHostOnly =
    [
        typeof(ILegacySystemService), typeof(IAppLifecycleService), typeof(INotificationHubClient),
        typeof(IOfficeAuthorityHubClient), typeof(IFileOpenService), typeof(IImportDndService),
        typeof(ISubWindowService), typeof(IExternalLauncher), typeof(IMainWindowActivator),
    ];

    public static void AddAsHost(IServiceCollection services, Dictionary<string, string?>? settings = null)
    {
        var configuration = new ConfigurationManager();
        AppConfigurationLoader.Load(configuration);
        configuration.AddInMemoryCollection(settings ?? new Dictionary<string, string?> { ["Auth:SkipLogin"] = "true" });
        AppConfigurationLoader.ApplyLocalApiOverride(configuration);
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();

        // AddWpfHostServices, WPF-free part
        services.AddMudServices();
        services.AddSharedServices();
        services.AddSingleton<StartupService>();
        services.AddSingleton<IStartupService>(sp => sp.GetRequiredService<StartupService>());
        services.AddSingleton<IStartupPhaseHost>(sp => sp.GetRequiredService<StartupService>());
        services.AddSingleton<ILogoutTrigger, LogoutTrigger>();
        SharedServicesHost.AddHostFakes(services, WpfHostOnly);

        // AppHostBuilder.ConfigureServices, after AddWpfHostServices
        services.AddWpfDomainModules();
        var endpoints = HostApiEndpoints.Resolve(configuration);
        var authConfig = services.AddWpfAuthServices(configuration, endpoints);
        services.AddWpfDomainServices(configuration, endpoints, authConfig, false);
        services.AddGallenoCmnMasterServices(endpoints, authConfig, false);
        services.AddWpfAppFeatures(configuration, false);
    }
}
