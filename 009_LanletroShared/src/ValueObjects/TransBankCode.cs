/*
 * Holds a transaction bank code as a nullable string, carried in JSON as a bare string; FromInput
 * uses UnpaddedNumericCode instead of ValueObjectRules.Canonical.
 */
using System.Text.Json.Serialization;
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 取引銀行コード。JSON・URL では素の文字列。入力値の正規形はトリム・半角化のうえ数値なら先頭ゼロを除いた表記。
/// </summary>
[JsonConverter(typeof(CodeValueJsonConverter<TransBankCode>))]
public readonly record struct TransBankCode : ICanonicalizableCode<TransBankCode>
{
    private TransBankCode(string? value) => Value = value;

    /// <summary>コード値。未設定なら null。</summary>
    public string? Value { get; }

    string ICodeValue<TransBankCode>.Value => Value ?? "";

    public CodeState State => ValueObjectRules.StateOf(Value);

    /// <summary>コードなし（未設定。新規登録の入口）。</summary>
    public static TransBankCode Empty => default;

    public static TransBankCode FromRaw(string? value) => new(value);

    /// <summary>
    /// Null input becomes "" first, and an empty result is stored as null, so blank input yields a
    /// code equal to Empty rather than one holding "".
    /// </summary>
    public static TransBankCode FromInput(string? input) => new((input ?? "").UnpaddedNumericCode() is { Length: > 0 } s ? s : null);

    public static implicit operator string?(TransBankCode code) => code.Value;

    public override string ToString() => Value ?? "";
}
