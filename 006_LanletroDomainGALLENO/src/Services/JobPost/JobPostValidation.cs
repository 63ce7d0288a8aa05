/*
 * Returns a user-facing error message, or null when valid, for the job-post code, name and
 * allowance. It also wraps those checks per import column as zero- or one-element lists. Messages
 * come from MsgText and NsValidationMessages, so the wording matches other screens.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

/// <summary>職位（役職）マスタの入力チェック（<see cref="MsgText"/> で既存メッセージと文言統一）。</summary>
public static class JobPostValidation
{
    public const int CodeMaxLength = 2;
    public const int NameMaxByteLength = 20;
    public const int AllowanceMax = 9_999_999;

    /// <summary>職位コードの値域。1〜99 を 2 桁ゼロ埋め。</summary>
    public const int CodeMinValue = 1;
    public const int CodeMaxValue = 99;

    /// <summary>入力値を値域判定用に正規化する。</summary>
    public static string CanonicalizeCode(string? code) => JobPostCode.FromInput(code).Value ?? "";

    /// <summary>値域エラーの文言（例: 「職位コードは01～99」）。</summary>
    public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("職位コード", CodeMinValue, CodeMaxValue, CodeMaxLength);

    /// <summary>
    /// enforceRange のときは正規化後の値が 1〜99 であること、それ以外は長さと文字種だけを見る。
    /// </summary>
    public static string? ValidateCode(string? code, bool enforceRange = false)
    {
        // Blank or whitespace-only input fails as required in both modes, before any length,
        // character or range check.
        if (string.IsNullOrWhiteSpace(code)) return NsValidationMessages.Required;

        if (enforceRange)
        {
            // The range check runs on the canonical form, not the raw input. A canonical value
            // with bad characters, or one that is not an integer, gets the same range message as a
            // value outside 1 to 99 such as 100.
            var canon = CanonicalizeCode(code);
            if (!JobPostCode.HasValidChars(canon)
                || !int.TryParse(canon, out var n) || n < CodeMinValue || n > CodeMaxValue)
                return CodeRangeMessage;
            return null;
        }

        // Length is checked before character kind, so an over-long value with letters reports the
        // digit limit rather than the character kind.
        if (!JobPostCode.HasValidLength(code)) return MsgText.DigitsMax("職位コード", CodeMaxLength);
        if (!JobPostCode.HasValidChars(code)) return MsgText.CharKind("職位コード", InputCharKind.HankakuDigits);
        return null;
    }

    public static string? ValidateName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return NsValidationMessages.Required;
        // Measured after trimming, so surrounding spaces do not count toward the 20-byte limit.
        if (name.Trim().ByteLen() > NameMaxByteLength)
            return MsgText.ByteLen("職位名称", NameMaxByteLength, TextLengthCharKind.HalfAndFull);
        return null;
    }

    /// <summary>
    /// The range is inclusive: 0 and 9,999,999 pass, while -1 and 10,000,000 get the range message.
    /// </summary>
    public static string? ValidateAllowance(int allowance) =>
        allowance is < 0 or > AllowanceMax ? MsgText.NumberRange("職位手当", 0, AllowanceMax) : null;

    /// <summary>取込処理向け。取込項目ごとのみ検証。</summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value) => fieldId switch
    {
        "役職コード" => Single(ValidateCode(value, enforceRange: true)),
        "役職名称" => Single(ValidateName(value)),
        // 空欄は許容。数値でなければ値域外と同じ文言。
        "役職手当" => Single(string.IsNullOrWhiteSpace(value) ? null
            : ValidateAllowance(int.TryParse(value.Trim(), out var n) ? n : AllowanceMax + 1)),
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。")
    };

    private static IReadOnlyList<string> Single(string? message) => message is null ? [] : [message];
}
