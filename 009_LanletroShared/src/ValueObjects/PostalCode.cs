/*
 * Checks and strips postal codes given as free text; IsValid treats blank or whitespace-only input
 * as valid only when not required, and otherwise matches the narrowed text against the
 * complete-format pattern.
 */
using System.Text.RegularExpressions;
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 郵便番号（数字 7 桁、または XXX-XXXX）。
/// </summary>
public static partial class PostalCode
{
    /// <summary>半角化して数字だけを残す（null は空文字）。"123-4567" は "1234567"。</summary>
    public static string DigitsOnly(string? value)
        => string.Concat((value ?? "").ToHalfWidth().Where(char.IsAsciiDigit));

    /// <summary>トリム・半角化後が "1234567" か "123-4567" の形か。</summary>
    public static bool IsCompleteFormat(string? value) => CompleteFormat().IsMatch(ValueObjectRules.Narrow(value));

    /// <summary>空欄は <paramref name="required"/> でなければ有効。入力があれば完成形だけが有効。</summary>
    public static bool IsValid(string? value, bool required)
        => string.IsNullOrWhiteSpace(value) ? !required : IsCompleteFormat(value);

    /// <summary>
    /// Accepts exactly seven digits, or three digits, a hyphen and four digits; "1234567" and
    /// "123-4567" pass, "12-34567" fails.
    /// </summary>
    [GeneratedRegex(@"^(\d{7}|\d{3}-\d{4})$", RegexOptions.CultureInvariant)]
    private static partial Regex CompleteFormat();
}
