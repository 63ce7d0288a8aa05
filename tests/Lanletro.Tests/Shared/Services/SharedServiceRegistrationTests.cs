/*
 * Checks that the host's own registrations can build every service type that a component in the
 * Shared assembly injects, in both Auth:SkipLogin modes. Reflection collects the property types of
 * [Inject] properties on each IComponent type in the assembly that holds ILaunchService. Each type
 * is then resolved from a scope of a provider built with scope validation.
 */
using System.Reflection;
using Lanletro.Shared.Navigation;
using Lanletro.Tests.Host;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace Lanletro.Tests.Shared.Services;

public class SharedServiceRegistrationTests
{
    [Theory]
    [InlineData("true")]
    [InlineData("false")]
    public async Task AddSharedServices_and_the_host_resolve_every_service_a_Shared_component_injects(string skipLogin)
    {
        // The host's own registrations (AddSharedServices among them) in either mode; the WebView
        // gives every component its JS runtime and NavigationManager.
        var services = new ServiceCollection();
        // The SkipLogin value goes in as a configuration key, so both sign-in modes are checked.
        HostServices.AddAsHost(services, new() { ["Auth:SkipLogin"] = skipLogin });
        services.AddScoped<NavigationManager, TestNavigationManager>();
        services.AddScoped(_ => Lanletro.Tests.Home.Fake.Of<IJSRuntime>());
        // With ValidateScopes, a scoped service resolved from the root, or captured by a
        // singleton, throws; so resolution goes through a scope.
        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
        await using var scope = provider.CreateAsyncScope();
        var injected = typeof(ILaunchService).Assembly.GetTypes()
            .Where(t => typeof(IComponent).IsAssignableFrom(t))
            .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(p => p.IsDefined(typeof(InjectAttribute)) && !p.PropertyType.ContainsGenericParameters)
            .Select(p => p.PropertyType)
            .Distinct()
            .ToList();

        // Guards the check below, which would pass on an empty list if the reflection found
        // nothing.
        Assert.Contains(typeof(ILaunchService), injected);
        // Failures are reported by type name, so the assertion lists every service that cannot be
        // built.
        Assert.Empty(injected.Where(t => !Resolves(scope.ServiceProvider, t)).Select(t => t.Name));
    }

    /// <summary>
    /// A null result means nothing is registered for the type. The container's
    /// InvalidOperationException also counts as a failure.
    /// </summary>
    private static bool Resolves(IServiceProvider services, Type type)
    {
        try { return services.GetService(type) is not null; }
        catch (InvalidOperationException) { return false; }   // registered, but a dependency is not
    }
}
