/*
 * Checks office (事業所) input against business rules, both on the entry form and during data import.
 * On the form, ValidateAllDetailed goes through the fixed display order and calls ValidateField
 * for each field. ValidateField dispatches on the field to small validators that return one
 * message or null, and Single turns that result into a list. The import methods map a string field
 * id to the same validators plus byte, character and digit checks, and Msgs keeps only the
 * non-null results. An unknown field or id throws. The only shared state is the static, read-only
 * display-order list, which also sets which field gets focus first on error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Shared.Import;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;
using CorporateNumberField = Lanletro.Shared.Components.Forms.CorporateNumber;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所情報の入力値業務検証ユーティリティ。
/// 保存前の一括検証 (<see cref="ValidateAllDetailed(OfficeDetailWork, OfficeDetailValidationContext)"/>) と
/// 項目単位の検証は同じ <see cref="ValidateField(OfficeDetailField, OfficeDetailWork, OfficeDetailValidationContext)"/> を通る。
/// </summary>
public static class OfficeValidation
{
    /// <summary>
    /// Lower bound of an office code. It appears in the range message and is checked against the
    /// number GallenoCode yields after a successful parse.
    /// </summary>
    public const int CodeMinValue = 1;
    /// <summary>事業所コードは6桁まで。</summary>
    public const int CodeMaxValue = 999999;

    /// <summary>税務署マスターの管理コード未登録の管轄税務署コード項目ラベル。</summary>
    public const string TaxOfficeLabel = "管轄税務署コード";
    /// <summary>年金マスターの管理コード未登録の管轄年金事務所コード項目ラベル。</summary>
    public const string PensionOfficeLabel = "管轄年金事務所コード";
    /// <summary>労災業種マスターの管理コード未登録の労災業種コード項目ラベル。</summary>
    public const string RosaiCodeLabel = "労災業種コード";

    /// <summary>
    /// 事業所コードの必須/範囲の業務エラーメッセージ。
    /// </summary>
    public static string CodeRangeMessage =>
        MsgText.NumberRange("事業所コード", CodeMinValue, CodeMaxValue);

    /// <summary>
    /// These two messages are readonly fields built once when the type initializes.
    /// CodeRangeMessage is a property and rebuilds its text on every access.
    /// </summary>
    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;
    public static readonly string CodeDuplicateMessage =
        MsgText.AlreadyExists("事業所コード");

    /// <summary>事業所名称の必須検証。</summary>
    public static string? ValidateName(string? name) =>
        string.IsNullOrWhiteSpace(name) ? NsValidationMessages.Required : null;

    /// <summary>任意フィールドの必須検証。</summary>
    public static string? ValidateRequired(string label, string? value) =>
        string.IsNullOrWhiteSpace(value) ? NsValidationMessages.Required : null;

    /// <summary>事業所コードの必須・範囲の業務検証。</summary>
    public static string? ValidateGallenoCode(string? 事業所コード)
    {
        // Whitespace-only input counts as empty here, so a code of blanks gets the required
        // message.
        if (string.IsNullOrWhiteSpace(事業所コード))
        {
            return CodeRequiredMessage;
        }
        // Parsing and the upper range check are left to GallenoCode; any value it rejects, including
        // non-numeric text, reports the range message.
        if (!GallenoCode.TryCreate(事業所コード, out var gallenoCode))
        {
            // Parsing and the upper range check are left to GallenoCode. Any value it rejects,
            // including non-numeric text, reports the range message.
            return CodeRangeMessage;
        }
        // A code that parses but converts to a number below CodeMinValue gets the required
        // message, not the range message.
        return gallenoCode.ToNumber() < CodeMinValue ? CodeRequiredMessage : null;
    }

    /// <summary>空欄許容の yyyymmdd 日付検証。</summary>
    public static string? ValidateYmd(string label, string? value)
    {
        // Blank is allowed. Callers that need the value must check for it separately.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Surrounding spaces are trimmed first, because ParseExact with DateTimeStyles.None would
        // reject them.
        var raw = value.Trim();
        // The length test requires exactly eight characters before the exact parse runs. An
        // impossible calendar day, such as the thirtieth day of the second month, fails
        // TryParseExact and gets the format message.
        return raw.Length == 8
            && DateTime.TryParseExact(
                raw,
                "yyyyMMdd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out _)
            ? null
            : $"{label}は yyyymmdd 形式の日付で入力してください。";
    }

    /// <summary>1-12 の決算月検証。</summary>
    public static string? ValidateFiscalMonth(string? value)
    {
        // Blank passes. The 決算月 import rule puts ValidateRequired ahead of this check to enforce
        // presence.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Only whole numbers from 1 to 12 pass. For example, "0", "13" and "3.5" all get the range
        // message.
        return int.TryParse(value.Trim(), out var month) && month is >= 1 and <= 12
            ? null
            : MsgText.NumberRange("決算月", 1, 12);
    }

    /// <summary>郵便番号形式検証 (7桁、ハイフン可)。空欄は形式の誤りとしない (必須は ValidateRequired で判定)。</summary>
    public static string? ValidatePostalCode(string label, string? value)
    {
        // With required set to false, an empty value passes the format check. The required check
        // chained before it is what catches empty input.
        return Lanletro.Shared.ValueObjects.PostalCode.IsValid(value, required: false)
            ? null
            : $"{label}は 7 桁の数字で入力してください (ハイフンは省略可)。";
    }

    /// <summary>空欄許容のメールアドレス形式検証。</summary>
    public static string? ValidateEmail(string label, string? value)
    {
        // Blank is allowed, so the representative e-mail address is optional.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return Lanletro.Shared.Extensions.ValidationExtensions.IsMail(value, true)
            ? null
            : $"{label}の形式が正しくありません。";
    }

    /// <summary>電話番号・FAX の形式検証 (共有の TelNumber 検証に委ねる)。</summary>
    public static string? ValidateTelFormat(string label, string? value)
    {
        // The label is passed so that any message the shared TelNumber check returns names the
        // field being validated.
        return Lanletro.Shared.Inputs.TelNumber.Validate(value, label);
    }

    /// <summary>詳細項目の表示順。</summary>
    public static IReadOnlyList<OfficeDetailField> DetailDisplayOrder => _detailDisplayOrder;

    /// <summary>最大表示桁数 N で表現できる最大値 (N 個の 9)。切上額の検証範囲に使用する。</summary>
    private static int MaxForDigits(int digits)
    {
        // Builds the value digit by digit. For 2 digits: 0 becomes 9, then 99. For 0 digits the
        // result is 0.
        var max = 0;
        for (var i = 0; i < digits; i++)
        {
            max = max * 10 + 9;
        }
        return max;
    }

    /// <summary>切上額の最小値。</summary>
    public const int RoundUpSenMinValue = 1;

    /// <summary>切上額の最大値 (2桁)。</summary>
    public static int RoundUpSenMaxValue { get; } = MaxForDigits(2);
    /// <summary>
    /// The round-up labels come from the field display names, so form messages and import messages
    /// name the field the same way the screen does.
    /// </summary>
    public static string RoundUpSenKenpoLabel => Lanletro.Domain.GALLENO.Fields.OfficeFields.社保_健保_切上額.Display;
    public static string RoundUpSenKonenLabel => Lanletro.Domain.GALLENO.Fields.OfficeFields.社保_厚年_切上額.Display;

    /// <summary>
    /// This order drives both the full validation and the choice of the first error field to focus.
    /// Address2, RepAddress2 and OfficeNumber are not in the list, so a full validation never
    /// visits them.
    /// </summary>
    private static readonly IReadOnlyList<OfficeDetailField> _detailDisplayOrder =
        new[]
        {
            OfficeDetailField.Code,
            OfficeDetailField.Name,
            OfficeDetailField.NameKana,
            OfficeDetailField.HoujinNumber,
            OfficeDetailField.PostalCode,
            OfficeDetailField.Prefecture,
            OfficeDetailField.Address1,
            OfficeDetailField.Phone,
            OfficeDetailField.Fax,
            OfficeDetailField.RepName,
            OfficeDetailField.RepPostalCode,
            OfficeDetailField.RepPhone,
            OfficeDetailField.RepFax,
            OfficeDetailField.RepMobile,
            OfficeDetailField.RepEmail,
            OfficeDetailField.ProcessCode,
            OfficeDetailField.TaxOffice,
            OfficeDetailField.RoundUpSenKenpo,
            OfficeDetailField.RoundUpSenKonen,
            OfficeDetailField.PensionOffice,
            OfficeDetailField.RosaiCode,
        };

    /// <summary>
    /// 基本情報の全項目を検証し、エラーのある項目を <c>OfficeDetailField</c> をキーとする辞書で返す。
    /// </summary>
    public static IReadOnlyDictionary<OfficeDetailField, IReadOnlyList<string>> ValidateAllDetailed(
        OfficeBasic basic,
        bool isHoujin = false)
    {
        // Only Basic and IsHoujin are set. Every other member of the work and the context keeps
        // its default, and the TaxOffice, PensionOffice, round-up and RosaiCode rules then run
        // against those defaults.
        return ValidateAllDetailed(new OfficeDetailWork { Basic = basic }, new OfficeDetailValidationContext { IsHoujin = isHoujin });
    }

    /// <summary>
    /// 全項目を表示順に検証し、エラーのある項目を <c>OfficeDetailField</c> をキーとする辞書で返す。
    /// 項目ごとの検証は <see cref="ValidateField(OfficeDetailField, OfficeDetailWork, OfficeDetailValidationContext)"/> を使用する。
    /// </summary>
    public static IReadOnlyDictionary<OfficeDetailField, IReadOnlyList<string>> ValidateAllDetailed(
        OfficeDetailWork work,
        OfficeDetailValidationContext context)
    {
        // A field with no messages is left out of the dictionary, so an empty result means every
        // listed field passed.
        var dict = new Dictionary<OfficeDetailField, IReadOnlyList<string>>();
        foreach (var field in _detailDisplayOrder)
        {
            // Each field is checked through the same ValidateField that single-field validation
            // uses, so the two paths cannot give different results.
            var messages = ValidateField(field, work, context);
            if (messages.Count > 0)
            {
                dict[field] = messages;
            }
        }
        return dict;
    }

    /// <summary>
    /// 健保の保険者区分または厚年の適用区分が適用中か。
    /// </summary>
    public static bool ShowSyahoInfo(OfficeSyaho syaho)
    {
        // Social insurance information counts as shown when either the health insurance category
        // or the pension category is applied.
        return IsAppliedKubun(syaho.健保_保険者区分) || IsAppliedKubun(syaho.厚年_適用区分);
    }

    /// <summary>保険者区分/適用区分の適用中判定 ("0" 以外)。</summary>
    public static bool IsAppliedKubun(string? kubun)
    {
        // Only null, empty or "0" count as not applied. A string of spaces is not empty to
        // IsNullOrEmpty, so it counts as applied.
        return !string.IsNullOrEmpty(kubun) && kubun != "0";
    }

    /// <summary>
    /// 基本情報の単一項目の検証。
    /// </summary>
    public static IReadOnlyList<string> ValidateField(OfficeDetailField field, OfficeBasic basic, bool isHoujin = false)
    {
        // Like the basic-only overload of ValidateAllDetailed: work and context members other than
        // Basic and IsHoujin keep their defaults.
        return ValidateField(field, new OfficeDetailWork { Basic = basic }, new OfficeDetailValidationContext { IsHoujin = isHoujin });
    }

    /// <summary>
    /// 単一項目の検証。エラーがなければ空のリストを返す。
    /// 表示条件 (<paramref name="context"/>.ShowSyahoInfo / ShowRoundUpSenKenpo / ShowRoundUpSenKonen) に従う。
    /// </summary>
    public static IReadOnlyList<string> ValidateField(
        OfficeDetailField field,
        OfficeDetailWork work,
        OfficeDetailValidationContext context)
    {
        // Basic-info rules read from work.Basic, while the tax office, round-up, pension and 労災
        // rules read Setting, Syaho and RouhoSet.
        var basic = work.Basic;
        var isHoujin = context.IsHoujin;

        // For the chained rules, ?? runs the format check only when the required check passed, so
        // a field gets at most one message. The corporate number is checked only for a 法人. The
        // pension office is skipped while social insurance info is hidden. Any enum value not
        // listed throws.
        return field switch
        {
            OfficeDetailField.Code => Single(ValidateGallenoCode(basic.事業所コード)),
            OfficeDetailField.Name => Single(ValidateName(basic.事業所名称)),
            OfficeDetailField.NameKana => Single(ValidateRequired("事業所名称（カナ）", basic.事業所カナ名)),
            OfficeDetailField.HoujinNumber => Single(isHoujin ? CorporateNumberField.Validate(basic.法人番号) : null),
            OfficeDetailField.PostalCode => Single(ValidateRequired("郵便番号", basic.郵便番号)
                                              ?? ValidatePostalCode("郵便番号", basic.郵便番号)),
            OfficeDetailField.Prefecture => Single(ValidateRequired("都道府県", basic.都道府県コード)),
            OfficeDetailField.Address1 => Single(ValidateRequired("住所", basic.住所1)),
            OfficeDetailField.Phone => Single(ValidateRequired("電話番号", basic.電話番号)
                                              ?? ValidateTelFormat("電話番号", basic.電話番号)),
            OfficeDetailField.Fax => Single(ValidateTelFormat("FAX番号", basic.FAX番号)),
            OfficeDetailField.RepName => Single(ValidateRequired("代表者氏名", basic.代表者氏名)),
            OfficeDetailField.RepPostalCode => Single(ValidatePostalCode("代表者郵便番号", basic.代表者郵便番号)),
            OfficeDetailField.RepPhone => Single(ValidateTelFormat("電話番号", basic.代表者電話番号)),
            OfficeDetailField.RepFax => Single(ValidateTelFormat("FAX番号", basic.代表者FAX番号)),
            OfficeDetailField.RepMobile => Single(ValidateTelFormat("携帯番号", basic.代表者携帯電話番号)),
            OfficeDetailField.RepEmail => Single(ValidateEmail("代表者メールアドレス", basic.代表者メールアドレス)),
            OfficeDetailField.ProcessCode => Single(ValidateProcessCode(basic.処理コード)),
            OfficeDetailField.TaxOffice => Single(MasterCodeExistence.Validate(work.Setting.所得税_税務署コード, context.TaxMap, TaxOfficeLabel)),
            OfficeDetailField.PensionOffice =>
                !context.ShowSyahoInfo
                    ? Array.Empty<string>()
                    : Single(MasterCodeExistence.Validate(work.Syaho.管轄年金事務所コード, context.PensionMap, PensionOfficeLabel)),
            OfficeDetailField.RoundUpSenKenpo => Single(ValidateRoundUpSen(RoundUpSenKenpoLabel, work.Setting.社保_健保_切上額, context.ShowRoundUpSenKenpo)),
            OfficeDetailField.RoundUpSenKonen => Single(ValidateRoundUpSen(RoundUpSenKonenLabel, work.Setting.社保_厚年_切上額, context.ShowRoundUpSenKonen)),
            OfficeDetailField.RosaiCode => Single(MasterCodeExistence.Validate(work.RouhoSet.主となる労災業種, context.RosaiMap, RosaiCodeLabel)),
            // Fields the form names (its blur reports them too) that have no rule.
            OfficeDetailField.Address2 or OfficeDetailField.RepAddress2 or OfficeDetailField.OfficeNumber => Array.Empty<string>(),
            _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。"),
        };
    }

    private static IReadOnlyList<string> Single(string? message)
    {
        // Turns an optional message into an empty list or a one-item list, so every ValidateField
        // branch returns the same type.
        return message is null ? Array.Empty<string>() : [message];
    }

    /// <summary>Blur時にValidateするか</summary>
    public static bool ValidatesOnBlur(OfficeDetailField field)
    {
        // The corporate number and the two postal code fields are not validated on blur. Every
        // other field is.
        return field is not (OfficeDetailField.HoujinNumber
            or OfficeDetailField.PostalCode
            or OfficeDetailField.RepPostalCode);
    }

    /// <summary>
    /// 表示順で最初のエラーフィールドを返す。
    /// </summary>
    public static OfficeDetailField? FirstErrorFieldInDisplayOrder(
        IReadOnlyDictionary<OfficeDetailField, IReadOnlyList<string>> errors)
    {
        // Passes the dictionary's ContainsKey as the test, so the first field in display order
        // that has any error entry is returned, or null if there is none.
        return FirstErrorFocus.FirstInDisplayOrder(_detailDisplayOrder, errors.ContainsKey);
    }

    /// <summary>
    /// 事業所データ取り込みの項目単位検証。
    /// 未対応の fieldId は例外とする。
    /// </summary>
    public static IReadOnlyList<string> ValidateOfficeImportField(string fieldId, string value) => fieldId switch
    {
        "事業所コード" => Msgs(ValidateGallenoCode(value)),
        "事業所名称" => Msgs(ValidateName(value),
                             ByteLimit(fieldId, value, 100)),
        "事業所カナ名" => Msgs(ValidateRequired("事業所名称（カナ）", value),
                               ByteLimit("事業所名称（カナ）", value, 100)),
        "事業所略称" => Msgs(ByteLimit(fieldId, value, 20)),
        "事業所カナ略称" => Msgs(ByteLimit(fieldId, value, 20)),
        "法人番号" => Msgs(DigitsOnly("法人番号", value),
                           ByteLimit(fieldId, value, 13)),
        "郵便番号" => Msgs(ValidateRequired("郵便番号", value) ?? ValidatePostalCode("郵便番号", value),
                           DigitsOnly("郵便番号", value.Replace("-", ""))),
        "都道府県コード" => Msgs(ValidateRequired("都道府県", value),
                                 ByteLimit("都道府県", value, 2)),
        "住所1" => Msgs(ValidateRequired("住所", value),
                        ByteLimit("住所", value, 50)),
        "住所2" => Msgs(ByteLimit(fieldId, value, 50)),
        "住所カナ1" => Msgs(ByteLimit(fieldId, value, 50)),
        "住所カナ2" => Msgs(ByteLimit(fieldId, value, 50)),
        "電話番号" => Msgs(ValidateRequired("電話番号", value)
                                ?? ValidateTelFormat("電話番号", value)),
        "FAX番号" => Msgs(ValidateTelFormat("FAX番号", value)),
        "代表者氏名" => Msgs(ValidateRequired("代表者氏名", value),
                              ByteLimit(fieldId, value, 80)),
        "代表者カナ名" => Msgs(ByteLimit(fieldId, value, 80)),
        "代表者職名" => Msgs(ByteLimit(fieldId, value, 20)),
        "代表者生年月日" => [],
        "代表者郵便番号" => Msgs(ValidatePostalCode("代表者郵便番号", value),
                                 DigitsOnly("代表者郵便番号", value.Replace("-", ""))),
        "代表者都道府県コード" => Msgs(ByteLimit(fieldId, value, 2)),
        "代表者住所1" => Msgs(ByteLimit(fieldId, value, 50)),
        "代表者住所2" => Msgs(ByteLimit(fieldId, value, 50)),
        "代表者住所1カナ" => Msgs(ByteLimit(fieldId, value, 50)),
        "代表者住所2カナ" => Msgs(ByteLimit(fieldId, value, 50)),
        "代表者電話番号" => Msgs(ValidateTelFormat("電話番号", value)),
        "代表者FAX番号" => Msgs(ValidateTelFormat("FAX番号", value)),
        "代表者携帯電話番号" => Msgs(ValidateTelFormat("携帯番号", value)),
        "代表者メールアドレス" => Msgs(ValidateEmail("代表者メールアドレス", value),
                                       ByteLimit(fieldId, value, 320)),
        "事業開始年月日" => Msgs(ValidateYmd("事業開始年月日", value)),
        "契約終了日" => Msgs(ValidateYmd("契約終了日", value)),
        "決算月" => Msgs(ValidateRequired("決算月", value) ?? ValidateFiscalMonth(value)),
        "処理コード" => Msgs(ValidateProcessCode(value)),
        "地区コード" => Msgs(ValidateDistrictCode(value), ByteLimit(fieldId, value, 6)),
        "産業分類コード" => Msgs(ValidateIndustryClassCode(value), ByteLimit(fieldId, value, 5)),
        "メモ" => Msgs(ByteLimit(fieldId, value, 256)),
        "事業形態区分" => [],
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
    };

    /// <summary>
    /// 事業所設定データ取り込みの項目単位検証。
    /// </summary>
    public static IReadOnlyList<string> ValidateOfficeSettingImportField(string fieldId, string value) => fieldId switch
    {
        "所得税_税務署コード" => Msgs(DigitsOnly("所得税_税務署コード", value), ByteLimit(fieldId, value, 5)),
        "有給_付与日数_区分" => [],
        "有給_付与月_初年度" => Msgs(DigitsOnly("有給_付与月_初年度", value), ByteLimit(fieldId, value, PaidGrantMonthDigits)),
        "有給_付与月_開始月_事業所単位" => Msgs(DigitsOnly("有給_付与月_開始月_事業所単位", value), ByteLimit(fieldId, value, PaidGrantMonthDigits)),
        "社保_健保_切上額" => Msgs(IntegerFormat(value), ValidateRoundUpSenImport(RoundUpSenKenpoLabel, value)),
        "社保_厚年_切上額" => Msgs(IntegerFormat(value), ValidateRoundUpSenImport(RoundUpSenKonenLabel, value)),
        "有給_付与日数_初年度" => Msgs(DecimalFormat(value)),
        "有給_付与日数_次年度増加日数" => Msgs(DecimalFormat(value)),
        "有給_付与日数_次次年度増加日数" => Msgs(DecimalFormat(value)),
        "有給_付与日数_上限" => Msgs(DecimalFormat(value)),
        "所得税_年末調整有無"
            or "有給_管理簿作成区分" or "有給_有給管理区分" or "有給_付与月_区分"
            or "労保_端数処理区分"
            or "社保_健保_介護保険料調整方法"
            or "部門使用有無"
            or "給与計算有無"
            or "日付入力形式"
            or "賃金入力方法区分"
            or "所得税_計算区分"
            or "有給_基準日区分"
            or "社保_控除月区分" or "給与現金支払初期値設定区分"
            or "有給_繰越区分"
            or "社保_健保_端数処理法令区分" or "社保_厚年_端数処理法令区分"
            or "社保_健保_端数処理区分" or "社保_厚年_端数処理区分"
            => [],
        _ => throw new ArgumentOutOfRangeException(
            nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
    };

    /// <summary>
    /// 事業所社保情報データ取り込みの項目単位検証。
    /// 書式のない項目は検査しない。
    /// </summary>
    public static IReadOnlyList<string> ValidateOfficeSyahoImportField(string fieldId, string value) => fieldId switch
    {
        "健保_最終番号" => Msgs(DigitsOnly("健保最終番号", value), ByteLimit("健保最終番号", value, 6)),
        "健保_適用年月日" => Msgs(ValidateYmd("健保適用年月日", value)),
        "健保組合コード" => [],

        "健組_編入年月日" => Msgs(ValidateYmd("健保組合 編入年月日", value)),
        "健組_社会保険事業所整理記号_前" => Msgs(ByteLimit("健保組合 整理記号1", value, 4)),
        "健組_社会保険事業所整理記号_後" => Msgs(ByteLimit("健保組合 整理記号2", value, 8)),
        "健組_社会保険事業所番号" => Msgs(DigitsOnly("健保組合 事業所番号", value), ByteLimit("健保組合 事業所番号", value, 6)),

        "厚年_適用年月日" => Msgs(ValidateYmd("厚生年金 適用年月日", value)),
        "基金団体コード" => [],
        "基金_加入年月日" => Msgs(ValidateYmd("基金団体 加入年月日", value)),
        "基金_事業所整理記号_前" => Msgs(ByteLimit("基金団体 整理記号1", value, 4)),
        "基金_事業所整理記号_後" => Msgs(ByteLimit("基金団体 整理記号2", value, 8)),
        "基金_事業所番号" => Msgs(DigitsOnly("基金団体 事業所番号", value), ByteLimit("基金団体 事業所番号", value, 6)),

        "健保_社会保険事業所整理記号_漢字" => Msgs(CharLimit("事業所整理記号 漢字", value, 3)),
        "健保_社会保険事業所整理記号_カナ" => Msgs(CharLimit("事業所整理記号 カナ", value, 4)),
        "健保_社会保険事業所整理記号_協会けんぽ_前" => Msgs(DigitsOnly("事業所整理記号（健保協会用）1", value), ByteLimit("事業所整理記号（健保協会用）1", value, 2)),
        "健保_社会保険事業所整理記号_協会けんぽ_後" => Msgs(DigitsOnly("事業所整理記号（健保協会用）2", value), ByteLimit("事業所整理記号（健保協会用）2", value, 6)),
        "健保_社会保険事業所整理記号_CSV用_数字" => Msgs(DigitsOnly("事業所整理記号（電子申請CSV添付方式用）数字", value), ByteLimit("事業所整理記号（電子申請CSV添付方式用）数字", value, 2)),
        "健保_社会保険事業所整理記号_CSV用_カナ" => Msgs(CharLimit("事業所整理記号（電子申請CSV添付方式用）カナ", value, 4)),
        PensionOfficeLabel => Msgs(DigitsOnly("管轄年金事務所", value), ByteLimit("管轄年金事務所", value, 4)),
        "健保_社会保険事業所番号" => Msgs(DigitsOnly("事業所番号", value), ByteLimit("事業所番号", value, 6)),

        "健保_自動採番" or "厚年_適用区分" or "健保_保険者区分"
            or "健保_協会支部コード" or "特定適用事業所区分" => [],

        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
    };

    /// <summary>
    /// 事業所労保情報データ取り込みの項目単位検証。
    /// 「主となる労災業種」「主となる雇用保険事業種類」はここでは検査しない。
    /// </summary>
    public static IReadOnlyList<string> ValidateOfficeRouhoSettingImportField(string fieldId, string value) => fieldId switch
    {
        "主となる労災業種" => [],
        "主となる雇用保険事業種類" => [],
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
    };

    /// <summary>
    /// Combines several independent checks for one import field into a single list.
    /// </summary>
    private static IReadOnlyList<string> Msgs(params string?[] messages)
    {
        // Drops null results and keeps the order of the rest. For example, Msgs(null, "x", null)
        // gives ["x"], and all nulls give an empty list.
        return messages.Where(m => m is not null).Select(m => m!).ToList();
    }

    private static string? ByteLimit(string label, string value, int maxBytes)
    {
        // An empty value is never over the limit. Otherwise, length is measured by
        // ImportByteCounter in bytes, not characters, so the same limit can fit fewer wide
        // characters.
        return string.IsNullOrEmpty(value) || !ImportByteCounter.ExceedsLength(value, maxBytes)
            ? null
            : MsgText.ByteLen(label, maxBytes);
    }

    private static string? CharLimit(string label, string value, int maxChars)
    {
        // Length counts UTF-16 code units, so a character made of a surrogate pair uses two of the
        // allowed characters.
        return string.IsNullOrEmpty(value) || value.Length <= maxChars
            ? null
            : $"{label}は{UiText.CharLenTip(maxChars)}で入力してください。";
    }

    private static string? DigitsOnly(string label, string value)
    {
        // Blank passes. char.IsAsciiDigit accepts only 0 to 9, so full-width digits, spaces or a
        // hyphen inside the value all get the character-kind message.
        return string.IsNullOrWhiteSpace(value) || value.All(char.IsAsciiDigit)
            ? null
            : MsgText.CharKind(label, InputCharKind.HankakuDigits);
    }

    /// <summary>
    /// One shared message covers both integer and decimal format failures in the settings import.
    /// </summary>
    private const string NumberFormatMessage = "数値形式が不正です";

    private static string? IntegerFormat(string? value)
    {
        // int.TryParse with default styles allows surrounding whitespace and a leading sign but
        // not a decimal point or thousands separators. For example, "1,000" fails.
        return string.IsNullOrWhiteSpace(value) || int.TryParse(value, out _)
            ? null
            : NumberFormatMessage;
    }

    private static string? DecimalFormat(string? value)
    {
        // decimal.TryParse with its default style does accept a decimal point and thousands
        // separators, so values such as "1.5" pass.
        return string.IsNullOrWhiteSpace(value) || decimal.TryParse(value, out _)
            ? null
            : NumberFormatMessage;
    }

    public static string? ValidateRoundUpSen(string label, int? value, bool shown)
    {
        // When the round-up field is hidden, any value, including null, passes.
        if (!shown)
        {
            return null;
        }

        // While the field is shown, null fails, and so does anything outside 1 to
        // RoundUpSenMaxValue (99). For example, 0 and 100 both get the range message, and 1 and 99
        // pass.
        return value is { } amount && amount >= OfficeValidation.RoundUpSenMinValue && amount <= OfficeValidation.RoundUpSenMaxValue
            ? null
            : MsgText.NumberRange(label, OfficeValidation.RoundUpSenMinValue, OfficeValidation.RoundUpSenMaxValue);
    }

    /// <summary>
    /// データ取り込みの切上額文字列の検証。空欄や整数でない値はここでは検査しない。
    /// </summary>
    public static string? ValidateRoundUpSenImport(string label, string? value)
    {
        // Only values that parse as integers reach the range check, with shown forced to true. For
        // example, "150" gets the range message. "abc" returns null here, because IntegerFormat
        // reports it, so no second message is produced.
        return !string.IsNullOrWhiteSpace(value) && int.TryParse(value, out var parsed)
            ? ValidateRoundUpSen(label, parsed, true)
            : null;
    }

    /// <summary>
    /// Byte limit for the two 有給 grant-month import fields, which also must be digits only.
    /// </summary>
    private const int PaidGrantMonthDigits = 2;

    /// <summary>
    /// 既存コードで使われていない最小の事業所コード (1～<see cref="CodeMaxValue"/>) を返す。
    /// 空きがなければ null。
    /// </summary>
    public static int? NextAvailableCode(IEnumerable<string> existingCodes)
    {
        // A set is used, so duplicate codes are harmless. Each later lookup is a constant-time
        // membership test.
        var used = new HashSet<int>();
        foreach (var raw in existingCodes)
        {
            // Entries that are null, non-numeric, or outside 1 to CodeMaxValue are ignored rather
            // than rejected. A null entry is treated as an empty string.
            if (int.TryParse((raw ?? "").Trim(), out var n) && n >= 1 && n <= CodeMaxValue)
            {
                used.Add(n);
            }
        }
        // The scan goes up from 1. For example, existing codes {"1", "2", "5"} give 3. In the
        // worst case it checks every value up to CodeMaxValue.
        for (var i = 1; i <= CodeMaxValue; i++)
        {
            if (!used.Contains(i))
            {
                return i;
            }
        }
        // Reached only when every code from 1 to CodeMaxValue is already in use.
        return null;
    }

    /// <summary>処理コードを正規化した値を返す。</summary>
    public static string CanonicalizeProcessCode(string? value) => ProcessCode.FromInput(value).Value ?? "";

    /// <summary>処理コードの値検査 (数字6桁以内)。</summary>
    public static string? ValidateProcessCode(string? value)
    {
        // Whether the value passes is decided entirely by ProcessCode.IsValid. This method only
        // supplies the six-digit message.
        return ProcessCode.IsValid(value)
            ? null
            : MsgText.DigitsMax("処理コード", 6);
    }

    public static string? ValidateDistrictCode(string? value)
    {
        // The label comes from the field display name, so the message matches the screen label.
        return ValidateHankakuAlnum(OfficeFields.地区コード.Display, value);
    }

    public static string? ValidateIndustryClassCode(string? value)
    {
        return ValidateHankakuAlnum(OfficeFields.産業分類コード.Display, value);
    }

    private static string? ValidateHankakuAlnum(string label, string? value)
    {
        // Blank passes. Any character outside the ASCII letters and digits, including a space or a
        // hyphen, gets the character-kind message.
        return string.IsNullOrWhiteSpace(value) || value.All(IsHankakuAlnumChar)
            ? null
            : MsgText.CharKind(label, InputCharKind.HankakuAlnum);
    }

    private static bool IsHankakuAlnumChar(char c)
    {
        // Explicit ranges keep this to ASCII only, so full-width letters and digits do not count
        // as half-width alphanumerics.
        return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
    }
}
