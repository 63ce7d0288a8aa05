/*
 * Checks qualification master input and returns the message for the first rule broken, or null
 * when the value passes. Codes are checked in two modes. The default checks the raw text for
 * length and allowed characters. Range mode canonicalizes the code and requires a number from 1 to
 * 999. Import validation maps each field id to one of these checks and wraps the result as an
 * empty or one-item list.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Qualification;

/// <summary>資格マスタの入力チェック（<see cref="MsgText"/> で既存メッセージと文言統一）。</summary>
public static class QualificationValidation {
    public const int CodeMaxLength = 3;
    public const int NameMaxByteLength = 30;
    public const int AllowanceMax = 9_999_999;

    /// <summary>資格コードの値域。1〜999 を 3 桁ゼロ埋め。</summary>
    public const int CodeMinValue = 1;
    public const int CodeMaxValue = 999;

    /// <summary>入力値を値域判定用に正規化する。</summary>
    public static string CanonicalizeCode(string? code) => QualificationCode.FromInput(code).Value ?? "";

    /// <summary>値域エラーの文言（例: 「資格コードは1～999」）。</summary>
    public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("資格コード", CodeMinValue, CodeMaxValue, CodeMaxLength);

    public static string? ValidateCode(string? code, bool enforceRange = false) {
        if (string.IsNullOrWhiteSpace(code)) {
            return NsValidationMessages.Required;
        }

        // Range mode skips the raw length check. The canonical form must have allowed characters
        // and parse as an int within CodeMinValue..CodeMaxValue, so a canonical value of 0 or
        // above 999 fails.
        if (enforceRange) {
            var canon = CanonicalizeCode(code);
            if (!QualificationCode.HasValidChars(canon)) {
                return CodeRangeMessage;
            }

            if (!int.TryParse(canon, out var n) || n < CodeMinValue || n > CodeMaxValue) {
                return CodeRangeMessage;
            }

            return null;
        }

        if (!QualificationCode.HasValidLength(code)) {
            return MsgText.DigitsMax("資格コード", CodeMaxLength);
        }

        if (!QualificationCode.HasValidChars(code)) {
            return MsgText.CharKind("資格コード", InputCharKind.HankakuAlnumSymbol);
        }

        return null;
    }

    public static string? ValidateName(string? name) {
        if (string.IsNullOrWhiteSpace(name)) {
            return NsValidationMessages.Required;
        }

        // The trimmed name is measured with ByteLen, so the limit of 30 counts bytes, not
        // characters.
        if (ByteLength(name.Trim()) > NameMaxByteLength) {
            return MsgText.ByteLen("資格名称", NameMaxByteLength, TextLengthCharKind.HalfAndFull);
        }

        return null;
    }

    public static string? ValidateAllowance(int allowance) {
        if (allowance < 0 || allowance > AllowanceMax) {
            return MsgText.NumberRange("資格手当", 0, AllowanceMax);
        }

        return null;
    }

    public static int ByteLength(string? s) => s.ByteLen();

    /// <summary>取込処理向け。取込項目ごとのみ検証。</summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value) => fieldId switch {
        "資格コード" => Single(ValidateCode(value, enforceRange: true)),
        "資格名称" => Single(ValidateName(value)),
        "資格手当" => Single(ValidateAllowanceText(value)),
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。")
    };

    /// <summary>
    /// Blank text is accepted. Text that is not numeric, or that overflows int, is checked as
    /// AllowanceMax + 1, so it gets the same range message as an out-of-range number.
    /// </summary>
    public static string? ValidateAllowanceText(string? value) {
        if (string.IsNullOrWhiteSpace(value)) {
            return null;
        }

        return int.TryParse(value.Trim(), out var n)
            ? ValidateAllowance(n)
            : ValidateAllowance(AllowanceMax + 1);
    }

    private static IReadOnlyList<string> Single(string? message) =>
        message is null ? [] : [message];
}
