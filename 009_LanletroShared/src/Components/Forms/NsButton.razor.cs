/*
 * Renders a button with an optional icon, collapsible label, tooltip and a caption below it,
 * building the markup by hand around MudButton. BuildRenderTree wraps the button in a div, either
 * directly or inside a MudTooltip, and may add a clickable annotation row. Both the button and the
 * annotation send clicks through HandleClick, which ignores clicks while disabled. Size, border
 * and hover colour are packed into one inline style string. BuildButtonContent picks the inner
 * content from ChildContent, structured icon and label markup, or plain text.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// NsButton — 自由レイアウトのボタン。
/// アイコン・折り畳み可能なラベル・ツールチップ・注記を持つ MudButton のラッパー。
/// </summary>
public class NsButton : ComponentBase
{
    [Parameter] public string Text { get; set; } = "";
    [Parameter] public MudBlazor.Variant Variant { get; set; } = MudBlazor.Variant.Filled;
    [Parameter] public bool Disabled { get; set; } = false;
    [Parameter] public MudBlazor.Color Color { get; set; } = MudBlazor.Color.Primary;
    /// <summary>
    /// Emitted as a CSS width only when FillWidth is false. Otherwise MudButton's FullWidth governs
    /// the width.
    /// </summary>
    [Parameter] public string Width { get; set; } = "Auto";
    /// <summary>
    /// The default is computed from 30 px by NsRem.FromPx. An empty string leaves out the height
    /// rule entirely.
    /// </summary>
    [Parameter] public string Height { get; set; } = NsRem.FromPx(30);
    [Parameter] public bool DashedBorder { get; set; } = false;
    [Parameter] public string? Class { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    /// <summary>
    /// When true, the button disables itself while the OnClick handler runs, so clicks made during
    /// an awaited handler are ignored.
    /// </summary>
    [Parameter] public bool Toggle { get; set; } = false;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? TestId { get; set; }
    [Parameter] public int? TabIndex { get; set; }
    [Parameter] public string Annotation { get; set; } = "";
    [Parameter] public MudBlazor.Color AnnotationColor { get; set; } = MudBlazor.Color.Default;
    [Parameter] public string IconColor { get; set; } = "#416DBF";
    [Parameter] public string IconSize { get; set; } = "1.125rem";
    [Parameter] public bool FillWidth { get; set; } = false;
    [Parameter] public bool IconButton { get; set; } = false;
    [Parameter] public IconKey IconKey { get; set; } = IconKey.None;
    [Parameter] public string? Glyph { get; set; }
    [Parameter] public bool CollapsibleLabel { get; set; } = false;
    [Parameter] public bool ShowLabelTooltip { get; set; } = true;
    [Parameter] public bool DropShadow { get; set; } = true;
    /// <summary>
    /// Defaults to Submit, so inside a form the button submits that form unless the caller passes
    /// another type.
    /// </summary>
    [Parameter] public MudBlazor.ButtonType ButtonType { get; set; } = MudBlazor.ButtonType.Submit;
    [Parameter] public string Style { get; set; } = "";
    // NsContextMenu cascades true to its trigger, so the button's click reaches the menu and opens it.
    [CascadingParameter(Name = "ClickPropagation")] public bool ClickPropagation { get; set; }

    public string ButtonClass { get; set; } = "";

    public string AnnotationCursor => Disabled ? "default" : "pointer";

    // MudButton の UserAttributes と Style パラメータで寸法・枠線・ホバー色を指定する。
    private Dictionary<string, object?> MudUserAttributes
    {
        // Built anew on each read. A key is added only when its value is given, so a missing test
        // id or tab index leaves no attribute.
        get
        {
            Dictionary<string, object?> attributes = new();
            if (!string.IsNullOrEmpty(TestId))
            {
                attributes["data-testid"] = TestId;
            }
            if (TabIndex.HasValue)
            {
                attributes["tabindex"] = TabIndex.Value;
            }
            return attributes;
        }
    }

    /// <summary>
    /// The caller's Style comes first, so the min-width and padding appended after it override
    /// those same properties if Style sets them. Example: Style "color:red", Width "Auto",
    /// Outlined, Primary and DashedBorder give "color:red min-width:1.875rem;
    /// padding:0.3125rem;width:Auto;height:…; border: 1px dashed var(--mud-palette-primary-darken);
    /// --ns-button-hover-color: var(--mud-palette-primary-hover);".
    /// </summary>
    private string MergedStyle
    {
        get
        {
            string style = Style ?? "";
            style += " min-width:1.875rem;";
            style += " padding:0.3125rem;";
            if (!FillWidth && !string.IsNullOrEmpty(Width))
            {
                style += $"width:{Width};";
            }
            if (!string.IsNullOrEmpty(Height))
            {
                style += $"height:{Height};";
            }
            if (Variant == MudBlazor.Variant.Outlined)
            {
                string borderStyle = DashedBorder ? "dashed" : "solid";
                style += $" border: 1px {borderStyle} {GetBorderCssValue(Color)};";
            }
            // Always set, even for colours with no palette entry; those fall back to fixed grey
            // values.
            style += $" --ns-button-hover-color: {GetHoverCssValue(Color, Variant)};";
            return style;
        }
    }

    /// <summary>
    /// Any colour not listed gets a light grey border.
    /// </summary>
    private static string GetBorderCssValue(MudBlazor.Color color) => color switch
    {
        MudBlazor.Color.Primary => "var(--mud-palette-primary-darken)",
        MudBlazor.Color.Secondary => "var(--mud-palette-secondary-darken)",
        MudBlazor.Color.Tertiary => "var(--mud-palette-tertiary-darken)",
        MudBlazor.Color.Info => "var(--mud-palette-info-darken)",
        MudBlazor.Color.Success => "var(--mud-palette-success-darken)",
        MudBlazor.Color.Warning => "var(--mud-palette-warning-darken)",
        MudBlazor.Color.Error => "var(--mud-palette-error-darken)",
        MudBlazor.Color.Dark => "var(--mud-palette-dark-darken)",
        _ => "#D3D3D3",
    };

    private static string GetHoverCssValue(MudBlazor.Color color, MudBlazor.Variant variant)
    {
        // Filled buttons hover to the lighter palette shade, and other variants to the palette's
        // hover shade. For example, Error with the Text variant gives
        // var(--mud-palette-error-hover).
        string tone = variant == MudBlazor.Variant.Filled ? "lighten" : "hover";
        return color switch
        {
            MudBlazor.Color.Primary => $"var(--mud-palette-primary-{tone})",
            MudBlazor.Color.Secondary => $"var(--mud-palette-secondary-{tone})",
            MudBlazor.Color.Tertiary => $"var(--mud-palette-tertiary-{tone})",
            MudBlazor.Color.Info => $"var(--mud-palette-info-{tone})",
            MudBlazor.Color.Success => $"var(--mud-palette-success-{tone})",
            MudBlazor.Color.Warning => $"var(--mud-palette-warning-{tone})",
            MudBlazor.Color.Error => $"var(--mud-palette-error-{tone})",
            MudBlazor.Color.Dark => $"var(--mud-palette-dark-{tone})",
            _ => variant == MudBlazor.Variant.Filled ? "#E0E0E0" : "rgba(0,0,0,0.04)",
        };
    }

    private bool HasIcon => IconKey != IconKey.None || !string.IsNullOrEmpty(Glyph);
    /// <summary>
    /// The single character shown in place of the label when it is collapsed. For example, Text
    /// "Save" gives "S".
    /// </summary>
    private string FirstChar => !string.IsNullOrEmpty(Text) ? Text.Substring(0, 1) : string.Empty;
    /// <summary>
    /// Structured markup is used only when there is no ChildContent and an icon or a collapsible
    /// label needs separate spans. Otherwise plain text is emitted.
    /// </summary>
    private bool UseStructuredContent => ChildContent == null && (HasIcon || CollapsibleLabel);

    protected override void OnParametersSet()
    {
        // Text that is only whitespace counts as not given, so it may appear together with
        // ChildContent.
        if (ChildContent != null && !string.IsNullOrWhiteSpace(Text))
        {
            throw new InvalidOperationException("NsButton: ChildContent と Text は同時に指定できません。");
        }
    }

    private async Task HandleClick(MouseEventArgs e)
    {
        if (Disabled)
        {
            return;
        }

        if (Toggle)
        {
            // Sets this component's own Disabled value. While OnClick is awaited, a re-render
            // shows the button disabled and the early return above blocks further clicks. Disabled
            // is restored once the handler completes.
            Disabled = true;
        }

        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync(e);
        }

        if (Toggle)
        {
            Disabled = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "button-area");

        // The button markup is captured in a fragment so it can go either inside the tooltip or
        // straight into the wrapper div.
        RenderFragment button = buttonBuilder =>
        {
            buttonBuilder.OpenComponent<MudButton>(0);
            buttonBuilder.AddComponentParameter(1, "Variant", Variant);
            buttonBuilder.AddComponentParameter(2, "Color", Color);
            buttonBuilder.AddComponentParameter(3, "FullWidth", FillWidth);
            buttonBuilder.AddComponentParameter(4, "DropShadow", DropShadow);
            buttonBuilder.AddComponentParameter(5, "Disabled", Disabled);
            buttonBuilder.AddComponentParameter(6, "ButtonType", ButtonType);
            buttonBuilder.AddComponentParameter(7, "Class", Class);
            buttonBuilder.AddComponentParameter(8, "Style", MergedStyle);
            buttonBuilder.AddComponentParameter(9, "UserAttributes", MudUserAttributes);
            buttonBuilder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            buttonBuilder.AddComponentParameter(11, "ChildContent", (RenderFragment)BuildButtonContent);
            buttonBuilder.AddComponentParameter(12, "ClickPropagation", ClickPropagation);
            buttonBuilder.CloseComponent();
        };

        // The tooltip with the full text is shown only for collapsible labels, where the visible
        // label may be shortened. Otherwise the button goes directly into the wrapper.
        if (CollapsibleLabel && ShowLabelTooltip && !string.IsNullOrEmpty(Text))
        {
            builder.OpenComponent<MudTooltip>(2);
            builder.AddComponentParameter(3, "Text", Text);
            builder.AddComponentParameter(4, "Placement", MudBlazor.Placement.Right);
            builder.AddComponentParameter(5, "Arrow", true);
            builder.AddComponentParameter(6, "ChildContent", button);
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(7, button);
        }

        if (!string.IsNullOrWhiteSpace(Annotation))
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "annotation-area");
            // Clicking the caption runs the same handler as the button, including the Disabled and
            // Toggle checks. The cursor shows default instead of pointer while the button is
            // disabled.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddAttribute(11, "style", $"cursor: {AnnotationCursor};");
            builder.OpenComponent<NsLabel>(12);
            builder.AddComponentParameter(13, "Class", "annotation-text");
            builder.AddComponentParameter(14, "Typo", MudBlazor.Typo.caption);
            builder.AddComponentParameter(15, "Text", Annotation);
            builder.AddComponentParameter(16, "Color", AnnotationColor);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        // ChildContent takes precedence over every other content option.
        if (ChildContent != null)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        if (UseStructuredContent)
        {
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "ns-btn-content");
            if (HasIcon)
            {
                builder.OpenComponent<NsIcon>(3);
                builder.AddComponentParameter(4, "IconKey", IconKey);
                builder.AddComponentParameter(5, "Glyph", Glyph);
                builder.AddComponentParameter(6, "Color", IconColor);
                builder.AddComponentParameter(7, "Size", IconSize);
                builder.CloseComponent();
            }
            if (!string.IsNullOrEmpty(Text))
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "ns-btn-label");
                builder.AddContent(10, Text);
                builder.CloseElement();
                // The first-character span is added only when there is no icon to stand in for the
                // label when it is collapsed.
                if (CollapsibleLabel && !HasIcon)
                {
                    builder.OpenElement(11, "span");
                    builder.AddAttribute(12, "class", "ns-btn-firstchar");
                    builder.AddContent(13, FirstChar);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            return;
        }

        // The plain path, with no icon and no collapsible label. Empty or whitespace-only text
        // renders nothing inside the button.
        if (!string.IsNullOrWhiteSpace(Text))
        {
            builder.AddContent(14, Text);
        }
    }
}
