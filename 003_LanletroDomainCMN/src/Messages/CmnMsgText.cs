/*
 * Builds CMN message strings: a duplicate start-month warning that lists the months as 年/月 text
 * joined with "、", and an input tip for the extended common number.
 */
namespace Lanletro.Domain.CMN.Messages;

/// <summary>CMN の画面・サービスが組み立てるメッセージ文言。</summary>
public static class CmnMsgText
{
    /// <summary>料率の適用開始年月の重複（開始年月は YYYYMM）。</summary>
    public static string RateStartMonthConflict(string targetName, IReadOnlyList<string> duplicateStarts) =>
        $"{targetName}の料率で適用開始年月が重複しています（{string.Join("、", duplicateStarts.Select(StartMonthText))}）。適用開始年月を見直してください。";

    /// <summary>拡張欄の共通 No.（基幹番号の先頭 <paramref name="digits"/> 桁）の入力ヒント。</summary>
    public static string TipExtendedCommonNoFill(int digits, int firstRow, int lastRow) =>
        $"半角数字{digits}桁(末尾1桁は欄内の行番号{firstRow}～{lastRow}で補完)";

    /// <summary>
    /// The first six characters are read as year and month, so "202404" becomes "2024年04月". Shorter
    /// strings are shown as given.
    /// </summary>
    private static string StartMonthText(string yyyymm) =>
        yyyymm is { Length: >= 6 } ? $"{yyyymm[..4]}年{yyyymm[4..6]}月" : yyyymm;
}
