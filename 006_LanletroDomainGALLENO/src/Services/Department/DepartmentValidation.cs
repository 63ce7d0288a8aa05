/*
 * Validates department code and name input, returning a message on failure or null when valid. It
 * also maps import field IDs to those checks, returning the results as message lists.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

public static class DepartmentValidation
{
    public const int CodeMaxByteLength = 6;
    public const int CodeMaxLength = 6;
    public const int NameMaxByteLength = 20;

    /// <summary>取込エラー欄の固定文言</summary>
    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;

    public static string? ValidateCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return CodeRequiredMessage;

        // Checks run on the trimmed code in order, and only the first fault is reported: "AB-1"
        // fails the character check, and "ABC1234", at 7 characters, fails the length check.
        var t = code.Trim();
        if (t.Any(c => !char.IsAsciiLetterOrDigit(c)))
            return MsgText.CharKind("部門コード", Shared.Enums.InputCharKind.HankakuAlnum);
        if (t.Length > CodeMaxLength)
            return MsgText.ByteLen("部門コード", CodeMaxLength, Shared.Enums.TextLengthCharKind.Hankaku);
        return null;
    }

    /// <summary>入力コードの正形</summary>
    public static string CanonicalizeCode(string code) => DepartmentCode.FromInput(code).Value ?? "";

    public static string? ValidateName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return NsValidationMessages.Required;
        // The limit applies to ByteLen of the trimmed name, not to its character count.
        if (ByteLength(name.Trim()) > NameMaxByteLength)
            return MsgText.ByteLen("部門名称", NameMaxByteLength, Shared.Enums.TextLengthCharKind.HalfAndFull);
        return null;
    }

    public static int ByteLength(string? s) => s.ByteLen();

    /// <summary>
    /// The parent code column has no rules here and yields no messages; an unknown field ID throws.
    /// </summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value) => fieldId switch
    {
        "部門コード" => Single(ValidateCode(value)),
        "部門名称" => Single(ValidateName(value)),
        "親部門コード" => Array.Empty<string>(),
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。")
    };

    private static IReadOnlyList<string> Single(string? message) =>
        message is null ? Array.Empty<string>() : new[] { message };
}
