/*
 * Maps grid columns one-to-one, in list order, to catalog DTOs. It copies the ID, title, field
 * name and static flag, and numbers SortOrder from each column's position.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 現在の列一覧（<see cref="NsGridColumn{TRow}"/>）から、ID / タイトルの
/// カタログ（<see cref="SpreadCatalogItemDto"/>）を得る手段。
/// <c>SortOrder</c> は 1 始まり / <c>IsChecked</c> は常に true。
/// </summary>
public static class SpreadCatalogProjector
{
    public static IReadOnlyList<SpreadCatalogItemDto> ToCatalog<TRow>(IReadOnlyList<NsGridColumn<TRow>> columns)
    {
        var list = new List<SpreadCatalogItemDto>(columns.Count);
        // Example: three columns give SortOrder 1, 2 and 3. An empty column list gives an empty
        // catalog.
        for (var i = 0; i < columns.Count; i++)
        {
            var c = columns[i];
            list.Add(new SpreadCatalogItemDto
            {
                ItemId = c.ItemId,
                Name = c.Title,
                FieldName = c.FieldName,
                SortOrder = i + 1,
                IsChecked = true,
                IsStatic = c.IsStatic,
            });
        }
        return list;
    }
}
