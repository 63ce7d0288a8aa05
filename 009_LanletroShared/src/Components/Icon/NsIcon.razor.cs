/*
 * Renders one icon as raw SVG markup inside a span whose size and color come from its parameters.
 * The markup comes from Glyph when it is set, otherwise from IconSvg.Get(IconKey). Nothing is
 * rendered when the result is empty.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Icons;

namespace Lanletro.Shared.Components.Icon;

/// <summary>
/// SVG アイコンを表示するコンポーネント
/// </summary>
public class NsIcon : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // A non-empty Glyph takes precedence over IconKey. It must be inner SVG content such as
        // path elements, because it is wrapped here in a 24 by 24 viewBox.
        string svg = !string.IsNullOrEmpty(Glyph)
            ? $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\">{Glyph}</svg>"
            : IconSvg.Get(IconKey);

        if (!string.IsNullOrEmpty(svg))
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ns-icon");
            builder.AddAttribute(2, "style", $"width: {Size}; height: {Size}; color: {Color};");
            builder.AddContent(4, (MarkupString)svg);
            builder.CloseElement();
        }
    }

    [Parameter]
    public IconKey IconKey { get; set; }

    [Parameter]
    public string? Glyph { get; set; }

    [Parameter]
    public string Color { get; set; } = "white";
    
    [Parameter]
    public string Size { get; set; } = "1.5rem";

    [Parameter]
    public ObjectFit ObjectFit { get; set; } = ObjectFit.Contain;
}
