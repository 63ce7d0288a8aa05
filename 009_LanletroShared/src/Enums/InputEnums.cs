namespace Lanletro.Shared.Enums;

/// <summary>
/// 入力欄の IME モード。
/// </summary>
public enum ImeMode
{
    /// <summary>IME を制御しない（既定値）。</summary>
    NoControl,
    /// <summary>IME オフ（半角英数）。</summary>
    Off,
    /// <summary>IME オン。</summary>
    On,
    /// <summary>IME を使えなくする。</summary>
    Disabled,
    /// <summary>全角ひらがな。</summary>
    Hiragana,
    /// <summary>全角カタカナ。</summary>
    Katakana,
    /// <summary>半角カタカナ。</summary>
    KatakanaHalf,
}

/// <summary>
/// 入力長の数え方。
/// </summary>
public enum NsTextLengthMode
{
    /// <summary>文字数（既定値）。</summary>
    Char,
    /// <summary>Shift_JIS のバイト数（全角 2、半角 1）。</summary>
    Bytes,
}

/// <summary>
/// 最大バイト数の案内文に出す字種（<see cref="Messages.UiText.ByteLenTip"/>）。
/// </summary>
public enum TextLengthCharKind
{
    /// <summary>全角（「全角n文字(半角2n文字)以内」）。</summary>
    Zenkaku,
    /// <summary>半角のみ。</summary>
    Hankaku,
    /// <summary>カナ（「半角カナn文字以内」）。</summary>
    Katakana,
    /// <summary>半角・全角の混在。</summary>
    HalfAndFull,
}

/// <summary>
/// 字種エラーの文言に出す入力可能な字種（<see cref="Messages.MsgText.CharKind"/>）。
/// </summary>
public enum InputCharKind
{
    /// <summary>半角数字。</summary>
    HankakuDigits,
    /// <summary>半角英数字。</summary>
    HankakuAlnum,
    /// <summary>半角英数字・記号。</summary>
    HankakuAlnumSymbol,
}

/// <summary>
/// NsFormRow のヘルプアイコンの位置。
/// </summary>
public enum NsHelpPlacement
{
    /// <summary>ラベルの後ろ（既定値）。</summary>
    Label,
    /// <summary>入力欄の右。</summary>
    Right,
    /// <summary>入力欄の下。</summary>
    Bottom,
}
