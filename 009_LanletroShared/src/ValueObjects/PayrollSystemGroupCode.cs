/*
 * Holds a payroll system group code as a nullable string, carried in JSON as a bare string;
 * FromInput normalizes through ValueObjectRules.Canonical at width 2, and no character or length
 * check is defined on this type.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 体系グループコード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 2 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<PayrollSystemGroupCode>))]
public readonly record struct PayrollSystemGroupCode : ICanonicalizableCode<PayrollSystemGroupCode>
{
    private PayrollSystemGroupCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<PayrollSystemGroupCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static PayrollSystemGroupCode Empty => default;

    /// <summary>
    /// Stores the value exactly as given, which the JSON converter uses on every read.
    /// </summary>
    public static PayrollSystemGroupCode FromRaw(string? value) => new(value);

    public static PayrollSystemGroupCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 2));

    public static implicit operator string?(PayrollSystemGroupCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
