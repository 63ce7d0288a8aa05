/*
 * Hosts the app shell: a theme provider, always-mounted listeners and gates, and a provider stack
 * that wraps an app bar, a docked sidebar and the routed page. After the first render it applies
 * the stored scale through JS and runs startup. The first time the phase is Ready, it installs a
 * key hook and runs office selection. Service events and post-await steps re-enter through
 * InvokeAsync and check _disposed, which Dispose sets before unsubscribing.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Domain.AdminUser.Components;
using Lanletro.Menu.Wpf.Components.Auth;
using Lanletro.Menu.Wpf.Components.Startup;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Components.Layout;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Services;
using Lanletro.Menu.Wpf.OfficeSelect;

namespace Lanletro.Menu.Wpf.Components.Layout;

/// <summary>
/// MainLayout - メインレイアウトコンポーネント
/// MudBlazor UI フレームワークを使用したメインレイアウト
/// - AppBar（ヘッダー部分）
/// - Drawer（左サイドバー）
/// - Main Content Area (本体部分のみがナビゲーションで切り替わる)
/// </summary>
public class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStartupService StartupService { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private IAppThemeFactory ThemeFactory { get; set; } = default!;
    [Inject] private IFavoritesService FavoritesService { get; set; } = default!;
    [Inject] private ISnackbarService SnkBar { get; set; } = default!;
    [Inject] private IOfficeSelectService OfficeSelectService { get; set; } = default!;

    /// <summary>
    /// Built before the first render because BuildRenderTree passes it straight to
    /// MudThemeProvider.
    /// </summary>
    private MudTheme? _theme;
    private bool _disposed;
    /// <summary>
    /// Both the direct call after RunStartupAsync and StateChanged events reach
    /// OnStartupCompletedAsync; this flag lets only the first Ready check proceed.
    /// </summary>
    private bool _startupCompleted;

    protected override void OnInitialized()
    {
        _theme = ThemeFactory.Create();
        // お気に入り保存の成功/失敗をスナックバーで通知する（メッセージで成功/失敗を区別）
        FavoritesService.OnSaveCompleted += OnFavoriteSaveCompleted;
    }

    /// <summary>
    /// The save event may not fire on the renderer's context, so the snackbar call is queued
    /// through InvokeAsync. Success stays visible for 1.5 s and failure for 3 s, each with 150 ms
    /// transitions.
    /// </summary>
    private void OnFavoriteSaveCompleted(bool success)
    {
        // 通知イベントから publish するため Dispose 後も invoke が走りうる。
        _ = InvokeAsync(() =>
        {
            if (success)
                SnkBar.Success("お気に入り更新成功", options: new NsSnackbarOptions { VisibleStateDuration = 1500, ShowTransitionDuration = 150, HideTransitionDuration = 150 });
            else
                SnkBar.Error("お気に入り更新失敗", options: new NsSnackbarOptions { VisibleStateDuration = 3000, ShowTransitionDuration = 150, HideTransitionDuration = 150 });
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders return here, so the subscriptions below are added only once.
        if (!firstRender) return;
        // 表示倍率を <html data-scale> 経由で全体適用する
        AppSettings.PropertyChanged += OnSettingsChanged;
        // JS failures are swallowed so a missing script does not stop the startup steps below.
        try { await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale); } catch { }
        // 情報パネルの実測高を AppBar 取り分に反映（情報見切れ回避）。ここで一度観測を起こす。
        try { await JS.InvokeVoidAsync("nsApp.observeAppBarHeight"); } catch { }
        // Office selection waits for startup, and is skipped entirely unless startup reaches
        // Completed. A start that only succeeds on the overlay's retry gets the same steps through
        // StateChanged.
        StartupService.StateChanged += OnStartupStateChanged;
        // A StateChanged raised during this await is caught by the handler subscribed above; the
        // direct call that follows covers a run that ends in Ready.
        await StartupService.RunStartupAsync();
        await OnStartupCompletedAsync();
    }

    /// <summary>
    /// Each StateChanged queues a check; only a check that sees Ready while the flag is still false
    /// does anything.
    /// </summary>
    private void OnStartupStateChanged() => _ = InvokeAsync(OnStartupCompletedAsync);

    /// <summary>Runs once, the first time startup reaches Ready.</summary>
    private async Task OnStartupCompletedAsync()
    {
        // For example, the first run ends in a non-Ready phase, so the direct call returns and the
        // flag stays false; a later retry that reaches Ready raises StateChanged, and this check
        // passes.
        if (_startupCompleted || _disposed || StartupService.CurrentPhase != StartupPhase.Ready) return;
        // Set before the awaits below so a StateChanged arriving while they run returns early
        // instead of selecting an office twice.
        _startupCompleted = true;
        // 起動完了時にネイティブ WebView2 へ Alt+↑↓←→ キーアクセラレータを注入
        try { await JS.InvokeVoidAsync("nsNavKeyHook.install"); } catch { }
        // 起動処理の完了を待って、拠点選択を表示する。
        await OfficeSelectService.SelectAsync(LegacyOfficeSelectSource.AppStartup);
    }

    /// <summary>
    /// Runs on every property change, not only the scale; it re-sends the current scale and then
    /// re-measures the app bar height.
    /// </summary>
    private void OnSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Dispose 後・並行解体中でも JS interop 失敗を飲み込む（fire-and-forget の崩壊防止）
        if (_disposed) return;
        try
        {
            _ = InvokeAsync(async () =>
            {
                // Checked again inside the queued callback because Dispose can run between queuing
                // and execution.
                if (_disposed) return;
                try
                {
                    await JS.InvokeVoidAsync("nsApp.setScale", AppSettings.CurrentScale);
                    // 表示倍率の変更で高さが変わるためタイトル行の実測を CSS へ反映し直す
                    await JS.InvokeVoidAsync("nsApp.refreshAppBarHeight");
                }
                catch { }
            });
        }
        catch { }
    }

    public void Dispose()
    {
        // Set before unsubscribing so callbacks already queued see it and return.
        _disposed = true;
        AppSettings.PropertyChanged -= OnSettingsChanged;
        FavoritesService.OnSaveCompleted -= OnFavoriteSaveCompleted;
        StartupService.StateChanged -= OnStartupStateChanged;
    }

    /// <summary>
    /// The overlay, listeners and gates sit beside SessionExpiryGate rather than in its
    /// ChildContent, and take no parameters; everything else renders as that child content through
    /// BuildProviders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", _theme);
        builder.CloseComponent();

        builder.OpenComponent<StartupOverlay>(2);
        builder.CloseComponent();
        builder.OpenComponent<AccountDeletedListener>(3);
        builder.CloseComponent();
        builder.OpenComponent<PcUnlinkedListener>(4);
        builder.CloseComponent();
        builder.OpenComponent<PcRegistrationGate>(5);
        builder.CloseComponent();
        builder.OpenComponent<AdminStatusNotifier>(6);
        builder.CloseComponent();
        builder.OpenComponent<OfficeAuthorityNotifier>(7);
        builder.CloseComponent();
        builder.OpenComponent<HelpAuthoringHost>(8);
        builder.CloseComponent();

        builder.OpenComponent<SessionExpiryGate>(9);
        builder.AddComponentParameter(10, "ShowNotice", false);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildProviders);
        builder.CloseComponent();

        builder.OpenComponent<SessionExpiryDebugTrigger>(12);
        builder.CloseComponent();
    }

    private void BuildProviders(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPopoverProvider>(0);
        builder.CloseComponent();
        // Hosts dialogs opened through IDialogService, such as the account-deleted dialog, so the
        // listeners rely on it being in the tree.
        builder.OpenComponent<MudDialogProvider>(1);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(2);
        builder.CloseComponent();

        builder.OpenComponent<MudLayout>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildLayoutContent);
        builder.CloseComponent();
    }

    private void BuildLayoutContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAppBar>(0);
        builder.AddComponentParameter(1, "Color", Color.Tertiary);
        builder.AddComponentParameter(2, "Class", "ns-appbar");
        builder.AddComponentParameter(3, "Elevation", 1);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MainHeader.MainHeader>(0);
            header.CloseComponent();
        }));
        builder.CloseComponent();

        // The sidebar is fixed at 3.8rem wide, with Open forced to true.
        builder.OpenComponent<MudDrawer>(5);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "Width", "3.8rem");
        builder.AddComponentParameter(8, "Open", true);
        builder.AddComponentParameter(9, "ClipMode", DrawerClipMode.Docked);
        builder.AddComponentParameter(10, "Elevation", 2);
        builder.AddComponentParameter(11, "Breakpoint", Breakpoint.Sm);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<MainSideBar.MainSideBar>(0);
            drawer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudMainContent>(13);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(main =>
        {
            // Only Body, the routed page from LayoutComponentBase, is wrapped in NsErrorBoundary;
            // the header and sidebar sit outside it.
            main.OpenComponent<NsErrorBoundary>(0);
            main.AddComponentParameter(1, "Placement", NsErrorBoundaryPlacement.MainContent);
            main.AddComponentParameter(2, "Scope", "Ui.MainWindow");
            main.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, Body);
            }));
            main.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
