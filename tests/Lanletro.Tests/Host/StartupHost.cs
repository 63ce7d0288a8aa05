using Lanletro.ApiStub;
using Lanletro.Domain.AdminUser.Extensions;
using Lanletro.Domain.Home.Extensions;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Menu.Wpf.LayoutSize;
using Lanletro.Menu.Wpf.Startup;
using Lanletro.Menu.Wpf.TwoFactor;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.DataMigration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace Lanletro.Tests.Host;

/// <summary>
/// The shell's container for the startup path, joined as the host joins it: AddSharedServices, the Home
/// services of the mode (SkipLogin stand-ins, or the Api services against the API stand-in started
/// in-process), the AdminUser services and 001's own startup, session, two-factor, layout-size and hub
/// classes. Only the host's outside pieces are answered here: the sign-in (MSAL), the two-factor window,
/// the app shutdown (WPF) and the legacy system (Windows registry; an RDP user names this PC).
/// </summary>
internal sealed class StartupHost : IAsyncDisposable
{
    public const string UserOid = "11111111-1111-1111-1111-111111111111";
    public const string RdpUser = "HOST-TEST";

    public StubServer? Server { get; private set; }
    public ServiceProvider Provider { get; private set; } = null!;
    public SignIn Auth { get; } = new();
    public CallRecorder<ITwoFactorPrompt> Prompt { get; private set; } = null!;
    public CallRecorder<IAppLifecycleService> Lifecycle { get; private set; } = null!;
    public List<StartupPhase> Phases { get; } = [];

    public IStartupService Startup => Provider.GetRequiredService<IStartupService>();
    public IAppSettingsService Settings => Provider.GetRequiredService<IAppSettingsService>();

    /// <summary>SkipLogin mode: no server, the Home stand-ins answer.</summary>
    public static StartupHost SkipLogin()
    {
        var host = new StartupHost();
        host.Build("http://127.0.0.1:9/", skipLogin: true);
        return host;
    }

    /// <summary>Normal mode against the API stand-in, whose contract the test's own call makes valid.</summary>
    public static async Task<StartupHost> WithServerAsync()
    {
        var host = new StartupHost { Server = await StubServer.StartAsync() };
        host.Build(host.Server.BaseAddress.ToString(), skipLogin: false);
        return host;
    }

    private void Build(string api, bool skipLogin)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiEndpoints:SystemDbApi"] = api,
            ["ApiEndpoints:CustomerDbApi"] = api,
            ["ApiEndpoints:MailOtpApi"] = api,
        }).Build();
        var s = new ServiceCollection();
        s.AddSingleton<IConfiguration>(config);
        s.AddLogging();
        s.AddMudServices();
        s.AddSharedServices();
        if (skipLogin) s.AddHomeServices(); else s.AddHomeApiServices(api, api);
        s.AddAdminUserDomainServices(config, false);
        s.AddSingleton(new AuthConfig { SkipLogin = skipLogin });
        s.AddSingleton<StartupService>();
        s.AddSingleton<IStartupService>(sp => sp.GetRequiredService<StartupService>());
        s.AddSingleton<IStartupPhaseHost>(sp => sp.GetRequiredService<StartupService>());
        s.AddSingleton<ITwoFactorVerificationState, TwoFactorVerificationState>();
        s.AddHttpClient<ITwoFactorClient, TwoFactorApiClient>(c => c.BaseAddress = new Uri(api))
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
        s.AddHttpClient<LayoutSizeApiClient>(c => c.BaseAddress = new Uri(api))
            .AddHttpMessageHandler<CustomerDbBearerAuthHandler>();
        s.AddScoped<ILayoutSizeService, LayoutSizeService>();
        s.AddSingleton<INotificationHubClient, NotificationHubClient>();
        s.AddSingleton<IOfficeAuthorityHubClient, OfficeAuthorityHubClient>();
        // The host's outside pieces.
        s.AddSingleton<IAuthService>(Auth);
        var (prompt, promptCalls) = CallRecorder<ITwoFactorPrompt>.Create();
        var (lifecycle, lifecycleCalls) = CallRecorder<IAppLifecycleService>.Create();
        var (legacy, legacyCalls) = CallRecorder<ILegacySystemService>.Create();
        legacyCalls.Answer = m => m.Name switch
        {
            "get_IsAsp" => true,
            "GetRdpUserName" => RdpUser,
            _ => null,
        };
        (Prompt, Lifecycle) = (promptCalls, lifecycleCalls);
        s.AddSingleton(prompt);
        s.AddSingleton(lifecycle);
        s.AddSingleton(legacy);
        Provider = s.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
        Startup.StateChanged += () => Phases.Add(Startup.CurrentPhase);
    }

    /// <summary>The stand-in's directory user behind the sign-in, with this PC registered to it.</summary>
    public void RegisterThisPc()
    {
        lock (Server!.Store)
        {
            Server.Store.T("users").Single(u => (string?)u["userId"] == UserOid)["pcKey"] = RdpUser;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Provider.DisposeAsync();
        if (Server is not null) await Server.DisposeAsync();
    }

    /// <summary>The sign-in (MSAL in the shell): a signed-in Entra user, or a refused sign-in.</summary>
    internal sealed class SignIn : IAuthService
    {
        public bool Refused { get; set; }
        public Task<IReadOnlyDictionary<string, string>> GetClaimsAsync() => Task.FromResult<IReadOnlyDictionary<string, string>>(
            Refused ? new Dictionary<string, string>() : new Dictionary<string, string> { ["oid"] = UserOid, ["name"] = "C0001_管理者 太郎" });
        public Task<string?> GetApiAccessTokenAsync() => Task.FromResult(Refused ? null : "entra-token");
        public Task SignOutAsync(bool selectAccount = true) => Task.CompletedTask;
    }
}
