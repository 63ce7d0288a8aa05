/*
 * Finds which fields are hidden for one source row by evaluating every gate in a VisibilityTable,
 * and clears those fields on a separate target object through caller-supplied actions keyed by
 * physical name. HiddenFields picks the gates (optionally filtered) whose predicate returns false
 * and gathers their fields. Apply walks that list and runs the matching clearer for each field.
 */
namespace Lanletro.Shared.Visibility;

/// <summary>
/// 「いま表示されていない項目を空にする」処理を、ゲート定義（<see cref="VisibilityTable{TSource}"/>）から導く。
/// </summary>
public static class VisibilityNormalizer
{
    /// <summary>
    /// 表示されていない項目を、<paramref name="clearers"/> の操作で空にする。
    /// 空にした項目の物理名を返す。
    /// </summary>
    /// <param name="strict">
    /// true のとき、非表示と判定された項目を空にする操作が <paramref name="clearers"/> に無ければ例外にする。
    /// false のときはその項目を飛ばす。
    /// </param>
    public static IReadOnlyList<string> Apply<TSource, TTarget>(
        VisibilityTable<TSource> table,
        TSource source,
        TTarget target,
        IReadOnlyDictionary<string, Action<TTarget>> clearers,
        Func<VisibilityGate<TSource>, bool>? gateFilter = null,
        bool strict = false)
    {
        var cleared = new List<string>();

        // Fields arrive deduplicated in gate order, so a field shared by two hidden gates is
        // cleared once: hidden gates A(x, y) and B(y, z) yield x, y, z.
        foreach (var field in HiddenFields(table, source, gateFilter))
        {
            // A field with no clearer is left out of the returned list; with strict false it is
            // silently skipped.
            if (clearers.TryGetValue(field, out var clear))
            {
                clear(target);
                cleared.Add(field);
            }
            else if (strict)
            {
                // The throw ends the loop partway, so fields earlier in the list have already been
                // cleared on target.
                throw new InvalidOperationException(
                    $"{table.ScreenId}: 項目「{field}」を空にする操作が {typeof(TTarget).Name} 向けに登録されていません。");
            }
        }

        // The result holds only fields whose clearer ran, in the order they were cleared.
        return cleared;
    }

    /// <summary>
    /// 非表示になっている項目の物理名を返す（大文字小文字を区別する）。
    /// 同じ項目が複数ゲートに出てくる場合は1回だけ返す。
    /// <para>gateFilter でゲートを絞ると、特定ゲートが理由の物理名だけを取りに行ける。</para>
    /// </summary>
    public static IReadOnlyList<string> HiddenFields<TSource>(
        VisibilityTable<TSource> table,
        TSource source,
        Func<VisibilityGate<TSource>, bool>? gateFilter = null) =>
        table.Gates.Where(g => gateFilter is null || gateFilter(g))
                   .Where(g => g.IsVisible(source) is false)
                   .SelectMany(g => g.Fields)
                   .Distinct(StringComparer.Ordinal)
                   .ToList();
}
