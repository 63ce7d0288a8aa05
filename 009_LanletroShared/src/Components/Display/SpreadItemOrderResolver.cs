/*
 * Resolves the ordered list of visible item IDs for the spread. With no applied preset details it
 * takes the checked catalog items in SortOrder. With details it takes the checked details in their
 * SortOrder, passes them through NsItemIdOrder.Normalize with a catalog-membership test, then
 * appends checked catalog items that the preset does not mention at all.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.Components.Grid;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// 適用中プリセット詳細（未チェック・catalog 外を除外）から
/// 表示列 ID 順を解決する純関数（スプレッド設定読込と単体テスト用）。
/// </summary>
internal static class SpreadItemOrderResolver
{
    /// <param name="catalog">prodItemsSpread 由来の基本縦軸項目。</param>
    /// <param name="appliedDetails">適用プリセット詳細。null のときはカタログ順。</param>
    public static IReadOnlyList<string> ResolveVisibleItemOrder(
        IReadOnlyList<SpreadCatalogItemDto> catalog,
        IReadOnlyList<SpreadPresetDetailDto>? appliedDetails)
    {
        if (appliedDetails is null)
        {
            return catalog
                .Where(c => c.IsChecked)
                .OrderBy(c => c.SortOrder)
                .Select(c => c.ItemId)
                .ToList();
        }

        Dictionary<string, SpreadCatalogItemDto> meta = new();
        foreach (SpreadCatalogItemDto c in catalog)
        {
            // If the catalog repeats an ItemId, the last entry overwrites the earlier ones; only
            // key membership is used afterwards.
            meta[c.ItemId] = c;
        }

        // Unchecked details are recorded too, so an item the preset explicitly unchecked is not
        // re-added from the catalog below.
        HashSet<string> detailIds = new();
        foreach (SpreadPresetDetailDto d in appliedDetails)
        {
            detailIds.Add(d.ItemId);
        }

        List<string> order = NsItemIdOrder.Normalize(
            appliedDetails
                .OrderBy(d => d.SortOrder)
                .Where(d => d.IsChecked)
                .Select(d => d.ItemId),
            meta.ContainsKey);

        // Example: catalog A(1), B(2), C(3) all checked; details B(1, checked), A(2, unchecked).
        // The preset part yields [B] if Normalize keeps it. A is skipped because it is in
        // detailIds, and C is appended, giving [B, C].
        foreach (SpreadCatalogItemDto c in catalog.OrderBy(c => c.SortOrder))
        {
            if (c.IsChecked && !detailIds.Contains(c.ItemId))
            {
                order.Add(c.ItemId);
            }
        }

        return order;
    }
}
