using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Menu.Wpf.Startup;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Tests.Shared.Services;

namespace Lanletro.Tests.Host;

/// <summary>
/// The container as AppHostBuilder builds it in SkipLogin mode: the embedded appsettings with
/// Auth:SkipLogin=true, then the same registration calls. AddWpfHostServices registers WPF windows,
/// so only its WPF-free part (AddWpfFreeHostServices) is called here and the window-, OS- and hub-bound
/// classes it registers are do-nothing fakes. A test's own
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

        services.AddWpfFreeHostServices();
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
