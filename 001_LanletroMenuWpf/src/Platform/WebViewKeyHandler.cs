/*
 * Turns off DevTools, default context menus, zoom control and browser accelerator keys on the
 * WebView2 behind a BlazorWebView once it has initialized. The public handler is attached to the
 * BlazorWebViewInitialized event, takes CoreWebView2 from the event args and hands its Settings to
 * ApplySettings.
 */
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.Logging;

namespace Lanletro.Menu.Wpf.Platform;

/// <summary>
/// WebView2 の Settings をアプリ制御用途に合わせて設定するハンドラ。
/// メニューは業務アプリ UI のため、DevTools / 右クリックメニュー / ズーム /
/// ブラウザアクセラレータキーを抑止する。
/// </summary>
public sealed class WebViewKeyHandler
{
    private readonly ILogger<WebViewKeyHandler> _logger;

    public WebViewKeyHandler(ILogger<WebViewKeyHandler> logger)
    {
        _logger = logger;
    }

    public void OnBlazorWebViewInitialized(object? sender, BlazorWebViewInitializedEventArgs e)
    {
        try
        {
            var coreWebView2 = e.WebView.CoreWebView2;
            // If CoreWebView2 is not available yet, nothing is applied and only a warning is
            // logged.
            if (coreWebView2 == null)
            {
                _logger.LogWarning("BlazorWebViewInitialized 時に CoreWebView2 が未確定");
                return;
            }
            ApplySettings(coreWebView2.Settings);
            _logger.LogInformation("WebView2 の Settings を適用しました");
        }
        catch (Exception ex)
        {
            // Failures are logged as warnings and not rethrown, so the WebView keeps its default
            // settings instead of the exception reaching the event source.
            _logger.LogWarning(ex, "WebView2 の Settings 適用に失敗");
        }
    }

    private static void ApplySettings(Microsoft.Web.WebView2.Core.CoreWebView2Settings settings)
    {
        settings.AreDevToolsEnabled = false;
        settings.AreDefaultContextMenusEnabled = false;
        settings.IsZoomControlEnabled = false;
        settings.AreBrowserAcceleratorKeysEnabled = false;
    }
}
