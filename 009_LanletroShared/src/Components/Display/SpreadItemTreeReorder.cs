/*
 * Rebuilds the dialog's item tree from a flat (id, parentId) order list and checks whether such a
 * list already matches a tree. The rebuild reuses and mutates the existing node objects instead of
 * copying them. The comparison flattens the tree depth-first, parent before children, and matches
 * that sequence position by position against the order.
 */
namespace Lanletro.Shared.Components.Display;

/// <summary>
/// 把 <see cref="SpreadItemSettingDialog.NodeOrder"/> 扁平清單依 parentId/sortOrder 重建成樹。
/// 不依賴 DataGrid 的 reorder handle，純資料層轉換。
/// </summary>
internal static class SpreadItemTreeReorder
{
    /// <summary>
    /// Clears and refills Children on the nodes of current, so the caller's original tree is
    /// changed and shares nodes with the result.
    /// </summary>
    public static List<SpreadItemSettingDialog.DisplayItemNode> RebuildTree(
        IReadOnlyList<SpreadItemSettingDialog.DisplayItemNode> current,
        SpreadItemSettingDialog.NodeOrder[] order)
    {
        // A missing or empty order keeps the current root list unchanged, as a new list.
        if (order is null || order.Length == 0)
        {
            return current.ToList();
        }

        // If two nodes share an Id, the later one in depth-first order replaces the earlier one in
        // the map.
        Dictionary<string, SpreadItemSettingDialog.DisplayItemNode> nodeMap = [];
        CollectAll(current, nodeMap);

        // 記下每個節點原本的子節點清單，供之後補回沒被 order 提到的節點
        Dictionary<string, List<SpreadItemSettingDialog.DisplayItemNode>> oldChildren
            = nodeMap.Values.ToDictionary(n => n.Id, n => n.Children.ToList());

        // Snapshot of old children is already taken above, so clearing here loses nothing needed
        // for the fallback.
        foreach (SpreadItemSettingDialog.DisplayItemNode n in nodeMap.Values)
        {
            n.Children.Clear();
        }

        List<SpreadItemSettingDialog.DisplayItemNode> roots = [];

        // Children are appended in order-list sequence, so an entry's position in the array
        // decides its sibling position.
        foreach (SpreadItemSettingDialog.NodeOrder o in order)
        {
            // Ids unknown to the current tree are ignored.
            if (!nodeMap.TryGetValue(o.Id, out SpreadItemSettingDialog.DisplayItemNode? node))
            {
                continue;
            }

            if (string.IsNullOrEmpty(o.ParentId))
            {
                roots.Add(node);
            }
            else if (nodeMap.TryGetValue(o.ParentId, out SpreadItemSettingDialog.DisplayItemNode? parent))
            {
                // If ParentId names no known node, this entry is placed nowhere.
                parent.Children.Add(node);
            }
        }

        // DataGrid 拖曳的 OnReorder 有時候只回傳「移動真的發生」的節點，
        // 未被觸動的子節點會被當成 undefined child 而漏掉。補上沒被
        // order 提到的節點，保留它在原樹裡的位置（放在原父節點的尾端；
        // 原本就是 root 的就補回 root 層）。
        HashSet<string> seenIds = new(order.Select(o => o.Id));

        foreach (SpreadItemSettingDialog.DisplayItemNode unseen in
            nodeMap.Values.Where(n => !seenIds.Contains(n.Id)))
        {
            // Finds the node whose old child list held this node; the unseen node goes to the end
            // of that parent's new children, wherever that parent now sits.
            SpreadItemSettingDialog.DisplayItemNode? parent = nodeMap.Values
                .FirstOrDefault(p => oldChildren[p.Id].Contains(unseen));

            if (parent is not null)
            {
                parent.Children.Add(unseen);
            }
            else
            {
                roots.Add(unseen);
            }
        }

        return roots;
    }

    /// <summary>
    /// 比對 current 樹的扁平 (id, parentId) 序列和給定 order 是否一致。
    /// 用來偵測「拖放被取消」：cancel 後 current 仍是原樹，但 order
    /// 已經被 reorder 事件帶成被拖者當前位置。
    /// </summary>
    public static bool OrderMatchesTree(
        IReadOnlyList<SpreadItemSettingDialog.DisplayItemNode> roots,
        SpreadItemSettingDialog.NodeOrder[] order)
    {
        // Null never matches, while an empty order matches only an empty tree.
        if (order is null)
        {
            return false;
        }

        List<(string id, string? parentId)> flat = [];
        FlattenIds(roots, null, flat);

        // Different node counts cannot match, so positions are compared only when the counts
        // agree.
        if (flat.Count != order.Length)
        {
            return false;
        }

        for (int i = 0; i < flat.Count; i++)
        {
            if (!string.Equals(flat[i].id, order[i].Id, StringComparison.Ordinal))
            {
                return false;
            }

            // Null and empty parents are treated as the same root marker. Example: A with child B
            // flattens to (A, null), (B, A), which matches order [A, ""], [B, "A"].
            string? flatParent = flat[i].parentId ?? string.Empty;
            string incomingParent = order[i].ParentId ?? string.Empty;

            if (!string.Equals(flatParent, incomingParent, StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Records a node before its children, the same depth-first order RebuildTree consumes.
    /// </summary>
    private static void FlattenIds(
        IEnumerable<SpreadItemSettingDialog.DisplayItemNode> nodes,
        string? parentId,
        List<(string id, string? parentId)> acc)
    {
        foreach (SpreadItemSettingDialog.DisplayItemNode n in nodes)
        {
            acc.Add((n.Id, parentId));
            FlattenIds(n.Children, n.Id, acc);
        }
    }

    /// <summary>
    /// Walks every depth, so nested folder children are reachable by id.
    /// </summary>
    private static void CollectAll(
        IEnumerable<SpreadItemSettingDialog.DisplayItemNode> nodes,
        Dictionary<string, SpreadItemSettingDialog.DisplayItemNode> map)
    {
        foreach (SpreadItemSettingDialog.DisplayItemNode n in nodes)
        {
            map[n.Id] = n;
            CollectAll(n.Children, map);
        }
    }
}
