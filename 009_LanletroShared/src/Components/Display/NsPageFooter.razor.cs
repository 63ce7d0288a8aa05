/*
 * Parameters for a page footer with three optional caller-supplied content areas: left, middle and
 * right.
 */
using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Components.Display;

public partial class NsPageFooter : ComponentBase
{
    [Parameter] public RenderFragment? LeftContent { get; set; }
    [Parameter] public RenderFragment? MidContent { get; set; }
    [Parameter] public RenderFragment? RightContent { get; set; }
}
