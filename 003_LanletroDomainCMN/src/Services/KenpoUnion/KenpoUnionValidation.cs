/*
 * Validates the fields of the health-insurance-union master edit form and its import rows, and
 * detects rate cards that share a start date. The single-value validators return a message string,
 * or null when the value passes. ValidateField, ValidateImportField and the private CodeErrors and
 * InsurerNumberErrors wrap those results in lists, so one field can report several messages at
 * once. ValidateAllDetailed walks the shared display-order array and keeps only fields with
 * errors. FirstErrorFieldInDisplayOrder and SectionOf read that same array, so it decides which
 * fields are checked and in what order. Rate checks cover ten rates per burden record;
 * SyahoRateHistory compares start-date strings across the visible cards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

/// <summary>健保組合マスタ編集の入力検証（基本項目・固有届名称・料率）。</summary>
public static class KenpoUnionValidation
{
    /// <summary>健保組合コードの桁数（半角数字2桁）。</summary>
    public const int CodeMaxLength = 2;

    /// <summary>健保組合名称の上限バイト。</summary>
    public const int NameMaxByteLength = 72;

    /// <summary>保険者番号の上限バイト。</summary>
    public const int InsurerNumberMaxByteLength = 8;

    /// <summary>住所1の上限バイト。</summary>
    public const int Address1MaxByteLength = 50;
    /// <summary>住所2の上限バイト。</summary>
    public const int Address2MaxByteLength = 40;
    /// <summary>電話番号の上限バイト。</summary>
    public const int TelMaxByteLength = 13;
    /// <summary>FAX番号の上限バイト。</summary>
    public const int FaxMaxByteLength = 13;
    /// <summary>調整方法の最大文字数。</summary>
    public const int AdjustMethodMaxLength = 1;
    /// <summary>固有項目名称の上限バイト。</summary>
    public const int UniqueItemNameMaxByteLength = 10;
    /// <summary>メモの最大文字数。</summary>
    public const int MemoMaxLength = 100;
    /// <summary>適用開始日の書式（yyyyMMdd）。</summary>
    public const string ApplyStartDateFormat = "yyyyMMdd";
    /// <summary>料率の小数点以下桁数。</summary>
    public const int RateScale = 3;

    /// <summary>健保組合コードの値域下限。</summary>
    public const int CodeMinValue = 1;
    /// <summary>健保組合コードの値域上限。</summary>
    public const int CodeMaxValue = 99;

    /// <summary>健保組合コードが半角数字でないときのメッセージ。</summary>
    public const string CodeNotDigitMessage = "健保組合コードは半角数字で入力してください。";
    /// <summary>保険者番号が半角数字でないときのメッセージ。</summary>
    public const string InsurerNumberNotDigitMessage = "保険者番号は半角数字で入力してください。";

    /// <summary>コードにゼロ詰め等利用者入力の桁数を適用した値域メッセージ（「健保組合コードは01〜99で入力してください。」）。</summary>
    public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("健保組合コード", CodeMinValue, CodeMaxValue, CodeMaxLength);

    /// <summary>コードの値域を検証するとき（アクションボタン系）は <paramref name="enforceRange"/> を <c>true</c> で渡す。</summary>
    /// <param name="code">検証する健保組合コード。</param>
    /// <param name="enforceRange">コードの値域を検証する場合は <c>true</c>。</param>
    /// <returns>エラーメッセージ。正常なら null。</returns>
    public static string? ValidateCode(string? code, bool enforceRange = false)
    {
        // Null, empty and whitespace-only input all count as missing, so the required message wins
        // before either the range check or the length check runs.
        if (string.IsNullOrWhiteSpace(code))
            return NsValidationMessages.Required;

        // Range mode and length mode are exclusive: with enforceRange the length limit is not
        // checked on its own, and without it digits and range are not checked here at all.
        if (enforceRange)
        {
            // The canonical form, not the raw input, is tested. For example, if it is "05", it is
            // all digits, parses to 5, and lies within 1..99, so it passes; "00" parses to 0 and
            // gets the range message.
            var c = CanonicalizeCode(code);
            if (!c.IsHalfWidthDigits() || !int.TryParse(c, out var v) || v < CodeMinValue || v > CodeMaxValue)
                return CodeRangeMessage;
        }
        else if (code.Trim().Length > CodeMaxLength)
            return MsgText.ByteLen("健保組合コード", CodeMaxLength, TextLengthCharKind.Hankaku);
        // Reached when the code is present and passes whichever check the mode selected.
        return null;
    }

    /// <summary>健保組合コードを正規化して返す（<see cref="KenpoUnionCode"/> の正規化規則を参照する）。</summary>
    /// <param name="code">正規化する健保組合コード。</param>
    /// <returns>正規化した健保組合コード文字列。</returns>
    public static string CanonicalizeCode(string? code) => KenpoUnionCode.FromInput(code).Value ?? "";
    /// <summary>健保組合名称の検証。</summary>
    /// <param name="name">検証する健保組合名称。</param>
    /// <returns>エラーメッセージ。正常なら null。</returns>
    public static string? ValidateName(string? name)
    {
        // The name is required, so blank input returns the required message rather than null.
        if (string.IsNullOrWhiteSpace(name))
            return NsValidationMessages.Required;
        // Trimming first means leading and trailing spaces do not count toward the 72-byte limit
        // measured by ByteLen.
        if (name.Trim().ByteLen() > NameMaxByteLength)
            return MsgText.ByteLen("健保組合名称", NameMaxByteLength, TextLengthCharKind.HalfAndFull);
        return null;
    }

    /// <summary>保険者番号の検証（任意。桁数ではなくバイト上限で制御）。</summary>
    /// <param name="value">検証する保険者番号。</param>
    /// <returns>エラーメッセージ。正常なら null。</returns>
    public static string? ValidateInsurerNumber(string? value)
    {
        // The insurer number is optional, so blank input is valid and the byte limit is checked
        // only when something is entered.
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Only the byte length is checked here; the half-width-digit check lives in
        // InsurerNumberErrors, so callers needing both messages go through that method.
        if (value.Trim().ByteLen() > InsurerNumberMaxByteLength)
            return MsgText.ByteLen("保険者番号", InsurerNumberMaxByteLength, TextLengthCharKind.Hankaku);
        return null;
    }

    /// <summary>都道府県コード（2桁数値コード）。</summary>
    public static string? ValidatePrefectureCode(string? value)
        => PrefectureCode.IsValid(value) ? null : MsgText.DigitsExact("都道府県コード", 2);

    /// <summary>郵便番号（7桁）。</summary>
    public static string? ValidatePostalCode(string? value)
        => PostalCode.IsValid(value, true) ? null : "郵便番号は7桁で入力してください。";

    /// <summary>住所1（50バイト以内・任意）。</summary>
    public static string? ValidateAddress1(string? value)
    {
        // Optional field: blank passes, and otherwise the trimmed value must fit in 50 bytes.
        if (string.IsNullOrWhiteSpace(value)) return null;
        // A null return means the value fits, so callers can wrap the result with Single without
        // further checks.
        return value.Trim().ByteLen() > Address1MaxByteLength
            ? MsgText.ByteLen("住所1", Address1MaxByteLength, TextLengthCharKind.HalfAndFull)
            : null;
    }

    /// <summary>住所2（40バイト以内・任意）。</summary>
    public static string? ValidateAddress2(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        return value.Trim().ByteLen() > Address2MaxByteLength
            ? MsgText.ByteLen("住所2", Address2MaxByteLength, TextLengthCharKind.HalfAndFull)
            : null;
    }

    /// <summary>電話番号の検証。</summary>
    public static string? ValidateTel(string? value) => TelNumber.Validate(value, "電話番号");

    /// <summary>FAX番号の検証。</summary>
    public static string? ValidateFax(string? value) => TelNumber.Validate(value, "FAX番号");

    /// <summary>調整方法（任意）。空文字・空白は「未設定」であり不正ではない。値が入る場合は半角1文字まで。</summary>
    public static string? ValidateAdjustMethod(string? value)
    {
        // Blank means the adjustment method is unset, which is valid.
        if (string.IsNullOrWhiteSpace(value)) return null;
        // This counts characters with Length rather than bytes with ByteLen, so the limit of 1
        // means one trimmed character.
        return value.Trim().Length <= AdjustMethodMaxLength
            ? null
            : MsgText.ByteLen("計算方法", AdjustMethodMaxLength, TextLengthCharKind.Hankaku);
    }

    /// <summary>固有項目名称（任意・最大10バイト）。</summary>
    public static string? ValidateUniqueItemName(string? value)
    {
        // Shared by all six unique form-name fields, on the screen and in import: blank passes,
        // and otherwise the trimmed value must fit in 10 bytes.
        if (string.IsNullOrWhiteSpace(value)) return null;
        return value.Trim().ByteLen() > UniqueItemNameMaxByteLength
            ? MsgText.ByteLen("固有項目名称", UniqueItemNameMaxByteLength, TextLengthCharKind.HalfAndFull)
            : null;
    }

    /// <summary>適用開始日の検証（必須・yyyyMMdd）。</summary>
    public static string? ValidateApplyStartDate(string? value)
    {
        // The apply-start date is required, unlike most fields in this class.
        if (string.IsNullOrWhiteSpace(value))
            return NsValidationMessages.Required;
        // TryParseExact with the invariant culture demands exactly eight digits forming a real
        // calendar day, so a value whose day does not exist in its month fails even though its
        // shape is right; trimming first keeps surrounding spaces from causing a failure.
        return DateTime.TryParseExact(value.Trim(), ApplyStartDateFormat, CultureInfo.InvariantCulture,
            DateTimeStyles.None, out _)
            ? null
            : "適用開始日が正しくありません。";
    }

    /// <summary>料率の検証（0.000〜100.000、小数第3位まで）。</summary>
    public static string? ValidateRate(decimal value)
    {
        // Both bounds are inclusive, so 0 and 100 pass, and this check runs before the
        // decimal-place check; 100.0001 therefore gets the range message, not the scale message.
        if (value < RateMin || value > RateMax)
            return MsgText.NumberRange("料率", 0, MemoMaxLength);
        // Rounding to 3 places changes the value only when a fourth or later decimal digit is
        // nonzero. 9.1234 becomes 9.123 and fails; 9.1230 compares equal to 9.123 because decimal
        // equality ignores trailing zeros, so it passes.
        if (decimal.Round(value, RateScale) != value)
            return MsgText.DecimalPlaces("料率", RateScale);
        // Null means the rate is within 0..100 and has at most three decimal places.
        return null;
    }

    /// <summary>複数の料率を順に検証し、最初のエラーを返す。</summary>
    public static string? ValidateRates(IEnumerable<decimal> rates)
    {
        // The loop stops at the first failing rate, so only one message is ever returned, in
        // enumeration order.
        foreach (var r in rates)
        {
            // Each rate goes through the full range-then-scale check of ValidateRate.
            var e = ValidateRate(r);
            // A non-null result is the first failing rate's message.
            if (e != null)
                return e;
        }
        // An empty sequence, or one where every rate passes, yields null.
        return null;
    }

    /// <summary>負担区分1件分の料率10種を列挙する。</summary>
    public static IEnumerable<decimal> BurdenRates(SyahoRateBurden b) => new[]
    {
        b.健保料率, b.調整料率, b.小計料率, b.介護料率, b.合計料率, b.特定料率,
        b.賞与料率, b.賞与介護料率, b.支援料率, b.賞与支援料率
    };

    /// <summary>
    /// True only when all ten rates of one burden record pass both the range and scale checks;
    /// HasCardError applies this to the employee side and the employer side.
    /// </summary>
    private static bool BurdenInRange(SyahoRateBurden b) => ValidateRates(BurdenRates(b)) == null;

    /// <summary>料率行の値域チェック（保存可否判定用）。従業員・事業主のいずれかにエラーがあれば <c>true</c>。</summary>
    public static bool HasCardError(SyahoRateViewDto c)
        => !BurdenInRange(c.従業員) || !BurdenInRange(c.事業主);

    /// <summary>
    /// 指定フィールド 1 件だけを検証する。
    /// 規則が未定義のフィールドは例外とする。
    /// </summary>
    /// <param name="field">検証対象フィールド。</param>
    /// <param name="dto">検証する健保組合マスタ編集データ。</param>
    /// <param name="enforceCodeRange">健保組合コードの値域を検証する場合は <c>true</c>。</param>
    /// <returns>エラーがあれば非空のリスト、無ければ空を返す。</returns>
    public static IReadOnlyList<string> ValidateField(KenpoUnionErrorField field, KenpoUnionMasterEdit dto, bool enforceCodeRange = false) => field switch
    {
        KenpoUnionErrorField.Code => CodeErrors(dto.健保組合コード.Value, enforceCodeRange),
        KenpoUnionErrorField.InsurerNumber => InsurerNumberErrors(dto.保険者番号),
        KenpoUnionErrorField.Name => Single(ValidateName(dto.健保組合名称)),
        KenpoUnionErrorField.PrefectureCode => Single(ValidatePrefectureCode(dto.都道府県コード)),
        KenpoUnionErrorField.PostalCode => Single(ValidatePostalCode(dto.郵便番号)),
        KenpoUnionErrorField.Address1 => Single(ValidateAddress1(dto.住所1)),
        KenpoUnionErrorField.Address2 => Single(ValidateAddress2(dto.住所2)),
        KenpoUnionErrorField.Tel => Single(ValidateTel(dto.電話番号)),
        KenpoUnionErrorField.Fax => Single(ValidateFax(dto.FAX番号)),
        KenpoUnionErrorField.KaigoAdjustMethod => Single(ValidateAdjustMethod(dto.健組介護保険料調整方法)),
        KenpoUnionErrorField.ChoseiAdjustMethod => Single(ValidateAdjustMethod(dto.健組調整保険料調整方法)),
        KenpoUnionErrorField.ShikakuShutokuName => Single(ValidateUniqueItemName(dto.資格取得届名称)),
        KenpoUnionErrorField.ShikakuSoushitsuName => Single(ValidateUniqueItemName(dto.資格喪失届名称)),
        KenpoUnionErrorField.SanteiKisoName => Single(ValidateUniqueItemName(dto.算定基礎届名称)),
        KenpoUnionErrorField.GetsugakuHenkouName => Single(ValidateUniqueItemName(dto.月額変更届名称)),
        KenpoUnionErrorField.ShoyoShiharaiName => Single(ValidateUniqueItemName(dto.賞与支払届名称)),
        KenpoUnionErrorField.HifuyoshaIdouName => Single(ValidateUniqueItemName(dto.被扶養者異動届名称)),
        _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。"),
    };

    /// <summary>コードの複数エラー（桁数＋数値形式）。桁数エラーと形式エラーを同時に示す。</summary>
    /// <param name="code">検証する健保組合コード（半角数字）。</param>
    /// <param name="enforceRange">値域制約を適用する場合は <c>true</c>。</param>
    /// <returns>エラーメッセージのリスト。</returns>
    private static IReadOnlyList<string> CodeErrors(string? code, bool enforceRange = false)
    {
        // A blank code returns only the required message, which the non-range ValidateCode call
        // always yields for blank input, hence the null-forgiving operator.
        if (string.IsNullOrWhiteSpace(code))
            return new[] { ValidateCode(code)! };
        // In range mode the digit and range checks are already inside ValidateCode, so one list
        // entry at most is returned.
        if (enforceRange)
            return Single(ValidateCode(code, enforceRange: true));
        // Outside range mode the length and digit checks run independently, so both messages can
        // appear together.
        var errors = new List<string>();
        // Without enforceRange, ValidateCode reports only a trimmed length over 2 here.
        var lenError = ValidateCode(code);
        // The length error comes first in the list, then the format error.
        if (lenError != null)
            errors.Add(lenError);
        // Example: "abc" gets both the length and the not-digit message, "1a" gets only the
        // not-digit message, and "123" gets only the length message.
        if (!code.Trim().IsHalfWidthDigits())
            errors.Add(CodeNotDigitMessage);
        // An empty list means the code passed.
        return errors;
    }

    /// <summary>保険者番号の複数エラー（桁数＋数値形式）。</summary>
    /// <param name="value">検証する保険者番号。</param>
    /// <returns>エラーメッセージのリスト。</returns>
    private static IReadOnlyList<string> InsurerNumberErrors(string? value)
    {
        // The insurer number is optional, so blank input produces no errors rather than a required
        // message.
        if (string.IsNullOrWhiteSpace(value))
            return Array.Empty<string>();
        // As with the code, the byte-limit and digit-format messages are collected separately and
        // may both be present.
        var errors = new List<string>();
        // The blank case has already returned, so this call reports only the 8-byte limit.
        var lenError = ValidateInsurerNumber(value);
        if (lenError != null)
            errors.Add(lenError);
        // The digit test uses the trimmed value, so surrounding spaces alone do not trigger the
        // format message.
        if (!value.Trim().IsHalfWidthDigits())
            errors.Add(InsurerNumberNotDigitMessage);
        // Returns an empty list when the number fits and is all half-width digits.
        return errors;
    }

    /// <summary>単一メッセージをコレクションへ包む。</summary>
    /// <param name="message">包むメッセージ。null の場合は空を返す。</param>
    /// <returns>単一メッセージを含む読み取り専用リスト、または空。</returns>
    private static IReadOnlyList<string> Single(string? message)
        => message == null ? Array.Empty<string>() : new[] { message };

    /// <summary>Blur 検証の対象かどうかを返す。郵便番号は Save/FormSubmit 時のみ検証する。</summary>
    /// <param name="field">検証対象のフィールド。</param>
    /// <returns>Blur 検証対象なら <c>true</c>。</returns>
    public static bool ValidatesOnBlur(KenpoUnionErrorField field) => field is not KenpoUnionErrorField.PostalCode;

    /// <summary>
    /// Save 時: エラーのあるフィールドをマッピングで返す。
    /// 1件も無ければ空。<paramref name="enforceCodeRange"/> はアクションボタン系から <c>true</c> で渡す。
    /// </summary>
    /// <param name="dto">検証する健保組合マスタ編集データ。</param>
    /// <param name="enforceCodeRange">健保組合コードの値域を検証する場合は <c>true</c>。</param>
    /// <returns>検証エラーがあるフィールドのマッピング。</returns>
    public static IReadOnlyDictionary<KenpoUnionErrorField, IReadOnlyList<string>> ValidateAllDetailed(KenpoUnionMasterEdit dto, bool enforceCodeRange = false)
    {
        // Only fields with at least one message become keys, so an empty dictionary means the
        // whole form is valid.
        var result = new Dictionary<KenpoUnionErrorField, IReadOnlyList<string>>();
        // Fields are visited in display order; the dictionary's own iteration order is not relied
        // on, and FirstErrorFieldInDisplayOrder re-reads this array for that reason.
        foreach (var field in _displayOrder)
        {
            // ValidateField throws for any field without a rule, so every entry in the display
            // order needs a matching switch arm.
            var errors = ValidateField(field, dto, enforceCodeRange);
            // Fields with no errors are left out rather than stored as empty lists.
            if (errors.Count > 0)
                result[field] = errors;
        }
        // Callers check for errors by testing whether this dictionary is empty.
        return result;
    }

    /// <summary>
    /// This array is the single ordering of validated fields: ValidateAllDetailed checks only these
    /// fields, focus selection uses its order, and SectionOf rejects anything not listed. A new
    /// field must be added both here and to the ValidateField switch.
    /// </summary>
    private static readonly KenpoUnionErrorField[] _displayOrder =
    {
        KenpoUnionErrorField.Code,
        KenpoUnionErrorField.Name,
        KenpoUnionErrorField.InsurerNumber,
        KenpoUnionErrorField.PostalCode,
        KenpoUnionErrorField.PrefectureCode,
        KenpoUnionErrorField.Address1,
        KenpoUnionErrorField.Address2,
        KenpoUnionErrorField.Tel,
        KenpoUnionErrorField.Fax,
        KenpoUnionErrorField.KaigoAdjustMethod,
        KenpoUnionErrorField.ChoseiAdjustMethod,
        KenpoUnionErrorField.ShikakuShutokuName,
        KenpoUnionErrorField.ShikakuSoushitsuName,
        KenpoUnionErrorField.SanteiKisoName,
        KenpoUnionErrorField.GetsugakuHenkouName,
        KenpoUnionErrorField.ShoyoShiharaiName,
        KenpoUnionErrorField.HifuyoshaIdouName,
    };

    /// <summary>検証で利用する画面表示順のフィールド列。</summary>
    public static IReadOnlyList<KenpoUnionErrorField> DisplayOrder => _displayOrder;

    /// <summary>
    /// エラーのあるフィールドを画面の出現順に選ぶ（Dictionary 反復順に依存しない）。
    /// フィールド列は画面表示順(<see cref="DisplayOrder"/>)のため、呼び出し側はここを参照しフィールドを再定義しない。
    /// </summary>
    /// <param name="fieldErrors">検証エラーのあるフィールドのマッピング。</param>
    /// <returns>エラーのある最初のフィールド。エラーが無い場合は <c>null</c>。</returns>
    public static KenpoUnionErrorField? FirstErrorFieldInDisplayOrder(IReadOnlyDictionary<KenpoUnionErrorField, IReadOnlyList<string>> fieldErrors)
        => Lanletro.Shared.Components.Forms.FirstErrorFocus.FirstInDisplayOrder(_displayOrder, fieldErrors.ContainsKey);
    /// <summary>
    /// 検証エラーが起きたフィールドが健保組合編集画面のどの節に属するかを返す。
    /// </summary>
    /// <param name="field">エラーフィールド。</param>
    /// <returns>該当節（基本節＝<see cref="KenpoUnionSection.Basic"/>／固有届名称＝<see cref="KenpoUnionSection.Unique"/>）。</returns>
    public static KenpoUnionSection SectionOf(KenpoUnionErrorField field)
    {
        // Array.IndexOf returns -1 for a field missing from the display order, which is rejected
        // instead of being silently treated as basic.
        if (Array.IndexOf(_displayOrder, field) < 0)
            throw new ArgumentOutOfRangeException(nameof(field), field, "画面表示順(_displayOrder)に未登録のフィールドです。");
        // The six unique form-name fields map to the unique section; every other listed field maps
        // to the basic section.
        return field switch
        {
            KenpoUnionErrorField.ShikakuShutokuName
                or KenpoUnionErrorField.ShikakuSoushitsuName
                or KenpoUnionErrorField.SanteiKisoName
                or KenpoUnionErrorField.GetsugakuHenkouName
                or KenpoUnionErrorField.ShoyoShiharaiName
                or KenpoUnionErrorField.HifuyoshaIdouName => KenpoUnionSection.Unique,
            _ => KenpoUnionSection.Basic,
        };
    }

    /// <summary>
    /// 負担区分の小計料率を再計算する。
    /// </summary>
    public static void RecalcSubtotal(SyahoRateBurden b) => b.RecalcSubtotal();

    /// <summary>健保組合編集の取込1行を fieldId 別の規則で検証する（同一項目の Blur と同じ規則を参照する）。</summary>
    /// <param name="fieldId">取込項目の fieldId。</param>
    /// <param name="value">検証する値。</param>
    /// <returns>エラー有りのとき非空のメッセージ一覧、無しのとき空。</returns>
    /// <exception cref="ArgumentOutOfRangeException">規則が未定義の fieldId。規則漏れの黙殺を避ける。</exception>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string value) => fieldId switch
    {
        "健保組合コード" => CodeErrors(value, enforceRange: true), // 取込は検索キーなので値域も検証する
        "健保組合名称" => Single(ValidateName(value)),
        "保険者番号" => InsurerNumberErrors(value),
        "都道府県コード" => Single(ValidatePrefectureCode(value)),
        "郵便番号" => Single(Lanletro.Shared.ValueObjects.PostalCode.IsValid(value, false) ? null : "郵便番号は7桁で入力してください。"),
        "住所1" => Single(ValidateAddress1(value)),
        "住所2" => Single(ValidateAddress2(value)),
        "電話番号" => Single(ValidateTel(value)),
        "FAX番号" => Single(ValidateFax(value)),
        "健組介護保険料調整方法" or "健組調整保険料調整方法" => Single(ValidateAdjustMethod(value)),
        "資格取得届名称" or "資格喪失届名称"
            or "算定基礎届名称" or "月額変更届名称"
            or "賞与支払届名称" or "被扶養者異動届名称" => Single(ValidateUniqueItemName(value)),
        "メモ" => Single(ValidateMemo(value)),
        _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
    };
    /// <summary>メモ欄の値域（任意入力・100文字まで）。</summary>
    public static string? ValidateMemo(string? value)
    {
        // The memo is optional; blank input passes.
        if (string.IsNullOrWhiteSpace(value))
            return null;
        // Only the character count is checked, against a limit of 100. ImportByteCounter both
        // makes the test and builds the message, so the memo check matches the rules used by
        // import.
        return ImportByteCounter.ExceedsCharLength(value, MemoMaxLength)
            ? ImportByteCounter.CharLengthErrorMessage(value, MemoMaxLength)
            : null;
    }
    /// <summary>料率の最小値。</summary>
    public const decimal RateMin = 0m;
    /// <summary>料率の最大値。</summary>
    public const decimal RateMax = 100m;
    /// <summary>健保組合コードが既に存在するときのメッセージ。</summary>
    public static readonly string CodeDuplicateMessage = MsgText.AlreadyExists(KenpoUnionFields.Code.Display);
}

/// <summary>適用開始月の重複検出。</summary>
public static class SyahoRateHistory
{
    /// <summary>同じ適用開始日を持つ他のカードがあるかを検出する。</summary>
    /// <param name="liveCards">表示中のカード一覧。</param>
    /// <param name="newStart">検出対象の適用開始日（yyyyMMdd）。</param>
    /// <param name="isSameCard">自身のカードを除外する判定。</param>
    /// <returns>重複があれば非空の文字列、無ければ null</returns>
    public static string? ValidateDuplicatePeriod(
        IEnumerable<SyahoRateViewDto> liveCards,
        string newStart,
        Func<SyahoRateViewDto, bool> isSameCard)
    {
        // Start dates are compared as plain strings, so they must share the same yyyyMMdd form.
        // isSameCard excludes the card being edited, so saving a card with its own unchanged start
        // date is not reported as a duplicate.
        if (liveCards.Any(c => c.適用開始日 == newStart && !isSameCard(c)))
            return DuplicatePeriodMessage;
        // Null means no other visible card has the same start date, including when the card list
        // is empty.
        return null;
    }

    /// <summary>重複検出のメッセージ。</summary>
    public static readonly string DuplicatePeriodMessage = MsgText.AlreadyExists("適用開始月の料率");
}
