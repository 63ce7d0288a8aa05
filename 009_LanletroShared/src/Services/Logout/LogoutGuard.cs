/*
 * Decides whether logout may go ahead. With nothing dirty in the registry it proceeds at once with
 * no dialog; otherwise it asks for confirmation through a warning dialog and proceeds only when
 * the user answers yes.
 */
using Lanletro.Shared.Dirty;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Shared.Services.Logout;

/// <summary>
/// ログアウト前チェック実装。ダーティトラッカーを確認し、
/// dirty なら MessageBoxService.ConfirmWarning で破棄の確認を表示する。
/// </summary>
public sealed class LogoutGuard : ILogoutGuard
{
    private IDirtyTrackerRegistry registry;
    private IMessageBoxService msgBox;

    public LogoutGuard(IDirtyTrackerRegistry registry, IMessageBoxService msgBox)
    {
        this.registry = registry;
        this.msgBox = msgBox;
    }

    public async Task<(bool Proceed, bool ShowedConfirm)> ConfirmIfDirtyAsync()
    {
        if (!registry.HasAnyDirty())
        {
            // ダーティがないので確認なし、すぐ戻る
            return (Proceed: true, ShowedConfirm: false);
        }

        var ok = await msgBox.ConfirmWarning(
            "未保存の変更がありますが、続行すると破棄されます。\nよろしいですか?",
            title: "確認");

        // ShowedConfirm tells the caller a dialog appeared. Proceed is false when the user chooses
        // No or dismisses the dialog, because MessageBoxService.ConfirmWarning returns true only
        // for Yes.
        return (Proceed: ok, ShowedConfirm: true);
    }
}
