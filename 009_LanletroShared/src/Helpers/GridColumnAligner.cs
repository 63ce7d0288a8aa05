/*
 * Lays out wrapped buttons as columns by repeatedly wrapping them greedily and widening each
 * element to the largest natural width in its column slot. Each pass wraps using the widened
 * widths, which can move elements to other rows and so change the column maxima. The loop stops
 * when the widths stop changing or after count+1 passes. The final rows are then built from the
 * last layout.
 */
namespace Lanletro.Shared.Helpers;

/// <summary>
/// 折り返し配置されるボタン群の列自動整列アルゴリズム。
///
/// 方式:
/// <list type="number">
/// <item>幅 + gap がコンテナ幅に収まるよう、要素を貪欲に行へ詰めて折り返す</item>
/// <item>各行の同じ位置 (列) の要素について、全行での最大の本来幅を求める</item>
/// <item>各要素の幅を列の最大幅に揃え、その幅で再度折り返しを計算する</item>
/// <item>幅が変化しなくなるまで繰り返す</item>
/// </list>
/// </summary>
public static class GridColumnAligner
{
    /// <summary>整列後の 1 行分の情報。</summary>
    /// <param name="Items">行内の要素 (元のインデックスと整列後の幅)。</param>
    public record AlignedRow(List<AlignedItem> Items);

    /// <summary>行内の整列後の要素情報。</summary>
    public record AlignedItem(int OriginalIndex, double AlignedWidth);

    /// <summary>
    /// Empty input returns no rows. Example: widths [100,80,60], container 200 and gap 10 wrap as
    /// [0,1],[2]. Slot 0 widens item 2 to 100, which gives the same rows on the next pass, so the
    /// result is rows (0:100, 1:80) and (2:100).
    /// </summary>
    public static List<AlignedRow> Align(List<double> naturalWidths, double containerWidth, double gap)
    {
        int count = naturalWidths.Count;
        if (count == 0) return [];

        var widths = new List<double>(naturalWidths);
        var finalLayout = new List<List<int>>();

        // 幅が安定するまで折り返しと列幅の調整を繰り返す
        for (int iteration = 0; iteration < count + 1; iteration++)
        {
            finalLayout = GreedyAssign(widths, containerWidth, gap);

            // グループ内の最大要素数
            int maxItemsPerGroup = 0;
            foreach (var g in finalLayout)
                if (g.Count > maxItemsPerGroup) maxItemsPerGroup = g.Count;

            // 列ごとの最大幅を取得
            var groupMaxWidths = new double[maxItemsPerGroup];
            foreach (var group in finalLayout)
            {
                for (int slot = 0; slot < group.Count; slot++)
                {
                    // Column maxima always come from natural widths, not widened ones, so a wider
                    // slot comes only from an element currently in that slot.
                    var w = naturalWidths[group[slot]];
                    if (w > groupMaxWidths[slot]) groupMaxWidths[slot] = w;
                }
            }

            // 列の最大幅に合わせて幅を調整する
            var newWidths = new List<double>(naturalWidths);
            foreach (var group in finalLayout)
            {
                for (int slot = 0; slot < group.Count; slot++)
                {
                    newWidths[group[slot]] = groupMaxWidths[slot];
                }
            }

            // 調整前後で幅が変わったか => 安定するまで繰り返す
            bool stable = true;
            for (int i = 0; i < count; i++)
            {
                // Differences of 0.01 or less count as unchanged, which absorbs floating-point
                // noise.
                if (Math.Abs(newWidths[i] - widths[i]) > 0.01)
                {
                    stable = false;
                    break;
                }
            }
            if (stable) break;

            widths = newWidths;
        }

        // 最終レイアウト算出
        int lastMaxItemsPerGroup = 0;
        foreach (var g in finalLayout)
            if (g.Count > lastMaxItemsPerGroup) lastMaxItemsPerGroup = g.Count;

        // Recomputed from the last layout, because the loop can end on its cap without the stable
        // branch.
        var lastGroupMaxWidths = new double[lastMaxItemsPerGroup];
        foreach (var group in finalLayout)
        {
            for (int slot = 0; slot < group.Count; slot++)
            {
                var w = naturalWidths[group[slot]];
                if (w > lastGroupMaxWidths[slot]) lastGroupMaxWidths[slot] = w;
            }
        }

        var rows = new List<AlignedRow>();
        foreach (var group in finalLayout)
        {
            var items = new List<AlignedItem>();
            for (int slot = 0; slot < group.Count; slot++)
            {
                items.Add(new AlignedItem(group[slot], lastGroupMaxWidths[slot]));
            }
            rows.Add(new AlignedRow(items));
        }

        return rows;
    }

    /// <summary>
    /// 貪欲法による要素の行割り当て。
    /// 行内の幅の合計 + Σgap &lt;= コンテナ幅のとき収容可能とする。
    /// </summary>
    private static List<List<int>> GreedyAssign(List<double> widths, double containerWidth, double gap)
    {
        var groups = new List<List<int>>();
        var currentGroup = new List<int>();
        double currentX = 0;

        for (int i = 0; i < widths.Count; i++)
        {
            // The gap is charged only between elements, not before the first one in a row.
            double need = currentGroup.Count > 0 ? widths[i] + gap : widths[i];
            // The first element of a row is always placed, even when it is wider than the
            // container, so every row has at least one element.
            if (currentGroup.Count > 0 && currentX + need > containerWidth)
            {
                groups.Add(currentGroup);
                currentGroup = [];
                currentX = 0;
                need = widths[i];
            }
            currentGroup.Add(i);
            currentX += need;
        }

        if (currentGroup.Count > 0)
            groups.Add(currentGroup);

        return groups;
    }
}
