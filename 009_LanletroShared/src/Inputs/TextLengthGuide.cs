using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;

namespace Lanletro.Shared.Inputs;

/// <summary>
/// 最大バイト注記（<see cref="TextLengthHint"/>）の算出ヘルパー（入力支援 — CS-005）。
/// 注記はバイト数＋単位（半角/全角）のみを見せる。
///
/// ヒント文言の組み立ては <see cref="UiText.ByteLenTip"/> が担い、本ヘルパーは
/// 「欄の IME モードから (上限バイト, 単位) を求める」対応表を受け持つ。
/// どの IME モードも該当しない（None 等）ときは null を返すため、呼び出し側は
/// <c>if (T is { } value)</c> のように受け、注記を出さない。
/// </summary>
public static class TextLengthGuide
{
    /// <summary>欄の <see cref="ImeMode"/> から最大バイト数の単位（半角/全角）を返す。
    /// ひらがなモードは全角、半角カタカナモードと IME オフは半角。
    /// <paramref name="kanaOnly"/>=true なら半角カタカナモードは半角・全角の両方を受ける単位になる。</summary>
    public static TextLengthCharKind? KindFor(ImeMode imeMode, bool kanaOnly = false)
        => imeMode switch
        {
            ImeMode.Hiragana => TextLengthCharKind.Zenkaku,
            ImeMode.KatakanaHalf => kanaOnly ? TextLengthCharKind.HalfAndFull : TextLengthCharKind.Hankaku,
            ImeMode.Off => TextLengthCharKind.Hankaku,
            _ => null,
        };

    /// <summary>指定の IME モードに効いている欄の最大バイト数ヒント文言。
    /// どの IME モードにも該当しない（<see cref="KindFor"/> が null）ときは null（注記を出さない）。</summary>
    public static string? ByteLenTipFor(ImeMode imeMode, int maxBytes, bool kanaOnly = false)
    {
        var kind = KindFor(imeMode, kanaOnly);
        // Example: ImeMode.Hiragana with 40 gives a full-width hint, and any mode not mapped gives
        // null so no hint is shown.
        return kind is { } k ? UiText.ByteLenTip(maxBytes, k) : null;
    }
}
