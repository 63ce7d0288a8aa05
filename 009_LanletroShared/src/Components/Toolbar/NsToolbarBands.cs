/*
 * Stacks two toolbar bands in one wrapper, the action band above the filter band. Both band divs
 * are emitted even when their fragment is null, so the layout keeps both rows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Toolbar;

/// <summary>
/// ツールバー帯（アクション帯＋フィルタ帯）を縦に並べるベルト。
/// </summary>
public class NsToolbarBands : ComponentBase
{
    /// <summary>最上段＝アクション帯の中身。</summary>
    [Parameter] public RenderFragment? ActionsBand { get; set; }

    /// <summary>下段＝フィルタ帯の中身。</summary>
    [Parameter] public RenderFragment? FilterBand { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-toolbar-bands");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ns-band ns-band-actions");
        builder.AddContent(4, ActionsBand);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "ns-band ns-band-filterbar");
        builder.AddContent(7, FilterBand);
        builder.CloseElement();

        builder.CloseElement();
    }
}
