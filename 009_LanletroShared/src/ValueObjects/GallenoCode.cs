/*
 * Holds a six-digit numeric code as its text form, handles JSON through CodeValueJsonConverter and
 * gets presence from ValueObjectRules.StateOf. FromRaw keeps any string unchecked, while the int
 * constructor and TryCreate store canonical invariant digits.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 交易所代码（事業所コード、0～999999）。JSON では素の文字列、並びは数値順。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<GallenoCode>))]
public readonly record struct GallenoCode : ICodeValue<GallenoCode>, IComparable<GallenoCode>, IComparable
{
    public const int MinValue = 0;
    public const int MaxValue = 999999;

    /// <summary>
    /// Stores the string as given; both FromRaw and the int constructor end up here.
    /// </summary>
    private GallenoCode(string? value) => Value = value;

    /// <summary>
    /// Out-of-range input silently becomes 0.
    /// </summary>
    public GallenoCode(int value) : this((value >= MinValue && value <= MaxValue ? value : 0).ToString(CultureInfo.InvariantCulture))
    {
    }

    /// <summary>コード値（数値表記）。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// The interface view turns an unset value into an empty string.
    /// </summary>
    string ICodeValue<GallenoCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>選択なし。</summary>
    public static GallenoCode Empty => default;

    public static GallenoCode FromRaw(string? value) => new(value);

    /// <summary>
    /// トリム・半角化した入力を 0～999999 の整数として読めたときだけ生成する（"0042" は "42"）。
    /// </summary>
    public static bool TryCreate(string? input, out GallenoCode code)
    {
        // NumberStyles.None rejects signs, inner spaces and decimals, so "-1" fails while a padded
        // or full-width "0042" is read as 42.
        var ok = int.TryParse((input ?? "").Trim().ToHalfWidth(), NumberStyles.None, CultureInfo.InvariantCulture, out var n)
                 && n is >= MinValue and <= MaxValue;
        // Going through the int constructor drops leading zeros, so the stored value becomes "42".
        code = ok ? new GallenoCode(n) : Empty;
        return ok;
    }

    /// <summary>数値として読めればその値、読めなければ null。</summary>
    public int? ToNumber() => int.TryParse(Value, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : null;

    public bool IsEmpty() => State != CodeState.Present;

    public bool HasValue() => State == CodeState.Present;

    /// <summary>未設定・空が先、次に数値順、数値でないものは文字列順で最後。</summary>
    public int CompareTo(GallenoCode other)
    {
        // A code with a value sorts after one without.
        if (HasValue() != other.HasValue()) return HasValue() ? 1 : -1;
        var (a, b) = (ToNumber(), other.ToNumber());
        if (a.HasValue && b.HasValue) return a.Value.CompareTo(b.Value);
        // Of two present codes, the numeric one comes first, so "7" precedes a raw "A1".
        if (a.HasValue != b.HasValue) return a.HasValue ? -1 : 1;
        return string.CompareOrdinal(Value, other.Value);
    }

    /// <summary>
    /// Null or any other type makes this instance sort after it.
    /// </summary>
    int IComparable.CompareTo(object? obj) => obj is GallenoCode other ? CompareTo(other) : 1;

    /// <summary>
    /// 返回字符串表示形式
    /// </summary>
    public override string ToString()
    {
        // No zero padding, so 42 prints "42".
        return Value ?? "";
    }
}
