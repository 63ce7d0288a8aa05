/*
 * Renders a grid heading as an outer span holding a title span and an icon span that wraps a
 * HelpIcon component. Clicks on the icon are kept from reaching the heading element. Required
 * changes only the title's CSS class and adds no marker text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Components.Help;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 列ヘッダ: 見出し文言 + ヘルプアイコン。
/// アイコンのクリックはヘッダ側へ伝播させない。
/// </summary>
public class NsGridHelpHeader : ComponentBase
{
    /// <summary>見出し文言 (列ヘッダや行見出しのテキスト)。</summary>
    [Parameter]
    public string Title { get; set; } = "";

    /// <summary>ヘルプキー。HelpIcon に渡す。</summary>
    [Parameter]
    public string? HelpKey { get; set; }

    /// <summary>対象画面。HelpIcon に渡す。</summary>
    [Parameter]
    public string? HelpPage { get; set; }

    /// <summary>必須マークを表示するかどうか。</summary>
    [Parameter]
    public bool Required { get; set; }

    // null は空文字として HelpIcon に渡す。
    private string HelpKeyValue => HelpKey ?? "";

    /// <summary>
    /// The sequence numbers 0–12 are fixed literals, so diffing between renders matches the same
    /// elements and the same HelpIcon instance each time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ns-grid-help-header");
        builder.OpenElement(2, "span");
        // When Required is false the class string ends in a trailing space, as in
        // "ns-grid-help-header-title ".
        builder.AddAttribute(3, "class", "ns-grid-help-header-title " + (Required ? "ns-grid-help-header-required" : ""));
        builder.AddContent(4, Title);
        builder.CloseElement();
        // This is literal whitespace between the title span and the icon span, so inline layout
        // shows a gap between them.
        builder.AddMarkupContent(5, "\r\n    ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "ns-grid-help-header-icon");
        // The click handling is set on the icon wrapper rather than on HelpIcon. A click on the
        // icon does not bubble to the heading and does not run the browser's default action.
        builder.AddEventStopPropagationAttribute(8, "onclick", true);
        builder.AddEventPreventDefaultAttribute(9, "onclick", true);
        builder.OpenComponent<HelpIcon>(10);
        // Key never receives null because HelpKeyValue turns it into "", whereas Page is passed
        // through and can be null.
        builder.AddComponentParameter(11, "Key", HelpKeyValue);
        builder.AddComponentParameter(12, "Page", HelpPage);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
