using Lanletro.ApiStub;
using Lanletro.Menu.Wpf.Startup;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.TwoFactor;
using Lanletro.Tests.DataMigration;
using Microsoft.Extensions.DependencyInjection;

namespace Lanletro.Tests.Host;

/// <summary>
/// The shell's container for the startup path in normal mode, built with AppHostBuilder's registration
/// calls (<see cref="HostServices"/>) against the API stand-in started in-process, with the hubs joined for
/// real. Only the host's outside pieces are answered here: the sign-in (MSAL), the two-factor window and the
/// legacy system (Windows registry; an RDP user names this PC, and it gives the app's version); the app shutdown (WPF) is HostServices' fake.
/// </summary>
internal sealed class StartupHost : IAsyncDisposable
{
    public const string UserOid = "11111111-1111-1111-1111-111111111111";
    public const string RdpUser = "HOST-TEST";

    public StubServer Server { get; private set; } = null!;
    public ServiceProvider Provider { get; private set; } = null!;
    public SignIn Auth { get; } = new();
    public CallRecorder<ITwoFactorPrompt> Prompt { get; private set; } = null!;
    public List<StartupPhase> Phases { get; } = [];

    public IStartupService Startup => Provider.GetRequiredService<IStartupService>();
    public IAppSettingsService Settings => Provider.GetRequiredService<IAppSettingsService>();

    /// <summary>Normal mode against the API stand-in, whose contract the test's own call makes valid.</summary>
    public static async Task<StartupHost> WithServerAsync()
    {
        var host = new StartupHost { Server = await StubServer.StartAsync() };
        host.Build(host.Server.BaseAddress.ToString());
        return host;
    }

    private void Build(string api)
    {
        var s = new ServiceCollection();
        HostServices.AddAsHost(s, new Dictionary<string, string?>
        {
            ["Auth:SkipLogin"] = "false",
            ["ApiEndpoints:SystemDbApi"] = api,
            ["ApiEndpoints:CustomerDbApi"] = api,
            ["ApiEndpoints:MailOtpApi"] = api,
        });
        s.AddSingleton<INotificationHubClient, NotificationHubClient>();
        s.AddSingleton<IOfficeAuthorityHubClient, OfficeAuthorityHubClient>();
        // The host's outside pieces.
        s.AddSingleton<IAuthService>(Auth);
        var (prompt, promptCalls) = CallRecorder<ITwoFactorPrompt>.Create();
        var (legacy, legacyCalls) = CallRecorder<ILegacySystemService>.Create();
        legacyCalls.Answer = m => m.Name switch
        {
            "get_IsAsp" => true,
            "GetRdpUserName" => RdpUser,
            "get_Version" => "9.0.4",
            _ => null,
        };
        Prompt = promptCalls;
        s.AddSingleton(prompt);
        s.AddSingleton(legacy);
        Provider = s.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
        Startup.StateChanged += () => Phases.Add(Startup.CurrentPhase);
    }

    /// <summary>The stand-in's directory user behind the sign-in, with this PC registered to it.</summary>
    public void RegisterThisPc()
    {
        lock (Server.Store)
        {
            Server.Store.T("users").Single(u => (string?)u["userId"] == UserOid)["pcKey"] = RdpUser;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Provider.DisposeAsync();
        await Server.DisposeAsync();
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
