/*
 * Renders a titled section whose header button asks the parent to flip Expanded, with an optional
 * right-hand header slot and a body wrapped in two divs. The open state is only the ns-cs-open
 * class on the root, and ChildContent is rendered in both states.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;

namespace Lanletro.Shared.Components.Display
{
    public class NsCollapsibleSection:ComponentBase
    {
        private const string ScopeId = "b-7nq4vp59xi";
        /// <summary>
        /// SVG path markup handed to MudIcon as the chevron; the same markup is used whether the
        /// section is open or closed.
        /// </summary>
        private const string ChevronIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>";

        [Parameter] public string Title { get; set; } = "";
        [Parameter] public bool Expanded { get; set; }
        [Parameter] public EventCallback<bool> ExpandedChanged { get; set; }

        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public RenderFragment? HeaderRight { get; set; }

        private Task Toggle() => ExpandedChanged.InvokeAsync(!Expanded);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Gives "ns-collapsible-section ns-cs-open" when open, and the base class with a
            // trailing space when closed, since null concatenates as empty.
            builder.AddAttribute(1, "class", "ns-collapsible-section " + (Expanded ? "ns-cs-open" : null));
            builder.AddAttribute(2, ScopeId);

            builder.OpenElement(3, "button");
            // type=button keeps the header from submitting an enclosing form.
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "ns-cs-header ns-enter-nav-skip");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddAttribute(7, ScopeId);

            builder.OpenComponent<MudText>(8);
            builder.AddComponentParameter(9, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(10, "Style", "font-weight:bold;");
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, Title)));
            builder.CloseComponent();

            if (HeaderRight != null)
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "ns-cs-header-right");
                // Stops clicks inside the right slot from reaching the header button, so controls
                // placed there do not toggle the section.
                builder.AddEventStopPropagationAttribute(15, "onclick", true);
                builder.AddAttribute(16, ScopeId);
                builder.AddContent(17, HeaderRight);
                builder.CloseElement();
            }

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "ns-cs-chevron");
            builder.AddAttribute(20, ScopeId);
            builder.OpenComponent<MudIcon>(21);
            builder.AddComponentParameter(22, "Icon", ChevronIcon);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "ns-cs-body");
            builder.AddAttribute(26, ScopeId);
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "ns-cs-body-inner");
            builder.AddAttribute(29, ScopeId);
            builder.AddContent(30, ChildContent);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
