/*
 * Checks group code, name and required selection inputs, returning one error message or null when
 * a value passes. Import validation picks the check from the field label and wraps its result as a
 * list of zero or one message.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

public static class PayrollSystemGroupValidation
{
    public const int CodeMaxLength = 2;

    public const int NameMaxByteLength = 20;

    public static string CanonicalizeCode(string code)
    {
        // An empty string is returned when the parsed code has no value.
        return PayrollSystemGroupCode.FromInput(code).Value ?? "";
    }

    public static string? ValidateCode(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return NsValidationMessages.Required;
        var trimmed = code.Trim();
        // The trimmed length is checked before the digit rule, so "123" gets the length message
        // and "1a" gets the character-kind message.
        if (trimmed.Length > CodeMaxLength)
        {
            return MsgText.ByteLen("体系グループコード", CodeMaxLength, Lanletro.Shared.Enums.TextLengthCharKind.Hankaku);
        }
        if (!trimmed.All(char.IsAsciiDigit))
        {
            return MsgText.CharKind("体系グループコード", Lanletro.Shared.Enums.InputCharKind.HankakuDigits);
        }
        // This runs only after the format checks pass, so both "00" and " 00 " reach it and are
        // refused.
        if (trimmed == "00") return "体系コード\"00\"は登録できません。";
        return null;
    }

    public static string? ValidateName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return NsValidationMessages.Required;
        // The limit is in bytes of the trimmed name, as counted by ByteLen, not in characters.
        if (ByteLength(name.Trim()) > NameMaxByteLength)
        {
            return MsgText.ByteLen("体系グループ名称", NameMaxByteLength, Lanletro.Shared.Enums.TextLengthCharKind.HalfAndFull);
        }
        return null;
    }

    public static string? ValidateRequiredSelection(string? value, string fieldLabel)
    {
        // Any non-blank value passes.
        if (!string.IsNullOrWhiteSpace(value)) return null;
        return NsValidationMessages.Required;
    }

    public static int ByteLength(string s) => s.ByteLen();

    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value)
    {
        // An unknown field label throws instead of passing silently.
        return fieldId switch
        {
            "体系グループコード" => Single(ValidateCode(value!)),
            "体系グループ名称" => Single(ValidateName(value!)),
            "締日" => Single(ValidateRequiredSelection(value, "締日")),
            "支払日" => Single(ValidateRequiredSelection(value, "支払日")),
            "支払月区分" => Single(ValidateRequiredSelection(value, "支払月区分")),
            "月度表示" => Single(ValidateRequiredSelection(value, "月度表示")),
            "支払休日区分" => Single(ValidateRequiredSelection(value, "支払休日区分")),
            _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
        };
    }

    /// <summary>
    /// Converts a null result into an empty list.
    /// </summary>
    private static IReadOnlyList<string> Single(string? message)
        => message is null ? Array.Empty<string>() : new[] { message };
}
