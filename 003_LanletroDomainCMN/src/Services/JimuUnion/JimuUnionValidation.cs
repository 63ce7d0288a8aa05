/*
 * Validates the JimuUnion master form, its bank account list rows and bulk-import fields,
 * returning null or an empty list when a value passes and a Japanese message otherwise.
 * Single-value checks such as ValidateName return one message or null. ValidateField and
 * ValidateBankField dispatch an enum value to those checks and wrap the result through Single or
 * SingleBank into a list of at most one message. ValidateAllDetailed and
 * ValidateBankAccountDetailed walk the private display-order arrays and keep only fields that
 * produced messages. The FirstError helpers walk the same arrays to pick the first failing field.
 * ValidateImportField maps import column IDs onto the same checks, with a few import-specific
 * differences.
 */
using System.Globalization;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Import;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// Every member is static, and the class changes no state of its own; results depend only on the
/// arguments, the constants and the two order arrays.
/// </summary>
public static class JimuUnionValidation
{
  /// <summary>
  /// Serves both as the byte limit in the format check of ValidateCode and as the zero-pad width
  /// passed to CodeRangeMessage.
  /// </summary>
  public const int CodeMaxLength = 2;

  /// <summary>
  /// The byte limits that follow are compared with ByteLen of the trimmed value, so leading and
  /// trailing whitespace does not count toward them.
  /// </summary>
  public const int NameMaxByteLength = 72;

  public const int Address1MaxByteLength = 50;

  public const int Address2MaxByteLength = 40;

  public const int Address3MaxByteLength = 40;

  public const int TelMaxByteLength = 13;

  public const int FaxMaxByteLength = 13;

  public const int RepresentativeTitleMaxByteLength = 20;

  public const int RepresentativeNameMaxByteLength = 20;

  public const int ContactNameMaxByteLength = 10;

  /// <summary>
  /// Counted in characters, not bytes: ValidateRegistrationNumber requires every character to be an
  /// ASCII digit and allows at most 13 of them.
  /// </summary>
  public const int RegistrationNumberDigits = 13;

  public const int RegistrationNumberMaxByteLength = 14;

  public const int ReserveMaxByteLength = 12;

  /// <summary>
  /// ValidateExtendedCommonNo compares this with the plain string length of the combined value and
  /// requires exactly 10 characters.
  /// </summary>
  public const int ExtendedCommonNoLength = 10;

  public const int MaxBankAccounts = 20;

  public const int BankCodeMaxByteLength = 4;

  public const int BranchCodeMaxByteLength = 3;

  public const int BankNameMaxByteLength = 30;

  public const int BranchNameMaxByteLength = 30;

  public const int AccountNumberMaxByteLength = 7;

  public const int AccountHolderMaxByteLength = 72;

  /// <summary>
  /// Inclusive bounds for the range check used when enforceRange is true; ValidateImportField
  /// always requests it for the code.
  /// </summary>
  public const int CodeMinValue = 1;

  public const int CodeMaxValue = 99;

  /// <summary>
  /// Inclusive bounds for the bank account code; the upper bound 20 also gives
  /// BankAccountCodeDigits, since "20" has 2 characters.
  /// </summary>
  public const int BankAccountCodeMin = 1;

  public const int BankAccountCodeMax = 20;

  /// <summary>
  /// Blank or whitespace-only input returns the required message before enforceRange is looked at.
  /// With enforceRange the code is canonicalized, checked for valid characters and parsed, and any
  /// failure or a number outside 1..99 yields CodeRangeMessage. Without it, only character kind and
  /// length are checked.
  /// </summary>
  public static string? ValidateCode(string? code, bool enforceRange = false)
  {
    if (string.IsNullOrWhiteSpace(code))
      return NsValidationMessages.Required;
    if (enforceRange)
    {
      // Checks run on the canonical form. An input with no value becomes the empty string here,
      // and that ends in CodeRangeMessage through either the character check or the failed parse.
      string str = JimuUnionValidation.CanonicalizeCode(code);
      if (!JimuUnionCode.HasValidChars(str))
        return JimuUnionValidation.CodeRangeMessage;
      int result;
      // A value that fails to parse gets the same message as one out of range; for example, a
      // canonical value of 100 parses but exceeds CodeMaxValue.
      return !int.TryParse(str, out result) || result < JimuUnionValidation.CodeMinValue || result > JimuUnionValidation.CodeMaxValue ? JimuUnionValidation.CodeRangeMessage : null;
    }
    // The character-kind message wins. The byte-length message is returned only when the
    // characters are valid but HasValidLength rejects the code.
    return !JimuUnionCode.HasValidChars(code) ? MsgText.CharKind("事務組合コード", InputCharKind.HankakuDigits) : (JimuUnionCode.HasValidLength(code) ? null : MsgText.ByteLen("事務組合コード", JimuUnionValidation.CodeMaxLength, TextLengthCharKind.HalfAndFull));
  }

  /// <summary>
  /// 1〜99の範囲検証の固定文言(画像項目定義書 P.2 コード項目の入力規則)。
  /// </summary>
  public static string CodeRangeMessage => MsgText.NumberRangeZeroPadded("事務組合コード", JimuUnionValidation.CodeMinValue, JimuUnionValidation.CodeMaxValue, JimuUnionValidation.CodeMaxLength);

  /// <summary>
  /// 1〜99の範囲検証に使うコードの正規化。値が得られないときは空文字を返す。
  /// </summary>
  public static string CanonicalizeCode(string? code) => JimuUnionCode.FromInput(code).Value ?? "";

  /// <summary>
  /// 画像項目定義書 P.2 事務組合名称: 半角72桁まで。(必須)
  /// </summary>
  public static string? ValidateName(string? name)
  {
    // Required, unlike the address and name fields below. The length is measured on the trimmed
    // name, so padding spaces beyond 72 bytes are ignored when the trimmed text fits.
    return string.IsNullOrWhiteSpace(name) ? NsValidationMessages.Required : (name.Trim().ByteLen() > JimuUnionValidation.NameMaxByteLength ? MsgText.ByteLen("事務組合名称", JimuUnionValidation.NameMaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.3 郵便番号: 7桁入力。
  /// </summary>
  public static string? ValidatePostalCode(string? value) => PostalCode.IsValid(value, required: true) ? null : "郵便番号は7桁で入力してください。";

  /// <summary>
  /// 画像項目定義書 P.3 都道府県コード: （必須）
  /// </summary>
  public static string? ValidatePrefectureCode(string? value) => PrefectureCode.IsValid(value) ? null : MsgText.DigitsExact("都道府県コード", 2);

  /// <summary>
  /// 画像項目定義書 P.2 住所1: 全角25文字（50byte）まで。(任意)
  /// </summary>
  public static string? ValidateAddress1(string? value)
  {
    // Optional: null, empty or whitespace-only input returns null before any length check, and
    // Address2 and Address3 follow the same pattern with a 40-byte limit.
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.Address1MaxByteLength ? MsgText.ByteLen("住所1", JimuUnionValidation.Address1MaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.2 同上: 半角40文字（40byte）まで、全角可。
  /// </summary>
  public static string? ValidateAddress2(string? value)
  {
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.Address2MaxByteLength ? MsgText.ByteLen("住所2", JimuUnionValidation.Address2MaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.2 同上: 半角40文字（40byte）まで、全角可。
  /// </summary>
  public static string? ValidateAddress3(string? value)
  {
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.Address3MaxByteLength ? MsgText.ByteLen("住所3", JimuUnionValidation.Address3MaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.2 電話番号: 半角13桁まで。
  /// </summary>
  public static string? ValidateTel(string? value) => TelNumber.Validate(value, "電話番号");

  /// <summary>
  /// 画像項目定義書 P.2 FAX番号: 半角13桁まで。
  /// </summary>
  public static string? ValidateFax(string? value) => TelNumber.Validate(value, "FAX番号");

  /// <summary>
  /// 画像項目定義書 P.2 代表者職名: 半角20文字まで入力可能。全角可。(任意)
  /// </summary>
  public static string? ValidateRepresentativeTitle(string? value)
  {
    // Optional 20-byte field using the same blank-then-trimmed-length pattern as the address
    // checks; the representative name and contact name checks differ only in label and limit.
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.RepresentativeTitleMaxByteLength ? MsgText.ByteLen("代表者職名", JimuUnionValidation.RepresentativeTitleMaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.2 代表者氏名: 半角20文字まで入力可能。全角可。(任意)
  /// </summary>
  public static string? ValidateRepresentativeName(string? value)
  {
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.RepresentativeNameMaxByteLength ? MsgText.ByteLen("代表者氏名", JimuUnionValidation.RepresentativeNameMaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.2 担当者氏名: 半角10文字まで入力可能。全角可。(任意)
  /// </summary>
  public static string? ValidateContactName(string? value)
  {
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.ContactNameMaxByteLength ? MsgText.ByteLen("担当者氏名", JimuUnionValidation.ContactNameMaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 画像項目定義書 P.2 登録番号: 13桁まで(半角数字)。(任意)
  /// </summary>
  public static string? ValidateRegistrationNumber(string? value)
  {
    // Optional field: a blank value passes without further checks.
    if (string.IsNullOrWhiteSpace(value))
      return null;
    string str = value.Trim();
    // The trimmed value must be ASCII digits only, up to 13 of them. "1234567890123" passes, while
    // a 14-digit value, a value with a hyphen or full-width digits gets the DigitsMax message,
    // since char.IsAsciiDigit rejects full-width digits.
    return str.All(char.IsAsciiDigit) && str.Length <= JimuUnionValidation.RegistrationNumberDigits ? null : MsgText.DigitsMax("登録番号", JimuUnionValidation.RegistrationNumberDigits);
  }

  /// <summary>
  /// 画像項目定義書 P.3 予備欄01〜03: 半角12桁まで。全角入力可。(任意)
  /// </summary>
  public static string? ValidateReserve(string? value, int index)
  {
    // index is appended after a literal 0, so callers pass 1 to 3 to get the labels 予備欄01 to
    // 予備欄03.
    return string.IsNullOrWhiteSpace(value) ? null : (value.Trim().ByteLen() > JimuUnionValidation.ReserveMaxByteLength ? MsgText.ByteLen($"予備欄0{index}", JimuUnionValidation.ReserveMaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 拡張基幹番号の全体検証(画像項目定義書 P.1): 結合後の10桁。空なら検証しない。
  /// </summary>
  /// <param name="combined">結合後の値(空なら未入力)。</param>
  /// <param name="label">メッセージの項目名に付す名称。</param>
  public static string? ValidateExtendedCommonNo(string? combined, string label)
  {
    // Uses IsNullOrEmpty and measures Length without trimming, so a string of spaces is still
    // validated. A 9-character combined value fails with the exact-10 message, and the label is
    // appended to 拡張基幹番号.
    return string.IsNullOrEmpty(combined) ? null : (combined.Length != JimuUnionValidation.ExtendedCommonNoLength ? MsgText.DigitsExact("拡張基幹番号" + label, JimuUnionValidation.ExtendedCommonNoLength) : null);
  }

  /// <summary>
  /// 口座欄のサーバー検証(P.5): 銀行コード(4桁まで)・支店コード(3桁まで)・銀行名称(半角30文字まで)・
  /// 支店名称(半角30文字まで)・口座番号(半角7桁まで)・口座名義(半角72桁まで)。
  /// </summary>
  public static string? ValidateBankAccountFields(
    string? bankCode,
    string? branchCode,
    string? bankName,
    string? branchName,
    string? accountNumber,
    string? accountHolder)
  {
    // Checks the fields in parameter order and returns only the message for the first one over its
    // byte limit, even when several fields are too long; FindOverlongBankFields reports all of
    // them instead. Blank fields are skipped. The two code fields report with DigitsExact, while
    // the others use ByteLen.
    return !string.IsNullOrWhiteSpace(bankCode) && bankCode.Trim().ByteLen() > JimuUnionValidation.BankCodeMaxByteLength ? MsgText.DigitsExact("銀行コード", JimuUnionValidation.BankCodeMaxByteLength) : (!string.IsNullOrWhiteSpace(branchCode) && branchCode.Trim().ByteLen() > JimuUnionValidation.BranchCodeMaxByteLength ? MsgText.DigitsExact("支店コード", JimuUnionValidation.BranchCodeMaxByteLength) : (!string.IsNullOrWhiteSpace(bankName) && bankName.Trim().ByteLen() > JimuUnionValidation.BankNameMaxByteLength ? MsgText.ByteLen("銀行名称", JimuUnionValidation.BankNameMaxByteLength, TextLengthCharKind.HalfAndFull) : (!string.IsNullOrWhiteSpace(branchName) && branchName.Trim().ByteLen() > JimuUnionValidation.BranchNameMaxByteLength ? MsgText.ByteLen("支店名称", JimuUnionValidation.BranchNameMaxByteLength, TextLengthCharKind.HalfAndFull) : (!string.IsNullOrWhiteSpace(accountNumber) && accountNumber.Trim().ByteLen() > JimuUnionValidation.AccountNumberMaxByteLength ? MsgText.ByteLen("口座番号", JimuUnionValidation.AccountNumberMaxByteLength, TextLengthCharKind.HalfAndFull) : (!string.IsNullOrWhiteSpace(accountHolder) && accountHolder.Trim().ByteLen() > JimuUnionValidation.AccountHolderMaxByteLength ? MsgText.ByteLen("口座名義", JimuUnionValidation.AccountHolderMaxByteLength, TextLengthCharKind.HalfAndFull) : null)))));
  }

  /// <summary>
  /// 口座コードの桁数(上限の桁数=2桁)。
  /// </summary>
  public static int BankAccountCodeDigits => JimuUnionValidation.BankAccountCodeMax.ToString(CultureInfo.InvariantCulture).Length;

  /// <summary>
  /// 口座リスト欄(P.5): 口座コードの単体検証(数値＋1〜20の範囲)。
  /// </summary>
  public static string? ValidateBankAccountCode(string? code)
  {
    // Checks run in order: required, then character kind, then numeric range.
    if (string.IsNullOrWhiteSpace(code))
      return NsValidationMessages.Required;
    if (!JimuUnionBankCode.HasValidChars(code))
      return MsgText.CharKind("口座コード", InputCharKind.HankakuDigits);
    int result;
    // Parses the value from JimuUnionBankCode.FromInput. For example, "21" parses to 21, which is
    // above 20 and gets the 1〜20 range message; an unparsable value gets the same message.
    return !int.TryParse(JimuUnionBankCode.FromInput(code).Value, out result) || result < JimuUnionValidation.BankAccountCodeMin || result > JimuUnionValidation.BankAccountCodeMax ? MsgText.NumberRange("口座コード", JimuUnionValidation.BankAccountCodeMin, JimuUnionValidation.BankAccountCodeMax) : null;
  }

  /// <summary>
  /// 口座リスト欄(P.5): 銀行コード(4桁固定)の単体検証。
  /// </summary>
  public static string? ValidateBankCode(string? code)
  {
    // Blank input gets the required message before ZenginBankCode.IsValid decides the format; the
    // branch code check below follows the same order with ZenginBranchCode and 3 digits.
    if (string.IsNullOrWhiteSpace(code))
      return NsValidationMessages.Required;
    return ZenginBankCode.IsValid(code) ? null : MsgText.DigitsExact("銀行コード", 4);
  }

  /// <summary>
  /// 口座リスト欄(P.5): 支店コード(3桁固定)の単体検証。
  /// </summary>
  public static string? ValidateBranchCode(string? code)
  {
    if (string.IsNullOrWhiteSpace(code))
      return NsValidationMessages.Required;
    return ZenginBranchCode.IsValid(code) ? null : MsgText.DigitsExact("支店コード", 3);
  }

  /// <summary>
  /// 口座リスト欄(P.5): 預金種別の単体検証(ドロップダウン選択の必須)。
  /// </summary>
  public static string? ValidateDepositType(string? deposit)
  {
    // Only presence is checked; the selected value is not compared against any list here.
    return string.IsNullOrWhiteSpace(deposit) ? NsValidationMessages.SelectionRequired : null;
  }

  /// <summary>
  /// 口座リスト欄(P.5): 口座番号の単体検証(画像項目定義書 P.5)。
  /// </summary>
  public static string? ValidateAccountNumber(string? number)
  {
    // A blank value is required; otherwise BankAccountNumber.IsValid decides, and the failure
    // message states exactly 7 digits.
    if (string.IsNullOrWhiteSpace(number))
      return NsValidationMessages.Required;
    return BankAccountNumber.IsValid(number) ? null : MsgText.DigitsExact("口座番号", 7);
  }

  /// <summary>
  /// 口座リスト欄(P.5): 口座名義の単体検証(画像項目定義書 P.5)。
  /// </summary>
  public static string? ValidateAccountHolder(string? name)
  {
    // Unlike the optional text fields, a blank holder is an error; the trimmed byte count is
    // compared with the 72-byte limit.
    return string.IsNullOrWhiteSpace(name) ? NsValidationMessages.Required : (name.Trim().ByteLen() > JimuUnionValidation.AccountHolderMaxByteLength ? MsgText.ByteLen("口座名義", JimuUnionValidation.AccountHolderMaxByteLength, TextLengthCharKind.HalfAndFull) : null);
  }

  /// <summary>
  /// 口座リスト欄(P.5)の全検証。欄の表示順に走査し、誤りのある欄ごとにメッセージを返す。
  /// </summary>
  public static IReadOnlyDictionary<JimuUnionBankField, IReadOnlyList<string>> ValidateBankAccountDetailed(
    string? accountCode,
    string? bankCode,
    string? branchCode,
    string? depositType,
    string? accountNumber,
    string? accountHolder)
  {
    // Only fields with at least one message get an entry, so an empty dictionary means the row
    // passed every check.
    Dictionary<JimuUnionBankField, IReadOnlyList<string>> fieldErrors = new Dictionary<JimuUnionBankField, IReadOnlyList<string>>();
    foreach (JimuUnionBankField field in JimuUnionValidation._bankDisplayOrder)
    {
      // Each field is evaluated on its own, so a row with a blank bank code and an overlong holder
      // produces two entries.
      IReadOnlyList<string> bankField = JimuUnionValidation.ValidateBankField(field, accountCode, bankCode, branchCode, depositType, accountNumber, accountHolder);
      if (bankField.Count > 0)
        fieldErrors[field] = bankField;
    }
    return fieldErrors;
  }

  /// <summary>
  /// 口座リスト欄(P.5)の単一フィールド検証。
  /// </summary>
  public static IReadOnlyList<string> ValidateBankField(
    JimuUnionBankField field,
    string? accountCode,
    string? bankCode,
    string? branchCode,
    string? depositType,
    string? accountNumber,
    string? accountHolder)
  {
    // Each case reads only its own argument and ignores the other five; any enum value outside the
    // six listed throws ArgumentOutOfRangeException.
    return field switch
    {
      JimuUnionBankField.AccountCode => JimuUnionValidation.SingleBank(JimuUnionValidation.ValidateBankAccountCode(accountCode)),
      JimuUnionBankField.BankCode => JimuUnionValidation.SingleBank(JimuUnionValidation.ValidateBankCode(bankCode)),
      JimuUnionBankField.BranchCode => JimuUnionValidation.SingleBank(JimuUnionValidation.ValidateBranchCode(branchCode)),
      JimuUnionBankField.DepositType => JimuUnionValidation.SingleBank(JimuUnionValidation.ValidateDepositType(depositType)),
      JimuUnionBankField.AccountNumber => JimuUnionValidation.SingleBank(JimuUnionValidation.ValidateAccountNumber(accountNumber)),
      JimuUnionBankField.AccountHolder => JimuUnionValidation.SingleBank(JimuUnionValidation.ValidateAccountHolder(accountHolder)),
      _ => throw new ArgumentOutOfRangeException(nameof (field), field, "検証規則が未定義のフィールドです。")
    };
  }

  /// <summary>
  /// Turns an optional message into a list of zero or one entries, so callers test Count &gt; 0
  /// rather than null.
  /// </summary>
  private static IReadOnlyList<string> SingleBank(string? message)
  {
    // Null maps to Array.Empty, which hands back a cached empty array instead of allocating one
    // per passing field.
    return message == null ? Array.Empty<string>() : new string[1]
    {
      message
    };
  }

  /// <summary>
  /// 口座リスト欄(P.5)での blur 検証対象フィールド。預金種別はドロップダウン選択のため
  /// blur 検証対象外。
  /// </summary>
  public static bool ValidatesBankFieldOnBlur(JimuUnionBankField field) => field != JimuUnionBankField.DepositType;

  /// <summary>
  /// <see cref="M:Lanletro.Domain.CMN.Services.JimuUnion.JimuUnionValidation.ValidateBankAccountDetailed(System.String,System.String,System.String,System.String,System.String,System.String)" /> の走査順(先頭から順番)。
  /// 他業務の検証器で走査順等を参照できるよう公開する。
  /// </summary>
  public static IReadOnlyList<JimuUnionBankField> BankDisplayOrder => JimuUnionValidation._bankDisplayOrder;

  /// <summary>
  /// 口座リスト欄(P.5): 表示順で最初の誤りフィールド。
  /// </summary>
  public static JimuUnionBankField? FirstBankErrorFieldInDisplayOrder(IReadOnlyDictionary<JimuUnionBankField, IReadOnlyList<string>> fieldErrors)
  {
    // fieldErrors.ContainsKey is the predicate, so any key present counts as an error whatever its
    // message count; the search follows _bankDisplayOrder rather than the dictionary's enumeration
    // order.
    return FirstErrorFocus.FirstInDisplayOrder<JimuUnionBankField>(JimuUnionValidation._bankDisplayOrder, fieldErrors.ContainsKey);
  }

  /// <summary>
  /// 口座欄のうちバイト長の上限を超える欄の集合を返す。
  /// </summary>
  public static IReadOnlySet<JimuUnionBankByteField> FindOverlongBankFields(
    string? bankCode,
    string? branchCode,
    string? bankName,
    string? branchName,
    string? accountNumber,
    string? accountHolder)
  {
    // Unlike ValidateBankAccountFields, every check runs and each overlong field is added, so two
    // overlong fields yield a two-element set and none yields an empty set.
    HashSet<JimuUnionBankByteField> overlongBankFields = new HashSet<JimuUnionBankByteField>();
    if (!string.IsNullOrWhiteSpace(bankCode) && bankCode.Trim().ByteLen() > JimuUnionValidation.BankCodeMaxByteLength)
      overlongBankFields.Add(JimuUnionBankByteField.BankCode);
    if (!string.IsNullOrWhiteSpace(branchCode) && branchCode.Trim().ByteLen() > JimuUnionValidation.BranchCodeMaxByteLength)
      overlongBankFields.Add(JimuUnionBankByteField.BranchCode);
    if (!string.IsNullOrWhiteSpace(bankName) && bankName.Trim().ByteLen() > JimuUnionValidation.BankNameMaxByteLength)
      overlongBankFields.Add(JimuUnionBankByteField.BankName);
    if (!string.IsNullOrWhiteSpace(branchName) && branchName.Trim().ByteLen() > JimuUnionValidation.BranchNameMaxByteLength)
      overlongBankFields.Add(JimuUnionBankByteField.BranchName);
    if (!string.IsNullOrWhiteSpace(accountNumber) && accountNumber.Trim().ByteLen() > JimuUnionValidation.AccountNumberMaxByteLength)
      overlongBankFields.Add(JimuUnionBankByteField.AccountNumber);
    if (!string.IsNullOrWhiteSpace(accountHolder) && accountHolder.Trim().ByteLen() > JimuUnionValidation.AccountHolderMaxByteLength)
      overlongBankFields.Add(JimuUnionBankByteField.AccountHolder);
    return overlongBankFields;
  }

  /// <summary>
  /// 全検証(保存前検査用)。欄の表示順に走査し、誤りのある欄ごとにメッセージを返す。
  /// </summary>
  /// <param name="enforceCodeRange">コードの1〜99範囲判定を行うか。既定 OFF では形式検査のみ。</param>
  public static IReadOnlyDictionary<JimuUnionField, IReadOnlyList<string>> ValidateAllDetailed(
    JimuUnionMasterEdit master,
    bool houjinRegistered,
    string? houjinNumber,
    bool enforceCodeRange = false)
  {
    Dictionary<JimuUnionField, IReadOnlyList<string>> fieldErrors = new Dictionary<JimuUnionField, IReadOnlyList<string>>();
    // Walks the 16 entries of _displayOrder; houjinRegistered, houjinNumber and enforceCodeRange
    // pass through unchanged to every field.
    foreach (JimuUnionField field in JimuUnionValidation._displayOrder)
    {
      // A field is recorded only when its list is non-empty, so callers can treat an empty result
      // as passing and use FirstErrorFieldInDisplayOrder for focus.
      IReadOnlyList<string> list = JimuUnionValidation.ValidateField(field, master, houjinRegistered, houjinNumber, enforceCodeRange);
      if (list.Count > 0)
        fieldErrors[field] = list;
    }
    return fieldErrors;
  }

  /// <summary>
  /// 単一フィールドの検証(blur 即時検証・保存前検査で使用)。
  /// </summary>
  public static IReadOnlyList<string> ValidateField(
    JimuUnionField field,
    JimuUnionMasterEdit master,
    bool houjinRegistered,
    string? houjinNumber,
    bool enforceCodeRange = false)
  {
    // Values are read from master, except for the corporate number, which comes from the
    // houjinNumber argument.
    switch (field)
    {
      case JimuUnionField.Code:
        // enforceCodeRange defaults to false here, so screen validation checks only format unless
        // asked; ValidateImportField always passes true.
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateCode(master.事務組合コード.Value, enforceCodeRange));
      case JimuUnionField.Name:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateName(master.事務組合名称));
      case JimuUnionField.PostalCode:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidatePostalCode(master.郵便番号));
      case JimuUnionField.PrefectureCode:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidatePrefectureCode(master.都道府県コード));
      case JimuUnionField.Address1:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateAddress1(master.住所1));
      case JimuUnionField.Address2:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateAddress2(master.住所2));
      case JimuUnionField.Tel:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateTel(master.電話番号));
      case JimuUnionField.Fax:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateFax(master.FAX番号));
      case JimuUnionField.RepresentativeTitle:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateRepresentativeTitle(master.代表者職名));
      case JimuUnionField.RepresentativeName:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateRepresentativeName(master.代表者氏名));
      case JimuUnionField.ContactName:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateContactName(master.担当者氏名));
      case JimuUnionField.HoujinNumber:
        // When houjinRegistered is false, the corporate number is not checked at all and the field
        // yields an empty list.
        return JimuUnionValidation.Single(houjinRegistered ? CorporateNumber.Validate(houjinNumber) : null);
      case JimuUnionField.RegistrationNumber:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateRegistrationNumber(master.登録番号));
      case JimuUnionField.Reserve1:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateReserve(master.予備欄01, 1));
      case JimuUnionField.Reserve2:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateReserve(master.予備欄02, 2));
      case JimuUnionField.Reserve3:
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateReserve(master.予備欄03, 3));
      default:
        // Throws for any enum value not listed, so a new JimuUnionField needs a case here as well
        // as a slot in _displayOrder before ValidateAllDetailed reaches it.
        throw new ArgumentOutOfRangeException(nameof (field), field, "検証規則が未定義のフィールドです。");
    }
  }

  private static IReadOnlyList<string> Single(string? message)
  {
    return message == null ? Array.Empty<string>() : new string[1]
    {
      message
    };
  }

  /// <summary>
  /// blur 検証の対象となるフィールド。郵便番号と法人番号は blur 検証の対象外(いずれも保存前検査では走査する)。
  /// </summary>
  public static bool ValidatesOnBlur(JimuUnionField field) => field != JimuUnionField.PostalCode && field != JimuUnionField.HoujinNumber;

  /// <summary>
  /// 全検証(<see cref="M:Lanletro.Domain.CMN.Services.JimuUnion.JimuUnionValidation.ValidateAllDetailed(Lanletro.Domain.CMN.Services.JimuUnion.JimuUnionMasterEdit,System.Boolean,System.String,System.Boolean)" />)の走査順(先頭から順番)。
  /// 他業務の検証器で走査順等を参照できるよう公開する。
  /// </summary>
  public static IReadOnlyList<JimuUnionField> DisplayOrder => JimuUnionValidation._displayOrder;

  /// <summary>
  /// ValidateAllDetailed と同じ走査順での最初の誤りフィールド。FirstErrorFocus.FirstInDisplayOrder に委譲する。
  /// </summary>
  public static JimuUnionField? FirstErrorFieldInDisplayOrder(IReadOnlyDictionary<JimuUnionField, IReadOnlyList<string>> fieldErrors)
  {
    return FirstErrorFocus.FirstInDisplayOrder<JimuUnionField>(JimuUnionValidation._displayOrder, fieldErrors.ContainsKey);
  }

  /// <summary>
  /// フィールドの所属セクション。予備欄01〜03 は予備セクション、それ以外は基本セクション。
  /// </summary>
  public static JimuUnionSection SectionOf(JimuUnionField field)
  {
    // The membership check runs first, so a field absent from _displayOrder throws instead of
    // falling into the Basic default below.
    if (!JimuUnionValidation._displayOrder.Contains<JimuUnionField>(field))
      throw new ArgumentOutOfRangeException(nameof (field), field, "画面表示順(_displayOrder)に未登録のフィールドです。");
    switch (field)
    {
      case JimuUnionField.Reserve1:
      case JimuUnionField.Reserve2:
      case JimuUnionField.Reserve3:
        return JimuUnionSection.Yobi;
      default:
        return JimuUnionSection.Basic;
    }
  }

  /// <summary>
  /// XLSX/CSV 一括登録の取込項目単位の検証。
  /// </summary>
  public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value)
  {
    // fieldId is matched as an exact ordinal string against the Japanese column IDs; an unknown ID
    // throws, so every importable column needs a case here.
    switch (fieldId)
    {
      case "事務組合コード":
        // Imports always apply the 1〜99 range check, unlike the screen path, whose default is a
        // format check only.
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateCode(value, true));
      case "事務組合名称":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateName(value));
      case "都道府県コード":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidatePrefectureCode(value));
      case "郵便番号":
        // Imports call PostalCode.IsValid with required false, so a blank postal code passes on
        // import while screen validation requires it.
        return JimuUnionValidation.Single(PostalCode.IsValid(value, false) ? null : "郵便番号は7桁で入力してください。");
      case "住所1":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateAddress1(value));
      case "住所2":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateAddress2(value));
      case "住所3":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateAddress3(value));
      case "電話番号":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateTel(value));
      case "FAX番号":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateFax(value));
      case "代表者職名":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateRepresentativeTitle(value));
      case "代表者氏名":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateRepresentativeName(value));
      case "担当者氏名":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateContactName(value));
      case "登録番号":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateRegistrationNumber(value));
      case "予備欄01":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateReserve(value, 1));
      case "予備欄02":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateReserve(value, 2));
      case "予備欄03":
        return JimuUnionValidation.Single(JimuUnionValidation.ValidateReserve(value, 3));
      case "法人番号":
        // The corporate number gets only a 13-byte length check through LengthOnly, not
        // CorporateNumber.Validate as on the screen path.
        return JimuUnionValidation.LengthOnly("法人番号", value, 13);
      case "法人番号登録有無":
        // The registration flag has no field-level rule on import and always yields an empty list.
        return Array.Empty<string>();
      default:
        throw new ArgumentOutOfRangeException(nameof (fieldId), fieldId, "取込項目の規則が未定義です。");
    }
  }

  /// <summary>
  /// 値の長さのみを検証する。空なら検証しない。
  /// </summary>
  private static IReadOnlyList<string> LengthOnly(string label, string? value, int maxBytes)
  {
    // Null or empty input skips the check, but the value is not trimmed, so spaces count toward
    // the limit measured by ImportByteCounter.
    if (string.IsNullOrEmpty(value))
      return Array.Empty<string>();
    return !ImportByteCounter.ExceedsLength(value, maxBytes) ? Array.Empty<string>() : new string[1]
    {
      MsgText.ByteLen(label, maxBytes, TextLengthCharKind.HalfAndFull)
    };
  }

  /// <summary>
  /// 口座リスト欄の表示順(口座コード→銀行コード→支店コード→預金種別→口座番号→口座名義)。
  /// </summary>
  private static readonly JimuUnionBankField[] _bankDisplayOrder = new JimuUnionBankField[6]
  {
    JimuUnionBankField.AccountCode,
    JimuUnionBankField.BankCode,
    JimuUnionBankField.BranchCode,
    JimuUnionBankField.DepositType,
    JimuUnionBankField.AccountNumber,
    JimuUnionBankField.AccountHolder
  };

  /// <summary>
  /// 単票の画面表示順(画像項目定義書 P.2 項目レイアウトの記載順)。
  /// </summary>
  private static readonly JimuUnionField[] _displayOrder = new JimuUnionField[16]
  {
    JimuUnionField.Code,
    JimuUnionField.Name,
    JimuUnionField.PostalCode,
    JimuUnionField.PrefectureCode,
    JimuUnionField.Address1,
    JimuUnionField.Address2,
    JimuUnionField.Tel,
    JimuUnionField.Fax,
    JimuUnionField.RepresentativeTitle,
    JimuUnionField.RepresentativeName,
    JimuUnionField.ContactName,
    JimuUnionField.HoujinNumber,
    JimuUnionField.RegistrationNumber,
    JimuUnionField.Reserve1,
    JimuUnionField.Reserve2,
    JimuUnionField.Reserve3
  };
}
