/*
 * Holds a Kikin organization code as a nullable string, carried in JSON as a bare string;
 * FromInput normalizes through ValueObjectRules.Canonical at width 2, and FromRaw keeps the value
 * as given.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 基金団体コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 2 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<KikinOrgCode>))]
public readonly record struct KikinOrgCode : ICanonicalizableCode<KikinOrgCode>
{
    private KikinOrgCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// Lets generic code, such as the JSON converter, read "" instead of null for an unset code.
    /// </summary>
    string ICodeValue<KikinOrgCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static KikinOrgCode Empty => default;

    public static KikinOrgCode FromRaw(string? value) => new(value);

    public static KikinOrgCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 2));

    public static implicit operator string?(KikinOrgCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
