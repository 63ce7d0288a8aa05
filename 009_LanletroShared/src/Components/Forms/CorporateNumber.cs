using Lanletro.Shared.Definitions;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 法人番号（13 桁）のバリデーション・数字正規化。
/// </summary>
public static class CorporateNumber
{
    /// <summary>
    /// A Japanese corporate number is 13 digits: one check digit followed by a 12-digit body.
    /// </summary>
    public const int Length = 13;

    public static string ErrorMessage => NsValidationMessages.InvalidInput;

    /// <summary>数字のみ抽出。</summary>
    public static string Digits(string? s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }
        // Strips separators such as hyphens or spaces, so "9-000000000000" is treated the same as
        // "9000000000000".
        return new string(s.Where(char.IsDigit).Select(c => (char)('0' + (int)char.GetNumericValue(c))).ToArray());
    }

    /// <summary>
    /// 13 桁数字でチェックディジットが一致するか。
    /// 未入力（数字無し / NULL / 空）は「無効」を返す。
    /// </summary>
    public static bool IsValid(string? value)
    {
        string digits = Digits(value);
        return digits.Length == Length && IsValidCheckDigit(digits);
    }

    /// <summary>
    /// 必須性を持たない形式検査。未入力（数字無し / NULL / 空）は null を返し、必須性は呼び出し側で判定する。
    /// 形式が不正なら <see cref="ErrorMessage"/> を返す。
    /// </summary>
    public static string? Validate(string? value)
    {
        // Empty input is not a format error; whether the field is required is decided by the
        // caller.
        if (Digits(value).Length == 0)
        {
            return null;
        }
        return IsValid(value) ? null : ErrorMessage;
    }

    /// <summary>
    /// チェックディジット検査。先頭 1 桁が検査数字 c、続く 12 桁が本体 n。
    /// 本体を右から 1〜12 桁目とし、奇数桁の数字の和 A と偶数桁の数字の和 B から
    /// c = 9 − (2B + A) mod 9 を計算し先頭と一致なら有効。
    /// </summary>
    public static bool IsValidCheckDigit(string digits13)
    {
        string d = Digits(digits13);
        if (d.Length != Length)
        {
            return false;
        }
        // The leading digit is the check digit, and the remaining 12 are hashed.
        int expected = d[0] - '0';
        return ComputeCheckDigit(d.Substring(1)) == expected;
    }

    private static int ComputeCheckDigit(string base12)
    {
        int oddSum = 0;
        int evenSum = 0;
        for (int i = 0; i < base12.Length; i++)
        {
            // Index i counts from the right, so i = 0 is the body's last digit, which is position
            // 1 (odd).
            int digit = base12[^(i + 1)] - '0';
            if ((i + 1) % 2 == 1)
            {
                oddSum += digit;
            }
            else
            {
                evenSum += digit;
            }
        }
        // The result is always in the range 1..9, so a leading 0 never passes. Example: an
        // all-zero body gives 9 - 0 % 9 = 9, so "9000000000000" is valid.
        return 9 - (evenSum * 2 + oddSum) % 9;
    }
}
