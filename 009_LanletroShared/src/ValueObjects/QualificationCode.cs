/*
 * Holds a qualification code as a nullable string, carried in JSON as a bare string; FromInput
 * normalizes through ValueObjectRules.Canonical at width 3, and callers check raw input with
 * HasValidChars and HasValidLength, which FromInput does not call.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 資格コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 3 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<QualificationCode>))]
public readonly record struct QualificationCode : ICanonicalizableCode<QualificationCode>
{
    private QualificationCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<QualificationCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static QualificationCode Empty => default;

    /// <summary>
    /// Keeps the value exactly, so "7" from FromRaw and the width-3 result of FromInput for "7" are
    /// different values under record equality whenever Canonical pads.
    /// </summary>
    public static QualificationCode FromRaw(string? value) => new(value);

    public static QualificationCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 3));

    /// <summary>半角数字だけか（前後空白は除く。空は不可）。</summary>
    public static bool HasValidChars(string? value) => ValueObjectRules.IsDigits(value);

    /// <summary>3 桁以内か（前後空白は除く）。</summary>
    public static bool HasValidLength(string? value) => ValueObjectRules.FitsLength(value, 3);

    public static implicit operator string?(QualificationCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
