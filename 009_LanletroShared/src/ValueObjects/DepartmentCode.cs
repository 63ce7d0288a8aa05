/*
 * Department code value. FromRaw keeps stored text unchanged, while FromInput passes typed text to
 * ValueObjectRules.Canonical with 0. The type's doc describes the result as trimmed and narrowed,
 * with no zero-padding. State classifies the current value.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 部門コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化した表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<DepartmentCode>))]
public readonly record struct DepartmentCode : ICanonicalizableCode<DepartmentCode>
{
    private DepartmentCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// A null Value appears as "" through the interface.
    /// </summary>
    string ICodeValue<DepartmentCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static DepartmentCode Empty => default;

    public static DepartmentCode FromRaw(string? value) => new(value);

    public static DepartmentCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 0));

    public static implicit operator string?(DepartmentCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
