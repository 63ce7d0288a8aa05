namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 日付入力欄の入力モード。
/// </summary>
public enum NsDateInputMode
{
    /// <summary>テキスト入力のみ。</summary>
    HandInput,
    /// <summary>カレンダー UI のみ。</summary>
    CalendarOnly,
    /// <summary>テキストとカレンダーの両方。</summary>
    Both,
}
