/*
 * Holds a bank account code as a nullable string that the attached converter reads and writes as a
 * bare JSON string. FromInput stores whatever ValueObjectRules.Canonical returns for width 2,
 * while FromRaw stores the value untouched.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 事務組合銀行（口座）コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化し、数字は 2 桁ゼロ詰めした表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<JimuUnionBankCode>))]
public readonly record struct JimuUnionBankCode : ICanonicalizableCode<JimuUnionBankCode>
{
    private JimuUnionBankCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    /// <summary>
    /// Code that sees the type only through ICodeValue gets "" here for an unset code, never null.
    /// </summary>
    string ICodeValue<JimuUnionBankCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static JimuUnionBankCode Empty => default;

    public static JimuUnionBankCode FromRaw(string? value) => new(value);

    public static JimuUnionBankCode FromInput(string? input) => new(ValueObjectRules.Canonical(input, 2));

    /// <summary>半角数字だけか（前後空白は除く。空は不可）。</summary>
    public static bool HasValidChars(string? value) => ValueObjectRules.IsDigits(value);

    public static implicit operator string?(JimuUnionBankCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
