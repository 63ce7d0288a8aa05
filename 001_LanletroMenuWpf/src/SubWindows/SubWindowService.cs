/*
 * Opens, tracks and closes WPF sub windows for ISubWindowService, and every public method runs on
 * the UI thread through OnUiThread. OpenWindow either brings forward an open window with the same
 * single-instance key, or it creates a SubWindowHost from the service provider. It then sizes the
 * new window, picks an owner, records it in the registry and hooks Activated, Closing and Closed
 * before showing it. Closing asks the registered close handler asynchronously and closes the
 * window again once the handler agrees. ForceClose marks the window as confirmed first, so no
 * question is asked. Closed removes the entry and force-closes the window's children.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Settings;
using Lanletro.Shared.SubWindows;

namespace Lanletro.Menu.Wpf.SubWindows;

/// <summary>
/// <see cref="ISubWindowService"/> の WPF 実装。1 ウィンドウ = 1 <see cref="SubWindowHost"/>。
/// 台帳（<see cref="SubWindowRegistry{TWindow}"/>）で単数起動キー・クローズハンドラ・子ウィンドウを管理する。
/// ウィンドウ操作は UI スレッドで行う。
/// </summary>
public sealed class SubWindowService : ISubWindowService
{
    /// <summary>sizeRatio 省略時の比率。</summary>
    private const double DefaultSizeRatio = 0.8;

    private readonly IServiceProvider _services;
    private readonly IAppSettingsService _appSettings;
    private readonly IAppEventBus _eventBus;
    private readonly ILogger<SubWindowService> _logger;
    private readonly SubWindowRegistry<SubWindowHost> _windows = new();

    public SubWindowService(IServiceProvider services, IAppSettingsService appSettings, IAppEventBus eventBus, ILogger<SubWindowService> logger)
    {
        _services = services;
        _appSettings = appSettings;
        _eventBus = eventBus;
        _logger = logger;
    }

    public bool IsShuttingDown => _windows.IsShuttingDown;

    public SubWindowOpenOutcome OpenWindow(Type pageType, Type? layoutType = null, Dictionary<string, object?>? parameters = null, string? title = null, double? sizeRatio = null, string? singleInstanceKey = null, double? width = null, double? height = null, bool ownerless = false, Guid? ownerWindowId = null, double? clientWidth = null, double? clientHeight = null)
        => OnUiThread(() =>
        {
            // A key match reuses the open window: it is restored if minimized and then activated,
            // and no new window is created. The reactivated event goes out only when OutcomeFor
            // reports Reactivated for the requested page type.
            if (singleInstanceKey is not null && _windows.FindByKey(singleInstanceKey) is { } open)
            {
                Activate(open.Window);
                var outcome = SubWindowReactivationNotice.OutcomeFor(pageType);
                if (outcome == SubWindowOpenOutcome.Reactivated)
                {
                    _eventBus.Publish(new SubWindowReactivatedEvent(open.Id));
                }
                return outcome;
            }

            // The fresh Guid identifies the window both in the registry and in the events
            // published for it.
            var id = Guid.NewGuid();
            var window = _services.GetRequiredService<SubWindowHost>();
            window.Initialize(pageType, layoutType, parameters, id);
            if (title is not null) window.Title = title;

            // Sizing combines the explicit sizes, the client sizes, the ratio (0.8 when none is
            // given), the main window's actual size, the chrome and the current scale. A null
            // result leaves the host's own size as it is.
            var scale = _appSettings.CurrentScale;
            var (chromeWidth, chromeHeight) = ChromeSize();
            var main = Application.Current?.MainWindow;
            var (resolvedWidth, resolvedHeight) = SubWindowSizeResolver.Resolve(
                width, height, clientWidth, clientHeight, sizeRatio ?? DefaultSizeRatio,
                main?.ActualWidth, main?.ActualHeight, chromeWidth, chromeHeight, scale);
            if (resolvedWidth is { } w) window.Width = w;
            if (resolvedHeight is { } h) window.Height = h;
            (window.MinWidth, window.MinHeight) = SubWindowMinSizeResolver.Resolve(
                pageType.GetCustomAttribute<SubWindowMinSizeAttribute>(inherit: true), scale, chromeWidth, chromeHeight);
            // Lifted nullable multiplication passes null through, so only the client dimensions
            // that were given carry a scaled value.
            if (clientWidth.HasValue || clientHeight.HasValue)
            {
                window.SetClientSizeRequest(clientWidth * SubWindowSizeResolver.NormalizeScale(scale), clientHeight * SubWindowSizeResolver.NormalizeScale(scale));
            }

            // The self check keeps a window from becoming its own owner. With no owner, the window
            // is centred on the screen instead.
            var owner = SubWindowOwnerResolver.Resolve<Window>(
                ownerless, ownerWindowId, _windows.Find, _windows.FrontToBack, candidate => candidate.IsActive, main);
            if (owner is not null && owner != window)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // The entry is added and the handlers are hooked before Show. Activation raised while
            // the window is showing therefore already finds the entry and moves it to the front.
            _windows.Add(id, window, pageType, singleInstanceKey);
            window.Activated += (_, _) => _windows.MarkActivated(id);
            window.Closing += (_, e) => OnClosing(id, window, e);
            window.Closed += (_, _) => OnClosed(id);
            window.Show();
            return SubWindowOpenOutcome.Opened;
        });

    public void CloseCurrentWindow()
        => OnUiThread(() => _windows.FrontToBack.FirstOrDefault(w => w.IsActive)?.Close());

    /// <summary>
    /// Unknown IDs are ignored. The close still passes through OnClosing, so the handler may be
    /// asked.
    /// </summary>
    public void CloseWindow(Guid windowId)
        => OnUiThread(() => _windows.Find(windowId)?.Close());

    /// <summary>Closes every match at once without asking the close handlers, as a forced switch needs.</summary>
    public void CloseWindowsWhere(Func<Type?, bool> pageTypeMatches)
        => OnUiThread(() =>
        {
            // Where returns a list copy, so entries removed while windows close do not disturb
            // this loop.
            foreach (var id in _windows.Where(pageTypeMatches))
            {
                ForceClose(id);
            }
        });

    public void UpdateWindowTitle(Guid windowId, string title)
        => OnUiThread(() =>
        {
            if (_windows.Find(windowId) is { } window) window.Title = title;
        });

    public void UpdateSingleInstanceKey(Guid windowId, string? newKey)
        => OnUiThread(() => _windows.SetKey(windowId, newKey));

    public void RefreshWindowParameters(string singleInstanceKey, Dictionary<string, object?>? parameters)
        => OnUiThread(() =>
        {
            if (_windows.FindByKey(singleInstanceKey) is { } open)
            {
                // Null parameters are sent as an empty dictionary, and subscribers identify the
                // window by its ID.
                _eventBus.Publish(new SubWindowPageParametersRefreshedEvent(open.Id, (parameters ?? [])!));
            }
        });

    public void CloseWindowByKey(string singleInstanceKey)
        => OnUiThread(() =>
        {
            // Closing by key skips the close handler, just like the bulk close.
            if (_windows.FindByKey(singleInstanceKey) is { } open) ForceClose(open.Id);
        });

    /// <summary>終了処理中は、ウィンドウを閉じるときにクローズハンドラへ確認しない。</summary>
    public void BeginShutdown() => OnUiThread(() => _windows.IsShuttingDown = true);

    public void RegisterCloseHandler(Guid windowId, ISubWindowCloseHandler handler)
        => OnUiThread(() => _windows.SetHandler(windowId, handler));

    public void UnregisterCloseHandler(Guid windowId)
        => OnUiThread(() => _windows.SetHandler(windowId, null));

    public void RegisterChildWindow(Guid parentId, Guid childId)
        => OnUiThread(() => _windows.AddChild(parentId, childId));

    /// <summary>
    /// Closing is cancelled while the handler is asked; once it agrees, the window is closed again and
    /// this time goes through.
    /// </summary>
    private async void OnClosing(Guid id, SubWindowHost window, CancelEventArgs e)
    {
        // If there is no handler to ask (none registered, already confirmed, or shutting down),
        // the close proceeds unchanged.
        if (_windows.HandlerToAsk(id) is not { } handler) return;
        // Cancel must be set before the first await, because the async void method returns to WPF
        // at that point and WPF reads Cancel then.
        e.Cancel = true;
        // A second close request during an open question stays cancelled and is not asked again.
        if (!_windows.TryStartConfirm(id)) return;
        var canClose = false;
        try
        {
            // If the handler throws, canClose stays false and the window stays open.
            canClose = await handler.CanCloseAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "サブウィンドウのクローズ確認で例外。開いたままにします。");
        }
        finally
        {
            // EndConfirm runs even after an exception, so Confirming is reset and a later close
            // can ask again.
            _windows.EndConfirm(id, canClose);
        }
        // This second Close re-enters OnClosing, where HandlerToAsk now returns null because
        // CloseConfirmed is set, so the close goes through.
        if (canClose) window.Close();
    }

    private void OnClosed(Guid id)
    {
        // A window that was never registered gives no handler and no children.
        var (handler, children) = _windows.Remove(id);
        try
        {
            // Errors from the handler's after-close work are logged and do not stop the children
            // from closing.
            handler?.OnClosed();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "サブウィンドウのクローズ後処理で例外");
        }
        // Child windows belong to the closed one and go with it.
        foreach (var child in children)
        {
            // Children close without their handlers being asked. A child that has already closed
            // is gone from the registry and is skipped.
            ForceClose(child);
        }
    }

    /// <summary>Closes without asking the close handler.</summary>
    private void ForceClose(Guid id)
    {
        // Marking the window as confirmed first makes HandlerToAsk return null in the Closing
        // event that Close raises.
        _windows.ConfirmClose(id);
        _windows.Find(id)?.Close();
    }

    private static void Activate(Window window)
    {
        if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
        window.Activate();
    }

    /// <summary>外枠とクライアント領域の差（左右の枠、キャプションと上下の枠）。</summary>
    private static (double Width, double Height) ChromeSize()
        => (SystemParameters.ResizeFrameVerticalBorderWidth * 2,
            SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight * 2);

    private static T OnUiThread<T>(Func<T> action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Runs inline when there is no application dispatcher or the caller is already on the UI
        // thread. Otherwise Dispatcher.Invoke blocks until the action has run there and returns
        // its result.
        return dispatcher is null || dispatcher.CheckAccess() ? action() : dispatcher.Invoke(action);
    }

    /// <summary>
    /// The void form wraps the action in a function that returns a dummy 0, so both overloads share
    /// one path.
    /// </summary>
    private static void OnUiThread(Action action) => OnUiThread(() => { action(); return 0; });
}
