/*
 * Supplies Japanese text for MudBlazor's built-in data grid, pager and pagination labels by
 * overriding the MudLocalizer indexer with a fixed lookup table. Each requested key is matched
 * exactly against the static map. A hit yields the Japanese text, and a miss yields the key itself
 * flagged as not found. Instances carry nothing beyond the shared static table.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Lanletro.Shared.Localization;

/// <summary>MudDataGrid / MudPagination 組み込み文言の日本語化。
/// 未登録キーは原キーをそのまま返す(resourceNotFound)。</summary>
public sealed class JapaneseMudLocalizer : MudLocalizer
{
    /// <summary>
    /// Keys are compared ordinally, so they must match MudBlazor's key strings character for
    /// character, including case; a key that differs only in case falls through to the not-found
    /// path. The table is built once and only read afterwards. Format entries such as the pager
    /// info and the pagination page strings keep their {0}-style placeholders, and the indexer
    /// returns them unformatted.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> _map =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["MudDataGrid_Unsort"] = "並び替え解除",
            ["MudDataGrid_Sort"] = "並び替え",
            ["MudDataGrid_Filter"] = "フィルター",
            ["MudDataGrid_ClearFilter"] = "フィルター解除",
            ["MudDataGrid_AddFilter"] = "フィルター追加",
            ["MudDataGrid_RemoveFilter"] = "フィルター削除",
            ["MudDataGrid_OpenFilters"] = "フィルターを開く",
            ["MudDataGrid_FilterValue"] = "フィルター値",
            ["MudDataGrid_Apply"] = "適用",
            ["MudDataGrid_Cancel"] = "キャンセル",
            ["MudDataGrid_Save"] = "保存",
            ["MudDataGrid_Clear"] = "クリア",
            ["MudDataGrid_Hide"] = "非表示",
            ["MudDataGrid_HideAll"] = "すべて非表示",
            ["MudDataGrid_ShowAll"] = "すべて表示",
            ["MudDataGrid_ShowColumnOptions"] = "列オプション",
            ["MudDataGrid_Columns"] = "列",
            ["MudDataGrid_Column"] = "列",
            ["MudDataGrid_Operator"] = "演算子",
            ["MudDataGrid_Value"] = "値",
            ["MudDataGrid_RefreshData"] = "データを更新",
            ["MudDataGrid_Loading"] = "読み込み中...",
            ["MudDataGrid_MoveUp"] = "上へ移動",
            ["MudDataGrid_MoveDown"] = "下へ移動",
            ["MudDataGrid_Group"] = "グループ化",
            ["MudDataGrid_Ungroup"] = "グループ解除",
            ["MudDataGrid_ExpandAllGroups"] = "全グループ展開",
            ["MudDataGrid_CollapseAllGroups"] = "全グループ折りたたみ",
            ["MudDataGrid_ToggleGroupExpansion"] = "グループ展開切替",
            ["MudDataGrid_Contains"] = "含む",
            ["MudDataGrid_NotContains"] = "含まない",
            ["MudDataGrid_Equals"] = "等しい",
            ["MudDataGrid_NotEquals"] = "等しくない",
            ["MudDataGrid_StartsWith"] = "前方一致",
            ["MudDataGrid_EndsWith"] = "後方一致",
            ["MudDataGrid_IsEmpty"] = "空である",
            ["MudDataGrid_IsNotEmpty"] = "空でない",
            ["MudDataGrid_Is"] = "である",
            ["MudDataGrid_IsNot"] = "ではない",
            ["MudDataGrid_IsAfter"] = "より後",
            ["MudDataGrid_IsOnOrAfter"] = "以降",
            ["MudDataGrid_IsBefore"] = "より前",
            ["MudDataGrid_IsOnOrBefore"] = "以前",
            ["MudDataGridPager_RowsPerPage"] = "表示件数:",
            ["MudDataGridPager_AllItems"] = "すべて",
            ["MudDataGridPager_InfoFormat"] = "{0}-{1} / {2}",
            ["MudDataGridPager_FirstPage"] = "最初のページ",
            ["MudDataGridPager_PreviousPage"] = "前のページ",
            ["MudDataGridPager_NextPage"] = "次のページ",
            ["MudDataGridPager_LastPage"] = "最後のページ",
            ["MudPagination_FirstPage"] = "最初のページ",
            ["MudPagination_PreviousPage"] = "前のページ",
            ["MudPagination_NextPage"] = "次のページ",
            ["MudPagination_LastPage"] = "最後のページ",
            ["MudPagination_CurrentPage"] = "現在のページ {0}",
            ["MudPagination_PageIndex"] = "ページ {0}",
        };

    /// <summary>
    /// A hit returns the Japanese text with resourceNotFound left false. A miss such as
    /// "MudDataGrid_Foo" returns "MudDataGrid_Foo" as both name and value with resourceNotFound
    /// set, so the raw key is what appears on screen. A null key makes the dictionary lookup throw
    /// ArgumentNullException.
    /// </summary>
    public override LocalizedString this[string key] =>
        _map.TryGetValue(key, out var text) ? new LocalizedString(key, text) : new LocalizedString(key, key, resourceNotFound: true);
}
