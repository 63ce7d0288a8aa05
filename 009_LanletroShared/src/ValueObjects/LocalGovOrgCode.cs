/*
 * Holds a municipality code as a nullable string, carried in JSON as a bare string; FromInput
 * normalizes through ValueObjectRules.Canonical at width 5.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 市区町村コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 5 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<LocalGovOrgCode>))]
public readonly record struct LocalGovOrgCode : ICanonicalizableCode<LocalGovOrgCode>
{
    private LocalGovOrgCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<LocalGovOrgCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static LocalGovOrgCode Empty => default;

    public static LocalGovOrgCode FromRaw(string? value) => new(value);

    /// <summary>
    /// HasValidLength demands exactly 5 characters after trimming and does no half-width
    /// conversion: null gives length 0 and fails, " 01234 " gives 5 and passes, "1234" fails.
    /// FromInput calls no check.
    /// </summary>
    public static LocalGovOrgCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 5));

    /// <summary>半角数字だけか（前後空白は除く。空は不可）。</summary>
    public static bool HasValidChars(string? value) => ValueObjectRules.IsDigits(value);

    /// <summary>5 桁ちょうどか（前後空白は除く）。</summary>
    public static bool HasValidLength(string? value) => (value ?? "").Trim().Length == 5;

    public static implicit operator string?(LocalGovOrgCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
