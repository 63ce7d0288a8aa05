/*
 * Builds the application's service container for tests: the Shared registration helpers, plus
 * host-side services replaced by small fakes that record what they are asked. Navigation, Launcher
 * and Http are the same instances handed to the container, so tests read back what resolved
 * services did through them. The optional callback runs after every default registration and
 * before the provider is built, so a test can add services or override one: the container returns
 * the last registration for a type. MainWindow gives a scope whose content area controller is
 * bound to that NavigationManager.
 */
using System.Net;
using System.Reflection;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Help;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace Lanletro.Tests.Shared.Services;

/// <summary>
/// The container as the program joins it: AddSharedServices and the Shared registration helpers,
/// plus what the host (001) provides. Host-only services are small fakes here.
/// </summary>
internal sealed class SharedServicesHost
{
    /// <summary>
    /// The factory registered for NavigationManager returns this one instance, so every scope
    /// shares a single current URI.
    /// </summary>
    public TestNavigationManager Navigation { get; } = new();
    public RecordingLauncher Launcher { get; } = new();
    public Responder Http { get; } = new();
    public ServiceProvider Provider { get; }

    public SharedServicesHost(Action<IServiceCollection>? host = null)
    {
        // Help requests go to the SystemDbApi address, as the expected help URL in
        // SharedStateServicesTests shows.
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ApiEndpoints:SystemDbApi"] = "http://systemdb/",
                ["ApiEndpoints:CustomerDbApi"] = "http://customerdb/",
            })
            .Build();
        var services = new ServiceCollection();
        services.AddSharedServices();
        services.AddHelpClients(config);
        services.AddGallenoPermissionClients(config);
        // Host side: logging, MudBlazor, configuration, the domain modules and the OS launcher.
        services.AddLogging();
        services.AddMudServices();
        services.AddSingleton<IConfiguration>(config);
        // GALLENO defaults to page NSJ100. CMN has no default page, so its page URI is its base
        // route alone.
        services.AddSingleton<IDomainModule>(new TestDomain("GALLENO", "/galleno", "NSJ100"));
        services.AddSingleton<IDomainModule>(new TestDomain("CMN", "/cmn", ""));
        services.AddSingleton<IDomainRegistry, DomainRegistry>();
        services.AddSingleton<IExternalLauncher>(Launcher);
        services.AddSingleton<IArgumentResolver, PassArguments>();
        services.AddSingleton<IAuthService, SignedInUser>();
        // ILegacySystemService gets a proxy instead of an implementation.
        AddHostFakes(services, typeof(ILegacySystemService));
        services.AddScoped<NavigationManager>(_ => Navigation);
        // Every factory-made HttpClient sends through the Responder, so each request a test causes
        // needs a queued reply.
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => Http));
        host?.Invoke(services);
        Provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
    }

    /// <summary>The main window's scope, with the content area bound to its NavigationManager.</summary>
    public IServiceProvider MainWindow()
    {
        var scope = Provider.CreateScope().ServiceProvider;
        // The controller is bound to this scope's NavigationManager, which is the shared
        // Navigation instance, so page launches from this scope show up in host.Navigation.Uri.
        scope.GetRequiredService<IContentAreaController>().Initialize(scope.GetRequiredService<NavigationManager>());
        return scope;
    }

    /// <summary>Registers a do-nothing stand-in for each host-only interface.</summary>
    public static void AddHostFakes(IServiceCollection services, params Type[] interfaces)
    {
        foreach (var type in interfaces)
        {
            // DispatchProxy.Create builds a runtime type that implements the interface and
            // forwards each call to an instance of Fake. One proxy is made per interface, as a
            // singleton.
            services.AddSingleton(type, _ => DispatchProxy.Create(type, typeof(Lanletro.Tests.Home.Fake)));
        }
    }
}

/// <summary>
/// A domain module with a fixed id, base route and default page key. Its display name is the id,
/// and RegisterServices adds nothing.
/// </summary>
internal sealed record TestDomain(string DomainId, string BaseRoute, string DefaultPageKey) : IDomainModule
{
    public string DisplayName => DomainId;
    public IconKey IconKey => default;
    public void RegisterServices(IServiceCollection services, IConfiguration config) { }
}

internal sealed class TestNavigationManager : NavigationManager
{
    public TestNavigationManager() => Initialize("http://app/", "http://app/");

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        // Stores the absolute URI and raises LocationChanged at once, so listeners see the
        // navigation arrive before NavigateTo returns.
        Uri = ToAbsoluteUri(uri).ToString();
        NotifyLocationChanged(false);
    }
}

internal sealed class RecordingLauncher : IExternalLauncher
{
    public List<string> Calls { get; } = [];
    /// <summary>
    /// Each call is kept as one string, "kind argument", in call order, so tests can compare the
    /// whole list.
    /// </summary>
    public Task OpenUrlAsync(string url) { Calls.Add("url " + url); return Task.CompletedTask; }
    public Task OpenFileAsync(string filePath) { Calls.Add("file " + filePath); return Task.CompletedTask; }
    public Task OpenAppAsync(string path, string? arguments) { Calls.Add($"app {path} {arguments}"); return Task.CompletedTask; }
}

internal sealed class PassArguments : IArgumentResolver
{
    /// <summary>
    /// Returns the arguments unchanged; Register ignores every factory.
    /// </summary>
    public string? Resolve(MenuItem menuItem) => menuItem.Arguments;
    public string? Resolve(string? arguments) => arguments;
    public void Register(string menuId, Func<MenuItem, string?> factory) { }
}

internal sealed class SignedInUser : IAuthService
{
    /// <summary>
    /// A fixed signed-in user: claim oid u1, and the access token "entra-token", which the help
    /// test expects on its request.
    /// </summary>
    public Task<IReadOnlyDictionary<string, string>> GetClaimsAsync() =>
        Task.FromResult<IReadOnlyDictionary<string, string>>(new Dictionary<string, string> { ["oid"] = "u1" });
    public Task<string?> GetApiAccessTokenAsync() => Task.FromResult<string?>("entra-token");
    public Task SignOutAsync(bool selectAccount = true) => Task.CompletedTask;
}

/// <summary>Stands in for the API servers: records each request and answers from the queue.</summary>
internal sealed class Responder : HttpMessageHandler
{
    public List<HttpRequestMessage> Requests { get; } = [];
    public Queue<(HttpStatusCode Status, string Json)> Replies { get; } = new();

    /// <summary>
    /// Dequeue throws on an empty queue, so a request beyond the queued replies fails the test.
    /// Replies are served first in, first out, as UTF-8 JSON.
    /// </summary>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requests.Add(request);
        var (status, json) = Replies.Dequeue();
        return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") });
    }
}
