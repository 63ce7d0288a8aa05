/*
 * Hosts a BlazorWebView in a WPF window and mounts the shared WindowHost component, passing it the
 * page type, the window id and, when supplied, a layout type and page parameters. Once the
 * WebView2 is initialized, the first completed navigation moves WPF keyboard focus onto the
 * WebView2 control, and this happens only once. A requested client-area size is turned into a
 * window size on Loaded by adding the measured frame difference, so SetClientSizeRequest only has
 * an effect if it is called before Loaded fires.
 */
using Microsoft.AspNetCore.Components.WebView;
using Lanletro.Menu.Wpf.Platform;
using Lanletro.Shared.Messages;
using Lanletro.Shared.SubWindows;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Lanletro.Menu.Wpf.SubWindows
{
    /// <summary>
    /// サブウィンドウ共通ホスト。
    /// 本クラスが BlazorWebView をホストし、指定されたページ型を表示する。
    /// </summary>
    public partial class SubWindowHost : Window
    {
        /// <summary>
        /// Requested client-area size in WPF units; null leaves that dimension to the window's own
        /// sizing.
        /// </summary>
        private double? _clientWidthRequest;
        private double? _clientHeightRequest;
        /// <summary>
        /// Guards against a second Loaded event or extra subscriptions applying the correction
        /// again.
        /// </summary>
        private bool _clientSizeApplied;

        /// <summary>
        /// Captured at initialization so the dispatcher callback in FocusWebContent can reach the
        /// control later.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2? _innerWebView;
        private bool _webContentFocused;

        public SubWindowHost(IServiceProvider services, WebViewKeyHandler webViewKeyHandler)
        {
            InitializeComponent();
            blazorWebView.Services = services;
            // Both handlers are attached to the same event, the key handler first and the focus
            // handler second.
            blazorWebView.BlazorWebViewInitialized += webViewKeyHandler.OnBlazorWebViewInitialized;

            // WebView2 初期化完了 → NavigationCompleted を一回だけ購読し、
            // 初回ページ描画後に WebView2 コントロールへフォーカスを移す。
            blazorWebView.BlazorWebViewInitialized += OnBlazorWebViewInitializedFocus;
        }

        /// <summary>BlazorWebViewInitialized → WebView2.NavigationCompleted 購読のみ行う。</summary>
        private void OnBlazorWebViewInitializedFocus(object? sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs e)
        {
            _innerWebView = e.WebView;
            var core = e.WebView.CoreWebView2;
            // If CoreWebView2 is still null here, nothing subscribes and focus is never moved
            // automatically.
            if (core == null) return;

            // NavigationCompleted に一回だけ登録 → 初回ページ読込完了後にフォーカスを移す。
            // WPF dispatcher 経由で WebView2 コントロール自体に WPF キーボードフォーカスを渡す。
            core.NavigationCompleted += OnFirstNavigationCompleted;
        }

        /// <summary>初回ページ描画完了 → WPF dispatcher 経由でフォーカス移動（一回限り）。</summary>
        private void OnFirstNavigationCompleted(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Unsubscribing keeps later navigations inside the page from stealing focus again.
            if (sender is Microsoft.Web.WebView2.Core.CoreWebView2 core)
                core.NavigationCompleted -= OnFirstNavigationCompleted;
            FocusWebContent();
        }

        /// <summary>WebView2 UI Element を Dispatcher.BeginInvoke で Focus する（一回限り）。</summary>
        private void FocusWebContent()
        {
            if (_webContentFocused) return;
            _webContentFocused = true;
            // Posted at Input priority so that the focus call runs after the current dispatcher
            // work; any exception from Focus is swallowed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try { _innerWebView?.Focus(); } catch { }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Blazor のコンテンツ寸法(CSS 論理ピクセル)を受け取る。
        ///
        /// Loaded 時に「Window.ActualWidth - BlazorWebView.ActualWidth」で枠の差分を算出し、
        /// 差分が 0 より大きく 200 未満なら Width = 要求幅 + 差分 と設定する(高さも同様)。
        /// </summary>
        public void SetClientSizeRequest(double? clientWidth, double? clientHeight)
        {
            _clientWidthRequest = clientWidth;
            _clientHeightRequest = clientHeight;

            if (clientWidth.HasValue || clientHeight.HasValue)
            {
                // Repeated calls add another subscription each, but the _clientSizeApplied flag
                // lets only the first Loaded run act, using the latest stored values.
                Loaded += ApplyClientSize;
            }
        }

        /// <summary>Loaded 経由で実寸を算出し、Window.Width / Height を補正する。</summary>
        private void ApplyClientSize(object sender, RoutedEventArgs e)
        {
            if (_clientSizeApplied) return;
            _clientSizeApplied = true;
            Loaded -= ApplyClientSize;

            if (_clientWidthRequest is { } w)
            {
                // Example: a window 416 wide with a web view 400 wide gives a diff of 16, so a
                // request of 340 sets Width to 356. A diff of 0 or less, or of 200 or more, leaves
                // Width unchanged.
                double clientWidthDiff = ActualWidth - blazorWebView.ActualWidth;
                if (clientWidthDiff > 0 && clientWidthDiff < 200)
                {
                    Width = w + clientWidthDiff;
                }
            }

            if (_clientHeightRequest is { } h)
            {
                double clientHeightDiff = ActualHeight - blazorWebView.ActualHeight;
                if (clientHeightDiff > 0 && clientHeightDiff < 200)
                {
                    Height = h + clientHeightDiff;
                }
            }
        }

        /// <summary>
        /// LayoutType and PageParameters are added only when they are non-null, so WindowHost never
        /// receives those parameters as null.
        /// </summary>
        public void Initialize(Type pageType, Type? layoutType, Dictionary<string, object?>? pageParameters, Guid windowId)
        {
            var paramsDict = new Dictionary<string, object?>
            {
                ["PageType"] = pageType,
                ["WindowId"] = windowId,
            };
            if (layoutType is not null)
                paramsDict["LayoutType"] = layoutType;
            if (pageParameters is not null)
                paramsDict["PageParameters"] = pageParameters;

            // Adds WindowHost as a root component that renders into the element matching "#app".
            blazorWebView.RootComponents.Add(new Microsoft.AspNetCore.Components.WebView.Wpf.RootComponent
            {
                Selector = "#app",
                ComponentType = typeof(WindowHost),
                Parameters = paramsDict
            });
        }
    }
}
