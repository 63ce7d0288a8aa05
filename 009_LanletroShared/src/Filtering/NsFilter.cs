/*
 * Pure static helpers with no shared state. Keyword, Select and DateYmd each return true when
 * their condition is unset, so callers can AND them per row. DateActive decides for both DateYmd
 * and DescribeDate whether a date condition is set, so a filter that tests nothing also shows no
 * condition text. The label and Describe methods build the text that explains the current
 * conditions.
 */
using System.Globalization;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;

namespace Lanletro.Shared.Filtering;

/// <summary>
/// 一覧画面のクライアント側絞り込みの判定と、条件の表示文言。
/// </summary>
public static class NsFilter
{
    private const string DateDisplayFormat = "yyyy/MM/dd";

    /// <summary>
    /// キーワード検索。空白で区切った語を、全角半角・かなの違いを寄せて（NormalizeFuzzy）
    /// いずれかの対象に部分一致させる。All はすべての語、Any はいずれかの語が一致すれば真。
    /// 語がなければ常に真。語ごとに一致する対象は別でもよい。
    /// </summary>
    public static bool Keyword(string? text, NsKeywordMode mode, params string?[] targets)
    {
        var tokens = (text ?? "")
            .Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.NormalizeFuzzy())
            .Where(t => t.Length > 0)
            .ToArray();
        if (tokens.Length == 0) return true;

        var normalized = targets
            .Where(t => !string.IsNullOrEmpty(t))
            .Select(t => t!.NormalizeFuzzy())
            .ToArray();
        bool Match(string token) => normalized.Any(t => t.Contains(token, StringComparison.Ordinal));
        return mode == NsKeywordMode.Any ? tokens.Any(Match) : tokens.All(Match);
    }

    /// <summary>
    /// 選択式の絞り込み。未選択なら常に真。<paramref name="not"/> なら選択値以外で真。
    /// </summary>
    public static bool Select(string? value, string? selected, bool not = false)
    {
        if (string.IsNullOrEmpty(selected)) return true;
        // Compares the match result against not: with not false only an exact ordinal match
        // passes; with not true every other value passes, a null value included.
        return string.Equals(value, selected, StringComparison.Ordinal) != not;
    }

    /// <summary>
    /// 日付の絞り込みが効いているか。演算子があり、比較する日付が入っているとき真
    /// （Between はどちらか一方でよい。欠けた側は制限なし）。
    /// </summary>
    public static bool DateActive(NsCompareOp op, DateTime? from, DateTime? to) => op switch
    {
        NsCompareOp.None => false,
        NsCompareOp.Between => from.HasValue || to.HasValue,
        _ => from.HasValue,
    };

    /// <summary>
    /// yyyyMMdd（または yyyy/MM/dd）の文字列の日付を比較する。条件が効いていなければ常に真。
    /// 日付として読めない値は、条件が効いているとき偽。
    /// </summary>
    public static bool DateYmd(string? ymd, NsCompareOp op, DateTime? from, DateTime? to)
    {
        if (!DateActive(op, from, to)) return true;
        // Accepts yyyy-MM-dd too, after trimming; a null ymd fails the parse, so rows without a
        // readable date drop out while a condition is active.
        if (!DateTime.TryParseExact(ymd?.Trim(), ["yyyyMMdd", "yyyy/MM/dd", "yyyy-MM-dd"],
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            return false;

        // Both sides are compared by date only, ignoring any time part. For the single-value
        // operators v1 cannot be null here, because DateActive required from.
        var d = date.Date;
        var v1 = from?.Date;
        // Between with from 2020/04/01 and no to means d >= 2020-04-01 with no upper bound.
        return op switch
        {
            NsCompareOp.Equal => d == v1,
            NsCompareOp.NotEqual => d != v1,
            NsCompareOp.Less => d < v1,
            NsCompareOp.LessOrEqual => d <= v1,
            NsCompareOp.Greater => d > v1,
            NsCompareOp.GreaterOrEqual => d >= v1,
            NsCompareOp.Between => (v1 is null || d >= v1) && (to is null || d <= to.Value.Date),
            _ => true,
        };
    }

    /// <summary>数値フィルタの演算子の表示名。</summary>
    public static string OpLabel(NsCompareOp op) => op switch
    {
        NsCompareOp.Equal => "等しい",
        NsCompareOp.NotEqual => "等しくない",
        NsCompareOp.Less => "未満",
        NsCompareOp.LessOrEqual => "以下",
        NsCompareOp.Greater => "より大きい",
        NsCompareOp.GreaterOrEqual => "以上",
        NsCompareOp.Between => "範囲",
        _ => "",
    };

    /// <summary>日付フィルタの演算子の表示名。</summary>
    public static string DateOpLabel(NsCompareOp op) => op switch
    {
        NsCompareOp.Less => "より前",
        NsCompareOp.LessOrEqual => "以前",
        NsCompareOp.Greater => "より後",
        NsCompareOp.GreaterOrEqual => "以降",
        _ => OpLabel(op),
    };

    /// <summary>キーワード検索のモードの表示名。</summary>
    public static string ModeLabel(NsKeywordMode mode) => mode == NsKeywordMode.Any ? "いずれか" : "すべて";

    /// <summary>
    /// 選択式の条件の説明（例:「賃金入力: 日給以外」）。未選択なら null。
    /// </summary>
    public static string? DescribeSelect(string label, string? selected, bool not, Func<string, string> toLabel)
    {
        if (string.IsNullOrEmpty(selected)) return null;
        return $"{label}: {toLabel(selected)}{(not ? UiText.FilterNot : "")}";
    }

    /// <summary>
    /// 日付の条件の説明（例:「健保適用年月日: 2020/04/01 以降」「… 2020/04/01～2021/03/31」）。
    /// 条件が効いていなければ null。
    /// </summary>
    public static string? DescribeDate(string label, NsCompareOp op, DateTime? from, DateTime? to)
    {
        if (!DateActive(op, from, to)) return null;
        // Between prints both ends and leaves a missing side blank, e.g. "2020/04/01～" when only
        // from is set; other operators print from followed by the date operator label.
        if (op == NsCompareOp.Between)
            return $"{label}: {Format(from)}～{Format(to)}";
        return $"{label}: {Format(from)} {DateOpLabel(op)}";
    }

    private static string Format(DateTime? date) =>
        date?.ToString(DateDisplayFormat, CultureInfo.InvariantCulture) ?? "";
}
