/*
 * Shows a list of validation messages in the error colour, either one line per message or folded
 * into a single summary line. Null and empty entries are dropped first, and the render decides its
 * layout from the filtered count. When Collapse is on and at least two messages remain, one
 * caption shows CollapseSummary. Hovering that caption opens a popover that lists every message.
 * Otherwise each message gets its own caption row, so an empty list renders nothing at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// エラーメッセージ表示用コンポーネント。複数メッセージの一括表示と畳み込みに対応する。
/// </summary>
public class NsErrorText : ComponentBase
{
    /// <summary>
    /// 表示するエラーメッセージのコレクション
    /// </summary>
    [Parameter]
    public IEnumerable<string> Messages { get; set; }

    /// <summary>
    /// エラー畳み込みが有効かどうか（true: 1行のまとめ表示、false: 全件表示）。既定: false
    /// </summary>
    [Parameter]
    public bool Collapse { get; set; } = false;

    /// <summary>
    /// 畳み込み時のまとめ表示テキスト
    /// </summary>
    [Parameter]
    public string CollapseSummary { get; set; } = "入力内容に誤りがあります";

    /// <summary>
    /// 畳み込み詳細ツールチップの表示状態（内部状態）
    /// </summary>
    private bool _collapsedTooltipOpen;

    /// <summary>
    /// 空文字エントリを除去した表示用メッセージ列（複数行化/合計件数合致の判定に使用）
    /// </summary>
    private IEnumerable<string> NonEmptyMessages =>
        Messages != null ? Messages.Where(m => !string.IsNullOrEmpty(m)).Select(m => m) : Enumerable.Empty<string>();

    /// <summary>
    /// Called on mouse enter. An EventCallback bound to this component re-renders it after the
    /// handler runs, which passes the new value to the popover's Open parameter.
    /// </summary>
    private void OpenCollapsedTooltip() => _collapsedTooltipOpen = true;

    /// <summary>
    /// Called on mouse leave to hide the popover. The flag is only changed by these two handlers.
    /// </summary>
    private void CloseCollapsedTooltip() => _collapsedTooltipOpen = false;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The filtered list is built once per render, so the count check and the joined popover
        // text come from the same snapshot of Messages.
        var nonEmpty = NonEmptyMessages.ToList();

        // For example, Messages ["A", "", "B"] with Collapse true gives a count of 2, so the
        // summary is used. The same input with Collapse false, or ["A", ""] with Collapse true,
        // takes the one-per-line branch.
        if (Collapse && nonEmpty.Count >= 2)
        {
            // 畳み込み表示: 1行 NsLabel(12px相当 Caption/Error) + 詳細 MudPopover
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "error-text-area");
            __builder.AddAttribute(2, "data-testid", "error-collapsed-summary");
            __builder.AddAttribute(3, "style", "position:relative; width:fit-content;");
            // The hover handlers sit on the wrapping div, so the popover stays open while the
            // pointer is anywhere over the summary area.
            __builder.AddAttribute(4, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCollapsedTooltip));
            __builder.AddAttribute(5, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCollapsedTooltip));
            __builder.AddAttribute(6, "b-m37scpipjc");

            __builder.OpenComponent<NsLabel>(7);
            __builder.AddComponentParameter(8, "Typo", Typo.caption);
            __builder.AddComponentParameter(9, "Text", CollapseSummary);
            __builder.AddComponentParameter(10, "Color", Color.Error);
            __builder.CloseComponent();

            __builder.AddMarkupContent(11, "\r\n        ");

            __builder.OpenComponent<MudPopover>(12);
            // The popover is driven only by the hover flag and has no close handling of its own.
            __builder.AddComponentParameter(13, "Open", _collapsedTooltipOpen);
            __builder.AddComponentParameter(14, "AnchorOrigin", Origin.BottomLeft);
            __builder.AddComponentParameter(15, "TransformOrigin", Origin.TopLeft);
            __builder.AddComponentParameter(16, "Class", "ns-error-tooltip-popover");
            __builder.AddAttribute(17, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(18, "div");
                __builder2.AddAttribute(19, "data-testid", "error-collapsed-detail");
                __builder2.AddAttribute(20, "style", "background:rgba(66,66,66,0.95); color:#fff; padding:0.375rem 0.625rem; border-radius:4px; font-size:0.75rem; line-height:1.4; white-space:pre-line; text-align:left; max-width:22rem;");
                __builder2.AddAttribute(21, "b-m37scpipjc");
                // Messages are joined with newline characters, and the white-space:pre-line style
                // turns each one into a line break. ["A", "B"] therefore shows as two lines.
                __builder2.AddContent(22, string.Join("\n", nonEmpty));
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();

            __builder.CloseElement();
        }
        else
        {
            // 全件表示（one-per-line）: Collapse=false、または件数が1件以下
            foreach (var message in nonEmpty)
            {
                // Each row reuses the same sequence numbers, so Blazor matches the repeated rows
                // by position when the list changes.
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "error-text-area");
                __builder.AddAttribute(25, "b-m37scpipjc");
                __builder.OpenComponent<NsLabel>(26);
                __builder.AddComponentParameter(27, "Typo", Typo.caption);
                __builder.AddComponentParameter(28, "Text", message);
                __builder.AddComponentParameter(29, "Color", Color.Error);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
    }
}
