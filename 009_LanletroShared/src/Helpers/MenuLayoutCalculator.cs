/*
 * Calculate asks CalculateOptimalCuts for cut indexes and slices groups between consecutive cuts
 * into columns. The search is exhaustive: Dfs tries every increasing set of cut positions, scores
 * each by its tallest column, and keeps the lowest. Its cost therefore grows combinatorially with
 * the number of blocks.
 */
namespace Lanletro.Shared.Helpers;

/// <summary>
/// カテゴリブロックを並び順を保ったまま最大 maxColumns 列に縦積みで振り分ける。
/// 列の高さ（ブロック間の gap 込み）の最大が最も小さくなる区切りを選ぶ。
/// </summary>
public static class MenuLayoutCalculator
{
    /// <summary>振り分け結果。Columns[i] が i 列目に上から並ぶブロック。</summary>
    public sealed record LayoutResult<T>(List<List<T>> Columns);

    /// <summary>
    /// heights は groups と同じ順の実測高さ（px）。gap は scale 倍して使う。
    /// 列幅がコンテナに収まるかは呼び出し側が列数を減らしながら確かめるので、containerWidth は見ない。
    /// </summary>
    public static LayoutResult<T> Calculate<T>(
        IReadOnlyList<T> groups, IReadOnlyList<int> heights, int containerWidth, double scale, int gap, int maxColumns)
    {
        var cuts = CalculateOptimalCuts(heights, maxColumns, gap * scale);
        var columns = new List<List<T>>();
        var start = 0;
        foreach (var end in cuts.Append(groups.Count))
        {
            if (end > start) columns.Add(groups.Skip(start).Take(end - start).ToList());
            start = end;
        }
        return new LayoutResult<T>(columns);
    }

    private static List<int> CalculateOptimalCuts(IReadOnlyList<int> heights, int colCount, double gap)
    {
        int n = heights.Count;
        // k is the number of cuts: one less than the column count, capped at n - 1. It is 0 for
        // one block or none, and empty input yields no columns. With 5 blocks and 3 columns, k is
        // 2.
        int k = Math.Min(colCount - 1, Math.Max(0, n - 1));
        List<int> bestCuts = new();
        double bestMaxHeight = double.PositiveInfinity;

        // Sum of heights[from..to) plus one gap between neighbours; heights 100 and 50 with gap 8
        // give 158.
        double Height(int from, int to) => heights.Skip(from).Take(to - from).Sum() + (to - from - 1) * gap;

        void Dfs(int start, int kk, List<int> acc)
        {
            if (kk == 0)
            {
                int prev = 0; double maxH = 0;
                foreach (int ci in acc)
                {
                    double h = Height(prev, ci);
                    if (h > maxH) maxH = h;
                    prev = ci;
                }
                double lastH = Height(prev, n);
                if (lastH > maxH) maxH = lastH;
                // On a tie the later cuts win, which keeps the left columns fuller.
                if (maxH < bestMaxHeight)
                { bestMaxHeight = maxH; bestCuts = new List<int>(acc); }
                else if (Math.Abs(maxH - bestMaxHeight) < 1e-3 && acc.Sum() > bestCuts.Sum())
                    bestCuts = new List<int>(acc);
                return;
            }
            for (int i = start; i <= n - kk; i++)
            { acc.Add(i); Dfs(i + 1, kk - 1, acc); acc.RemoveAt(acc.Count - 1); }
        }

        Dfs(1, k, new List<int>());
        return bestCuts;
    }
}
