/*
 * Code-behind for a table component that shows rows supplied by the parent and adds keyboard
 * navigation at its edges: plain Enter in the last row's kikan cell raises OnLastCellEnter, and
 * Shift+Enter in the first row's fuken cell raises OnFirstCellShiftEnter. Edits are reported
 * through NotifyRowChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Domain.CMN.Services.JimuUnion;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Internal;

/// <summary>労働保険番号テーブル（<see cref="CmnNsc004JimuUnion"/> 専用）。</summary>
/// <remarks>
/// UX は「4 本のテキストボックスをすべて横に並べて、番号っぽく見せる」
/// 形にしている。値が変わるたびに親の画面（<see cref="CmnNsc004JimuUnion"/>）に
/// 通知するのがここの責務（<see cref="OnRowChanged"/>）。
/// </remarks>
public partial class CmnNsc004RohoTable : ComponentBase
{
    /// <summary>
    /// Computed once per type from the segment digit counts, so every instance shares the same
    /// tooltip text.
    /// </summary>
    private static readonly string SegmentTooltip = UiText.DigitsSegmentedTip(RohoNumber.CellSegmentDigits());

    /// <summary>行データ。</summary>
    [Parameter] public IReadOnlyList<JimuUnionRohoDto> Rows { get; set; } = Array.Empty<JimuUnionRohoDto>();

    /// <summary>編集可否。</summary>
    [Parameter] public bool Editable { get; set; }

    /// <summary>行の値が変わったタイミング（行に反映し終えた直後）で通知する。</summary>
    [Parameter] public EventCallback OnRowChanged { get; set; }

    /// <summary>先頭行の府県セルで Shift+Enter が押されたとき通知する。</summary>
    [Parameter] public EventCallback OnFirstCellShiftEnter { get; set; }

    /// <summary>最後の行の末尾セル（基幹番号）で Enter が押されたとき通知する。</summary>
    [Parameter] public EventCallback OnLastCellEnter { get; set; }

    private Task NotifyRowChanged() => OnRowChanged.InvokeAsync();

    private async Task OnKikanKeyDown(KeyboardEventArgs e, int index)
    {
        // Only the last row reacts; with an empty Rows, Count - 1 is -1 and matches no index.
        if (index != Rows.Count - 1)
            return;
        // Plain Enter only; Enter with Shift, Ctrl, Alt or Meta is ignored here.
        if (e.Key != "Enter" || e.ShiftKey || e.CtrlKey || e.AltKey || e.MetaKey)
            return;

        if (OnLastCellEnter.HasDelegate)
            await OnLastCellEnter.InvokeAsync();
    }

    private async Task OnFukenKeyDown(KeyboardEventArgs e, int index)
    {
        if (index != 0)
            return;
        // Requires Shift and no other modifier, the mirror of the last-cell rule.
        if (e.Key != "Enter" || !e.ShiftKey || e.CtrlKey || e.AltKey || e.MetaKey)
            return;

        // The call is skipped when the parent bound no handler.
        if (OnFirstCellShiftEnter.HasDelegate)
            await OnFirstCellShiftEnter.InvokeAsync();
    }
}
