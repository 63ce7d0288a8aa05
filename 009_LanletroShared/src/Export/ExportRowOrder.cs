/*
 * Orders selected rows by their position in the grid's display order.
 */
namespace Lanletro.Shared.Export;

/// <summary>出力対象の選択行を一覧の表示順に並べる。</summary>
public static class ExportRowOrder
{
    /// <summary>
    /// 表示中の行の順に選択行を並べ、絞り込みで表示されていない選択行はその後ろに選択の順で続ける。
    /// 表示順が無いときは選択の順のまま。行の同一判定には comparer を使う。
    /// </summary>
    public static IReadOnlyList<T> ByDisplayOrder<T>(
        IEnumerable<T> selected, IEnumerable<T>? displayed, IEqualityComparer<T>? comparer = null)
    {
        if (displayed is null) return selected.ToList();
        // Example: selected is [C, A, X] and displayed is [A, B, C]. The loop yields [A, C], then
        // X, which is not displayed, is appended, giving [A, C, X]. Duplicates collapse here; they
        // survive only when displayed is null.
        var remaining = new HashSet<T>(selected, comparer);
        var ordered = new List<T>(remaining.Count);
        foreach (var row in displayed)
        {
            if (remaining.Remove(row)) ordered.Add(row);
        }
        ordered.AddRange(selected.Where(remaining.Remove));
        return ordered;
    }
}
