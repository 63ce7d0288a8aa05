/*
 * Validates transaction-bank master input one field at a time: each Validate method returns a
 * message string on failure or null when the value passes, and the form and the spreadsheet import
 * both use these methods. ValidateField and ValidateImportField pick a rule by enum or by column
 * name. ValidateAllDetailed walks DisplayOrder, so the fields are checked in screen order. For
 * imports, the collector methods and ValidateImportExistence take the per-cell error list already
 * produced and skip any cell listed in it. Only codes that have not failed yet are looked up, and
 * only new existence errors are returned.
 */
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.GALLENO.Services.TransBank;

/// <summary>
/// 取引銀行マスタ（MD003）の入力検証。純粋関数で外部依存なし（MD003-IF-FN-001 / MD003-IF-FN-002 ⑤）。
/// フォーム・Excel取込の双方から呼ばれ、唯一の真実の規則とする。
/// </summary>
public static class TransBankValidation
{
    /// <summary>
    /// Inclusive bounds for the transaction-bank code. ValidateCode, CodeRangeMessage and
    /// NextAvailableCode all read them, so changing them moves the accepted input, the message text
    /// and the derived next code together.
    /// </summary>
    public const int CodeMinValue = 1;
    public const int CodeMaxValue = 99;
    /// <summary>
    /// These limits are byte counts measured with ByteLength on the trimmed value, not character
    /// counts.
    /// </summary>
    public const int NameMaxByteLength = 60;
    public const int KanaMaxByteLength = 30;
    /// <summary>口座番号の最大桁数。</summary>
    public const int AccountNoMaxLength = 7;
    /// <summary>FB会社コードの最大桁数。</summary>
    public const int FbCorpCodeMaxLength = 10;

    /// <summary>
    /// 取込エラーで使う全銀（銀行）コードの項目名。銀行側と支店側を区別する。
    /// </summary>
    public const string ZenginFieldId = "全銀コード";

    /// <summary>支店コードの項目名（<see cref="ZenginFieldId"/> 参照）。</summary>
    public const string BranchFieldId = "全銀支店コード";

    // ---------- 取引銀行コード（1〜99／数値化前提／範囲チェック） ----------

    public static readonly string CodeRequiredMessage = NsValidationMessages.Required;
    /// <summary>
    /// This is a property rather than a readonly field, so the message is rebuilt on every read.
    /// </summary>
    public static string CodeRangeMessage => MsgText.NumberRange("取引銀行コード", CodeMinValue, CodeMaxValue);
    public static readonly string CodeDuplicateMessage = MsgText.AlreadyExists("取引銀行コード");

    /// <summary>
    /// Null becomes empty and surrounding whitespace is removed before parsing, so " 07 " gives 7.
    /// The default integer style also accepts a leading sign, so "-3" parses and is left for the
    /// range checks to reject.
    /// </summary>
    private static bool TryParseCode(string? code, out int value)
        => int.TryParse((code ?? "").Trim(), out value);

    /// <summary>入力値の取引銀行コードを正本表記（<c>Value</c>）に正規化する。表記揺れの移行と比較・重複判定に使う。<see cref="TransBankCode"/> へ委譲。</summary>
    public static string CanonicalizeCode(string? s) => Shared.ValueObjects.TransBankCode.FromInput(s).Value ?? "";

    /// <summary>入力値の全銀（銀行）コードを正本表記（<c>Value</c>）に正規化する。<see cref="ZenginBankCode"/> へ委譲。</summary>
    public static string CanonicalizeZenginCode(string? s) => Shared.ValueObjects.ZenginBankCode.CanonicalizeInput(s);

    /// <summary>入力値の全銀支店コードを正本表記（<c>Value</c>）に正規化する。<see cref="ZenginBranchCode"/> へ委譲。</summary>
    public static string CanonicalizeBranchCode(string? s) => Shared.ValueObjects.ZenginBranchCode.CanonicalizeInput(s);

    /// <summary>入力値の口座番号を正本表記（<c>Value</c>）に正規化する。表記揺れの移行と比較・保存に使う。<see cref="BankAccountNumber"/> へ委譲。</summary>
    public static string CanonicalizeAccountNo(string? s) => Shared.ValueObjects.BankAccountNumber.CanonicalizeInput(s);

    /// <summary>
    /// 取引銀行コードの表記揺れ移行が必要かを判定。保存済み値の前後空白を除いてから比較するため、
    /// 前後空白だけが違う値は差異扱いにしない。
    /// </summary>
    /// <param name="storedRaw">保存済みの値。</param>
    /// <param name="canonicalToWrite">書き込み予定の正本表記（<see cref="CanonicalizeCode"/>の結果）。</param>
    /// <returns>UPDATEが必要なときtrue。</returns>
    public static bool NeedsCodeMigration(string? storedRaw, string canonicalToWrite)
        => (storedRaw ?? "").Trim() != canonicalToWrite;

    /// <summary>
    /// ソート・表示用。数値化できないコードは最後尾（MaxValue）。
    /// 実運用の取引銀行コードは数値形式のためソート安全だが、RegisterService の保護で
    /// 旧データが文字列のまま残った場合に順序決定性を失わないよう防御する。
    /// </summary>
    public static int CodeSortKey(string? code) => TryParseCode(code, out var v) ? v : int.MaxValue;

    /// <summary>
    /// Blank input returns the required message. Otherwise, trimmed text that is not an integer or
    /// lies outside 1 to 99 returns the range message. For example, "100" and "abc" both get the
    /// range message, while " 05 " passes.
    /// </summary>
    public static string? ValidateCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return CodeRequiredMessage;
        if (!int.TryParse(code.Trim(), out var v) || v < CodeMinValue || v > CodeMaxValue)
            return CodeRangeMessage;
        return null;
    }

    /// <summary>
    /// 未使用かつ最小の取引銀行コードを返す（新規登録時の表示初期値・読み取り専用表示用。
    /// 取引銀行コードは画面で手入力しない固定コードのため導出のみ行う）。未使用なしは null。
    /// 「使用中」判定は呼び出し側で Deleted = 0 のみ（削除済み行は予約を解放する）。
    /// </summary>
    public static int? NextAvailableCode(IEnumerable<string> existingCodes)
    {
        // Only codes that parse and fall within range count as used, so values like "abc" or "150"
        // reserve nothing. Duplicates collapse in the set.
        var used = new HashSet<int>();
        foreach (var c in existingCodes)
        {
            if (TryParseCode(c, out var v) && v >= CodeMinValue && v <= CodeMaxValue)
                used.Add(v);
        }
        // The ascending scan returns the smallest gap. With existing codes "1", "2" and "4" the
        // result is 3, and when all 99 codes are taken the loop falls through to null.
        for (var v = CodeMinValue; v <= CodeMaxValue; v++)
            if (!used.Contains(v)) return v;
        return null;
    }

    // ---------- 全銀コード（銀行） ----------

    public static readonly string ZenginRequiredMessage = NsValidationMessages.Required;

    /// <summary>
    /// Blank input is reported as required before the format check, so IsValid is only consulted
    /// for non-blank text.
    /// </summary>
    public static string? ValidateZenginCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return ZenginRequiredMessage;
        if (!Shared.ValueObjects.ZenginBankCode.IsValid(code)) return ZenginFormatMessage;
        return null;
    }

    /// <summary>銀行コードの形式エラー文言。</summary>
    public static string ZenginFormatMessage => MsgText.Invalid("銀行コード");

    // ---------- 全銀支店コード ----------

    public static readonly string BranchRequiredMessage = NsValidationMessages.Required;

    /// <summary>
    /// The same order applies here: the required check runs first, then the delegated format check.
    /// </summary>
    public static string? ValidateBranchCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return BranchRequiredMessage;
        if (!Shared.ValueObjects.ZenginBranchCode.IsValid(code)) return BranchFormatMessage;
        return null;
    }

    /// <summary>支店コードの形式エラー文言。</summary>
    public static string BranchFormatMessage => MsgText.Invalid("支店コード");

    // ---------- 預金種別（普通/当座） ----------

    public static readonly string DepositRequiredMessage = NsValidationMessages.SelectionRequired;
    public static string DepositInvalidMessage => MsgText.Invalid("預金種別");

    public static string? ValidateDepositType(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return DepositRequiredMessage;
        // The comparison is exact and untrimmed, so " 1" or "01" is rejected even though it is not
        // blank.
        if (code != "1" && code != "2")
            return DepositInvalidMessage;
        return null;
    }

    // ---------- 口座番号（数字のみ・7桁以内） ----------

    public static readonly string AccountNoRequiredMessage = NsValidationMessages.Required;

    /// <summary>口座番号の検証（必須・数字のみ・最大桁数）。</summary>
    public static string? ValidateAccountNo(string? no)
    {
        // The checks stop at the first failure. A value that is both non-numeric and too long
        // reports only the character-kind message.
        if (string.IsNullOrWhiteSpace(no)) return AccountNoRequiredMessage;
        if (!Shared.ValueObjects.BankAccountNumber.HasValidChars(no)) return AccountNoDigitMessage;
        if (!Shared.ValueObjects.BankAccountNumber.HasValidLength(no)) return AccountNoTooLongMessage;
        return null;
    }

    /// <summary>
    /// Message properties are built on each read. AccountNoTooLongMessage quotes
    /// AccountNoMaxLength, but the length rule itself is decided by HasValidLength.
    /// </summary>
    public static string AccountNoDigitMessage => MsgText.CharKind("口座番号", InputCharKind.HankakuDigits);
    public static string AccountNoTooLongMessage => MsgText.DigitsMax("口座番号", AccountNoMaxLength);

    // ---------- 口座名義（必須入力・60バイト以内・半角/全角混在OK） ----------

    public static readonly string AccountNameRequiredMessage = NsValidationMessages.Required;
    /// <summary>
    /// The account name shares NameMaxByteLength (60 bytes), and the message states that half-width
    /// and full-width characters may be mixed.
    /// </summary>
    public static string AccountNameTooLongMessage => MsgText.ByteLen("口座名義", NameMaxByteLength, TextLengthCharKind.HalfAndFull);

    public static string? ValidateAccountName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return AccountNameRequiredMessage;
        // Length is measured after trimming, so leading or trailing spaces do not count toward the
        // 60-byte limit.
        if (ByteLength(name.Trim()) > NameMaxByteLength) return AccountNameTooLongMessage;
        return null;
    }

    // ---------- 口座名義カナ（FB振込用のため必須・30バイト以内） ----------

    public static readonly string AccountKanaRequiredMessage = NsValidationMessages.Required;
    public static string AccountKanaTooLongMessage => MsgText.ByteLen("口座名義カナ", KanaMaxByteLength, TextLengthCharKind.Zenkaku);

    public static string? ValidateAccountKana(string? kana)
    {
        if (string.IsNullOrWhiteSpace(kana)) return AccountKanaRequiredMessage;
        // The kana limit of 30 bytes is likewise measured on the trimmed value.
        if (ByteLength(kana.Trim()) > KanaMaxByteLength) return AccountKanaTooLongMessage;
        return null;
    }

    // ---------- FB会社コード（10桁以内・数字のみ・空可） ----------

    public static string FbCorpCodeDigitMessage => MsgText.CharKind("FB会社コード", InputCharKind.HankakuDigits);

    /// <summary>
    /// There is no required check in this method, so whether blank is accepted depends entirely on
    /// FbCompanyCode.IsValid. The length check runs only after IsValid passes and compares the
    /// trimmed length with 10. An 11-character value that IsValid accepts therefore gets the
    /// digits-max message.
    /// </summary>
    public static string? ValidateFbCorpCode(string? code)
    {
        if (!Shared.ValueObjects.FbCompanyCode.IsValid(code)) return FbCorpCodeDigitMessage;
        // 最大桁数超過は文言付きで返す
        if (!string.IsNullOrWhiteSpace(code) && code.Trim().Length > FbCorpCodeMaxLength)
            return MsgText.DigitsMax("FB会社コード", FbCorpCodeMaxLength);
        return null;
    }

    /// <summary>
    /// Both byte limits depend on how ByteLen counts each character, so any change there shifts
    /// which names and kana fit.
    /// </summary>
    public static int ByteLength(string s) => Shared.Extensions.StringSliceExtensions.ByteLen(s);

    // ---------- 一括検証（全フィールドを検証し、不備を一度に返す） ----------

    private static readonly IReadOnlyList<TransBankField> _displayOrder = new[]
    {
        TransBankField.Code, TransBankField.Zengin, TransBankField.Branch, TransBankField.Deposit,
        TransBankField.AccountNo, TransBankField.AccountName, TransBankField.AccountKana, TransBankField.FbCorpCode,
    };

    /// <summary>
    /// 表示順（画面・取込エラー一覧の統一）。登録ページ ⑥-1 の項目順と同一。
    /// ページ表示文言・フォーカス移動・取込メッセージの並び順がここで一致する。
    /// </summary>
    public static IReadOnlyList<TransBankField> DisplayOrder => _displayOrder;

    /// <summary>
    /// 入力されている全項目を個別ルールで検証し、項目ごとに不備メッセージを返す（登録ページ）。
    /// 個別の Validate* 関数を唯一の真実とし、ルールの二重実装を持たない。
    /// </summary>
    public static IReadOnlyDictionary<TransBankField, IReadOnlyList<string>> ValidateAllDetailed(
        string? bankCode, string? zenginCode, string? branchCode, string? depositType,
        string? accountNo, string? accountName, string? accountKana, string? fbCorpCode)
    {
        // A field is added only when it has at least one message, so an empty dictionary means
        // every field passed. Callers use DisplayOrder or FirstErrorFieldInDisplayOrder when they
        // need ordering.
        var errors = new Dictionary<TransBankField, IReadOnlyList<string>>();
        foreach (var field in DisplayOrder)
        {
            // Every input is passed on each iteration, and ValidateField picks the one that
            // belongs to the current field.
            var messages = ValidateField(field, bankCode, zenginCode, branchCode, depositType,
                accountNo, accountName, accountKana, fbCorpCode);
            if (messages.Count > 0) errors[field] = messages;
        }
        return errors;
    }

    /// <summary>1項目の不備メッセージ（0件なら正常）。</summary>
    public static IReadOnlyList<string> ValidateField(
        TransBankField field, string? bankCode, string? zenginCode, string? branchCode, string? depositType,
        string? accountNo, string? accountName, string? accountKana, string? fbCorpCode)
        => field switch
        {
            TransBankField.Code => Single(ValidateCode(bankCode)),
            TransBankField.Zengin => Single(ValidateZenginCode(zenginCode)),
            TransBankField.Branch => Single(ValidateBranchCode(branchCode)),
            TransBankField.Deposit => Single(ValidateDepositType(depositType)),
            TransBankField.AccountNo => Single(ValidateAccountNo(accountNo)),
            TransBankField.AccountName => Single(ValidateAccountName(accountName)),
            TransBankField.AccountKana => Single(ValidateAccountKana(accountKana)),
            TransBankField.FbCorpCode => Single(ValidateFbCorpCode(fbCorpCode)),
            _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。"),
        };

    /// <summary>
    /// Converts the null-or-message result of a Validate method into a list with zero or one
    /// element.
    /// </summary>
    private static IReadOnlyList<string> Single(string? message) =>
        message == null ? Array.Empty<string>() : new[] { message };

    /// <summary>
    /// 不備がある項目のうち表示順で最初に並ぶフィールド（フォーカス移動用）。
    /// </summary>
    public static TransBankField? FirstErrorFieldInDisplayOrder(
        IReadOnlyDictionary<TransBankField, IReadOnlyList<string>> errors)
        => Shared.Components.Forms.FirstErrorFocus.FirstInDisplayOrder(_displayOrder, errors.ContainsKey);

    // ---------- インポート（項目単位の検証と金融機関マスタでの存在確認） ----------

    /// <summary>取込1項目の不備メッセージ（項目名で規則を選ぶ。0件なら正常）。</summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string? value)
        => fieldId switch
        {
            "取引銀行コード" => Single(ValidateCode(value)),
            ZenginFieldId => Single(ValidateZenginCode(value)),
            BranchFieldId => Single(ValidateBranchCode(value)),
            "預金種別" => Single(ValidateDepositType(value)),
            "口座番号" => Single(ValidateAccountNo(value)),
            "口座名義" => Single(ValidateAccountName(value)),
            "口座名義カナ" => Single(ValidateAccountKana(value)),
            "FB会社コード" => Single(ValidateFbCorpCode(value)),
            _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
        };

    /// <summary>存在確認が必要な全銀コード（形式エラーのセルを除き重複なし）。</summary>
    public static IReadOnlyList<string> ImportZenginCodesToVerify(
        IReadOnlyList<TransBankImportRowDto> rows, IReadOnlyList<int> rowNumbers, IReadOnlyList<ImportError> errors)
    {
        // Cells that already failed per-cell validation are keyed by (row number, column name), so
        // they are not looked up again.
        var failed = FailedCells(errors);
        var codes = new List<string>();
        for (var i = 0; i < rows.Count; i++)
        {
            var zengin = rows[i].全銀コード;
            // Empty codes are skipped. The row number used for matching falls back to index plus
            // one when rowNumbers is shorter than rows.
            if (!string.IsNullOrEmpty(zengin) && !failed.Contains((RowNumberAt(rowNumbers, i), ZenginFieldId)))
                codes.Add(zengin);
        }
        // Distinct ensures each bank code is sent for lookup once, however many rows share it.
        return [.. codes.Distinct()];
    }

    /// <summary>存在確認が必要な（全銀コード, 全銀支店コード）の組（形式エラーのセルを除き重複なし）。</summary>
    public static IReadOnlyList<(string, string)> ImportBranchPairsToVerify(
        IReadOnlyList<TransBankImportRowDto> rows, IReadOnlyList<int> rowNumbers, IReadOnlyList<ImportError> errors)
    {
        var failed = FailedCells(errors);
        var pairs = new List<(string, string)>();
        for (var i = 0; i < rows.Count; i++)
        {
            var zengin = rows[i].全銀コード;
            var branch = rows[i].全銀支店コード;
            // A pair needs both parts. A row with a bank code but no branch is left out here,
            // though its bank code can still appear in ImportZenginCodesToVerify.
            if (string.IsNullOrEmpty(zengin) || string.IsNullOrEmpty(branch)) continue;
            var rowNumber = RowNumberAt(rowNumbers, i);
            // A failure in either the bank cell or the branch cell excludes the pair.
            if (!failed.Contains((rowNumber, ZenginFieldId)) && !failed.Contains((rowNumber, BranchFieldId)))
                pairs.Add((zengin, branch));
        }
        // Tuples compare by value, so repeated (bank, branch) pairs collapse to one.
        return [.. pairs.Distinct()];
    }

    /// <summary>
    /// 全銀コード・全銀支店コードの存在確認。形式エラーのセルは対象外で、銀行が存在しない行は支店を確認しない。
    /// 支店名の辞書キーは「全銀コード-全銀支店コード」。
    /// </summary>
    public static List<ImportError> ValidateImportExistence(
        IReadOnlyList<TransBankImportRowDto> rows, IReadOnlyList<int> rowNumbers, IReadOnlyList<ImportError> errors,
        IReadOnlyDictionary<string, string> bankNames, IReadOnlyDictionary<string, string> branchNames)
    {
        var failed = FailedCells(errors);
        var result = new List<ImportError>();
        for (var i = 0; i < rows.Count; i++)
        {
            var rowNumber = RowNumberAt(rowNumbers, i);
            var zengin = rows[i].全銀コード;
            var branch = rows[i].全銀支店コード;
            // zenginFailed covers both an earlier format failure and a bank found missing below. A
            // missing bank therefore suppresses the branch check for that row, giving one error
            // instead of two.
            var zenginFailed = failed.Contains((rowNumber, ZenginFieldId));
            // A bank counts as missing when the dictionary has no key for it or maps it to a null
            // or empty name.
            if (!zenginFailed && !string.IsNullOrEmpty(zengin) && string.IsNullOrEmpty(bankNames.GetValueOrDefault(zengin)))
            {
                result.Add(new ImportError(rowNumber, ZenginFieldId, MsgText.NotExists("銀行コード")));
                zenginFailed = true;
            }
            // The branch lookup key joins the two codes with a hyphen: bank "X1" with branch "Y2"
            // looks up "X1-Y2". branchNames must be keyed the same way, or every branch reports as
            // missing.
            if (!zenginFailed && !failed.Contains((rowNumber, BranchFieldId))
                && !string.IsNullOrEmpty(zengin) && !string.IsNullOrEmpty(branch)
                && string.IsNullOrEmpty(branchNames.GetValueOrDefault(zengin + "-" + branch)))
            {
                result.Add(new ImportError(rowNumber, BranchFieldId, MsgText.NotExists("支店コード")));
            }
        }
        // Only the new existence errors are returned and the input errors list is left unchanged,
        // so the caller merges the two.
        return result;
    }

    private static HashSet<(int, string)> FailedCells(IReadOnlyList<ImportError> errors)
    {
        var cells = new HashSet<(int, string)>();
        // Each error's Row and Column form the key, so several messages on the same cell collapse
        // to one entry.
        foreach (var cell in errors.Select(e => (e.Row, e.Column)))
            cells.Add(cell);
        return cells;
    }

    /// <summary>
    /// rowNumbers maps list positions to sheet row numbers. A missing entry falls back to the
    /// 1-based position, so index 0 becomes row 1.
    /// </summary>
    private static int RowNumberAt(IReadOnlyList<int> rowNumbers, int index)
        => index < rowNumbers.Count ? rowNumbers[index] : index + 1;

    /// <summary>
    /// 金融機関マスタを参照できなかったときのインポート中止文言。
    /// </summary>
    public static readonly string FinanceInstLookupFailedMessage =
        "金融機関マスタを参照できなかったため、インポートを中止しました。時間をおいて再度お試しください。";
}
