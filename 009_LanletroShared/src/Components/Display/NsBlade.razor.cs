using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// Slide-in panel. Header: title + close. Columns: action bar (if provided) ·
/// main content. Visibility is toggled via the "open" CSS class; content stays rendered.
/// </summary>
public partial class NsBlade
{
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    [Parameter] public string Title { get; set; } = "";
    [Parameter] public RenderFragment? HeaderContent { get; set; }
    [Parameter] public string Width { get; set; } = "50%"; // CSS width

    /// <summary>Action bar column (icons listed).</summary>
    [Parameter] public RenderFragment? RailContent { get; set; }
    /// <summary>Main content (NsGrid / forms / etc.).</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional footer (extra buttons beyond the X).</summary>
    [Parameter] public RenderFragment? FooterContent { get; set; }

    [Parameter] public bool ShowScrim { get; set; } = true;
    [Parameter] public bool CloseOnEsc { get; set; } = true;

    private ElementReference _panel;
    private string PanelStyle => $"width: {Width};";

    private async Task CloseAsync()
    {
        // Skipping when already closed keeps a second close, from Escape plus a scrim click, from
        // raising OpenChanged twice.
        if (!Open) return;
        // Set locally before notifying so the "open" class drops even when the parent does not
        // bind OpenChanged.
        Open = false;
        await OpenChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Fires only while focus is inside the panel, which tabindex -1 allows; Escape elsewhere does
    /// nothing.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (CloseOnEsc && e.Key == "Escape")
            await CloseAsync();
    }
}
