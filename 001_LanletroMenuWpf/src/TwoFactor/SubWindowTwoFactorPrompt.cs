/*
 * Shows the two-factor prompt by asking the coordinator for a dialog and awaiting its result. If
 * the window is closed before the dialog completes, the attempt counts as a failure. The close
 * handler is attached only for one request. The finally block detaches it and resets the
 * coordinator, whether the request succeeded, failed or threw.
 */
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.TwoFactor;

/// <summary>
/// WPF の 2FA プロンプト。コーディネーター経由でダイアログを要求し、結果を待つ。
/// 完了前にウィンドウが閉じられた場合は認証失敗として扱う。
/// </summary>
public class SubWindowTwoFactorPrompt : ITwoFactorPrompt
{
    private readonly TwoFactorCoordinator _coordinator;
    private readonly TwoFactorWindowService _twoFactorWindow;

    public SubWindowTwoFactorPrompt(TwoFactorCoordinator coordinator, TwoFactorWindowService twoFactorWindow)
    {
        _coordinator = coordinator;
        _twoFactorWindow = twoFactorWindow;
    }

    public async Task<bool> ShowAsync(
        UserId userId,
        bool allowCancel = false)
    {
        // Completing with false resolves the awaited task, so ShowAsync returns false instead of
        // waiting forever.
        void HandleWindowClosedBeforeComplete() => _coordinator.Complete(false);

        _twoFactorWindow.WindowClosedBeforeComplete += HandleWindowClosedBeforeComplete;
        try
        {
            return await _coordinator.RequestDialogAsync(userId);
        }
        finally
        {
            _twoFactorWindow.WindowClosedBeforeComplete -= HandleWindowClosedBeforeComplete;
            // Clears the user id and the pending task, so IsPending is false after each request.
            _coordinator.Reset();
        }
    }
}
