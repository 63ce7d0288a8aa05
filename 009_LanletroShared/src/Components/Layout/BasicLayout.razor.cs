/*
 * Applies the app theme and keeps the browser-side scale matched to settings, pushing it through
 * JS after the first render and on each settings change until Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Settings;

namespace Lanletro.Shared.Components.Layout;

public partial class BasicLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Plain objects are compared by reference, so each one serves as a distinct section key.
    /// </summary>
    public static readonly object HeaderSectionId = new object();
    public static readonly object FooterSectionId = new object();

    private MudTheme _theme = default!;

    [Inject]
    IAppThemeFactory ThemeFactory { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IAppSettingsService AppSettings { get; set; } = default!;

    protected override void OnInitialized()
    {
        AppSettings.PropertyChanged += OnSettingsChanged;
        _theme = ThemeFactory.Create();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // JS interop cannot run during prerendering, so the first push waits until after
            // rendering.
            await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale);
        }
    }

    private void OnSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any property change triggers a push, and InvokeAsync moves the call onto the component's
        // dispatcher.
        _ = InvokeAsync(async () =>
        {
            await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale);
        });
    }

    public void Dispose()
    {
        AppSettings.PropertyChanged -= OnSettingsChanged;
    }
}
