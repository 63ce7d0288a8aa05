/*
 * Declares the message dialogs the app can show: plain notices, confirmations returning bool or
 * MessageBoxResult, fully custom options, custom button sets returning an index, and closing all
 * open dialogs. DismissAll has an empty default body, so an implementation that does not define it
 * leaves open dialogs in place.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Services.MessageBox;

/// <summary>
/// メッセージボックスサービス
/// </summary>
public interface IMessageBoxService
{
    /// <summary>
    /// MessageBoxService writes the type, title, message and button texts into a passed Options
    /// object, so that object is changed after the call.
    /// </summary>
    Task Error(string message, string title = "エラー", MessageBoxOptions? Options = null);

    Task Warning( string message, string title = "警告", MessageBoxOptions? Options = null);

    Task Information(string message, string title = "確認", MessageBoxOptions? Options = null);

    Task<bool> Confirm( string message, string title = "確認", MessageBoxOptions? Options = null);

    /// <summary>
    /// This returns true only for Yes; No, cancel and dismissal all give false.
    /// </summary>
    Task<bool> ConfirmWarning( string message, string title = "警告", MessageBoxOptions? Options = null);

    Task<MessageBoxResult> ConfirmYesNo( string message, string title = "確認", MessageBoxOptions? Options = null);

    Task<MessageBoxResult> ConfirmYesNoCancel( string message, string title = "確認", MessageBoxOptions? Options = null);

    /// <summary>
    /// The options go through as given, so the caller must set the type, title, message and buttons
    /// itself.
    /// </summary>
    Task<MessageBoxResult> ShowCustom(MessageBoxOptions Options);

    /// <summary>
    /// カスタムボタンのダイアログを表示し、クリックされたボタンの index を返す。
    /// キャンセル（ESC / バックドロップ / 閉じる）は -1。
    /// </summary>
    Task<int> ShowCustomButtons(MessageBoxOptions options);

    /// <summary>
    /// 開いているシステムダイアログ（メッセージボックス等）を一括で閉じる。
    /// ログアウト強制遷移時に呼ぶ（モーダルの背後に残らないようにする）。
    /// </summary>
    void DismissAll()
    {
    }
}
