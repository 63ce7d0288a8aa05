namespace Lanletro.Shared.Enums;

/// <summary>
/// メッセージボックスで押されたボタン。並びは画面上の順。
/// </summary>
public enum MessageBoxResult
{
    Cancel,
    No,
    Yes,
}

/// <summary>
/// メッセージボックスの種類（色・既定アイコン・ボタン構成）。
/// </summary>
public enum MessageBoxType
{
    /// <summary>お知らせ（既定値）。</summary>
    Information,
    Warning,
    Error,
    /// <summary>はい／いいえの確認。</summary>
    Confirm,
    /// <summary>はい／いいえ／キャンセルの確認。</summary>
    ConfirmYesNoCancel,
    /// <summary>任意ボタン（結果はボタンの番号）。</summary>
    Custom,
}

/// <summary>
/// メッセージボックスのアイコン。
/// </summary>
public enum MessageBoxIconType
{
    /// <summary>種類に応じたアイコン（既定値）。</summary>
    Default,
    Error,
    Warning,
    Help,
    /// <summary>CustomeIcon に渡したアイコン。</summary>
    Other,
}
