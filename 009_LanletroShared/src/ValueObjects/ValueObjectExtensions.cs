/*
 * Gives SEQ and code value objects shared state checks and shared input rules. The public
 * extensions read each value's State, and ValueObjectRules.StateOf maps raw values to those
 * states: a positive SEQ is persisted, a negative one provisional and zero unset; a null code is
 * unset, an empty one matches all and anything else is a concrete code. RequiredValue throws
 * unless the code is present and not blank. The internal rules trim and narrow input before
 * checking digits or length.
 */
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// SEQ・コード ValueObject に共通の状態判定と、コードの入力正規化・文字種判定。
/// </summary>
public static class ValueObjectExtensions
{
    /// <summary>SEQ が未指定（<see cref="SeqState.Unset"/>）か。</summary>
    public static bool IsUnset<T>(this T seq) where T : struct, ISeqValue<T> => seq.State == SeqState.Unset;

    /// <summary>SEQ が永続化済み（<see cref="SeqState.Persisted"/>）か。</summary>
    public static bool IsPersisted<T>(this T seq) where T : struct, ISeqValue<T> => seq.State == SeqState.Persisted;

    /// <summary>コードが未設定（<see cref="CodeState.Null"/>）か。</summary>
    public static bool IsNull<T>(this T code) where T : struct, ICodeValue<T> => code.State == CodeState.Null;

    /// <summary>
    /// 具体値（<see cref="CodeState.Present"/>）を返す。URL・クエリに埋める値が欠けていれば
    /// <see cref="ArgumentException"/>。
    /// </summary>
    public static string RequiredValue<T>(this T code, string? paramName = null) where T : struct, ICodeValue<T>
        => code.State == CodeState.Present && !string.IsNullOrWhiteSpace(code.Value)
            ? code.Value
            : throw new ArgumentException($"{typeof(T).Name} が未設定です。", paramName);
}

/// <summary>
/// ValueObject の生値と入力値の規則（状態の判定・入力正規化・文字種と桁数）。
/// </summary>
internal static class ValueObjectRules
{
    /// <summary>正の値は永続化済み、負の値は採番待ち（仮 SEQ）、0 は未指定。</summary>
    public static SeqState StateOf(int value)
        => value > 0 ? SeqState.Persisted : value < 0 ? SeqState.Provisional : SeqState.Unset;

    /// <summary>null は未設定、空文字は全件一致、それ以外は具体コード。</summary>
    public static CodeState StateOf(string? value)
        => value is null ? CodeState.Null : value.Length == 0 ? CodeState.Empty : CodeState.Present;

    /// <summary>
    /// 入力値をトリム・半角化し、数字だけなら <paramref name="width"/> 桁へゼロ詰めする（0 は詰めない）。
    /// 値が残らなければ null（未設定）。
    /// </summary>
    public static string? Canonical(string? input, int width)
    {
        // A null input becomes an empty string before padding, and an empty result becomes null
        // below. So Canonical never returns an empty string and never yields CodeState.Empty.
        var s = (input ?? "").ZeroPadNumericCode(width);
        return s.Length == 0 ? null : s;
    }

    /// <summary>トリムして半角化した入力。</summary>
    public static string Narrow(string? value) => (value ?? "").Trim().ToHalfWidth();

    /// <summary>トリム・半角化後が 1 文字以上の半角数字だけか。</summary>
    public static bool IsDigits(string? value)
    {
        // Narrow runs before the checks, so surrounding spaces are ignored and full-width digits
        // count once narrowed. An empty or all-space input fails the length test, and
        // char.IsAsciiDigit rejects any digit that stays outside 0-9.
        var s = Narrow(value);
        return s.Length > 0 && s.All(char.IsAsciiDigit);
    }

    /// <summary>トリム後の長さが <paramref name="max"/> 以内か。</summary>
    public static bool FitsLength(string? value, int max) => (value ?? "").Trim().Length <= max;

    /// <summary>トリム・半角化後がちょうど <paramref name="digits"/> 桁の数字か。</summary>
    public static bool IsDigitsOf(string? value, int digits) => IsDigits(value) && Narrow(value).Length == digits;
}
