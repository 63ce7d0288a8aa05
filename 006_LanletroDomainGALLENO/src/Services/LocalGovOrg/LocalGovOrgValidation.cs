/*
 * Checks 団体コード and 徴収義務者番号 input and returns a message string, or null when the value is valid.
 * Per-field checks feed two callers. ValidateAllDetailed builds a field-to-messages map for forms,
 * and ValidateImportField serves import columns by field id. A fixed display order decides which
 * error field comes first. Each check stops at its first failure, so a field never reports more
 * than one message.
 */
using static Lanletro.Shared.Messages.MsgText;
using Lanletro.Shared.Enums;

using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.LocalGovOrg;

/// <summary>
/// 団体独自情報入力の検証。
/// 団体コード: 必須・桁数・半角数字。
/// 徴収義務者番号: 任意・15バイト以内・半角英数。
/// </summary>
public static class LocalGovOrgValidation
{
    public const int CodeLength = 5;
    public const int CollAgentNoMaxByteLength = 15;

    /// <summary>
    /// Readonly fields are computed once. The expression-bodied messages below are rebuilt on each
    /// access.
    /// </summary>
    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;
    public static string CodeLengthMessage => DigitsExact("市区町村コード", CodeLength);
    public static string CodeNotNumericMessage => CharKind("市区町村コード", InputCharKind.HankakuDigits);
    public static readonly string CodeDuplicateMessage = AlreadyExists("市区町村コード");
    public static string CollAgentNoTooLongMessage => ByteLen("徴収義務者番号", CollAgentNoMaxByteLength, TextLengthCharKind.HalfAndFull);
    public static string CollAgentNoNotHankakuMessage => CharKind("徴収義務者番号", InputCharKind.HankakuAlnum);

    private static readonly IReadOnlyList<LocalGovOrgErrorField> _displayOrder =
    [
        LocalGovOrgErrorField.Code,
        LocalGovOrgErrorField.CollAgentNo
    ];

    /// <summary>検証失敗時の表示順。</summary>
    public static IReadOnlyList<LocalGovOrgErrorField> DisplayOrder => _displayOrder;

    /// <summary>
    /// Checks run in order: blank, then length, then characters. A 3-letter code reports the length
    /// message, not the character message.
    /// </summary>
    public static string? ValidateCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return CodeRequiredMessage;
        if (!LocalGovOrgCode.HasValidLength(code)) return CodeLengthMessage;
        if (!LocalGovOrgCode.HasValidChars(code)) return CodeNotNumericMessage;
        return null;
    }

    /// <summary>任意。半角英数・15バイト以内。</summary>
    public static string? ValidateCollAgentNo(string? collAgentNo)
    {
        // Blank input passes because the field is optional. Surrounding spaces are trimmed before
        // checking.
        if (string.IsNullOrWhiteSpace(collAgentNo)) return null;
        var trimmed = collAgentNo.Trim();
        // The character check comes before the length check, so a value with full-width characters
        // gets the half-width message even if it is also too long.
        if (!IsHankakuAlnum(trimmed)) return CollAgentNoNotHankakuMessage;
        if (ByteLength(trimmed) > CollAgentNoMaxByteLength) return CollAgentNoTooLongMessage;
        return null;
    }

    /// <summary>
    /// Accepts ASCII letters and digits only. An empty string returns true, but it cannot reach
    /// here.
    /// </summary>
    private static bool IsHankakuAlnum(string s) =>
        s.All(c => (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z') || (c is >= '0' and <= '9'));

    public static int ByteLength(string s) => s.ByteLen(null);

    /// <summary>フィールドエラー（欄ごとの複数メッセージ）。既存の単一メッセージ検証はそのまま利用可。</summary>
    public static IReadOnlyDictionary<LocalGovOrgErrorField, IReadOnlyList<string>> ValidateAllDetailed(string? code, string? collAgentNo)
    {
        // Only failing fields get a key, so an empty map means all input is valid.
        var result = new Dictionary<LocalGovOrgErrorField, IReadOnlyList<string>>();
        AddSingle(result, LocalGovOrgErrorField.Code, ValidateCode(code));
        AddSingle(result, LocalGovOrgErrorField.CollAgentNo, ValidateCollAgentNo(collAgentNo));
        return result;
    }

    /// <summary>
    /// Passes the fixed order and the error map's key lookup to FirstErrorFocus.
    /// </summary>
    public static LocalGovOrgErrorField? FirstErrorFieldInDisplayOrder(
        IReadOnlyDictionary<LocalGovOrgErrorField, IReadOnlyList<string>> errors)
        => FirstErrorFocus.FirstInDisplayOrder(_displayOrder, errors.ContainsKey);

    private static void AddSingle(
        Dictionary<LocalGovOrgErrorField, IReadOnlyList<string>> result,
        LocalGovOrgErrorField field,
        string? message)
    {
        // A null message adds no key.
        if (message is not null) result[field] = new List<string> { message };
    }

    /// <summary>取込項目ごとの検証。団体独自情報の取込項目はこの2項目のみ。</summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string value) => fieldId switch
    {
        "団体コード" => Single(ValidateCode(value)),
        "徴収義務者番号" => Single(ValidateCollAgentNo(value)),
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
    };

    /// <summary>
    /// A valid value gives an empty list, not null.
    /// </summary>
    private static IReadOnlyList<string> Single(string? message)
        => message is null ? Array.Empty<string>() : new[] { message };
}
