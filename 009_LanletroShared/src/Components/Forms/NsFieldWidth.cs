/*
 * Builds CSS width expressions for inputs from an expected character count. Each count is
 * multiplied by a per-character advance, then horizontal padding, a frame allowance and an
 * optional extra such as spin-button space are added. The result is wrapped in max() with a
 * minimum derived from the label text, so the floating label still fits. It returns null when no
 * width can be derived.
 */
using Lanletro.Shared.Inputs;

namespace Lanletro.Shared.Components.Forms;

public static class NsFieldWidth
{
    public const string HorizontalPadding = "1.75rem";
    public const string FrameAllowance = "3px";
    public const string DigitAdvance = "1ch";
    public const string AsciiAdvance = "1.05em";
    public const int MaxDerivableDigits = 20;
    public const string SpinButtonAllowance = "26px";
    public const string LabelShrinkScale = "0.75";
    public const string LabelNotchPadding = "10px";
    public const string LabelStartOffset = "14px";
    public const string FullWidthAdvance = "1em";
    public const string LabelLetterSpacing = "0.00938em";
    public const string LabelRoundingAllowance = "1px";

    public static string? For(int digits, NsInputFilter? filter, bool digitsOnly, string? label = null)
    {
        // A width is derived only when a filter exists or input is digits only, and only for
        // counts from 1 to 20.
        if (filter is null && !digitsOnly) return null;
        if (digits <= 0 || digits > MaxDerivableDigits) return null;
        return WithLabelMinimum(Css(digits, AdvanceFor(filter)), label);
    }

    public static string? ForNumber(int? integerDigits, int? decimalPlaces, decimal? minValue, decimal? maxValue, bool grouping, bool allowMinus, bool showSpinButtons, string? label = null)
    {
        if (decimalPlaces is null) return null;

        var integerDigitsDerived = IntegerDigitsOf(integerDigits, minValue, maxValue);
        if (integerDigitsDerived is null) return null;

        // Counts integer digits, the decimal point plus decimals, group separators and a sign.
        // Example: 7 integer digits, 2 decimals, grouping, min 0 and no minus gives 7 + 3 + 6/3 +
        // 0 = 12.
        int digitCount = integerDigitsDerived.Value
            + (decimalPlaces > 0 ? 1 + decimalPlaces.Value : 0)
            + (grouping ? (integerDigitsDerived.Value - 1) / 3 : 0)
            + (allowMinus || minValue < 0 ? 1 : 0);
        if (digitCount <= 0 || digitCount > MaxDerivableDigits) return null;
        return WithLabelMinimum(Css(digitCount, DigitAdvance, showSpinButtons ? SpinButtonAllowance : null), label);
    }

    public static int? IntegerDigitsOf(int? integerDigits, decimal? minValue, decimal? maxValue)
    {
        // A positive explicit count wins. Otherwise the count comes from max, widened by min's
        // digits: max 999 and min -1000 give 4. Without a max the result is null.
        if (integerDigits > 0) return integerDigits;
        if (maxValue is not { } max) return null;
        int intDigits = DigitsOf(max);
        if (minValue is { } min) intDigits = Math.Max(intDigits, DigitsOf(min));
        return intDigits;
    }

    /// <summary>
    /// Uses the absolute integer part, so -12.9 gives 2 and 0.5 gives 1.
    /// </summary>
    private static int DigitsOf(decimal value) => Math.Abs(decimal.Truncate(value))
        .ToString("F0", System.Globalization.CultureInfo.InvariantCulture).Length;

    /// <summary>フィルタがないか、許可範囲が 0-9 または 0-9- のときは数字の歩幅、それ以外は ASCII 歩幅にする。</summary>
    public static string AdvanceFor(NsInputFilter? filter)
        => filter is null || filter.Allow is "0-9" or "0-9-" ? DigitAdvance : AsciiAdvance;

    /// <summary>
    /// Example: Css(4, "1ch") gives "calc(4 * 1ch + 1.75rem + 3px)".
    /// </summary>
    public static string Css(int digits, string advance, string? extra = null)
        => $"calc({digits} * {advance} + {HorizontalPadding} + {FrameAllowance}{(extra is null ? ")" : $" + {extra})")}";

    /// <summary>
    /// Any non-ASCII character counts as full width, except the halfwidth katakana range
    /// U+FF61–U+FF9F.
    /// </summary>
    public static bool IsFullWidth(char c) => c > 0x7F && (c < 0xFF61 || c > 0xFF9F);

    public static string? LabelMinimum(string? label)
    {
        if (string.IsNullOrEmpty(label)) return null;
        // Example: "Age" has 3 half-width characters, giving calc(0.75 * (3 * 1.05em + 3 *
        // 0.00938em + 10px) + 14px + 1px).
        int fullWidthCount = label.Count(IsFullWidth);
        int halfWidthCount = label.Length - fullWidthCount;
        var lengthTokens = new List<string>();
        if (fullWidthCount > 0) lengthTokens.Add($"{fullWidthCount} * {FullWidthAdvance}");
        if (halfWidthCount > 0) lengthTokens.Add($"{halfWidthCount} * {AsciiAdvance}");
        if (lengthTokens.Count == 0) return null;
        lengthTokens.Add($"{label.Length} * {LabelLetterSpacing}");
        return $"calc({LabelShrinkScale} * ({string.Join(" + ", lengthTokens)} + {LabelNotchPadding}) + {LabelStartOffset} + {LabelRoundingAllowance})";
    }

    public static string WithLabelMinimum(string width, string? label)
    {
        string? minimum = LabelMinimum(label);
        // With no label, the width is returned unchanged.
        return minimum is null ? width : $"max({width}, {minimum})";
    }
}
