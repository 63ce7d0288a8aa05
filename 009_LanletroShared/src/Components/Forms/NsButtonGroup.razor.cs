/*
 * Wraps its child content in a div with the ns-button-group class plus any classes from the
 * caller. When Class is null, the attribute ends in a trailing space, which browsers ignore.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Forms;

public class NsButtonGroup : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"ns-button-group {Class}");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}
