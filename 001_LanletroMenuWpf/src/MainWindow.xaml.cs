using System.Windows;
using Microsoft.AspNetCore.Components.WebView;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Versioning;
using Lanletro.Menu.Wpf.Lifecycle;
using Lanletro.Menu.Wpf.Platform;
using Lanletro.Menu.Wpf.Versioning;
using Serilog;

namespace Lanletro.Menu.Wpf;

public partial class MainWindow : Window
{
    // スケール 1.0 時の最小クライアントサイズ（論理ピクセル）
    private const double MinBaseClientWidth = 800d;
    /// <summary>
    /// At scale 1.5 the minimum client area becomes 1200 x 675 plus the frame.
    /// </summary>
    private const double MinBaseClientHeight = 450d;

    private readonly IAppSettingsService _appSettings;
    private readonly ILogoutTrigger _logoutTrigger;
    private readonly ILegacySystemService _legacy;
    /// <summary>
    /// Set only once logout has allowed the close; the second Closing pass then goes through.
    /// </summary>
    private bool _shutdownAllowed;

    public MainWindow(
        System.IServiceProvider services,
        IAppSettingsService appSettings,
        ILogoutTrigger logoutTrigger,
        ILegacySystemService legacy,
        WebViewKeyHandler webViewKeyHandler)
    {
        InitializeComponent();

        blazorWebView.Services = services;
        // BlazorWebView 初期化完了時にキー処理のフックを追加する
        blazorWebView.BlazorWebViewInitialized += webViewKeyHandler.OnBlazorWebViewInitialized;

        _appSettings = appSettings;
        _logoutTrigger = logoutTrigger;
        _legacy = legacy;
        Title = BuildTitle();

        SourceInitialized += OnSourceInitialized;
        Closing += OnClosing;
        Closed += OnClosed;
        // Detached in OnClosed so the settings service does not keep this window alive.
        _appSettings.PropertyChanged += OnAppSettingsChanged;
    }

    // 実 HWND が確定した SourceInitialized で初期サイズと最小サイズを設定する。
    private void OnSourceInitialized(object? sender, System.EventArgs e)
    {
        // The initial size is applied once; later scale changes only move the minimum.
        ApplyInitialSize(_appSettings.CurrentScale);
        ApplyMinSize(_appSettings.CurrentScale);
    }

    private void OnAppSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(IAppSettingsService.CurrentScale)) return;
        // PropertyChanged may be raised off the UI thread, so the size change is marshalled to the
        // dispatcher.
        Dispatcher.InvokeAsync(() => ApplyMinSize(_appSettings.CurrentScale));
    }

    /// <summary>
    /// 「BASE × scale + OS フレーム」を Width / Height に渡して、
    /// クライアント領域が既定サイズになるように補正する。
    /// </summary>
    private void ApplyInitialSize(double scale)
    {
        // A zero, negative or NaN scale falls back to 1.0 so the window never gets a zero or NaN
        // size.
        if (scale <= 0 || double.IsNaN(scale)) scale = 1.0;
        var (frameWidth, frameHeight) = GetFrameSize();
        Width = MainWindowDefaultSize.ClientWidthFor(scale) + frameWidth;
        Height = MainWindowDefaultSize.ClientHeightFor(scale) + frameHeight;
    }

    private void ApplyMinSize(double scale)
    {
        if (scale <= 0 || double.IsNaN(scale)) scale = 1.0;
        var (frameWidth, frameHeight) = GetFrameSize();
        MinWidth = MinBaseClientWidth * scale + frameWidth;
        MinHeight = MinBaseClientHeight * scale + frameHeight;
    }

    private static (double width, double height) GetFrameSize()
    {
        // 縦はキャプション + 上下リサイズ枠、横は左右リサイズ枠
        var chrome = SystemParameters.WindowCaptionHeight
                   + SystemParameters.ResizeFrameHorizontalBorderHeight * 2;
        // Width gets both side borders; height gets the caption plus top and bottom borders.
        return (SystemParameters.ResizeFrameVerticalBorderWidth * 2, chrome);
    }

    // × ボタン経由のログアウト
    private async void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_shutdownAllowed) return;

        // Cancelled synchronously because the handler returns at its first await, before the
        // logout result exists.
        e.Cancel = true;
        try
        {
            var allow = await _logoutTrigger.TriggerAsync();
            if (!allow)
            {
                // ログアウト未確定のときはウィンドウを閉じない
                return;
            }

            _shutdownAllowed = true;

            // ログアウトハンドラ未登録の経路はここで直接閉じる
            if (!_logoutTrigger.IsHandlerRegistered)
            {
                // Deferred with BeginInvoke because Close cannot be called again from inside this
                // Closing event.
                Dispatcher.BeginInvoke(Close);
            }
        }
        catch (System.Exception ex)
        {
            Serilog.Log.Warning(ex, "× ボタン経由のログアウトフローで例外。ウィンドウを開いたまま継続します。");
            // Reset so a later close attempt runs the logout flow again.
            _shutdownAllowed = false;
        }
    }

    private void OnClosed(object? sender, System.EventArgs e)
    {
        _appSettings.PropertyChanged -= OnAppSettingsChanged;
    }

    private string BuildTitle()
        => TitleComposer.Build(
            "社労法務システム『Lunoma』",
            _legacy.Version,
            _legacy.IsAsp,
            _legacy.AspUserName,
            AppVersion.InformationalVersion,
            AppVersion.IsDebug);
}
