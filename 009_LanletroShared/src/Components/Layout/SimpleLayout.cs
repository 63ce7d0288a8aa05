/*
 * Layout that renders the page Body inside a full-height MudLayout and MudContainer and keeps a
 * page scale in step with app settings. It calls the JavaScript function nsApp.setScale with
 * CurrentScale once after the first render and again on each settings PropertyChanged. It
 * subscribes in OnInitialized and unsubscribes in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Settings;

namespace Lanletro.Shared.Components.Layout;

/// <summary>
/// シンプルなレイアウトです。
/// </summary>
public class SimpleLayout : LayoutComponentBase, IDisposable
{
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    protected override void OnInitialized()
    {
        // The event args are not examined, so a change to any setting reapplies the scale, not
        // only a change to CurrentScale.
        AppSettings.PropertyChanged += OnSettingsChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS interop is only available once the component has rendered, so the first scale call
        // waits for this point.
        if (firstRender)
        {
            // 初回レンダー後に一度だけスケールを適用する。
            await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale);
        }
    }

    private void OnSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Settings events can be raised outside the renderer's context, so InvokeAsync runs the JS
        // call there.
        InvokeAsync(async () =>
        {
            await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale);
        });
    }

    public void Dispose()
    {
        AppSettings.PropertyChanged -= OnSettingsChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudLayout>(0);
        builder.AddComponentParameter(1, "Class", "layout");
        builder.AddComponentParameter(2, "Style", "height:100vh;");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudContainer>(4);
            layout.AddComponentParameter(5, "Style", "background-color: white; max-width: none");
            layout.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.AddContent(7, Body);
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
