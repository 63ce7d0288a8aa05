/*
 * Lays out one form row: a label column with an optional required mark, sub text and help icon,
 * then an input column holding the child content and optionally a help icon. Parameters only
 * switch inline styles. Inline, NoWrapLabel and InlineKeepLabelWidth together decide whether the
 * label column keeps LabelWidth or sizes to its content. The label parts come from one local
 * function, placed at one of two render positions depending on whether sub text exists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// ラベル + 任意入力子の1行。ラベル横または入力欄横にヘルプアイコン（HelpIcon）を置ける。
/// </summary>
public class NsFormRow : ComponentBase
{
    [Parameter] public string Label { get; set; } = "";

    /// <summary>
    /// ラベル幅。既定 <c>11rem</c>。
    /// </summary>
    [Parameter] public string LabelWidth { get; set; } = "11rem";

    /// <summary>ラベル直下に小さく置くサブテキスト。null で非表示。</summary>
    [Parameter] public string? LabelSubText { get; set; }

    /// <summary>必須印（*）表示。</summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>
    /// ラベルテキストの改行抑止（<c>white-space:nowrap</c>）。<c>true</c> のときラベル欄は
    /// <see cref="LabelWidth"/> ではなく中身幅になる。既定 <c>false</c>。
    /// </summary>
    [Parameter] public bool NoWrapLabel { get; set; }

    /// <summary>
    /// 行を横並び（<c>inline</c>）にする。<c>true</c> で外側 div が <c>display:inline-flex</c>、
    /// ラベル欄が <c>white-space:nowrap</c>、入力欄が <c>flex:0 0 auto</c> となり、複数の
    /// <c>NsFormRow</c> を横に並べて置ける。既定は <c>false</c>。
    /// </summary>
    [Parameter] public bool Inline { get; set; }

    /// <summary>
    /// <see cref="Inline"/> 横並び時にラベル欄の <see cref="LabelWidth"/> 固定を維持するか。
    /// <c>false</c>（既定）で中身幅、<c>true</c> で <see cref="LabelWidth"/> 固定。
    /// </summary>
    [Parameter] public bool InlineKeepLabelWidth { get; set; }

    /// <summary>
    /// ラベル div に付加する追加 CSS class（呼出側から注入）。
    /// </summary>
    [Parameter] public string? LabelClass { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    // ---------- ヘルプ ----------

    /// <summary>ヘルプ対象キー（空文字 = ヘルプなし）。</summary>
    [Parameter] public string? HelpKey { get; set; }

    /// <summary>ヘルプのページ（HelpIcon にそのまま渡す）。</summary>
    [Parameter] public string? HelpPage { get; set; }

    /// <summary>アイコンの描画位置（<c>Label</c> = ラベル横、<c>Input</c> = 入力欄横）。</summary>
    [Parameter] public NsHelpPlacement HelpPlacement { get; set; }

    /// <summary>
    /// Help is shown only when a key is given; null and empty both mean none.
    /// </summary>
    private bool HasHelp => !string.IsNullOrEmpty(HelpKey);
    private string HelpKeyValue => HelpKey ?? "";
    private bool ShowLabelHelp => HasHelp && HelpPlacement == NsHelpPlacement.Label;
    /// <summary>
    /// The input-side icon appears only for the Right placement, so a value other than Label or
    /// Right shows no icon.
    /// </summary>
    private bool ShowInputHelp => HasHelp && HelpPlacement == NsHelpPlacement.Right;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ラベル本体・必須印・ラベル横ヘルプ
        void LabelParts(RenderTreeBuilder b)
        {
            b.OpenComponent<NsLabel>(0);
            b.AddComponentParameter(1, "Text", Label);
            b.AddComponentParameter(2, "Typo", Typo.body2);
            b.CloseComponent();

            if (Required)
            {
                b.OpenComponent<MudText>(3);
                b.AddComponentParameter(4, "Typo", Typo.body2);
                b.AddComponentParameter(5, "Color", Color.Error);
                b.AddAttribute(6, "ChildContent", (RenderFragment)(c => c.AddContent(7, "*")));
                b.CloseComponent();
            }

            if (ShowLabelHelp)
            {
                b.OpenComponent<HelpIcon>(8);
                b.AddComponentParameter(9, "Key", HelpKeyValue);
                b.AddComponentParameter(10, "Page", HelpPage);
                b.CloseComponent();
            }
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style",
            $"display:{(Inline ? "inline-flex" : "flex")}; align-items:flex-start; gap:1rem; min-height:2.5rem;");

        // Label column width is content width when wrapping is suppressed, or when inline without
        // keeping the width; otherwise it is LabelWidth. E.g. Inline true with other defaults
        // gives auto, while all defaults give 11rem.
        var labelBasis = NoWrapLabel || (Inline && !InlineKeepLabelWidth) ? "auto" : LabelWidth;
        builder.OpenElement(2, "div");
        // A null LabelClass leaves the class attribute out.
        builder.AddAttribute(3, "class", LabelClass);
        // Inline turns off wrapping as well, even when NoWrapLabel is false.
        builder.AddAttribute(4, "style",
            $"flex:0 0 {labelBasis}; display:flex; align-items:center; gap:0.25rem; min-height:1.875rem; " +
            (NoWrapLabel || Inline ? "white-space:nowrap;" : ""));

        // With sub text, the label parts sit in a row stacked above the smaller sub label; without
        // it they sit directly in the label column.
        if (!string.IsNullOrEmpty(LabelSubText))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "display:flex; flex-direction:column; gap:0.125rem;");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "display:flex; align-items:center; gap:0.25rem;");
            // A region gives the local function's sequence numbers their own scope, so they don't
            // collide with this method's numbers and the same function can render at two places.
            builder.OpenRegion(9);
            LabelParts(builder);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenComponent<NsLabel>(10);
            builder.AddComponentParameter(11, "Text", LabelSubText);
            builder.AddComponentParameter(12, "Typo", Typo.caption);
            builder.AddComponentParameter(13, "Color", Color.Secondary);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenRegion(14);
            LabelParts(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.OpenElement(15, "div");
        // Non-inline rows let the input column grow to fill the row, while inline rows keep it at
        // content size; min-width:0 lets it shrink below its content width inside the flex row.
        builder.AddAttribute(16, "style",
            $"flex:{(Inline ? "0 0 auto" : "1 1 auto")}; min-width:0; display:flex; align-items:center; gap:0.5rem; flex-wrap:wrap;");
        builder.AddContent(17, ChildContent);
        // Added after the child content, so the icon follows the inputs.
        if (ShowInputHelp)
        {
            builder.OpenComponent<HelpIcon>(18);
            builder.AddComponentParameter(19, "Key", HelpKeyValue);
            builder.AddComponentParameter(20, "Page", HelpPage);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
