/*
 * Collects the application's Japanese user-facing messages: constants for fixed wording, and
 * static builders that splice a target name, count, reason or limit into a fixed sentence by
 * concatenation or interpolation. Several builders fall back to a fixed text when the supplied
 * reason or address block is null or whitespace. Input-length wording is delegated to
 * UiText.ByteLenTip. The import messages cap long name lists through JoinCapped and HTML-encode
 * the code-mismatch detail. The class keeps no state, so any builder can be called at any time,
 * and SnackbarPresets reads these texts to show them as notifications.
 */
using System.Globalization;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Shared.Messages;

/// <summary>個別メッセージ集約。パイロット雛形メッセージの実装本体。</summary>
public static class MsgText
{
    // ===== 確認ダイアログ(文言そのものが仕様 F2-5-8 で厳密一致規定されているため定数化)=====

    public const string DiscardChanges = "編集中の内容は破棄されます。よろしいですか？";
    public const string ConfirmSave = "変更を保存します。よろしいですか？";
    /// <summary>
    /// The count is inserted as-is with no check, so 3 gives "3件の変更を保存します。よろしいですか？" and 0 still
    /// yields a confirmation sentence.
    /// </summary>
    public static string ConfirmSaveCount(int count) => $"{count}件の変更を保存します。よろしいですか？";
    public static string ConfirmDelete(string target) => "この" + target + "を削除します。よろしいですか？";
    public const string OverwriteAddressHeader = "このまま住所も上書きしますか?";

    /// <summary>
    /// A null, empty or whitespace block returns only the header. Otherwise a blank line ("\n\n")
    /// separates the header from the block, so the address appears as its own paragraph.
    /// </summary>
    public static string ConfirmOverwriteAddress(string addressBlock) =>
        string.IsNullOrWhiteSpace(addressBlock)
            ? OverwriteAddressHeader
            : OverwriteAddressHeader + "\n\n" + addressBlock;

    /// <summary>手動住所検索経由のときの住所上書き確認。「いいえ」で郵便番号のみを反映する旨を添える。
    /// 住所ブロックが空のときは見出しと注記のみを返す。</summary>
    public static string ConfirmOverwriteAddressFromManualSearch(string addressBlock) =>
        string.IsNullOrWhiteSpace(addressBlock)
            ? "このまま住所も上書きしますか?\n\n「いいえ」を選ぶと郵便番号のみを反映します。"
            : $"{OverwriteAddressHeader}\n\n{addressBlock}\n\n{OverwriteAddressPostalOnlyNote}";

    /// <summary>
    /// ConfirmOverwriteAddressFromManualSearch uses this constant and OverwriteAddressHeader only
    /// when an address block is present. Its blank-block branch spells both texts out literally, so
    /// editing either constant changes only the non-blank output.
    /// </summary>
    public const string OverwriteAddressPostalOnlyNote = "「いいえ」を選ぶと郵便番号のみを反映します。";

    // ===== 通知系 =====

    public const string NoChanges = "変更がありません。";
    public const string NoInputChanges = "入力内容に変更がありません。";
    public const string InputInvalid = "入力内容に誤りがあります。";
    public const string SaveFailed = "保存に失敗しました。";
    public const string BulkSaveFailed = "一括保存に失敗しました。";
    public const string Saved = "保存しました。";
    public const string Applied = "適用しました。";
    public const string CodeDuplicated = "コードが重複しています。";
    public const string CodeAlreadyUsed = "このコードは既に使われています。";
    public const string AlreadyOpen = "対象はすでに開いています。";
    public const string NothingSavedAllDeleted = "保存対象がすべて削除されていたため、保存されませんでした。";
    public const string ImportFailedNoReason = "インポートに失敗しました。";
    public const string Deleted = "削除しました。";
    public const string DeleteFailed = "削除に失敗しました。";
    public const string ExportCompleted = "エクスポートが完了しました。";

    public const string AdminPermissionChanged = "管理権限が変更されました。";
    public const string AdminStatusUnavailable = "管理者権限を確認できませんでした。管理者向けの操作は一時的に利用できません。";
    public const string SideMenuSelectPrompt = "左メニューから項目を選択してください。";
    public const string DeleteStrikethroughGuide = "削除は取り消し線で表現され、「保存」を押すことで確定します。";
    public const string ActionRetrySave = "もう一度保存をお試しください。";
    public const string ActionRetryLater = "時間をおいて再度お試しください。";
    public const string ActionCheckNetwork = "ネットワークをご確認ください。";
    public const string UnexpectedFailure = "予期しないエラーです。繰り返し発生する場合はお問い合わせください。";
    public const string StartupFailed = "起動処理でエラーが発生したため、Lunoma を終了します。\n時間をおいてもう一度起動してください。";
    public const string StartupFailedTitle = "起動エラー";

    // ===== 対象名付き =====

    public static string SavedFor(string target) => target + "を保存しました。";
    public static string UpdatedFor(string target) => target + "を更新しました。";
    public static string DeletedFor(string target) => target + "を削除しました。";
    public static string SaveFailedFor(string target) => target + "の保存に失敗しました。";
    public static string DeleteFailedFor(string target) => target + "の削除に失敗しました。";
    public static string LoadFailedFor(string target) => target + "の取得に失敗しました。";
    public static string ChangeFailedFor(string target) => target + "の変更に失敗しました。";
    public static string NotFound(string target) => "対象の" + target + "が見つかりませんでした。";
    public static string NoFilterMatch(string target) => "フィルタ条件に一致する" + target + "が見つかりませんでした。";
    /// <summary>
    /// SnackbarPresets.SavedWithSkips concatenates this with SkippedByOthers without a separator,
    /// relying on the trailing 。 to end the first sentence.
    /// </summary>
    public static string SavedCount(int count) => $"{count}件を保存しました。";
    public static string SkippedByOthers(int count) => $"{count}件は他のユーザーにより削除されていたためスキップしました。";

    /// <summary>
    /// A null, empty or whitespace reason returns ImportFailedNoReason unchanged. Any other reason
    /// follows a colon, e.g. "インポートに失敗しました: 重複". SnackbarPresets passes null here for exceptions
    /// that are not ApiUserFacingException.
    /// </summary>
    public static string ImportFailed(string reason) =>
        string.IsNullOrWhiteSpace(reason)
            ? ImportFailedNoReason
            : "インポートに失敗しました: " + reason;

    public static string NotImplemented(string feature) => feature + "は未実装です。";

    /// <summary>
    /// Returns the reason itself when it has visible text, otherwise the generic UnexpectedFailure
    /// sentence.
    /// </summary>
    public static string ReasonOrUnexpected(string reason) =>
        string.IsNullOrWhiteSpace(reason) ? UnexpectedFailure : reason;

    // ===== 入力チェック =====

    public static string ByteLen(string target, int hankaku, TextLengthCharKind kind = TextLengthCharKind.HalfAndFull) =>
        target + "は" + UiText.ByteLenTip(hankaku, kind) + "で入力してください。";

    public static string DigitsExact(string target, int digits) =>
        $"{target}は半角数字{digits}桁で入力してください。";

    public static string DigitsMax(string target, int digits) =>
        $"{target}は半角数字{digits}桁以内で入力してください。";

    public static string NumberRange(string target, int min, int max) =>
        $"{target}は{min}～{max}の数値で入力してください。";

    /// <summary>
    /// Both bounds go through Pad, so min 1, max 12 and width 2 give "01～12".
    /// </summary>
    public static string NumberRangeZeroPadded(string target, int min, int max, int width) =>
        $"{target}は{Pad(min, width)}～{Pad(max, width)}の数値で入力してください。";

    /// <summary>
    /// Invariant culture fixes the digit formatting. PadLeft only adds zeros and never truncates,
    /// so 123 with width 2 stays "123".
    /// </summary>
    private static string Pad(int value, int width) =>
        value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');

    public static string NumberMin(string target, int min) =>
        $"{target}は{min}以上で入力してください。";

    public static string CharKind(string target, InputCharKind kind) =>
        target + "は" + CharKindText(kind) + "で入力してください。";

    public static string DecimalPlaces(string target, int places) =>
        $"{target}は小数第{places}位までで入力してください。";

    public static string DigitsExactNoHyphen(string target, int digits) =>
        $"{target}は半角数字{digits}桁(ハイフン無し)で入力してください。";

    public static string HourRange(string target, int min, int max) =>
        $"{target}は{min}～{max}時間で入力してください。";

    public static string Invalid(string target) => "不正な" + target + "です。";
    public static string AlreadyExists(string target) => "同じ" + target + "が既に存在します。";
    public static string NotExists(string target) => "存在しない" + target + "です。";
    public static string NoMatch(string target) => "該当する" + target + "がありません。";
    public static string ValidValueRequired(string target) => "有効な" + target + "を入力してください。";
    public static string RequiredFor(string target) => target + "は必須です。";

    /// <summary>
    /// Only the three listed kinds have wording. Any other value throws
    /// ArgumentOutOfRangeException, so CharKind fails instead of producing a sentence with a gap.
    /// </summary>
    private static string CharKindText(InputCharKind kind) => kind switch
    {
        InputCharKind.HankakuDigits => "半角数字",
        InputCharKind.HankakuAlnum => "半角英数字",
        InputCharKind.HankakuAlnumSymbol => "半角英数字・記号",
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    public static string AppLaunchFailed(string app) => "アプリケーションを起動できませんでした。(" + app + ")";

    // ===== Excel取込(ExcelImportHelper.Import / ExcelImportService)=====
    // ※「未検出と不正」の区別は表現を分けて残す(仕様F2-5-8)→ 呼出側ごとに別定数。

    public const string ImportNoDataRows = "ファイルにデータ行がありません。";
    public const string ImportApplied = "ファイルの内容を反映しました。";
    public const string ImportNoMatchedColumns = "ファイルの見出しが取込項目と1つも一致しませんでした。見出し行を確認してください。";
    public const string ImportCanceled = "取込を中止しました。";

    /// <summary>選択したファイルのコードが、編集中のデータのコードと異なるときの確認
    /// (専用画面 - 仕様_インポート_F2-5.md F2-5-7)。</summary>
    public const string ImportCodeMismatchConfirm =
        "選択したファイルのコードが、編集中のデータと異なります。\n" +
        "このまま取り込むと編集中の内容が上書きされます。よろしいですか？\n" +
        "※取り込んだ内容は、保存するまで登録されません。";

    public const string ImportFileKinds = "CSV または Excel ファイル (.csv, .xlsx, .xls) を選択してください。";
    public const string ImportExcelUnreadable = "Excel ファイルとして読み込めませんでした。ファイルが破損している、拡張子が .xls / .xlsx でも実体が Excel 形式でない(システムからの出力ファイルなど)、パスワードで保護されている、などの可能性があります。Excel で開いて .xlsx 形式で保存し直してから取り込んでください。";
    public const string ImportFileOpenFailed = "ファイルを開けませんでした。\n他のアプリで開かれている場合は閉じてから再度お試しください。";
    /// <summary>
    /// Private stem shared by ImportFileReadFailed, which adds a full stop, and
    /// ImportFileReadFailedWith, which adds a colon and the reason, so both messages start with the
    /// same words.
    /// </summary>
    private const string ImportFileReadFailedStem = "ファイルの読み込みに失敗しました";
    public const string ImportFileReadFailed = ImportFileReadFailedStem + "。";
    public const string ImportProcessing = "インポート処理中...";

    // ===== 取込内容確認(専用画面 - 仕様_インポート_F2-5.md F2-5-17〜F2-5-24)=====
    // 確認ダイアログ本文(ImportDiscardCellEdits)・成功/失敗の件数メッセージは明示照合する合意済み文面のため
    // 定数化(単一出所)。小見出しのラベル・表見出しの詳細要素名従来その場文字列等は
    // 画面固有のまま直書き(Core 方針1=その場で通常の文字列引数で渡す原則に従う)。

    /// <summary>失敗ダイアログ本文の前段(続くビューが失敗件数で詳細あり/なしを分ける)。</summary>
    public const string ImportFailedRowsHeader = "以下の行は取り込めませんでした。";
    public const string ImportFailedRowsNoDetail = "失敗した行の詳細情報は取得できませんでした。";

    public const string ImportBindingRequiredUnbound = "未設定の必須項目があります。";
    /// <summary>
    /// The three column labels are separated by tab characters rather than spaces.
    /// </summary>
    public const string ImportValidationErrorDetailHeader = "行番号\t項目名\tエラー内容";

    /// <summary>取込内容確認で修正した内容と、現在の結び付け設定を破棄する前の確認。</summary>
    public const string ImportDiscardCellEdits =
        "取込内容確認で修正した内容と、現在の結び付け設定は破棄されます。よろしいですか？";

    public const string ImportCellNotEditable = "連結を設定した項目は、この表では修正できません。";
    /// <summary>
    /// Written with full-width parentheses, unlike the half-width ones used in the other
    /// parenthesized texts here.
    /// </summary>
    public const string ImportKubunUnsetOption = "（未設定）";

    /// <summary>区分(選択肢を持ち得る型)の要素設定で、選択肢の取得に失敗したときのお知らせ。</summary>
    public const string ImportKubunOptionsLoadFailed =
        "区分の選択肢を取得できませんでした。通信の状態を確認してから、もう一度セルを選択してください。";

    public const string ImportFixCellsGuide = "赤く示したセルを修正してから、再度「取込開始」を押してください。";

    public static string ImportCodeMismatchDetail(string fieldLabel, string fileCode, string currentCode)
    {
        // The result contains a <br> tag, so it is meant to be rendered as markup. Every
        // caller-supplied value is HTML-encoded first, so characters such as < or & in a code or
        // label show literally instead of becoming markup. The label is encoded once and used in
        // both lines.
        var label = System.Net.WebUtility.HtmlEncode(fieldLabel);
        return $"インポートファイルの{label}：{System.Net.WebUtility.HtmlEncode(fileCode)}<br>編集中の{label}：{System.Net.WebUtility.HtmlEncode(currentCode)}";
    }

    public static string ImportUnmatchedColumns(System.Collections.Generic.IReadOnlyList<string> headers) =>
        "次の列は取込項目に一致しなかったため取り込んでいません: " + JoinCapped(headers);

    /// <summary>連結先の区分リストに含まれない値が混在していたためスキップした要素項目の名前。</summary>
    public static string ImportSkippedKubunValues(System.Collections.Generic.IReadOnlyList<string> labels) =>
        "次の項目は値が区分の設定値と一致しないため取り込んでいません: " + JoinCapped(labels);

    /// <summary>
    /// Shows at most five names joined with "、" and summarizes the rest as a count. Seven names a–g
    /// give "a、b、c、d、e、ほか2件", exactly five give all five with no suffix, and an empty list gives an
    /// empty string, leaving the calling message ending after its colon.
    /// </summary>
    private static string JoinCapped(System.Collections.Generic.IReadOnlyList<string> names)
    {
        var shown = names.Take(5);
        if (names.Count > 5) shown = shown.Append($"ほか{names.Count - 5}件");
        return string.Join("、", shown);
    }

    /// <summary>
    /// Unlike ImportFailed, there is no fallback for a blank reason: the text after ": " is exactly
    /// the reason passed.
    /// </summary>
    public static string ImportFileReadFailedWith(string reason) => ImportFileReadFailedStem + ": " + reason;
    public static string ImportMultipleRowsNotSupported(int count) =>
        $"ファイルに複数行({count}件)のデータが含まれています。詳細インポートは1件のみ対応しています。";

    // ===== 詳細インポート ExcelImportService.ApplyAsync(現状メッセージ温存)=====

    public static string ImportCompleted(int added, int updated) =>
        $"インポートが完了しました(追加:{added}件 更新:{updated}件)";

    // ===== 一括取込系 =====

    public static string ImportCompletedWithFailures(int success, int failure) =>
        $"インポートが完了しました。(成功: {success}件 失敗: {failure}件)";

    /// <summary>途中で取込を打ち切ったときの文言。処理済み件数・失敗件数と、残りの行が未取込である旨を伝える。</summary>
    public static string ImportInterruptedAt(int processed, int total, int failed, string reason)
    {
        // Builds up to four lines in order. With processed 40, total 100, failed 3 and a reason,
        // the result is the 40-of-100 line, the 3-failures line, the fixed remaining-rows line and
        // then the reason. A failed value of 0 or less omits the second line, and a blank reason
        // omits the last.
        var message = $"取込を中断しました。{total}件のうち{processed}件目までを処理しました。";
        if (failed > 0) message += $"\nこのうち{failed}件は取り込めませんでした。";
        message += "\n残りの行は取り込まれていません。原因を解消してから、取り込めていない行を取り込み直してください。";
        return string.IsNullOrWhiteSpace(reason) ? message : message + "\n" + reason;
    }
    public static string ImportFailedCount(int failure) =>
        $"インポートに失敗しました。(失敗: {failure}件)";

    // ===== 一括取込の取込内容確認(専用画面 - 仕様_インポート_F2-5.md F2-5-30〜F2-5-36)=====
    // [Core071] 文・失敗集計文言・集計・検証結果の小見出しは明示照合する合意済み文面のため定数化(単一出所)。
    // 表見出し・詳細プレフィックスは画面固有のままその場直書き(Core 方針1/2)。

    /// <summary>失敗詳細本文の前段。失敗があるのに詳細情報が無いとき
    /// (<see cref="ImportFailedRowsNoDetail"/>)と、失敗詳細が取れて一覧表示するときで文面を分ける。</summary>
    public static string ImportFailedRowsHeaderFor(bool hasDetail) =>
        hasDetail ? ImportFailedRowsHeader : ImportFailedRowsNoDetail;

    public static string ImportInsertBindingWarning(int newRowCount) =>
        $"新規登録になる行が {newRowCount} 件あります。\n新規時に必須の項目を結び付けないまま取込を開始することはできません。";

    public static string ImportInsertBindingRequiredUnbound(int newRowCount) =>
        $"新規登録になる行が {newRowCount} 件あるため、未設定の必須項目があります。";

    /// <summary>
    /// Example: 5 new and 12 updated rows give "新規 5 件 / 更新 12 件".
    /// </summary>
    public static string ImportRowCensusSummary(int newCount, int updateCount) =>
        $"新規 {newCount} 件 / 更新 {updateCount} 件";

    /// <summary>
    /// The count sentence is followed by a line break before the instruction to fix the file.
    /// </summary>
    public static string ImportValidationErrorsHeader(int count) =>
        $"{count} 件のエラーがあります。\nファイルを修正してから再インポートしてください。";
}
