/*
 * Each test builds a StartupHost, whose provider is wired to a StubServer running in-process. It
 * seeds the server's Store and, where needed, registers this PC before calling RunStartupAsync. It
 * then checks the phases that StateChanged recorded, the settings, the two-factor prompt recorder
 * and the rows the server stored. The window and overlay tests render bUnit components with
 * host.Provider as the fallback provider. The components and the pipeline then resolve the same
 * singletons, so a button click reaches the same startup service and lifecycle fake that the test
 * inspects.
 */
using System.Text.Json.Nodes;
using Bunit;
using Lanletro.Menu.Wpf.Components.Startup;
using Lanletro.Menu.Wpf.TwoFactor.Components;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;
using Lanletro.Tests.Home;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Xunit;

namespace Lanletro.Tests.Host;

/// <summary>
/// The startup pipeline (IStartupService) through the shell's own classes. The customer's contract is
/// checked by the session server: against the API stand-in only the test's own call makes it valid (the
/// SkipLogin stand-in, which always refuses it, is HomeRouteTests' start). StartupOverlay shows where it stopped.
/// </summary>
public class StartupServiceTests
{
    [Fact]
    public async Task A_signed_in_user_with_a_valid_contract_goes_from_the_first_phase_to_ready()
    {
        await using var host = await StartupHost.WithServerAsync();
        var store = host.Server.Store;
        // Writes to the Store take its lock, as StartupHost.RegisterThisPc does.
        lock (store)
        {
            store.ContractValid = true;
            // The expected CurrentScale of 1.25 shows that the saved layout is read as a
            // percentage: 125 / 100 = 1.25.
            store.Prefs(StartupHost.UserOid)["layout"] = 125;
        }
        // Sets the user's pcKey to the name that the legacy fake returns from GetRdpUserName, so
        // the user record names this PC.
        host.RegisterThisPc();

        await host.Startup.RunStartupAsync();

        // Phases gets CurrentPhase on every StateChanged, so this checks the whole order and not
        // just the last phase.
        Assert.Equal(
            [StartupPhase.Authenticating, StartupPhase.CheckingMaintenance, StartupPhase.VerifyingTwoFactor,
             StartupPhase.FetchingData, StartupPhase.CheckingVersion, StartupPhase.Ready],
            host.Phases);
        Assert.True(host.Settings.IsLoggedIn);
        Assert.Equal(UserId.FromRaw(StartupHost.UserOid), host.Settings.UserId);
        Assert.Equal("C0001", host.Settings.CustomerId.Value);
        Assert.Equal(1.25, host.Settings.CurrentScale); // the saved layout size
        // StartupHost registers the real NotificationHubClient, so IsConnected reflects an actual
        // hub connection to the stub server.
        Assert.True(host.Provider.GetService<INotificationHubClient>()!.IsConnected);
        lock (store) Assert.Single(store.T("login-activity"));
        // With isRequired unset, VerifyingTwoFactor passes without the prompt being called.
        Assert.Empty(host.Prompt.Calls);
    }

    [Fact]
    public async Task A_refused_sign_in_ends_in_AuthFailed()
    {
        await using var host = await StartupHost.WithServerAsync();
        lock (host.Server.Store) host.Server.Store.ContractValid = true;
        // Refused makes SignIn return empty claims and a null access token.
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
            // The isRequired preference turns two-factor on for this user.
            store.Prefs(StartupHost.UserOid)["isRequired"] = true;
        }
        host.RegisterThisPc();
        // ShowAsync answers false, the user's refusal.
        host.Prompt.Answer = _ => Task.FromResult(false);

        await host.Startup.RunStartupAsync();

        var call = Assert.Single(host.Prompt.Calls);
        // The prompt gets the UserId built from the oid claim as its first argument.
        Assert.Equal(("ShowAsync", UserId.FromRaw(StartupHost.UserOid)), (call.Method, call.Args![0]));
        Assert.Equal(StartupPhase.TwoFactorFailed, host.Startup.CurrentPhase);
        // The refusal ends the start before any data is fetched.
        Assert.DoesNotContain(StartupPhase.FetchingData, host.Phases);
        Assert.False(host.Settings.IsLoggedIn);
    }

    [Fact]
    public async Task A_wrong_passcode_sent_with_Enter_shows_the_error_and_frees_the_input_in_the_two_factor_window()
    {
        await using var host = await StartupHost.WithServerAsync();
        await using var ctx = new BunitContext();
        // In Loose mode, JS calls with no planned answer return defaults instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        ctx.Services.AddScoped<ISnackbarService, SnackbarService>(); // in the renderer's scope, beside MudBlazor's snackbar
        // Services that bUnit lacks come from the host's provider, so the window talks to the stub
        // server.
        ctx.Services.AddFallbackServiceProvider(host.Provider);
        var page = ctx.Render<TwoFactorWindowPage>(p => p.Add(x => x.UserId, UserId.FromRaw(StartupHost.UserOid)));
        page.WaitForAssertion(() => Assert.False(page.Find("input").HasAttribute("disabled"))); // the first passcode is sent
        string sent;
        // After the first send the store holds exactly one otp row, and its code is read here.
        lock (host.Server.Store) sent = (string)host.Server.Store.T("otp").Single()["otp"]!;

        // Types whichever of two codes differs from the one sent, so the passcode is always wrong.
        page.Find("input").Input(sent == "000000" ? "111111" : "000000");
        page.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        page.WaitForAssertion(() => Assert.Contains("認証に失敗しました", page.Markup));
        // After the failure the input is enabled again for another try.
        Assert.False(page.Find("input").HasAttribute("disabled"));
    }

    [Fact]
    public async Task The_overlay_shows_ongoing_maintenance_with_retry_and_exit_then_a_required_update_with_exit()
    {
        await using var host = await StartupHost.WithServerAsync();
        var store = host.Server.Store;
        lock (store)
        {
            store.ContractValid = true;
            // The window runs from 2020 to 2099, so maintenance is ongoing whenever the test runs.
            store.T("maintenance").Add(new JsonObject
            {
                ["scheduleId"] = 1, ["title"] = "定期メンテナンス", ["detail"] = "サーバー機器を交換します。",
                ["startTime"] = "2020-04-01T09:00:00", ["endTime"] = "2099-04-01T18:00:00",
            });
        }
        host.RegisterThisPc();
        await using var ctx = new BunitContext();
        ctx.Services.AddMudServices();
        ctx.Services.AddFallbackServiceProvider(host.Provider);
        var overlay = ctx.Render<StartupOverlay>();
        // This resolves to the fake that HostServices registered for IAppLifecycleService, and the
        // cast exposes the calls it recorded.
        var exits = ((Fake)(object)host.Provider.GetRequiredService<IAppLifecycleService>()).Calls;
        string[] Buttons() => overlay.FindAll("button").Select(b => b.TextContent.Trim()).ToArray();

        // The overlay was rendered first, so it follows the phase changes of this run.
        await host.Startup.RunStartupAsync();
        overlay.WaitForAssertion(() =>
        {
            Assert.Contains("定期メンテナンス", overlay.Markup);
            Assert.Contains("サーバー機器を交換します。", overlay.Markup);
            Assert.Contains("2020/04/01 09:00 ～ 2099/04/01 18:00", overlay.Markup);
            Assert.Equal(["再試行", "終了"], Buttons());
        });
        // Index 1 is the exit button, per the order asserted above.
        await overlay.InvokeAsync(() => overlay.FindAll("button")[1].Click());
        Assert.Equal(("ForceShutdownAsync", "メンテナンス中"), (exits.Single().Method, exits.Single().Args[0]));

        // The maintenance is over and a newer version is out: the retry runs the whole start again.
        lock (store)
        {
            store.T("maintenance").Clear();
            // 9.1.0 is newer than the 9.0.4 that the legacy fake reports as the app's version.
            store.T("app-versions").Add(new JsonObject { ["version"] = "9.1.0" });
        }
        // Retry runs the whole start again, hence the longer wait below.
        await overlay.InvokeAsync(() => overlay.FindAll("button")[0].Click());
        overlay.WaitForAssertion(() =>
        {
            Assert.Contains("新しいバージョンへの更新が必要です。", overlay.Markup);
            Assert.Contains("最新バージョン: 9.1.0", overlay.Markup);
            Assert.Equal(["終了"], Buttons());
        }, TimeSpan.FromSeconds(10));
        await overlay.InvokeAsync(() => overlay.Find("button").Click());
        Assert.Equal(("ForceShutdownAsync", "更新が必要"), (exits.Last().Method, exits.Last().Args[0]));
        // The exit is a forced shutdown with a reason, while the pipeline stays in UpdateRequired.
        Assert.Equal(StartupPhase.UpdateRequired, host.Startup.CurrentPhase);
    }
}
