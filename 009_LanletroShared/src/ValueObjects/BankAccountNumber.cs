/*
 * Validates and normalizes bank account numbers. After trimming and narrowing, input must be
 * digits only and at most seven long. Parse stores the seven-digit zero-padded form, e.g. "123"
 * becomes "0000123".
 */
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 口座番号（数字 7 桁以内、正本表記は 7 桁ゼロ詰め）。
/// </summary>
public readonly record struct BankAccountNumber
{
    public const int MaxDigits = 7;

    private BankAccountNumber(string value) => Value = value;

    /// <summary>正本表記（7 桁）。</summary>
    public string Value { get; }

    /// <summary>トリム・半角化後が数字だけか（空は不可）。</summary>
    public static bool HasValidChars(string? input) => ValueObjectRules.IsDigits(input);

    /// <summary>トリム・半角化後が 7 桁以内か。</summary>
    public static bool HasValidLength(string? input) => ValueObjectRules.Narrow(input).Length <= MaxDigits;

    /// <summary>
    /// Both checks normalize the input themselves; blank input fails HasValidChars.
    /// </summary>
    public static bool IsValid(string? input) => HasValidChars(input) && HasValidLength(input);

    /// <summary>正本表記（トリム・半角化し、数字は 7 桁ゼロ詰め）。</summary>
    public static string CanonicalizeInput(string? input) => (input ?? "").ZeroPadNumericCode(MaxDigits);

    /// <summary>検証済みの入力から生成する。不正なら <see cref="FormatException"/>。</summary>
    public static BankAccountNumber Parse(string? input)
        => IsValid(input) ? new(CanonicalizeInput(input)) : throw new FormatException($"口座番号は数字{MaxDigits}桁以内です: '{input}'");

    /// <summary>
    /// A default instance has a null Value, so this returns "".
    /// </summary>
    public override string ToString() => Value ?? "";
}
