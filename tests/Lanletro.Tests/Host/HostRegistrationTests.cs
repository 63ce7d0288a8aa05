/*
 * Checks that the SkipLogin host container can build every service injected by the routable pages
 * and the shell components. It adds the host registrations plus the NavigationManager and
 * IJSRuntime the renderer would otherwise give. It then collects component types by reflection and
 * resolves each injected type from one scope, reporting all failures at once.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Menu.Wpf;
using Lanletro.Shared.Navigation;
using Xunit;

namespace Lanletro.Tests.Host;

public class HostRegistrationTests
{
    /// <summary>Services a component gets with [Inject], its base classes included.</summary>
    private static IEnumerable<Type> Injected(Type component)
    {
        // Walks from the component up to ComponentBase. DeclaredOnly reads each class's own
        // properties once, so private [Inject] members of base classes are found as well.
        for (var t = component; t is not null && t != typeof(ComponentBase); t = t.BaseType)
        {
            foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (p.IsDefined(typeof(InjectAttribute))) yield return p.PropertyType;
            }
        }
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        // When some types fail to load, the ones that did are still returned; the failed entries
        // are null and dropped.
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { return ex.Types.OfType<Type>(); }
    }

    [Fact]
    public async Task Every_service_injected_by_a_routable_page_or_the_main_layout_resolves_in_SkipLogin_mode()
    {
        var services = new ServiceCollection();
        HostServices.AddAsHost(services);
        // The router and the component host give these two to every component.
        services.AddScoped<NavigationManager, Shared.Services.TestNavigationManager>();
        services.AddScoped(_ => Lanletro.Tests.Home.Fake.Of<Microsoft.JSInterop.IJSRuntime>());
        // With ValidateScopes, resolving a scoped service from the root or into a singleton
        // throws, so a lifetime mistake shows up as a failure.
        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
        await using var scope = provider.CreateAsyncScope();

        // Pages come from the domain assemblies the registry lists plus the app assembly.
        var pages = Routes.AdditionalAssemblies(provider.GetRequiredService<IDomainRegistry>()).Append(Routes.AppAssembly)
            .SelectMany(a => a.GetTypes())
            .Where(t => typeof(IComponent).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(RouteAttribute)));
        // MainLayout and the header, sidebar, overlay, dialogs and listeners it holds (the shell's
        // window classes can't load here, so only the types that do are looked at).
        var shell = LoadableTypes(typeof(Routes).Assembly)
            .Where(t => typeof(IComponent).IsAssignableFrom(t) && !t.IsAbstract
                && t.Namespace?.StartsWith("Lanletro.Menu.Wpf.Components") == true);
        var components = pages.Concat(shell).ToList();
        Assert.Contains(components, t => t.Name == "HomePage");
        Assert.Contains(components, t => t.Name == "MainLayout");

        var failures = new List<string>();
        // Each component and service pair is tried once. A failure is recorded rather than thrown,
        // so one run lists them all.
        foreach (var (component, service) in components.SelectMany(c => Injected(c).Select(s => (c, s))).Distinct())
        {
            try { scope.ServiceProvider.GetRequiredService(service); }
            catch (Exception ex) { failures.Add($"{component.Name}: {service.Name}: {ex.Message}"); }
        }
        Assert.Empty(failures);
    }
}
