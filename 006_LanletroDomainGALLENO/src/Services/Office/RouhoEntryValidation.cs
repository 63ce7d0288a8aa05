/*
 * Validates the labour insurance entry form and import rows. A caller fills a
 * RouhoEntryValidationInput with raw field text, category flags and master lookup maps.
 * ValidateAllDetailed walks the fixed display order, asks ValidateField for each field and keeps
 * only the fields that produced a message, and FirstErrorFieldInDisplayOrder picks which of those
 * to focus. Each field yields at most one message, and the non-joined flag switches off every
 * check except code, name and Seiritsu. ValidateImportField applies the shared code and name
 * checks to import columns by column name, returns nothing for the other listed columns and throws
 * for unlisted ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// Immutable snapshot of one form state; the flags are not recomputed here from Seiritsu or Tekiyo,
/// so keeping them consistent with those values is the caller's job.
/// </summary>
public sealed class RouhoEntryValidationInput
{
    /// <summary>
    /// Shared empty map used as the default for the three lookup maps, so an unset map is empty
    /// rather than null when passed to MasterCodeExistence.Validate.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyMap = new Dictionary<string, string>();

    /// <summary>
    /// Raw code text; ValidateCode either trims it or canonicalizes it, depending on
    /// EnforceCodeRange.
    /// </summary>
    public string Code { get; init; }

    public string Name { get; init; }

    public string Seiritsu { get; init; }

    /// <summary>true のとき労働保険コードの範囲を検査する。</summary>
    public bool EnforceCodeRange { get; init; }

    /// <summary>
    /// When true, ValidateField returns no message for any field other than Code, Name and
    /// Seiritsu.
    /// </summary>
    public bool IsNotJoin { get; init; }

    /// <summary>
    /// Gates the JimuUnion, Matsubi and Pay requirements.
    /// </summary>
    public bool IsAdmin { get; init; }

    public string Tekiyo { get; init; }

    public string Calc { get; init; }

    public string JimuUnionSeq { get; init; }

    public string Matsubi { get; init; }

    public string Pay { get; init; }

    /// <summary>
    /// SyometsuRea and HasSyometsuDate are checked as a pair: a reason without a date flags
    /// SyometsuDate, and a date without a reason flags SyometsuRea; no flag other than IsNotJoin
    /// affects these two checks.
    /// </summary>
    public string SyometsuRea { get; init; }

    /// <summary>
    /// Only the presence of the extinction date is passed in; its value is not checked here.
    /// </summary>
    public bool HasSyometsuDate { get; init; }

    public string Kantoku { get; init; }

    /// <summary>
    /// Gates the Kantoku, RosaiCode and Saimoku checks.
    /// </summary>
    public bool TekiyoHasRousai { get; init; }

    public string RosaiCode { get; init; }

    public string Saimoku { get; init; }

    /// <summary>
    /// Gates the KohoGallenoNo, KohoKbn and Anteijo checks; KohoGallenoNo needs all three of Koho1
    /// to Koho3 non-blank.
    /// </summary>
    public bool TekiyoHasKoyo { get; init; }

    public string Anteijo { get; init; }

    public string Koho1 { get; init; }

    public string Koho2 { get; init; }

    public string Koho3 { get; init; }

    public string KohoKbn { get; init; }

    public IReadOnlyDictionary<string, string> KantokuMap { get; init; } = EmptyMap;

    public IReadOnlyDictionary<string, string> AnteijoMap { get; init; } = EmptyMap;

    public IReadOnlyDictionary<string, string> RosaiMap { get; init; } = EmptyMap;
}

public static class RouhoEntryValidation
{
    /// <summary>
    /// Per-field aliases of NsValidationMessages.Required or SelectionRequired, so each field's
    /// rule names its own message while several share the same text.
    /// </summary>
    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;
    public static readonly string NameRequiredMessage = NsValidationMessages.Required;
    public static readonly string SeiritsuRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string TekiyoRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string CalcRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string RosaiRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string SaimokuRequiredMessage = NsValidationMessages.Required;
    public static readonly string KohoGallenoNoRequiredMessage = NsValidationMessages.Required;
    public static readonly string KohoKbnRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string JimuUnionRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string MatsubiRequiredMessage = NsValidationMessages.Required;
    public static readonly string PayRequiredMessage = NsValidationMessages.SelectionRequired;
    public static readonly string SyometsuDateRequiredMessage = NsValidationMessages.Required;
    public static readonly string SyometsuReaRequiredMessage = NsValidationMessages.SelectionRequired;

    /// <summary>入力項目の表示順。<see cref="ValidateAllDetailed" />・<see cref="FirstErrorFieldInDisplayOrder" />はこの順で項目を扱う。</summary>
    private static readonly IReadOnlyList<RouhoEntryField> _displayOrder =
    [
        RouhoEntryField.Code,
        RouhoEntryField.Name,
        RouhoEntryField.Seiritsu,
        RouhoEntryField.JimuUnion,
        RouhoEntryField.Matsubi,
        RouhoEntryField.Tekiyo,
        RouhoEntryField.Pay,
        RouhoEntryField.Calc,
        RouhoEntryField.SyometsuDate,
        RouhoEntryField.SyometsuRea,
        RouhoEntryField.Kantoku,
        RouhoEntryField.RosaiCode,
        RouhoEntryField.Saimoku,
        RouhoEntryField.KohoGallenoNo,
        RouhoEntryField.KohoKbn,
        RouhoEntryField.Anteijo,
    ];

    public const int CodeMaxLength = 2;
    public const int NameMaxByteLength = 20;
    public const int MatsubiMaxByteLength = 1;
    public const int RouhoNoPrefDigits = 2;
    public const int RouhoNoShoshoDigits = 1;
    public const int RouhoNoKankatsuDigits = 2;
    public const int RouhoNoKikanDigits = 6;
    public const int RouhoNoEdaDigits = 3;
    public const int TantoMaxLength = 20;

    /// <summary>監督署・安定所コードの桁数。</summary>
    public const int KantokuAnteijoCodeDigits = 4;
    public const int GaiyoMaxLength = 60;
    public const int RosaiCodeDigits = 2;
    public const int SaimokuDigits = 2;
    public const int KohoGallenoNoSeg1Digits = 4;
    public const int KohoGallenoNoSeg2Digits = 6;
    public const int KohoGallenoNoSeg3Digits = 1;
    /// <summary>
    /// Inclusive bounds used by ValidateCode when enforceRange is true; CodeRangeMessage passes
    /// them with CodeMaxLength to MsgText.NumberRangeZeroPadded.
    /// </summary>
    public const int CodeMinValue = 1;
    public const int CodeMaxValue = 99;
    /// <summary>
    /// Used when the range is not enforced, where the code only has to consist of half-width
    /// digits.
    /// </summary>
    public static string CodeDigitsMessage => MsgText.CharKind("労働保険コード", InputCharKind.HankakuDigits);

    public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("労働保険コード", CodeMinValue, CodeMaxValue, CodeMaxLength);

    public const string KantokuLabel = "管轄監督署コード";
    public const string AnteijoLabel = "管轄安定所コード";

    /// <summary>
    /// Built from RosaiConstructionIndustry.CodeRangeText, so the message shows the same 31–38
    /// bounds that IsConstruction checks.
    /// </summary>
    public static string RosaiNotConstructionMessage
        => "建設事業の業種ではありません。業種コード【" + RosaiConstructionIndustry.CodeRangeText + "】の中から指定してください。";

    /// <summary>
    /// Canonical form via GallenoRouhoCode.FromInput, with a null Value turned into an empty string
    /// so callers never receive null; RouhoImportCodeCanonicalizer uses it for the office labour
    /// insurance code column.
    /// </summary>
    public static string CanonicalizeCode(string? code) => GallenoRouhoCode.FromInput(code).Value ?? "";

    /// <param name="enforceRange">true のとき範囲も検査する。</param>
    public static string? ValidateCode(string? code, bool enforceRange = false)
    {
        // Null, empty or whitespace-only input always reports required, whether or not the range
        // is enforced.
        if (string.IsNullOrWhiteSpace(code))
            return CodeRequiredMessage;

        if (enforceRange)
        {
            // In range mode the checks run on the canonical form, not on the raw text.
            var canonical = CanonicalizeCode(code);
            // The ASCII digit test rejects signs and other characters that int.TryParse would
            // accept; an empty canonical form passes this test but then fails TryParse, so it
            // reports the range message.
            if (!canonical.All(c => c >= '0' && c <= '9'))
                return CodeRangeMessage;
            // Example: a canonical "05" parses to 5 and passes, while "100" and an all-digit value
            // too large for int both return the range message.
            if (!int.TryParse(canonical, out var n) || n < CodeMinValue || n > CodeMaxValue)
                return CodeRangeMessage;
            return null;
        }

        // Without range mode only the trimmed raw text is checked for ASCII digits, so length and
        // range are not checked here and " 123 " passes.
        return code.Trim().All(c => c >= '0' && c <= '9') ? null : CodeDigitsMessage;
    }

    public static string? ValidateName(string? name)
        => string.IsNullOrWhiteSpace(name) ? NameRequiredMessage : null;

    /// <summary>入力項目の表示順。</summary>
    public static IReadOnlyList<RouhoEntryField> DisplayOrder => _displayOrder;

    /// <summary>全項目を表示順に検査し、エラーのある項目とそのメッセージを返す。</summary>
    public static IReadOnlyDictionary<RouhoEntryField, IReadOnlyList<string>> ValidateAllDetailed(RouhoEntryValidationInput input)
    {
        // Only fields with at least one message become keys, so an empty result means the whole
        // input passed. A Dictionary does not promise key order, so ordering for focus goes
        // through FirstErrorFieldInDisplayOrder.
        var errors = new Dictionary<RouhoEntryField, IReadOnlyList<string>>();
        foreach (var field in _displayOrder)
        {
            var messages = ValidateField(field, input);
            if (messages.Count > 0)
                errors[field] = messages;
        }
        return errors;
    }

    /// <summary>1項目を検査する。非加入のときはコード・名称・成立区分以外を検査しない。</summary>
    public static IReadOnlyList<string> ValidateField(RouhoEntryField field, RouhoEntryValidationInput input)
        => field switch
        {
            RouhoEntryField.Code => Single(ValidateCode(input.Code, input.EnforceCodeRange)),
            RouhoEntryField.Name => Single(ValidateName(input.Name)),
            RouhoEntryField.Seiritsu => Single(
                string.IsNullOrEmpty(input.Seiritsu) ? SeiritsuRequiredMessage : null),

            _ when input.IsNotJoin => Array.Empty<string>(),

            RouhoEntryField.Tekiyo => Single(
                string.IsNullOrEmpty(input.Tekiyo) ? TekiyoRequiredMessage : null),
            RouhoEntryField.Calc => Single(
                string.IsNullOrEmpty(input.Calc) ? CalcRequiredMessage : null),
            RouhoEntryField.Kantoku => Single(
                input.TekiyoHasRousai ? MasterCodeExistence.Validate(input.Kantoku, input.KantokuMap, KantokuLabel) : null),
            RouhoEntryField.RosaiCode => Single(
                input.TekiyoHasRousai ? ValidateRosaiCode(input) : null),
            RouhoEntryField.Saimoku => Single(
                input.TekiyoHasRousai && string.IsNullOrWhiteSpace(input.Saimoku) ? SaimokuRequiredMessage : null),
            RouhoEntryField.KohoGallenoNo => Single(
                input.TekiyoHasKoyo && (string.IsNullOrWhiteSpace(input.Koho1) || string.IsNullOrWhiteSpace(input.Koho2) || string.IsNullOrWhiteSpace(input.Koho3)) ? KohoGallenoNoRequiredMessage : null),
            RouhoEntryField.KohoKbn => Single(
                input.TekiyoHasKoyo && string.IsNullOrEmpty(input.KohoKbn) ? KohoKbnRequiredMessage : null),
            RouhoEntryField.Anteijo => Single(
                input.TekiyoHasKoyo ? MasterCodeExistence.Validate(input.Anteijo, input.AnteijoMap, AnteijoLabel) : null),
            RouhoEntryField.JimuUnion => Single(
                input.IsAdmin && string.IsNullOrWhiteSpace(input.JimuUnionSeq) ? JimuUnionRequiredMessage : null),
            RouhoEntryField.Matsubi => Single(
                input.IsAdmin && string.IsNullOrWhiteSpace(input.Matsubi) ? MatsubiRequiredMessage : null),
            RouhoEntryField.Pay => Single(
                input.IsAdmin && string.IsNullOrEmpty(input.Pay) ? PayRequiredMessage : null),
            RouhoEntryField.SyometsuDate => Single(
                !string.IsNullOrEmpty(input.SyometsuRea) && !input.HasSyometsuDate ? SyometsuDateRequiredMessage : null),
            RouhoEntryField.SyometsuRea => Single(
                input.HasSyometsuDate && string.IsNullOrEmpty(input.SyometsuRea) ? SyometsuReaRequiredMessage : null),

            _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。"),
        };

    /// <summary>
    /// Checks run in order: the code must be present, must exist in RosaiMap, and, when Calc is the
    /// contract-amount key "2", must also lie in the construction range. For example, Calc "2" with
    /// an existing "35" passes, while an existing "41" gets RosaiNotConstructionMessage.
    /// </summary>
    private static string? ValidateRosaiCode(RouhoEntryValidationInput input)
    {
        if (string.IsNullOrEmpty(input.RosaiCode))
            return RosaiRequiredMessage;
        var existence = MasterCodeExistence.Validate(input.RosaiCode, input.RosaiMap, "労災業種コード");
        if (existence is not null)
            return existence;
        return input.Calc == RouhoCodes.CalcContractAmount && !RosaiConstructionIndustry.IsConstruction(input.RosaiCode)
            ? RosaiNotConstructionMessage
            : null;
    }

    /// <summary>
    /// Wraps an optional message into a list of zero or one elements, which is why every field
    /// returns at most one message.
    /// </summary>
    private static IReadOnlyList<string> Single(string? message) => message is null ? Array.Empty<string>() : [message];

    /// <summary>フォーカス喪失時に検査する項目か。雇保事業所番号は対象外。</summary>
    public static bool ValidatesOnBlur(RouhoEntryField field) => field != RouhoEntryField.KohoGallenoNo;

    /// <inheritdoc cref="FirstErrorFocus.FirstInDisplayOrder{T}" />
    public static RouhoEntryField? FirstErrorFieldInDisplayOrder(IReadOnlyDictionary<RouhoEntryField, IReadOnlyList<string>> errors)
        => FirstErrorFocus.FirstInDisplayOrder(_displayOrder, errors.ContainsKey);

    /// <summary>取込項目ごとの検査。</summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value)
        => fieldId switch
        {
            "事業所コード" => Single(string.IsNullOrWhiteSpace(value) ? NsValidationMessages.Required : null),
            "事業所労保コード" => Single(ValidateCode(value, enforceRange: true)),
            "労働保険名称" => Single(ValidateName(value)),

            "事業場コード" or "労保末尾番号" or "監督署コード" or "安定所コード" or "労保関係成立区分" or "労保関係適用区分" or "労保関係計算区分"
            or "労保関係消滅理由" or "雇保事業所番号1" or "雇保事業所番号2" or "雇保事業所番号3" or "事務組合コード" or "取引銀行コード" or "労保担当者氏名"
            or "事業種類コード" or "労保番号1" or "労保番号2" or "労保番号3" or "労保番号4" or "労保枝番号" or "労保関係成立年月日"
            or "労保保険料支払区分" or "事務組合銀行コード" or "労保関係消滅年月日" or "事業種類細目コード" or "事業概要" or "雇保区分"
            => Array.Empty<string>(),

            _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
        };
}
