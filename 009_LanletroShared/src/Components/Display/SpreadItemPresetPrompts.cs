/*
 * Shows the confirmation dialogs for leaving unsaved edits, discarding a new preset and deleting a
 * preset, and maps the button pressed to a value the caller acts on. When no message box service
 * is supplied, no dialog appears: leaving returns Proceed and discarding returns null.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// スプレッド設定ダイアログのプリセット関連 MessageBox（未保存離脱・新規作成／削除の確認）。
/// ダイアログ側は結果に応じた挙動のみ行う。
/// </summary>
internal static class SpreadItemPresetPrompts
{
    /// <summary>
    /// 未保存がある状態で行う操作（別プリセット選択・新規作成）の離脱確認。
    /// 呼び出し側は戻り値に応じ、<c>Save</c> なら保存してから操作を続行、
    /// <c>Discard</c> なら保存せず破棄して続行、<c>Cancel</c> なら操作を中止する。
    /// </summary>
    public static async Task<LeaveEditDecision> ConfirmLeaveDirtyAsync(
        bool isDirty,
        IMessageBoxService? messageBox)
    {
        // Nothing to lose, or no way to ask, so the caller goes ahead without a dialog. This is
        // the only path that yields Proceed.
        if (!isDirty || messageBox is null)
        {
            return LeaveEditDecision.Proceed;
        }

        MessageBoxResult result = await ShowUnsavedChangesPromptAsync(messageBox);
        // Only Yes maps to Save and only No maps to Discard. Any other result, including Cancel,
        // maps to Cancel and aborts the operation.
        return result switch
        {
            MessageBoxResult.Yes => LeaveEditDecision.Save,
            MessageBoxResult.No => LeaveEditDecision.Discard,
            _ => LeaveEditDecision.Cancel
        };
    }

    /// <summary>
    /// 未保存の確認メッセージ（閉じる・プリセット選択・新規作成の離脱時）。
    /// 「<c>Type=Warning</c> / <c>Title=確認</c> / DefaultFocus=Yes ／テキストは <c>MsgMarkup.FromText</c>」とする。
    /// ボタン文言は Yes／No／Cancel を「保存」「保存しない」「キャンセル」に読み替える。
    /// </summary>
    public static Task<MessageBoxResult> ShowUnsavedChangesPromptAsync(IMessageBoxService messageBox)
    {
        return messageBox.ShowCustom(new MessageBoxOptions
        {
            Type = MessageBoxType.Warning,
            Title = "確認",
            Message = MsgMarkup.FromText("編集中の内容が保存されていません。保存しますか？"),
            YesButtonText = "保存",
            NoButtonText = "保存しない",
            CancelButtonText = "キャンセル",
            DefaultFocusButton = MessageBoxResult.Yes
        });
    }

    /// <summary>
    /// 新規作成かつ未保存の編集がある状態で新たに新規作成した場合の確認。
    /// 戻り値：<c>true</c>＝破棄して続行、<c>false</c>＝現在の編集を継続、<c>null</c>＝確認不可（IMessageBox 未注入）。
    /// </summary>
    public static async Task<bool?> ConfirmDiscardNewPresetAsync(IMessageBoxService? messageBox)
    {
        if (messageBox is null)
        {
            return null;
        }

        // No No button text is set, and focus starts on Cancel, so pressing Enter does not discard
        // by default.
        MessageBoxResult result = await messageBox.ShowCustom(new MessageBoxOptions
        {
            Type = MessageBoxType.Warning,
            Title = "確認",
            Message = MsgMarkup.FromText("未保存の内容があります。破棄して続けますか？"),
            YesButtonText = "はい",
            CancelButtonText = "キャンセル",
            DefaultFocusButton = MessageBoxResult.Cancel
        });
        // Any result other than Yes gives false, meaning the current edit continues.
        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// 削除確認メッセージ本文。編集中で未保存の場合は「編集中の内容が保存されていません。削除しますか？」を先頭に、
    /// 末尾に「名称：（名称）」を別行で付ける。
    /// 編集中でない場合は従来文（subject + 「を削除します。よろしいですか？」）のまま。
    /// </summary>
    public static string BuildDeleteConfirmMessage(string presetName, bool isDirty)
    {
        // The clean path goes through AsSubject, which trims the name, adds a trailing space and
        // substitutes the placeholder for a blank name.
        if (!isDirty)
        {
            return SpreadItemPresetName.AsSubject(presetName) + "を削除します。よろしいですか？";
        }

        // The dirty path inserts presetName unchanged, so a blank name shows an empty value after
        // the label.
        return $"編集中の内容が保存されていません。削除しますか？\n名称：{presetName}";
    }

    /// <summary>
    /// Proceed means no prompt was shown; the other three values correspond to the buttons of the
    /// unsaved-changes prompt.
    /// </summary>
    public enum LeaveEditDecision
    {
        Proceed,
        Save,
        Discard,
        Cancel
    }
}
