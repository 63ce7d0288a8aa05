/*
 * Checks housing master input and returns a message string, or null when the value is valid. Code
 * and name are trimmed and measured in bytes through the ByteLen extension, and the allowance must
 * lie in 0..9,999,999. ValidateImportField routes an import column name to the matching rule and
 * wraps the result as a list of zero or one message.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>住居マスタの入力値検証。</summary>
/// <remarks>
/// 長さ計算はバイト長で行う。
/// </remarks>
public static class HousingValidation
{
    /// <summary>コードのバイト上限。</summary>
    public const int CodeMaxByteLength = 1;

    /// <summary>名称のバイト上限 (半角 16 字)。</summary>
    public const int NameMaxByteLength = 16;

    /// <summary>住居手当の上限 (7 桁)。</summary>
    public const int AllowanceMax = 9_999_999;

    /// <summary>住居コードを検証する (必須・バイト上限)。</summary>
    public static string? ValidateCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return NsValidationMessages.Required;
        // Trimming first means surrounding spaces don't count: " A " is measured as "A" and passes
        // the one-byte limit.
        if (ByteLength(code.Trim()) > CodeMaxByteLength)
            return MsgText.ByteLen("住居コード", CodeMaxByteLength, TextLengthCharKind.Hankaku);
        return null;
    }

    /// <summary>住居名称を検証する (必須・バイト上限は半角 16 字相当)。</summary>
    public static string? ValidateName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return NsValidationMessages.Required;
        if (ByteLength(name.Trim()) > NameMaxByteLength)
            return MsgText.ByteLen("住居名称", NameMaxByteLength, TextLengthCharKind.Hankaku);
        return null;
    }

    /// <summary>住居手当を検証する (0 以上 AllowanceMax 以下)。</summary>
    public static string? ValidateAllowance(int allowance) =>
        allowance is < 0 or > AllowanceMax
            ? MsgText.NumberRange("住居手当", 0, AllowanceMax)
            : null;

    /// <summary>バイト長を返す。</summary>
    public static int ByteLength(string s) => s.ByteLen();

    /// <summary>単一規則の結果を「0 件 or 1 件のメッセージ列」に包む。</summary>
    private static IReadOnlyList<string> Single(string? message) =>
        message is null ? [] : [message];

    /// <summary>
    /// 住居マスタ取込 1 行に対し、fieldId ごとの単一規則を適用する。未定義 fieldId は
    /// <see cref="ArgumentOutOfRangeException"/> を投げる。
    /// </summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value) =>
        fieldId switch
        {
            "住居コード" => Single(ValidateCode(value)),
            "住居名称" => Single(ValidateName(value)),
            "住居手当" => Single(ValidateAllowanceText(value)),
            _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
        };

    /// <summary>
    /// 住居手当文字列を検証する (数値のみ・AllowanceMax 以下)。空/空白は検証しない。
    /// </summary>
    public static string? ValidateAllowanceText(string? value)
    {
        // A blank allowance is accepted, matching the optional allowance import column.
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Text that is non-numeric or outside the int range is checked as AllowanceMax + 1, so it
        // gets the same range message. For example, "abc" becomes 10,000,000 and fails, while "-5"
        // parses and fails on the lower bound.
        return int.TryParse(value.Trim(), out var v) ? ValidateAllowance(v) : ValidateAllowance(AllowanceMax + 1);
    }
}
