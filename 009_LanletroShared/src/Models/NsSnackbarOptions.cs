/*
 * Snackbar settings in the app's own type, so callers need not build MudBlazor options themselves.
 * Durations are in milliseconds.
 */
using MudBlazor;

namespace Lanletro.Shared.Models;

/// <summary>
/// ISnackbarService に渡すスナックバー設定。SnackbarService が全項目を MudBlazor の
/// SnackbarOptions へ写すため、既定値は MudBlazor の既定値と同じにしてある。
/// </summary>
public class NsSnackbarOptions
{
    public int ShowTransitionDuration { get; set; } = 1000;
    public int HideTransitionDuration { get; set; } = 2000;
    /// <summary>
    /// Time the snackbar stays fully shown, between the show and hide transitions.
    /// </summary>
    public int VisibleStateDuration { get; set; } = 5000;

    /// <summary>null のときは重要度に応じた MudBlazor のアイコン。</summary>
    public string? Icon { get; set; }
    public Color IconColor { get; set; } = Color.Inherit;
    public Size IconSize { get; set; } = Size.Medium;
    public bool HideIcon { get; set; }
    public Variant SnackbarVariant { get; set; } = Variant.Filled;
    public string? SnackbarTypeClass { get; set; }
    /// <summary>
    /// Opacity as a percentage from 0 to 100.
    /// </summary>
    public int MaximumOpacity { get; set; } = 95;
    public string? Action { get; set; }
    public Color ActionColor { get; set; } = Color.Default;
    public Variant? ActionVariant { get; set; }
    public bool ShowCloseIcon { get; set; } = true;
    /// <summary>
    /// When true, MudBlazor keeps the snackbar open until the user acts, regardless of
    /// VisibleStateDuration.
    /// </summary>
    public bool RequireInteraction { get; set; }
    public bool CloseAfterNavigation { get; set; }
    public bool BackgroundBlurred { get; set; }
    public SnackbarDuplicatesBehavior DuplicatesBehavior { get; set; } = SnackbarDuplicatesBehavior.GlobalDefault;
    /// <summary>
    /// Both callbacks receive the MudBlazor Snackbar instance that was acted on.
    /// </summary>
    public Func<MudBlazor.Snackbar, Task>? OnClick { get; set; }
    public Func<MudBlazor.Snackbar, Task>? CloseButtonClickFunc { get; set; }
}
