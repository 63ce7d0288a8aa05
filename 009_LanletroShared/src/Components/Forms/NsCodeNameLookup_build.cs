/*
 * Builds the lookup row: an NsTextBox for the code, an NsButton that raises OnSearch, and a
 * MudText showing the name resolved from the current Value. Code edits go through OnCodeChanged,
 * which stores the new value on this component, so the next render resolves the name again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Components.Forms;

public partial class NsCodeNameLookup
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "display:inline-flex; align-items:center; gap:0.5rem;");

        // コード箇所は NsTextBox を消費する (application-simple-design.md 3.3)
        __builder.OpenComponent<NsTextBox>(2);
        // Value may be null here, and OnCodeChanged turns a null edit into an empty string.
        __builder.AddComponentParameter(3, "Value", Value);
        __builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string?>(this, OnCodeChanged));
        __builder.AddComponentParameter(5, "MaxLength", CodeMaxLength);
        __builder.AddComponentParameter(6, "Width", CodeWidth);
        // IME is always off for the code field, and callers cannot change this.
        __builder.AddComponentParameter(7, "ImeMode", ImeMode.Off);
        __builder.AddComponentParameter(8, "DigitsOnly", DigitsOnly);
        __builder.AddComponentParameter(9, "Disabled", Disabled);
        __builder.AddComponentParameter(10, "ReadOnly", ReadOnly);
        __builder.CloseComponent();

        __builder.AddMarkupContent(11, "\r\n\r\n    ");

        __builder.OpenComponent<NsButton>(12);
        __builder.AddComponentParameter(13, "Text", SearchText);
        __builder.AddComponentParameter(14, "Variant", Variant.Outlined);
        __builder.AddComponentParameter(15, "Color", Color.Primary);
        __builder.AddComponentParameter(16, "ButtonType", ButtonType.Button);
        // The button is disabled for ReadOnly as well, while the text box receives Disabled and
        // ReadOnly separately.
        __builder.AddComponentParameter(17, "Disabled", Disabled || ReadOnly);
        __builder.AddComponentParameter(18, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, _ => OnSearch.InvokeAsync()));
        __builder.CloseComponent();

        __builder.AddMarkupContent(19, "\r\n\r\n    ");

        __builder.OpenComponent<MudText>(20);
        __builder.AddComponentParameter(21, "Typo", Typo.body2);
        __builder.AddComponentParameter(22, "Color", Color.Secondary);
        __builder.AddComponentParameter(23, "Style", "min-width:8rem;");
        __builder.AddAttribute(24, "ChildContent", (RenderFragment)((__builder2) =>
        {
            // ResolvedName is read on every render of this fragment, and NameOf is called only
            // when Value is non-empty.
            __builder2.AddContent(25, ResolvedName);
        }));
        __builder.CloseComponent();

        __builder.CloseElement();
    }
}
