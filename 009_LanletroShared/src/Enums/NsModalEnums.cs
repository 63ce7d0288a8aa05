namespace Lanletro.Shared.Enums.NsModal;

/// <summary>
/// NsModal を閉じた結果。
/// </summary>
public enum NsModalResult
{
    /// <summary>OK（確定）で閉じた。</summary>
    Ok,
    /// <summary>キャンセル・×・背景クリック・Esc で閉じた。</summary>
    Canceled,
}

/// <summary>
/// NsModal のフッターボタン構成。
/// </summary>
public enum NsModalButtons
{
    /// <summary>OK とキャンセル（既定値）。</summary>
    OkCancel,
    /// <summary>OK のみ。</summary>
    OkOnly,
}

/// <summary>
/// NsModal のフッターボタンの寄せ方。
/// </summary>
public enum NsFooterJustify
{
    /// <summary>右寄せ（既定値）。</summary>
    End,
    /// <summary>中央寄せ。</summary>
    Center,
}
