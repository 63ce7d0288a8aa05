/*
 * Outside code can get a bank code only through Parse, which checks IsValid first and then stores
 * what CanonicalizeInput returns. Every parsed value therefore holds canonical text, and two
 * inputs that canonicalize alike give equal record-struct values.
 */
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 全銀協の銀行コード（数字 4 桁）。
/// </summary>
public readonly record struct ZenginBankCode
{
    public const int Digits = 4;

    private ZenginBankCode(string value) => Value = value;

    /// <summary>正本表記（4 桁）。</summary>
    public string Value { get; }

    /// <summary>トリム・半角化後が数字 4 桁か。</summary>
    public static bool IsValid(string? input) => ValueObjectRules.IsDigitsOf(input, Digits);

    /// <summary>正本表記（トリム・半角化し、数字は 4 桁ゼロ詰め）。</summary>
    public static string CanonicalizeInput(string? input) => (input ?? "").ZeroPadNumericCode(Digits);

    /// <summary>検証済みの入力から生成する。不正なら <see cref="FormatException"/>。</summary>
    public static ZenginBankCode Parse(string? input)
        => IsValid(input) ? new(CanonicalizeInput(input)) : throw new FormatException($"銀行コードは数字{Digits}桁です: '{input}'");

    /// <summary>
    /// default(ZenginBankCode) skips the private constructor and leaves Value null, which is why
    /// this falls back.
    /// </summary>
    public override string ToString() => Value ?? "";
}
