/*
 * Holds a job post code as a nullable string, carried in JSON as a bare string, with FromInput
 * normalizing user input through ValueObjectRules.Canonical at width 2.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 役職（職位）コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 2 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<JobPostCode>))]
public readonly record struct JobPostCode : ICanonicalizableCode<JobPostCode>
{
    private JobPostCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<JobPostCode>.Value => Value ?? "";

    /// <summary>
    /// Computed from Value on every read, so it cannot go stale; default(JobPostCode) has a null
    /// Value.
    /// </summary>
    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static JobPostCode Empty => default;

    public static JobPostCode FromRaw(string? value) => new(value);

    public static JobPostCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 2));

    /// <summary>半角数字だけか（前後空白は除く。空は不可）。</summary>
    public static bool HasValidChars(string? value) => ValueObjectRules.IsDigits(value);

    /// <summary>2 桁以内か（前後空白は除く）。</summary>
    public static bool HasValidLength(string? value) => ValueObjectRules.FitsLength(value, 2);

    /// <summary>
    /// Gives null, not "", for an unset code; ToString gives "" instead.
    /// </summary>
    public static implicit operator string?(JobPostCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
