/*
 * Reacts to a hub PC-unlinked event by running the re-registration flow, one run at a time. A
 * Registered outcome resets the guard so a later unlink is handled again. Any other outcome
 * disconnects the hub, signs out, clears the logged-in flag and forces shutdown, and every step
 * except the shutdown is isolated. If the flow call or that shutdown throws, the catch path signs
 * out and calls ForceShutdownAsync itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Auth.PcRegistration;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Components.Auth;

/// <summary>
/// PC 紐付け解除通知を SignalR 経由で受け取り、<see cref="IPcRegistrationFlow"/> で
/// 再登録を促す。
/// 成功時は継続、それ以外は強制ログアウト。
/// <see cref="AccountDeletedListener"/> と同型の責務分離（通知受信とダイアログ表示を分ける）。
/// </summary>
public class PcUnlinkedListener : ComponentBase, IDisposable
{
    [Inject] INotificationHubClient NotificationHub { get; set; } = null!;
    [Inject] IPcRegistrationFlow PcRegistrationFlow { get; set; } = null!;
    [Inject] IAuthService AuthService { get; set; } = null!;
    [Inject] IAppSettingsInitializer AppSettingsInitializer { get; set; } = null!;
    [Inject] IAppLifecycleService Lifecycle { get; set; } = null!;
    [Inject] ILogger<PcUnlinkedListener> Logger { get; set; } = null!;

    /// <summary>
    /// Holds 0 when idle and 1 while a run is active; CompareExchange moves it from 0 to 1, so a
    /// concurrent event finds 1 and returns.
    /// </summary>
    int _handling;

    protected override void OnInitialized()
    {
        NotificationHub.OnPcUnlinked += HandlePcUnlinked;
    }

    void HandlePcUnlinked(PcUnlinkedEvent evt)
    {
        // 同時多重受信の再入防止
        if (Interlocked.CompareExchange(ref _handling, 1, 0) != 0) return;
        _ = InvokeAsync(RunFlowAsync);
    }

    async Task RunFlowAsync()
    {
        try
        {
            var outcome = await PcRegistrationFlow.HandlePcUnlinkedAsync();
            if (outcome == PcRegistrationOutcome.Registered)
            {
                Logger.LogInformation("PC 紐付け再登録成功。利用継続します。");
                // Only this path resets the guard; after a logout outcome or a failure it stays 1,
                // so further unlink events are ignored.
                Interlocked.Exchange(ref _handling, 0);
                return;
            }
            Logger.LogWarning("PC 紐付け解除に対するユーザ判断: 強制ログアウトを実行します Outcome={Outcome}", outcome);
            await SafeAsync(() => NotificationHub.DisconnectAsync(), "NotificationHub.Disconnect");
            await SafeAsync(() => AuthService.SignOutAsync(), "AuthService.SignOut");
            try
            {
                AppSettingsInitializer.SetLoggedIn(false);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "AppSettingsInitializer.SetLoggedIn(false) で例外");
            }
            await Lifecycle.ForceShutdownAsync("PC 紐付け解除のためログアウト");
        }
        catch (Exception ex)
        {
            // フロー自体が想定外の例外で落ちた場合も安全側に倒す（ログアウトへ）
            Logger.LogError(ex, "PcUnlinkedListener: フロー実行で例外。安全側でログアウトします。");
            // Calls SignOutAsync directly and skips the hub disconnect and logged-in flag steps of
            // the normal logout path.
            try
            {
                await AuthService.SignOutAsync();
            }
            catch
            {
                // 後始末のみのため握りつぶす（原例外は上でログ済み）
            }
            await Lifecycle.ForceShutdownAsync("PC 紐付け解除フロー失敗のためログアウト");
        }
    }

    async Task SafeAsync(Func<Task> op, string label)
    {
        try
        {
            await op();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "{Label} で例外。続行します。", label);
        }
    }

    public void Dispose()
    {
        NotificationHub.OnPcUnlinked -= HandlePcUnlinked;
    }
}
