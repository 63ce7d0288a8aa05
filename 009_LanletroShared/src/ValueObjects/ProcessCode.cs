/*
 * Holds a process code as a nullable string, carried in JSON as a bare string; FromInput
 * normalizes through ValueObjectRules.Canonical at width 6.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 処理コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 6 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<ProcessCode>))]
public readonly record struct ProcessCode : ICanonicalizableCode<ProcessCode>
{
    private ProcessCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<ProcessCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static ProcessCode Empty => default;

    public static ProcessCode FromRaw(string? value) => new(value);

    /// <summary>
    /// FromInput validates nothing; IsValid is the separate check, passing blank input such as " "
    /// and narrowed digit strings of up to 6 characters, so "1234567" fails on length.
    /// </summary>
    public static ProcessCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 6));

    /// <summary>空欄、または半角化後 6 桁以内の数字か。</summary>
    public static bool IsValid(string? value)
        => string.IsNullOrWhiteSpace(value) || (ValueObjectRules.IsDigits(value) && ValueObjectRules.Narrow(value).Length <= 6);

    public static implicit operator string?(ProcessCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
