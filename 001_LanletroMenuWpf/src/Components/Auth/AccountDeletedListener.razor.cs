/*
 * Waits for the hub's account-deleted event, shows the blocking dialog, and then ends the session
 * in a fixed order: hub disconnect, sign-out, logged-in flag cleared, forced shutdown. Every step
 * except the shutdown is wrapped, so a failure is logged and the remaining steps still run. Only
 * the first event per instance is acted on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Components.Auth;

/// <summary>
/// 自アカウント削除通知を SignalR 経由で受け取り、ブロッキングダイアログを表示してから
/// 強制ログアウトを実行する。MainLayout に常設する。
/// </summary>
public class AccountDeletedListener : ComponentBase, IDisposable
{
    [Inject] INotificationHubClient NotificationHub { get; set; } = null!;
    [Inject] IAuthService AuthService { get; set; } = null!;
    [Inject] IAppSettingsInitializer AppSettingsInitializer { get; set; } = null!;
    [Inject] IAppLifecycleService Lifecycle { get; set; } = null!;
    [Inject] IDialogService Dialogs { get; set; } = null!;
    [Inject] ILogger<AccountDeletedListener> Logger { get; set; } = null!;

    /// <summary>
    /// Set on the first event and never cleared, so repeated notifications do not open a second
    /// dialog or repeat the logout.
    /// </summary>
    private bool _handled;

    protected override void OnInitialized()
    {
        NotificationHub.OnAccountDeleted += HandleAccountDeleted;
    }

    private void HandleAccountDeleted()
    {
        if (_handled) return;
        _handled = true;
        _ = InvokeAsync(ShowAndForceLogoutAsync);
    }

    private async Task ShowAndForceLogoutAsync()
    {
        try
        {
            // All three dismissal shortcuts are off, so the dialog closes only through its own
            // button or countdown.
            var options = new DialogOptions
            {
                CloseButton = false,
                CloseOnEscapeKey = false,
                BackdropClick = false,
                Position = DialogPosition.Center,
            };
            var dialog = await Dialogs.ShowAsync<AccountDeletedDialog>(string.Empty, options);
            // The result value is discarded; awaiting it only holds the teardown until the dialog
            // has closed.
            _ = await dialog.Result;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "AccountDeletedDialog 表示中に例外。続行して強制ログアウトします。");
        }

        Logger.LogWarning("自アカウント削除のため強制ログアウトを実行します");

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

        await Lifecycle.ForceShutdownAsync("自アカウントが削除されたためログアウト");
    }

    /// <summary>
    /// Runs one step and logs its exception instead of rethrowing it, so the next step still
    /// executes.
    /// </summary>
    private async Task SafeAsync(Func<Task> op, string label)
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
        NotificationHub.OnAccountDeleted -= HandleAccountDeleted;
    }
}
