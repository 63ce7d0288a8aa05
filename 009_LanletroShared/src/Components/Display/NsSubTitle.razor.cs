/*
 * Renders a subtitle as a div with class band-title wrapping a span that shows Title.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Display;

public class NsSubTitle : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "band-title");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "band-title-text");
        // AddContent emits Title as text, so any markup in it is shown literally rather than
        // parsed.
        builder.AddContent(4, Title);
        builder.CloseElement();

        builder.CloseElement();
    }
}
