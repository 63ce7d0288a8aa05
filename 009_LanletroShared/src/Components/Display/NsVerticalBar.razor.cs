/*
 * Renders one div as a vertical divider whose width and left and right margins come from string
 * parameters. HasSideMargin only switches the CSS class; both margins are still always written
 * into the inline style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Display;

public class NsVerticalBar : ComponentBase
{
    [Parameter] public string Width { get; set; } = "1px";
    [Parameter] public string LeftMargin { get; set; } = "10px";
    [Parameter] public string RightMargin { get; set; } = "10px";
    [Parameter] public bool HasSideMargin { get; set; } = true;
    private string _cssClass => HasSideMargin ? "vertical-line-margin" : "vertical-line-full";
    /// <summary>
    /// flex-shrink: 0 stops a flex container from narrowing the bar below Width.
    /// </summary>
    private string _style => $"width: {Width}; margin-left: {LeftMargin}; margin-right: {RightMargin}; flex-shrink: 0;";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The sequence numbers are fixed constants so the render tree diff can match this element
        // across renders.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", _cssClass);
        __builder.AddAttribute(2, "style", _style);
        __builder.AddAttribute(3, "b-pmwlathhda");
        __builder.CloseElement();
    }
}
