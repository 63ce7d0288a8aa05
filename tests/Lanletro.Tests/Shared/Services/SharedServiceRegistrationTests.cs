using System.Reflection;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.AddressSearch;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Services.HelloWorkOfficeSearch;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.LaborStandardsOfficeSearch;
using Lanletro.Shared.Services.PensionOfficeSearch;
using Lanletro.Shared.Services.SpreadItem;
using Lanletro.Shared.Services.TaxOfficeSearch;
using Lanletro.Shared.Startup;
using Lanletro.Shared.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Xunit;

namespace Lanletro.Tests.Shared.Services;

public class SharedServiceRegistrationTests
{
    /// <summary>What the host registers for the Shared components: the WebView's JS runtime, its own
    /// services (001), the master and import services it picks per mode, and 002's user directory.</summary>
    private static readonly Type[] HostOnly =
    [
        typeof(IJSRuntime), typeof(ISessionTokenService), typeof(ISubWindowService), typeof(IDomainMenuService), typeof(IOfficeAuthorityHubClient),
        typeof(IGallenoListProvider), typeof(ICustomerDbGallenoClient), typeof(IFavoriteRepository), typeof(IFileOpenService), typeof(IImportDndService),
        typeof(IUserDirectoryClient), typeof(IKubunLoader), typeof(IImportPresetService), typeof(ISpreadItemSettingService),
        typeof(IFinanceInstService), typeof(IAddressSearchService), typeof(ITaxOfficeSearchService),
        typeof(IPensionOfficeSearchService), typeof(ILaborStandardsOfficeSearchService), typeof(IHelloWorkOfficeSearchService),
    ];

    [Fact]
    public void AddSharedServices_resolves_every_service_a_Shared_component_injects()
    {
        var host = new SharedServicesHost(s => SharedServicesHost.AddHostFakes(s, HostOnly));
        var window = host.MainWindow();
        var injected = typeof(ServiceCollectionExtensions).Assembly.GetTypes()
            .Where(t => typeof(IComponent).IsAssignableFrom(t))
            .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(p => p.IsDefined(typeof(InjectAttribute)) && !p.PropertyType.ContainsGenericParameters)
            .Select(p => p.PropertyType)
            .Distinct()
            .ToList();

        Assert.Contains(typeof(ILaunchService), injected);
        Assert.Empty(injected.Where(t => !Resolves(window, t)).Select(t => t.Name));
    }

    private static bool Resolves(IServiceProvider services, Type type)
    {
        try { return services.GetService(type) is not null; }
        catch (InvalidOperationException) { return false; }   // registered, but a dependency is not
    }
}
