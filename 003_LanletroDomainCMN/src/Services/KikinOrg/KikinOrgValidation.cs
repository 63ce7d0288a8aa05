/*
 * Field rules for the fund organization master, used both on the edit screen and during CSV
 * import; each check returns a message, or null or an empty list when the value is valid.
 * Single-value Validate methods check one field. CodeErrors and KikinNumberErrors combine length
 * and digit checks into lists. ValidateField dispatches by KikinOrgField for screen editing, and
 * ValidateImportField dispatches by CSV header name. ValidateAllDetailed runs ValidateField over
 * _displayOrder and keeps only fields with errors, so callers can focus the top-most field in
 * error. Code and name are required; postal code is required on screen but optional on import;
 * other blank values pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg
{
    /// <summary>
    /// 基金団体マスタメンテナンスの共通妥当性規則。
    /// キーは「基金団体コード(2桁)」で、必須チェック等の文言は全体共通規約に従う。
    /// </summary>
    public static class KikinOrgValidation
    {
        /// <summary>
        /// ValidateCode compares this with the trimmed character count, not a byte count.
        /// </summary>
        public const int CodeMaxLength = 2;
        /// <summary>
        /// The byte limits are checked with ByteLen on the trimmed value.
        /// </summary>
        public const int NameMaxByteLength = 72;
        public const int KikinNumberMaxByteLength = 4;
        public const int Address1MaxByteLength = 50;
        public const int Address2MaxByteLength = 40;
        public const int Address3MaxByteLength = 40;
        public const int TelMaxByteLength = 13;
        public const int FaxMaxByteLength = 13;
        /// <summary>
        /// Built once when the type is initialized.
        /// </summary>
        public static readonly string CodeDuplicateMessage = MsgText.AlreadyExists("基金団体コード");
        /// <summary>
        /// Zero falls outside the range, so code 0 gets CodeRangeMessage.
        /// </summary>
        public const int CodeMinValue = 1;

        /// <summary>基金団体コードの許容上限値（1～99）。この範囲を外れた値は仕様上取込不可とする。</summary>
        public const int CodeMaxValue = 99;

        /// <summary>
        /// Fixes the order used by ValidateAllDetailed, FirstErrorFieldInDisplayOrder and
        /// SectionOf; postal code comes before prefecture code here.
        /// </summary>
        private static readonly KikinOrgField[] _displayOrder =
        {
            KikinOrgField.Code,
            KikinOrgField.Name,
            KikinOrgField.KikinNumber,
            KikinOrgField.PostalCode,
            KikinOrgField.PrefectureCode,
            KikinOrgField.Address1,
            KikinOrgField.Address2,
            KikinOrgField.Tel,
            KikinOrgField.Fax
        };

        /// <summary>基金団体コードの半角数字以外の入力時の文言（共通規約 CHK_NUMBER「##項目名##に不正な値が入っています。」）。</summary>
        public static string CodeNotDigitMessage => MsgText.CharKind("基金団体コード", InputCharKind.HankakuDigits);

        /// <summary>基金番号の半角数字以外の入力時の文言（共通規約 CHK_NUMBER「##項目名##に不正な値が入っています。」）。</summary>
        public static string KikinNumberNotDigitMessage => MsgText.CharKind("基金番号", InputCharKind.HankakuDigits);

        /// <summary>基金団体コードの範囲外（0(DB使用禁止値)・100以上）の文言（共通規約 CHK_KATA_NUMHV_RANGE）。</summary>
        public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("基金団体コード", CodeMinValue, CodeMaxValue, CodeMaxLength);

        /// <summary>
        /// 基金団体コードを検証する（必須・2桁）。
        /// enforceRange 指定時は1～99（共通規約 CHK_KATA_NUMHV_RANGE）の範囲制約を適用する。
        /// </summary>
        public static string? ValidateCode(string? code, bool enforceRange = false)
        {
            // Whitespace-only input counts as missing in both modes.
            if (string.IsNullOrWhiteSpace(code))
                return NsValidationMessages.Required;
            if (enforceRange)
            {
                // The code is canonicalized before parsing; for example, input "1" becomes "01",
                // parses to 1 and passes, while any input that parses to 0 or above 99 returns
                // CodeRangeMessage.
                var canon = CanonicalizeCode(code);
                if (!canon.IsHalfWidthDigits()) return CodeRangeMessage; // 数字以外（全角数字を含む）も範囲エラー側に寄せる
                if (!int.TryParse(canon, out var rangeValue) || rangeValue < CodeMinValue || rangeValue > CodeMaxValue)
                    return CodeRangeMessage;
                return null;
            }
            // Without range checking, only the trimmed length is tested; for example, "123" has 3
            // characters, more than 2, and fails. The digit check lives in CodeErrors.
            return code.Trim().Length > CodeMaxLength
                ? MsgText.ByteLen("基金団体コード", CodeMaxLength, TextLengthCharKind.Hankaku)
                : null;
        }

        /// <summary>基金団体コードを2桁（数値は01形式にパディング）へ正規化する。値オブジェクト KikinOrgCode と同一規則。</summary>
        public static string CanonicalizeCode(string code)
            => KikinOrgCode.FromInput(code).Value ?? "";

        /// <summary>基金団体名称を検証する（BR-04: 必須・72バイト）。</summary>
        public static string? ValidateName(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return NsValidationMessages.Required;
            }

            // Surrounding spaces are trimmed before counting bytes, so trailing blanks do not push
            // a name over the 72-byte limit.
            return name.Trim().ByteLen() > NameMaxByteLength
                ? MsgText.ByteLen("基金団体名称", NameMaxByteLength)
                : null;
        }

        /// <summary>基金番号（4バイト以内）を検証する。</summary>
        public static string? ValidateKikinNumber(string? value)
        {
            // The fund number is optional, so blank input passes.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            return value.Trim().ByteLen() > KikinNumberMaxByteLength
                ? MsgText.ByteLen("基金番号", KikinNumberMaxByteLength, TextLengthCharKind.Hankaku)
                : null;
        }

        /// <summary>都道府県コード（半角数字2桁）を検証する。</summary>
        public static string? ValidatePrefectureCode(string? value)
            => PrefectureCode.IsValid(value) ? null : MsgText.DigitsExact("都道府県コード", 2);

        /// <summary>郵便番号（7桁・必須）を検証する。</summary>
        public static string? ValidatePostalCode(string? value)
            => PostalCode.IsValid(value, required: true) ? null : "郵便番号は7桁で入力してください。";

        /// <summary>住所1（50バイト以内）を検証する。</summary>
        public static string? ValidateAddress1(string? value)
        {
            // Optional field; only non-blank values are checked for length.
            if (string.IsNullOrWhiteSpace(value)) return null;
            return value.Trim().ByteLen() > Address1MaxByteLength
                ? MsgText.ByteLen("住所1", Address1MaxByteLength)
                : null;
        }

        /// <summary>住所2（40バイト以内）を検証する。</summary>
        public static string? ValidateAddress2(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            return value.Trim().ByteLen() > Address2MaxByteLength
                ? MsgText.ByteLen("住所2", Address2MaxByteLength)
                : null;
        }

        /// <summary>住所3（40バイト以内）を検証する（住所2と同規則・BR-05）。</summary>
        public static string? ValidateAddress3(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            return value.Trim().ByteLen() > Address3MaxByteLength
                ? MsgText.ByteLen("住所3", Address3MaxByteLength)
                : null;
        }

        /// <summary>
        /// Telephone and fax share the TelNumber rule and differ only in the field name used in the
        /// message.
        /// </summary>
        public static string? ValidateTel(string? value) => TelNumber.Validate(value, "電話番号");

        public static string? ValidateFax(string? value) => TelNumber.Validate(value, "FAX番号");

        private static IReadOnlyList<string> CodeErrors(string? code, bool enforceRange = false)
        {
            // ValidateCode returns the Required message for blank input, so the result here is
            // non-null and the list has exactly one entry.
            if (string.IsNullOrWhiteSpace(code))
            {
                return new[] { ValidateCode(code)! };
            }
            if (enforceRange)
            {
                // In range mode there is at most one message, because non-digit input is also
                // reported as a range error.
                return Single(ValidateCode(code, enforceRange: true)); // 数字以外（全角数字を含む）は範囲文言に寄せる
            }
            var errors = new List<string>();
            // Length and digit errors are collected separately, so "1a2" yields two messages:
            // length over 2 and not half-width digits.
            var lenError = ValidateCode(code);
            if (lenError != null) errors.Add(lenError);
            if (!code.Trim().IsHalfWidthDigits()) errors.Add(CodeNotDigitMessage);
            return errors;
        }

        private static IReadOnlyList<string> KikinNumberErrors(string? value)
        {
            // Blank is allowed, so there is no error.
            if (string.IsNullOrWhiteSpace(value))
            {
                return Array.Empty<string>();
            }
            var errors = new List<string>();
            var lenError = ValidateKikinNumber(value);
            if (lenError != null) errors.Add(lenError);
            // As with the code, both errors can appear; for example, "12345" gives only the length
            // error, and "12A" gives only the digit error.
            if (!value.Trim().IsHalfWidthDigits()) errors.Add(KikinNumberNotDigitMessage);
            return errors;
        }

        /// <summary>
        /// Turns a nullable single message into a list with zero or one entry.
        /// </summary>
        private static IReadOnlyList<string> Single(string? message)
            => message != null ? new[] { message } : Array.Empty<string>();

        /// <summary>フィールド単位の修正直後検証が無い欄（郵便番号＝検索後に7桁検証）。</summary>
        public static bool ValidatesOnBlur(KikinOrgField field) => field != KikinOrgField.PostalCode;

        /// <summary>基本情報の表示順（並列エラー表示を欄上から処理するため）。</summary>
        public static IReadOnlyList<KikinOrgField> DisplayOrder => _displayOrder;

        public static IReadOnlyDictionary<KikinOrgField, IReadOnlyList<string>> ValidateAllDetailed(
            KikinOrgMasterEdit dto, bool enforceCodeRange = false)
        {
            // Fields without errors are left out, so an empty dictionary means the row passed
            // every displayed check.
            var result = new Dictionary<KikinOrgField, IReadOnlyList<string>>();
            // 並列表示（欄上から）の順序をフィールド表示順へ固定する。
            foreach (var field in _displayOrder)
            {
                // Each field is checked with the same rules as individual re-validation, so
                // combined and single-field results agree.
                var errors = ValidateField(field, dto, enforceCodeRange);
                if (errors.Count > 0)
                    result[field] = errors;
            }
            return result;
        }

        /// <summary>エラーがある欄のうち、表示順（欄上から）で最初の欄。無ければ null。</summary>
        public static KikinOrgField? FirstErrorFieldInDisplayOrder(
            IReadOnlyDictionary<KikinOrgField, IReadOnlyList<string>> fieldErrors)
            => FirstErrorFocus.FirstInDisplayOrder(_displayOrder, fieldErrors.ContainsKey);

        /// <summary>基金団体マスタは単一パネルでタブを持たない。</summary>
        public static KikinOrgSection SectionOf(KikinOrgField field)
            => _displayOrder.Contains(field)
                ? KikinOrgSection.Basic
                : throw new ArgumentOutOfRangeException(nameof(field), field, "画面表示順(_displayOrder)に未登録のフィールドです。");

        /// <summary>単一フィールドを再評価する。</summary>
        public static IReadOnlyList<string> ValidateField(KikinOrgField field, KikinOrgMasterEdit dto, bool enforceCodeRange = false)
        {
            // Any KikinOrgField value with no case below throws, rather than silently passing.
            switch (field)
            {
                case KikinOrgField.Code:
                    // The raw Value of the code object is passed; CodeErrors handles null or blank
                    // as Required.
                    return CodeErrors(dto.基金団体コード.Value, enforceRange: enforceCodeRange);
                case KikinOrgField.KikinNumber:
                    return KikinNumberErrors(dto.基金番号);
                case KikinOrgField.Name:
                    return Single(ValidateName(dto.基金団体名称));
                // On screen the postal code is required.
                case KikinOrgField.PostalCode:
                    return Single(ValidatePostalCode(dto.郵便番号));
                case KikinOrgField.PrefectureCode:
                    return Single(ValidatePrefectureCode(dto.都道府県コード));
                case KikinOrgField.Address1:
                    return Single(ValidateAddress1(dto.住所1));
                case KikinOrgField.Address2:
                    return Single(ValidateAddress2(dto.住所2));
                case KikinOrgField.Tel:
                    return Single(ValidateTel(dto.電話番号));
                case KikinOrgField.Fax:
                    return Single(ValidateFax(dto.FAX番号));
                default:
                    throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。");
            }
        }

        /// <summary>
        /// 取込時の単一項目検証（CSV列の項目名でディスパッチする）。
        /// エラー文言は画面編集と同一規約（MsgText.ByteLen / NumberRangeZeroPadded / ValidateTel）。
        /// </summary>
        public static IReadOnlyList<string> ValidateImportField(string? fieldId, string? value)
        {
            // Header names are matched exactly and must equal the ImportColumn names on
            // KikinOrgImportRowDto.
            switch (fieldId)
            {
                case "基金団体コード":
                    // Import always applies the 1 to 99 range rule, so codes like "0" or non-digit
                    // text get CodeRangeMessage.
                    return CodeErrors(value, enforceRange: true);
                case "基金団体名称":
                    return Single(ValidateName(value));
                case "基金番号":
                    return KikinNumberErrors(value);
                case "都道府県コード":
                    return Single(ValidatePrefectureCode(value));
                case "郵便番号":
                    // On import the postal code is optional; the message text is the same as on
                    // the screen.
                    return Single(PostalCode.IsValid(value, required: false) ? null : "郵便番号は7桁で入力してください。");
                case "住所1":
                    return Single(ValidateAddress1(value));
                case "住所2":
                    return Single(ValidateAddress2(value));
                case "電話番号":
                    return Single(ValidateTel(value));
                case "FAX番号":
                    return Single(ValidateFax(value));
                case "共済区分":
                    return Array.Empty<string>(); // 列の値は検証しない
                default:
                    // A null or unrecognized header name falls through to here and throws.
                    throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。");
            }
        }
    }
}
