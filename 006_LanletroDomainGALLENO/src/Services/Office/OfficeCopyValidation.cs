/*
 * Validates the three inputs of an office copy (code, name and kana), each of which only has to be
 * present, and reports errors per field. ValidateAllDetailed checks the fields in display order
 * and keeps only the fields that have messages. FirstErrorFieldInDisplayOrder uses the same order
 * to pick the first field with an error.
 */
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;

namespace Lanletro.Domain.GALLENO.Services.Office;

public static class OfficeCopyValidation
{
    /// <summary>
    /// The three required messages are the same shared text, so callers tell the fields apart by
    /// dictionary key, not by message.
    /// </summary>
    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;
    public static readonly string CodeDuplicateMessage = OfficeValidation.CodeDuplicateMessage;
    public static readonly string NameRequiredMessage = NsValidationMessages.Required;
    public static readonly string KanaRequiredMessage = NsValidationMessages.Required;

    private static readonly IReadOnlyList<OfficeCopyField> _displayOrder =
        new[] { OfficeCopyField.Code, OfficeCopyField.Name, OfficeCopyField.Kana };

    public static IReadOnlyList<OfficeCopyField> DisplayOrder => _displayOrder;

    /// <summary>
    /// Only null fails, so zero or a negative code passes.
    /// </summary>
    public static string? ValidateCode(decimal? code) =>
        code is null ? CodeRequiredMessage : null;

    /// <summary>
    /// A name made only of whitespace counts as missing.
    /// </summary>
    public static string? ValidateName(string? name) =>
        string.IsNullOrWhiteSpace(name) ? NameRequiredMessage : null;

    public static string? ValidateKana(string? kana) =>
        string.IsNullOrWhiteSpace(kana) ? KanaRequiredMessage : null;

    public static IReadOnlyList<string> ValidateField(
        OfficeCopyField field,
        decimal? code,
        string? name,
        string? kana)
    {
        // Each field yields at most one message, and an enum value outside the three throws
        // instead of passing silently.
        return field switch
        {
            OfficeCopyField.Code => Single(ValidateCode(code)),
            OfficeCopyField.Name => Single(ValidateName(name)),
            OfficeCopyField.Kana => Single(ValidateKana(kana)),
            _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。")
        };
    }

    /// <summary>
    /// Returns an empty array when there is no error, so Count &gt; 0 is the error test.
    /// </summary>
    private static IReadOnlyList<string> Single(string? message) =>
        message is null ? Array.Empty<string>() : new[] { message };

    public static IReadOnlyDictionary<OfficeCopyField, IReadOnlyList<string>> ValidateAllDetailed(
        decimal? code,
        string? name,
        string? kana)
    {
        // Fields without errors get no key, so an empty dictionary means every field passed.
        var result = new Dictionary<OfficeCopyField, IReadOnlyList<string>>();
        foreach (var field in _displayOrder)
        {
            var messages = ValidateField(field, code, name, kana);
            if (messages.Count > 0)
            {
                result[field] = messages;
            }
        }

        return result;
    }

    public static OfficeCopyField? FirstErrorFieldInDisplayOrder(
        IReadOnlyDictionary<OfficeCopyField, IReadOnlyList<string>> errors)
    {
        return FirstErrorFocus.FirstInDisplayOrder(_displayOrder, errors.ContainsKey);
    }
}
