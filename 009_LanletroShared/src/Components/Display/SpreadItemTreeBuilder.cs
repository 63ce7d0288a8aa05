/*
 * Turns flat spread catalog rows into a display tree for the settings dialog: items with a
 * category are grouped under one folder node per category id, and items without one stay at the
 * root. The standard build follows catalog order and catalog check states. The preset build
 * follows the preset's sort order and check states, and takes names and static flags from the
 * catalog. Both builds share the folder-grouping helper.
 */
namespace Lanletro.Shared.Components.Display;

internal static class SpreadItemTreeBuilder
{
    /// <summary>
    /// Keeps catalog order. For example, x(cat1), y(no category), z(cat1) gives roots [cat1 folder
    /// {x, z}, y]: a folder sits where its first item appeared.
    /// </summary>
    public static List<SpreadItemSettingDialog.DisplayItemNode> BuildStandardTree(
        IReadOnlyList<global::Lanletro.Shared.Models.SpreadCatalogItemDto> catalog)
    {
        List<SpreadItemSettingDialog.DisplayItemNode> roots = [];
        Dictionary<string, SpreadItemSettingDialog.DisplayItemNode> folders = [];

        foreach (global::Lanletro.Shared.Models.SpreadCatalogItemDto src in catalog)
        {
            SpreadItemSettingDialog.DisplayItemNode leaf = new()
            {
                Id = src.ItemId,
                Name = src.Name,
                IsFolder = false,
                IsChecked = src.IsChecked,
                IsStatic = src.IsStatic,
            };
            AddLeafByCategory(roots, folders, leaf, src.CategoryId, src.CategoryName);
        }

        return roots;
    }

    /// <summary>
    /// Only preset rows whose item exists in the catalog appear; the check state comes from the
    /// preset row, while name, static flag and category come from the catalog entry.
    /// </summary>
    public static List<SpreadItemSettingDialog.DisplayItemNode> BuildPresetTree(
        IReadOnlyList<global::Lanletro.Shared.Models.SpreadCatalogItemDto> catalog,
        IReadOnlyList<global::Lanletro.Shared.Models.SpreadPresetDetailDto> details)
    {
        Dictionary<string, global::Lanletro.Shared.Models.SpreadCatalogItemDto> catalogById = new();
        foreach (global::Lanletro.Shared.Models.SpreadCatalogItemDto c in catalog)
        {
            // If an item id repeats in the catalog, the later entry overwrites the earlier one.
            catalogById[c.ItemId] = c;
        }

        List<SpreadItemSettingDialog.DisplayItemNode> roots = [];
        Dictionary<string, SpreadItemSettingDialog.DisplayItemNode> folders = [];

        // OrderBy is stable, so rows with equal SortOrder keep their input order.
        foreach (global::Lanletro.Shared.Models.SpreadPresetDetailDto d in
            details.OrderBy(d => d.SortOrder))
        {
            if (!catalogById.TryGetValue(d.ItemId, out global::Lanletro.Shared.Models.SpreadCatalogItemDto? src))
            {
                continue;
            }

            SpreadItemSettingDialog.DisplayItemNode leaf = new()
            {
                Id = d.ItemId,
                Name = src.Name,
                IsFolder = false,
                IsChecked = d.IsChecked,
                IsStatic = src.IsStatic,
            };
            AddLeafByCategory(roots, folders, leaf, src.CategoryId, src.CategoryName);
        }

        return roots;
    }

    /// <summary>
    /// Copies each root through its own Clone method, so the returned list is new and independent
    /// of the input list.
    /// </summary>
    public static List<SpreadItemSettingDialog.DisplayItemNode> CloneTree(
        IEnumerable<SpreadItemSettingDialog.DisplayItemNode> nodes)
        => [.. nodes.Select(n => n.Clone())];

    private static void AddLeafByCategory(
        List<SpreadItemSettingDialog.DisplayItemNode> roots,
        Dictionary<string, SpreadItemSettingDialog.DisplayItemNode> folders,
        SpreadItemSettingDialog.DisplayItemNode leaf,
        string? categoryId,
        string? categoryName)
    {
        // Both category id and name are required; a missing either one leaves the leaf at root
        // level.
        if (string.IsNullOrEmpty(categoryId) || string.IsNullOrEmpty(categoryName))
        {
            roots.Add(leaf);
            return;
        }

        // Folders are keyed by category id only, so the folder's name comes from the first item
        // seen in that category.
        if (!folders.TryGetValue(categoryId, out SpreadItemSettingDialog.DisplayItemNode? folder))
        {
            folder = new SpreadItemSettingDialog.DisplayItemNode
            {
                Id = categoryId,
                Name = categoryName,
                IsFolder = true,
            };
            folders[categoryId] = folder;
            // The folder enters the root list once, at its first item's position; later items only
            // join its children.
            roots.Add(folder);
        }

        folder.Children.Add(leaf);
    }
}
