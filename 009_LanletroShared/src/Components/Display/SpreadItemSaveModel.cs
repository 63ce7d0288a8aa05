/*
 * Builds the save request from the dialog's presets, skipping standard ones. Each preset's item
 * tree is flattened depth-first into its non-folder nodes, and these are numbered from 1 as detail
 * rows. The preset that is reference-equal to the selected one is flagged as applied, and deleted
 * sequence numbers are passed through unchanged.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Components.Display;

internal static class SpreadItemSaveModel
{
    public static SpreadItemSaveRequest BuildSaveRequest(
        IEnumerable<SpreadItemSettingDialog.PresetItem> presets,
        SpreadItemSettingDialog.PresetItem? selected,
        IReadOnlyList<int> deletedSeqs)
    {
        List<SpreadPresetSaveDto> saveList = new();
        foreach (SpreadItemSettingDialog.PresetItem p in presets)
        {
            // Standard presets are never written; only user presets go into the request.
            if (p.IsStandard)
            {
                continue;
            }

            List<SpreadItemSettingDialog.DisplayItemNode> leaves = new();
            CollectLeaves(p.Tree, leaves);
            List<SpreadPresetDetailDto> details = new();
            // SortOrder restarts at 1 for each preset and follows the flattened tree order, not
            // any order within folders.
            int order = 1;
            foreach (SpreadItemSettingDialog.DisplayItemNode leaf in leaves)
            {
                details.Add(new SpreadPresetDetailDto
                {
                    ItemId = leaf.Id,
                    SortOrder = order++,
                    IsChecked = leaf.IsChecked
                });
            }

            saveList.Add(new SpreadPresetSaveDto
            {
                Seq = p.Seq,
                Name = p.Name,
                IsApplied = ReferenceEquals(p, selected),
                Details = details
            });
        }

        return new SpreadItemSaveRequest
        {
            Presets = saveList,
            DeletedSeqs = deletedSeqs
        };
    }

    private static void CollectLeaves(
        IEnumerable<SpreadItemSettingDialog.DisplayItemNode> nodes,
        List<SpreadItemSettingDialog.DisplayItemNode> acc)
    {
        foreach (SpreadItemSettingDialog.DisplayItemNode n in nodes)
        {
            // Folders are left out of the details, but the recursion below still visits their
            // children. A non-folder node's children are visited too.
            if (!n.IsFolder)
            {
                acc.Add(n);
            }

            // A node is added before its descendants, so the order is depth-first pre-order.
            CollectLeaves(n.Children, acc);
        }
    }
}
