/*
 * Condenses import failures into short one-line summaries. Client validation errors are grouped by
 * column and normalized reason, and server failed rows are grouped by a reason key alone. Each
 * group keeps its count and up to three distinct row numbers in ascending order; for server rows
 * these are the values ImportRowNumbers.At returns for each row's Index. Reasons pass through
 * fixed sets of phrases, so any other text becomes the unknown reason. Summarize feeds Format, and
 * SummarizeServerRows feeds FormatServerGroups; both join their groups with " | ".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanletro.Shared.Import;

// WARN/ERROR 明細の取込失敗を列 × 理由で集約する (Design.md §13.9)。
// 理由は既知の定型文言のみをそのまま残し、それ以外は 「その他」 へ正規化する。
public static class ImportFailureDigest
{
    // 1 グループの行番号サンプル件数 (メッセージ長の抑制)。
    public const int SampleRowLimit = 3;
    public const string UnknownReason = "その他";
    public const string LengthExceededReason = "桁数超過";

    // 桁数検査の定型文 "N以内(現在L文字)" を判定する目印。L は件数ごとに異なるため
    // 「桁数超過」 へ集約する。
    private const string LengthMessageMarker = "以内(現在";

    // クライアント側検証の既知の定型文言。これ以外の文言は 「その他」 に正規化する。
    private static readonly HashSet<string> KnownReasons = new(StringComparer.Ordinal)
    {
        // 必須入力
        "必須入力",
        // 条件付きの必須入力
        "必須入力(労保関係適用区分が雇用を含む場合)",
        "必須入力(労保関係適用区分が労災を含む場合)",
        "必須入力(労保関係成立区分が事務組合の場合)",
        "必須入力(労保関係成立区分が非加入以外の場合)",
        // 形式検査
        "数字のみ入力可能",
        "数字とハイフンのみ入力可能",
        "数値のみ入力可能です",
        "数値形式が不正です",
        "日付の形式が不正です(YYYYMMDD)",
        "メールアドレスの形式が不正です",
        // 参照検査
        "指定された事業所コードが存在しません",
        // 業務コード
        "BU0001",
        "BU0002",
        "BU0003",
    };

    // 既知の文言はそのまま、桁数検査の定型文は 「桁数超過」、それ以外は 「その他」 へ正規化する
    // (未知の任意文言がログへ漏れないようにする)。
    public static string NormalizeReason(string message)
    {
        // A blank or null message is handled before the set lookup, so it never reaches the
        // Contains calls.
        if (string.IsNullOrWhiteSpace(message)) return UnknownReason;
        if (KnownReasons.Contains(message)) return message;
        // Example: "20以内(現在25文字)" is not in the set but contains the marker, so it becomes the
        // length-exceeded reason; because the match is ordinal, a full-width or otherwise altered
        // marker falls through to the unknown reason.
        if (message.Contains(LengthMessageMarker, StringComparison.Ordinal)) return LengthExceededReason;
        return UnknownReason;
    }

    // 列 × 理由で集約する (件数の多い順。同数は列 → 理由の順序付きで安定化)。
    public static IReadOnlyList<ImportFailureGroup> Summarize(IEnumerable<ImportError> errors)
        => errors
            .GroupBy(e => (e.Column, Reason: NormalizeReason(e.Message)))
            .Select(g => new ImportFailureGroup(
                g.Key.Column,
                g.Key.Reason,
                g.Count(),
                g.Select(e => e.Row).Distinct().OrderBy(r => r).Take(SampleRowLimit).ToList()))
            .OrderByDescending(g => g.Count)
            .ThenBy(g => g.Column, StringComparer.Ordinal)
            .ThenBy(g => g.Reason, StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Each group prints as column/reason=count(行:rows) in the order given: 5 errors for column 氏名
    /// with reason 必須入力 and samples 2, 4, 7 give 氏名/必須入力=5(行:2,4,7).
    /// </summary>
    public static string Format(IReadOnlyList<ImportFailureGroup> groups)
        => string.Join(" | ", groups.Select(g =>
            $"{g.Column}/{g.Reason}={g.Count}(行:{string.Join(",", g.SampleRows)})"));

    internal static IReadOnlyCollection<string> KnownServerReasonsForTest => KnownServerReasons;

    // サーバ由来の既知の定型理由。これ以外は 「その他」 へ正規化する
    // (未知の任意文言が WARN ログへ漏れないようにする)。
    private static readonly HashSet<string> KnownServerReasons = new(StringComparer.Ordinal)
    {
        // 桁数超過
        "値が長すぎる項目があります",
        // 形式不正
        "値の形式が不正な項目があります",
        // 必須未設定
        "必須項目が未設定です",
        // 重複
        "同じデータが既に登録されています",
        // 参照整合性
        "他のデータと整合しない値があります",
        // コード解決 4 種
        "事業所コードが見つかりません",
        "取引銀行コードが見つかりません",
        "事務組合コードが見つかりません",
        "事務組合銀行コードが見つかりません",
        // 日付 2 種
        "労保関係成立年月日の形式が不正です",
        "労保関係消滅年月日の形式が不正です",
        // 親部門の解決
        "親部門コードが見つかりません",
    };

    /// <summary>
    /// Client rows keep their reason text as it is, and only a blank reason becomes unknown; server
    /// rows must match the server set exactly.
    /// </summary>
    public static string ReasonKeyOf(MasterImportFailedRow row)
        => row.FromClient
            ? (string.IsNullOrWhiteSpace(row.Reason) ? UnknownReason : row.Reason)
            : NormalizeServerReason(row.Reason);

    /// <summary>
    /// The lookup is exact and ordinal, so a known phrase with extra text or spacing still becomes
    /// the unknown reason.
    /// </summary>
    public static string NormalizeServerReason(string reason)
        => string.IsNullOrWhiteSpace(reason) || !KnownServerReasons.Contains(reason)
            ? UnknownReason
            : reason;

    // 失敗行を理由で集約する (列は空)。サンプル行は行番号配列から引く。
    public static IReadOnlyList<ImportFailureGroup> SummarizeServerRows(
        IEnumerable<MasterImportFailedRow> rows,
        IReadOnlyList<int> rowNumbers)
        => rows.GroupBy(ReasonKeyOf)
            .Select(g => new ImportFailureGroup(
                string.Empty,
                g.Key,
                g.Count(),
                g.Select(r => ImportRowNumbers.At(rowNumbers, r.Index)).Distinct().OrderBy(n => n).Take(SampleRowLimit).ToList()))
            .OrderByDescending(g => g.Count)
            .ThenBy(g => g.Reason, StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Same layout without the column, because server groups carry an empty column: 3 rows with
    /// 必須項目が未設定です and samples 5, 9, 12 give 必須項目が未設定です=3(行:5,9,12).
    /// </summary>
    public static string FormatServerGroups(IReadOnlyList<ImportFailureGroup> groups)
        => string.Join(" | ", groups.Select(g =>
            $"{g.Reason}={g.Count}(行:{string.Join(",", g.SampleRows)})"));
}
