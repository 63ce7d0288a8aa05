/*
 * Holds a Kenpo union code as a nullable string, carried in JSON as a bare string. Only
 * normalization is offered: FromInput passes the input to ValueObjectRules.Canonical at width 2,
 * and no character or length check is defined on this type.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 健保組合コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 2 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<KenpoUnionCode>))]
public readonly record struct KenpoUnionCode : ICanonicalizableCode<KenpoUnionCode>
{
    private KenpoUnionCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<KenpoUnionCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static KenpoUnionCode Empty => default;

    public static KenpoUnionCode FromRaw(string? value) => new(value);

    public static KenpoUnionCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 2));

    public static implicit operator string?(KenpoUnionCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
