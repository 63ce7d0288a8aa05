/*
 * Renders a section heading as a wrapper div holding a colored bar div followed by a span of title
 * text, written straight to the render tree. The bar's width and color come from parameters and
 * are joined into one inline style each time it renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Display;

public class NsSectionTitle : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = "";

    [Parameter]
    public string BarColor { get; set; } = "#1976D2";

    [Parameter]
    public string BarWidth { get; set; } = "4px";

    /// <summary>
    /// With the defaults this yields "width: 4px; background-color: #1976D2;"; parameter values are
    /// inserted as given.
    /// </summary>
    private string _barStyle => $"width: {BarWidth}; background-color: {BarColor};";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "section-title");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "section-title-bar");
        builder.AddAttribute(4, "style", _barStyle);
        builder.CloseElement();

        // Keeps a line break and indentation between the bar and the text.
        builder.AddMarkupContent(5, "\r\n    ");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "section-title-text");
        builder.AddContent(8, Title);
        builder.CloseElement();

        builder.CloseElement();
    }
}
