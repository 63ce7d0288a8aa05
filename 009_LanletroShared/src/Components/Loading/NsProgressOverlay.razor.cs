/*
 * Parameters for a progress overlay: visibility, a message, current and total counts, and a target
 * label.
 */
using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Components.Loading;

public partial class NsProgressOverlay : ComponentBase
{
    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public string? Message { get; set; }

    [Parameter]
    public int? Current { get; set; }

    [Parameter]
    public int? Total { get; set; }

    [Parameter]
    public string? TargetLabel { get; set; }

    /// <summary>
    /// Defaults high so the overlay stacks above most page content.
    /// </summary>
    [Parameter]
    public int ZIndex { get; set; } = 9999;
}
