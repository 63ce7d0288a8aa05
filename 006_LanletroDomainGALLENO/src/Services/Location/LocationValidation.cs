/*
 * Holds the static input rules for the location master: each check returns null when valid or a
 * message string. The form path runs ValidateAllDetailed, which walks DisplayOrder through
 * ValidateField, and then uses FirstErrorFieldInDisplayOrder to choose where focus goes. The
 * import path dispatches on a field-id string in ValidateImportField and covers more columns than
 * the form. Code helpers canonicalize, sort and suggest 事業場コード values within the 00–99 range.
 */
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>
/// 事業場マスターの静的検証クラス。
/// null で OK / string でエラーメッセージ を返す契約。
/// 編集モーダルの検証とインポート行の検証の両方から参照される。
/// </summary>
public static class LocationValidation {

    /// <summary>
    /// The valid code range is 0–99, written as 2 digits. Suggestions start at CodeSuggestMinValue,
    /// so 00 is never picked automatically.
    /// </summary>
    public const int CodeMinValue = 0;
    /// <summary>新規追加時に自動採番する値の下限。</summary>
    public const int CodeSuggestMinValue = 1;
    public const int CodeMaxValue = 99;
    public const int CodeLength = 2;
    public const int NameMaxByteLength = 50;
    public const int KanaMaxByteLength = 50;
    public const int AddressMaxByteLength = 50;
    public const int PhoneMaxByteLength = 13;
    public const int RepNameMaxByteLength = 20;

    /// <summary>「未入力」。共通バリデーション定義（<see cref="NsValidationMessages.Required"/>）に一本化。</summary>
    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;
    /// <summary>「範囲外」。値域 00〜99（ゼロ詰め2桁数字）の事業場コード固有。</summary>
    public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("事業場コード", CodeMinValue, CodeMaxValue, CodeLength);
    public static readonly string CodeDuplicateMessage = MsgText.AlreadyExists("事業場コード");
    /// <summary>「未入力」。共通バリデーション定義（<see cref="NsValidationMessages.Required"/>）に一本化。</summary>
    public static readonly string NameRequiredMessage = NsValidationMessages.Required;
    /// <summary>50Byte 全角半角混在。</summary>
    public static string NameTooLongMessage => MsgText.ByteLen("事業場名称", NameMaxByteLength, TextLengthCharKind.HalfAndFull);
    /// <summary>数字 7 文字（ハイフンなし）。</summary>
    public static string PostalCodeFormatMessage => MsgText.DigitsExactNoHyphen("郵便番号", 7);

    /// <summary>
    /// Null is treated as "" and whitespace is trimmed before parsing.
    /// </summary>
    private static bool TryParseCode(string code, out int value) =>
        int.TryParse((code ?? "").Trim(), out value);

    /// <summary>事業場コードを正規形（ゼロ詰め 2 桁）へ変換する。変換できない場合は ""。</summary>
    public static string CanonicalizeCode(string s) => LocationCode.FromInput(s).Value ?? "";

    /// <summary>保存済みの値が正規形と異なり、書き換えが必要かどうか。</summary>
    public static bool NeedsCodeMigration(string storedRaw, string canonicalToWrite) =>
        (storedRaw ?? "").Trim() != canonicalToWrite;

    /// <summary>並べ替えキー。数値として読めないコードは末尾へ回す。</summary>
    public static int CodeSortKey(string code) {
        // For example, "05" sorts as 5, while "ab" or null sorts as int.MaxValue, after every
        // valid code.
        if (!TryParseCode(code, out var value)) return int.MaxValue;
        return value;
    }

    /// <summary>事業場コードが規則（00〜99 の範囲・半角数字）で有効かどうか。null=有効、string=メッセージ。</summary>
    public static string? ValidateCode(string code) {
        // The checks run in order: blank gives the required message; bad characters and
        // out-of-range numbers share the range message, so a numeric 100 and a non-digit code show
        // the same text.
        if (string.IsNullOrWhiteSpace(code)) return CodeRequiredMessage;
        if (!LocationCode.HasValidChars(code)) return CodeRangeMessage;
        if (!int.TryParse(code.Trim(), out var value) || value < CodeMinValue || value > CodeMaxValue) return CodeRangeMessage;
        return null;
    }

    /// <summary>
    /// 新規追加時に採用する事業場コードを、<see cref="CodeSuggestMinValue"/> から
    /// <see cref="CodeMaxValue"/> まで探し、未使用の最小のコードを正規形で返す。
    /// 全領域が使われている場合は "" を返す。
    /// </summary>
    public static string SuggestNextCode(IEnumerable<string> existingCodes) {
        // Codes that cannot be parsed are ignored. With existing {"01","02","x"}, used is {1,2},
        // so the loop stops at 3 and returns the canonical form of 3.
        var used = new HashSet<int>();
        foreach (var code in existingCodes)
            if (TryParseCode(code, out var value)) used.Add(value);
        for (var i = CodeSuggestMinValue; i <= CodeMaxValue; i++)
            if (!used.Contains(i)) return CanonicalizeCode(i.ToString());
        // Reached only when 1 through 99 are all taken. Whether 00 is used does not matter.
        return "";
    }

    /// <summary>
    /// 事業場名称が規則（必須・<see cref="NameMaxByteLength"/> バイト以内）で有効かどうか。null=有効。
    /// </summary>
    public static string? ValidateName(string name) {
        // The name is trimmed before measuring, so surrounding spaces do not count toward the 50
        // bytes, and a name of only spaces is reported as missing.
        if (string.IsNullOrWhiteSpace(name)) return NameRequiredMessage;
        if (ByteLength(name.Trim()) > NameMaxByteLength) return NameTooLongMessage;
        return null;
    }

    /// <summary>
    /// 省略可の一般テキスト項目（カナ・住所系・代表者）の検証。
    /// </summary>
    public static string? ValidateOptionalText(string value, string label, int maxBytes, TextLengthCharKind kind) {
        // A null or empty value is valid. Unlike ValidateName there is no trim, so surrounding
        // whitespace counts toward maxBytes.
        if (string.IsNullOrEmpty(value)) return null;

        if (ByteLength(value) > maxBytes) return MsgText.ByteLen(label, maxBytes, kind);
        return null;
    }

    /// <summary>
    /// 郵便番号が規則で有効かどうか。null=有効。
    /// </summary>
    public static string? ValidatePostalCode(string postal) {
        if (PostalCode.IsValid(postal, false)) return null;
        return PostalCodeFormatMessage;
    }

    /// <summary>
    /// Both phone checks delegate to TelNumber and differ only in the label used in the message.
    /// </summary>
    public static string? ValidateTel(string value) {
        return TelNumber.Validate(value, "電話番号");
    }
    public static string? ValidateFax(string value) {
        return TelNumber.Validate(value, "FAX番号");
    }

    /// <summary>文字列のバイト長を返す。</summary>
    public static int ByteLength(string s) => s.ByteLen();

    /// <summary>
    /// フォーム表示の既定順（= フォーカス移動順）。
    /// 検証・先頭エラー・フォーカスはすべて本順に従うため、<see cref="LocationField"/> の宣言順に依存しない。
    /// </summary>
    public static IReadOnlyList<LocationField> DisplayOrder { get; } = [
        LocationField.Code, LocationField.Name,
        LocationField.PostalCode,
        LocationField.Tel, LocationField.Fax,
    ];

    /// <summary>
    /// 全 5 項目のバリデーションを表示順に一括実行する。
    /// </summary>
    /// <returns>項目ごとのエラー群。キー自体が無い場合はエラー無し。</returns>
    public static IReadOnlyDictionary<LocationField, IReadOnlyList<string>> ValidateAllDetailed(
        string 事業場コード, string 事業場名称, string 郵便番号, string 電話番号, string FAX番号) {
        // Only fields with errors get a key, so an empty result means every field is valid. Keys
        // are added in DisplayOrder.
        var result = new Dictionary<LocationField, IReadOnlyList<string>>();
        foreach (var f in DisplayOrder) {
            var errors = ValidateField(f, 事業場コード, 事業場名称, 郵便番号, 電話番号, FAX番号);
            if (errors.Count > 0) result[f] = errors;
        }
        return result;
    }

    /// <summary>
    /// 単一フィールドの入力規則を適用する。
    /// </summary>
    public static IReadOnlyList<string> ValidateField(LocationField field,
        string 事業場コード, string 事業場名称, string 郵便番号, string 電話番号, string FAX番号) {
        // Any LocationField without a case here throws. A field added to DisplayOrder therefore
        // needs a matching case, or ValidateAllDetailed throws.
        return field switch {
            LocationField.Code => Single(ValidateCode(事業場コード)),
            LocationField.Name => Single(ValidateName(事業場名称)),
            LocationField.PostalCode => Single(ValidatePostalCode(郵便番号)),
            LocationField.Tel => Single(ValidateTel(電話番号)),
            LocationField.Fax => Single(ValidateFax(FAX番号)),
            _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。"),
        };
    }

    /// <summary>
    /// Adapts the null-or-message contract to a list with zero or one entry.
    /// </summary>
    private static IReadOnlyList<string> Single(string? message) => message is null ? [] : [message];

    /// <summary>フォーカス離脱時に検証するフィールドかどうか（郵便番号以外）。</summary>
    public static bool ValidatesOnBlur(LocationField field) =>
        field is not LocationField.PostalCode;

    /// <summary>表示順で最初のエラーのあるフィールド。</summary>
    public static LocationField? FirstErrorFieldInDisplayOrder(IReadOnlyDictionary<LocationField, IReadOnlyList<string>> errors) =>
        FirstErrorFocus.FirstInDisplayOrder(DisplayOrder, errors.ContainsKey);

    /// <summary>
    /// インポート行の検証経路。項目名（fieldId）で分岐する。
    /// </summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string value) {
        // Each listed id maps to its byte limit and character kind. Any other id throws, so
        // callers must pass only the ids listed here.
        return fieldId switch {
            "事業場コード" => Single(ValidateCode(value)),
            "事業場名称" => Single(ValidateName(value)),
            "事業場カナ名" => Single(ValidateOptionalText(value, "事業場カナ名", KanaMaxByteLength, TextLengthCharKind.Katakana)),
            "郵便番号" => Single(ValidatePostalCode(value)),
            "住所1" => Single(ValidateOptionalText(value, "住所", AddressMaxByteLength, TextLengthCharKind.HalfAndFull)),
            "住所2" => Single(ValidateOptionalText(value, "住所", AddressMaxByteLength, TextLengthCharKind.HalfAndFull)),
            "住所カナ1" => Single(ValidateOptionalText(value, "住所カナ", AddressMaxByteLength, TextLengthCharKind.Katakana)),
            "住所カナ2" => Single(ValidateOptionalText(value, "住所カナ", AddressMaxByteLength, TextLengthCharKind.Katakana)),
            "電話番号" => Single(ValidateTel(value)),
            "FAX番号" => Single(ValidateFax(value)),
            "代表者氏名" => Single(ValidateOptionalText(value, "代表者氏名", RepNameMaxByteLength, TextLengthCharKind.HalfAndFull)),
            "代表者カナ氏名" => Single(ValidateOptionalText(value, "代表者カナ名", RepNameMaxByteLength, TextLengthCharKind.Katakana)),
            "代表者職名" => Single(ValidateOptionalText(value, "代表者職名", RepNameMaxByteLength, TextLengthCharKind.HalfAndFull)),
            "都道府県コード" => Single(ValidatePrefectureCode(value)),
            _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
        };
    }

    /// <summary>都道府県コードが数字 2 桁の有効値かどうか。null=有効。</summary>
    public static string? ValidatePrefectureCode(string value) {
        // An invalid value gets the "exactly 2 digits" message.
        if (PrefectureCode.IsValid(value)) return null;
        return MsgText.DigitsExact("都道府県コード", 2);
    }
}
