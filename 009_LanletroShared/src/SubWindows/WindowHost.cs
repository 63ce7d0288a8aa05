/*
 * Hosts one OS-level Blazor window. It renders the theme, the session gate, the popover, dialog
 * and snackbar providers and the loading overlay, then the requested page through DynamicComponent
 * inside an error boundary, optionally wrapped in a layout, with WindowId cascaded below.
 * OnInitialized wires it to loading, session-expiry, settings and event-bus notifications, and
 * Dispose undoes each of them. Handlers marshal onto the renderer with InvokeAsync, and most
 * recheck _disposed both before queuing and inside the queued work.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Layout;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.Loading;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Shared.SubWindows;

/// <summary>
/// サブウィンドウ(OS 単位の Blazor ウィンドウ)のホストコンポーネント。<br/>
/// 1 ウィンドウ = 1 <see cref="WindowHost"/>。
/// 各ウィンドウはこのホスト配下で動的ページ（<see cref="PageType"/>）を描画し、
/// <see cref="LayoutType"/> を指定すればそのレイアウトで包んで表示する。<br/>
/// ウィンドウ ID は <see cref="CascadingValue{TValue}"/> で配下へ伝播する。
/// </summary>
public class WindowHost : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Used only from OnAfterRenderAsync and OnSettingsChanged, where every call is wrapped so a
    /// dropped JS connection is swallowed.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Inject] private ISessionExpiryState SessionExpiry { get; set; } = default!;

    [Inject] private ISnackbarService Snackbar { get; set; } = default!;

    [Inject] private IAppEventBus AppEventBus { get; set; } = default!;

    [Inject] private ILoadingService LoadingService { get; set; } = default!;

    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;

    /// <summary>
    /// The theme is created once in OnInitialized and never rebuilt in this class.
    /// </summary>
    [Inject] private IAppThemeFactory ThemeFactory { get; set; } = default!;

    /// <summary>
    /// このウィンドウで表示する動的ページの型（Page コンポーネント）。
    /// </summary>
    [Parameter]
    public Type? PageType { get; set; }

    /// <summary>
    /// 動的ページに適用するレイアウト型。指定時は <see cref="Microsoft.AspNetCore.Components.LayoutView"/>
    /// で動的ページを包んで描画する。null なら動的ページをそのまま描画する。
    /// </summary>
    [Parameter]
    public Type? LayoutType { get; set; }

    /// <summary>
    /// 動的ページへ渡すパラメータ。<see cref="DynamicComponent"/> のパラメータ辞書へ展開する。
    /// </summary>
    [Parameter]
    public Dictionary<string, object?>? PageParameters { get; set; }

    /// <summary>
    /// このウィンドウの ID。
    /// </summary>
    [Parameter]
    public Guid WindowId { get; set; }

    /// <summary>
    /// true のとき、アプリ倍率の設定に追従せず等倍で表示する。
    /// </summary>
    [Parameter]
    public bool IgnoreAppScale { get; set; }

    /// <summary>
    /// PageParameters の描画時参照先。<see cref="Lanletro.Shared.Services.EventBus.SubWindowPageParametersRefreshedEvent"/>
    /// を受けると本フィールドが設定され、このウィンドウが描画している動的ページへ新しいパラメータが
    /// 供給される。未設定なら PageParameters を使う。
    /// </summary>
    private Dictionary<string, object?>? _refreshedPageParameters;

    /// <summary>
    /// Once any refresh arrives it takes precedence for every later render, so later PageParameters
    /// values from the parent are not used.
    /// </summary>
    private Dictionary<string, object?>? EffectivePageParameters =>
        _refreshedPageParameters ?? PageParameters;

    private MudTheme? _theme;

    /// <summary>
    /// Set first thing in Dispose; handlers test it before queuing work and again inside the queued
    /// delegate, because events can fire or already be queued while disposal runs.
    /// </summary>
    private bool _disposed;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<global::MudBlazor.MudThemeProvider>(0);
      __builder.AddComponentParameter(1, "Theme", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.MudTheme?>(_theme));
      __builder.CloseComponent();
      __builder.AddMarkupContent(2, "\r\n\r\n");
      // The providers, overlay and page body are all passed to SessionExpiryGate as its child
      // content, so what the gate does with that content decides whether they appear.
      __builder.OpenComponent<global::Lanletro.Shared.Startup.SessionExpiryGate>(3);
      __builder.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        __builder2.OpenComponent<global::MudBlazor.MudPopoverProvider>(5);
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(6, "\r\n");
        __builder2.OpenComponent<global::MudBlazor.MudDialogProvider>(7);
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(8, "\r\n");
        __builder2.OpenComponent<global::MudBlazor.MudSnackbarProvider>(9);
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(10, "\r\n");
        __builder2.OpenComponent<global::Lanletro.Shared.Components.Loading.LoadingOverlay>(11);
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(12, "\r\n\r\n");
        __builder2.OpenElement(13, "div");
        __builder2.AddAttribute(14, "class", "ns-window-host-body");
        // Blazor writes a boolean attribute only when it is true, so the page body becomes
        // non-interactive while loading is in progress or the session has expired;
        // OnLoadingChanged and OnSessionExpiryChanged re-render to keep this current.
        __builder2.AddAttribute(15, "inert", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(LoadingService.IsLoading || SessionExpiry.IsExpired));
        // display:contents keeps the wrapper div from producing its own box, so the page lays out
        // as if the div were absent.
        __builder2.AddAttribute(16, "style", "display:contents");
        __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<global::System.Guid>>(17);
        // Descendants receive this window's ID as a cascading Guid parameter.
        __builder2.AddComponentParameter(18, "Value", WindowId);
        __builder2.AddComponentParameter(19, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
          // Errors from the page land in this boundary, tagged with the Ui.SubWindow scope and a
          // hint telling the user to close and reopen the screen.
          __builder3.OpenComponent<global::Lanletro.Shared.Components.Layout.NsErrorBoundary>(20);
          __builder3.AddComponentParameter(21, "Placement", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Lanletro.Shared.Components.Layout.NsErrorBoundaryPlacement>(NsErrorBoundaryPlacement.TopLevel));
          __builder3.AddComponentParameter(22, "Scope", "Ui.SubWindow");
          __builder3.AddComponentParameter(23, "Hint", "この画面を閉じて、もう一度開いてください。");
          __builder3.AddAttribute(24, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
            // Both branches render the same DynamicComponent with PageType and
            // EffectivePageParameters; the only difference is the LayoutView wrapper.
            if (LayoutType != null)
            {
              __builder4.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(25);
              __builder4.AddComponentParameter(26, "Layout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(LayoutType));
              __builder4.AddAttribute(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                __builder5.OpenComponent<global::Microsoft.AspNetCore.Components.DynamicComponent>(28);
                __builder5.AddComponentParameter(29, "Type", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type?>(PageType));
                __builder5.AddComponentParameter(30, "Parameters", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IDictionary<string, object?>?>(EffectivePageParameters));
                __builder5.CloseComponent();
              }));
              __builder4.CloseComponent();
            }
            else
            {
              __builder4.OpenComponent<global::Microsoft.AspNetCore.Components.DynamicComponent>(31);
              __builder4.AddComponentParameter(32, "Type", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type?>(PageType));
              __builder4.AddComponentParameter(33, "Parameters", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IDictionary<string, object?>?>(EffectivePageParameters));
              __builder4.CloseComponent();
            }
          }));
          __builder3.CloseComponent();
        }));
        __builder2.CloseComponent();
        __builder2.CloseElement();
      }));
      __builder.CloseComponent();
    }

    /// <summary>
    /// Each subscription made here has a matching removal in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        _theme = ThemeFactory.Create();

        LoadingService.StateChanged += OnLoadingChanged;
        SessionExpiry.Changed += OnSessionExpiryChanged;

        // IgnoreAppScale is read only here and in OnAfterRenderAsync, so changing it after
        // initialization does not add or remove the settings subscription.
        if (!IgnoreAppScale)
        {
            AppSettings.PropertyChanged += OnSettingsChanged;
        }

        AppEventBus.Subscribe<SubWindowPageParametersRefreshedEvent>(OnPageParametersRefreshed);

        // 再アクティブ化の通知は WindowId 付きで届くため、自ウィンドウ宛てのものだけを扱う。
        AppEventBus.Subscribe<SubWindowReactivatedEvent>(OnReactivated);
    }

    private void OnReactivated(SubWindowReactivatedEvent evt)
    {
        if (evt.WindowId != WindowId)
        {
            return;
        }

        if (_disposed)
        {
            return;
        }

        // The event may arrive off the renderer's context, so the snackbar call is marshalled
        // through InvokeAsync; the returned task is discarded, so exceptions inside it are not
        // observed here.
        _ = InvokeAsync(() =>
        {
            if (_disposed)
            {
                return;
            }

            SnackbarPresets.AlreadyOpen(Snackbar);
        });
    }

    /// <summary>
    /// Stores the pushed parameters and re-renders so the DynamicComponent receives them; events
    /// for other windows or after disposal are dropped.
    /// </summary>
    private void OnPageParametersRefreshed(SubWindowPageParametersRefreshedEvent evt)
    {
        if (evt.WindowId != WindowId)
        {
            return;
        }

        if (_disposed)
        {
            return;
        }

        _ = InvokeAsync(() =>
        {
            if (_disposed)
            {
                return;
            }

            _refreshedPageParameters = evt.PageParameters;
            // Without this call the new dictionary would be stored but not shown until something
            // else triggered a render.
            StateHasChanged();
        });
    }

    /// <summary>
    /// Re-renders so the inert attribute follows LoadingService.IsLoading.
    /// </summary>
    private void OnLoadingChanged()
    {
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-renders so the inert attribute follows SessionExpiry.IsExpired.
    /// </summary>
    private void OnSessionExpiryChanged()
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            _ = InvokeAsync(() =>
            {
                if (_disposed)
                {
                    return;
                }

                StateHasChanged();
            });
        }
        catch (ObjectDisposedException)
        {
            // 破棄後に呼ばれた場合は無視する
        }
    }

    /// <summary>
    /// Runs JS setup only on the first render; the two calls sit in separate try blocks so a
    /// failure of the first does not skip the second.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // With IgnoreAppScale the window is set to scale 1, matching the skipped settings
                // subscription.
                var scale = IgnoreAppScale ? 1d : AppSettings.CurrentScale;
                await JS.InvokeVoidAsync("nsApp.setScale", scale);
            }
            catch
            {
                // JS 切断時は無視
            }

            try
            {
                await JS.InvokeVoidAsync("nsNavKeyHook.install", false);
            }
            catch
            {
                // JS 切断時は無視
            }
        }
    }

    /// <summary>
    /// Fires for any settings property, not only scale, and each time resends the current scale to
    /// JavaScript.
    /// </summary>
    private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            // The JS call is awaited inside the queued delegate so its own failure is caught
            // there; the outer catch covers InvokeAsync itself throwing during disposal.
            _ = InvokeAsync(async () =>
            {
                if (_disposed)
                {
                    return;
                }

                try
                {
                    await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale);
                }
                catch
                {
                    // JS 切断時は無視
                }
            });
        }
        catch
        {
            // 破棄と競合した場合は無視する
        }
    }

    /// <summary>
    /// _disposed is set before unsubscribing so any callback already queued through InvokeAsync
    /// sees it and exits.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        AppEventBus.Unsubscribe<SubWindowPageParametersRefreshedEvent>(OnPageParametersRefreshed);
        AppEventBus.Unsubscribe<SubWindowReactivatedEvent>(OnReactivated);
        LoadingService.StateChanged -= OnLoadingChanged;
        SessionExpiry.Changed -= OnSessionExpiryChanged;
        // Removing a handler that was never added, as when IgnoreAppScale is true, is a no-op for
        // a .NET event.
        AppSettings.PropertyChanged -= OnSettingsChanged;
    }
}
