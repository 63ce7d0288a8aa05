using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.Host;

/// <summary>
/// The startup pipeline (IStartupService) through the shell's own classes. The customer's contract is
/// checked by the session server: against the API stand-in only the test's own call makes it valid (the
/// SkipLogin stand-in, which always refuses it, is HomeRouteTests' start).
/// </summary>
public class StartupServiceTests
{
    [Fact]
    public async Task A_signed_in_user_with_a_valid_contract_goes_from_the_first_phase_to_ready()
    {
        await using var host = await StartupHost.WithServerAsync();
        var store = host.Server.Store;
        lock (store)
        {
            store.ContractValid = true;
            store.Prefs(StartupHost.UserOid)["layout"] = 125;
        }
        host.RegisterThisPc();

        await host.Startup.RunStartupAsync();

        Assert.Equal(
            [StartupPhase.Authenticating, StartupPhase.CheckingMaintenance, StartupPhase.VerifyingTwoFactor,
             StartupPhase.FetchingData, StartupPhase.CheckingVersion, StartupPhase.Ready],
            host.Phases);
        Assert.True(host.Settings.IsLoggedIn);
        Assert.Equal(UserId.FromRaw(StartupHost.UserOid), host.Settings.UserId);
        Assert.Equal("C0001", host.Settings.CustomerId.Value);
        Assert.Equal(1.25, host.Settings.CurrentScale); // the saved layout size
        Assert.True(host.Provider.GetService<INotificationHubClient>()!.IsConnected);
        lock (store) Assert.Single(store.T("login-activity"));
        Assert.Empty(host.Prompt.Calls);
    }

    [Fact]
    public async Task A_refused_sign_in_ends_in_AuthFailed()
    {
        await using var host = await StartupHost.WithServerAsync();
        lock (host.Server.Store) host.Server.Store.ContractValid = true;
        host.Auth.Refused = true;

        await host.Startup.RunStartupAsync();

        Assert.Equal(StartupPhase.AuthFailed, host.Startup.CurrentPhase);
        Assert.NotNull(host.Startup.ErrorMessage);
        Assert.False(host.Settings.IsLoggedIn);
    }

    [Fact]
    public async Task Two_factor_required_and_not_verified_asks_the_prompt_and_a_refusal_stops_there()
    {
        await using var host = await StartupHost.WithServerAsync();
        var store = host.Server.Store;
        lock (store)
        {
            store.ContractValid = true;
            store.Prefs(StartupHost.UserOid)["isRequired"] = true;
        }
        host.RegisterThisPc();
        host.Prompt.Answer = _ => Task.FromResult(false);

        await host.Startup.RunStartupAsync();

        var call = Assert.Single(host.Prompt.Calls);
        Assert.Equal(("ShowAsync", UserId.FromRaw(StartupHost.UserOid)), (call.Method, call.Args![0]));
        Assert.Equal(StartupPhase.TwoFactorFailed, host.Startup.CurrentPhase);
        Assert.DoesNotContain(StartupPhase.FetchingData, host.Phases);
        Assert.False(host.Settings.IsLoggedIn);
    }
}
