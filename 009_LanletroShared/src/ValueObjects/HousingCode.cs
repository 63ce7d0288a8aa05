/*
 * Housing code value. FromRaw stores text unchanged, while FromInput passes typed input to
 * ValueObjectRules.Canonical with 0. The type's doc describes the result as trimmed and narrowed,
 * without zero-padding. Empty is the default with a null Value.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 住居コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化した表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<HousingCode>))]
public readonly record struct HousingCode : ICanonicalizableCode<HousingCode>
{
    private HousingCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// A null Value is exposed as "" through the interface.
    /// </summary>
    string ICodeValue<HousingCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static HousingCode Empty => default;

    public static HousingCode FromRaw(string? value) => new(value);

    public static HousingCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 0));

    public static implicit operator string?(HousingCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
