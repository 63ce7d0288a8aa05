/*
 * Manages at most one two-factor verification window at a time and ties its lifetime to
 * TwoFactorCoordinator. Open resolves a SubWindowHost from the service provider, hosts
 * TwoFactorWindowPage with the user id as its initial parameter, sizes it from the current UI
 * scale and shows it over the main window. The window closes by one of two routes. When the
 * coordinator raises DialogCompleted, it closes 400 ms later on the UI thread. If the user closes
 * it while the coordinator is still pending, the coordinator completes with false and
 * WindowClosedBeforeComplete fires. _currentWindow, cleared on both routes, blocks a second Open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lanletro.Menu.Wpf.SubWindows;
using Lanletro.Menu.Wpf.TwoFactor.Components;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.TwoFactor;

/// <summary>
/// 二段階認証サブウィンドウのライフサイクル管理。
/// Open でウィンドウ生成、Close で破棄。Dispose は IDisposable 契約に準拠し冪等。
/// </summary>
public class TwoFactorWindowService : IDisposable
{
    private readonly TwoFactorCoordinator _coordinator;
    private readonly IAppSettingsService _appSettings;
    private readonly IServiceProvider _services;
    private readonly ILogger<TwoFactorWindowService> _logger;
    /// <summary>
    /// Non-null exactly while a window opened here is showing.
    /// </summary>
    private SubWindowHost? _currentWindow;

    /// <summary>
    /// 検証完了前にウィンドウが閉じられた場合に発火。
    /// 発火前に <see cref="TwoFactorCoordinator.Complete"/>(false) を呼び出し、待機中の呼出元を復帰させる。
    /// </summary>
    public event Action? WindowClosedBeforeComplete;

    /// <summary>
    /// ウィンドウサービスを初期化する。
    /// </summary>
    /// <param name="coordinator">2FA ワーク調停</param>
    /// <param name="appSettings">アプリケーション設定サービス</param>
    /// <param name="services">サービスプロバイダー</param>
    /// <param name="logger">ロガー</param>
    public TwoFactorWindowService(
        TwoFactorCoordinator coordinator,
        IAppSettingsService appSettings,
        IServiceProvider services,
        ILogger<TwoFactorWindowService> logger)
    {
        _coordinator = coordinator;
        _appSettings = appSettings;
        _services = services;
        _logger = logger;

        // Stays attached for the service's lifetime; Dispose removes it.
        _coordinator.DialogCompleted += OnDialogCompleted;
    }

    /// <summary>
    /// 二段階認証ウィンドウを新規に開き、指定した UserId を初期パラメータとして渡す。
    /// 既に開いている場合は何もしない（runtime reentrancy 防止）。
    /// </summary>
    /// <param name="userId">検証対象のユーザー識別子</param>
    public void Open(UserId userId)
    {
        _logger.LogInformation("二段階認証ウィンドウのオープンを開始");
        _logger.LogDebug("UserId={UserId}", userId);

        // The userId of a second call is dropped, not forwarded to the open window.
        if (_currentWindow is not null)
        {
            _logger.LogWarning("二段階認証ウィンドウは既に開いています。");
            return;
        }

        // Passed to Initialize as the hosted page's initial parameters under the key "UserId".
        var initParams = new Dictionary<string, object?>
        {
            ["UserId"] = userId,
        };

        // ウィンドウ作成時にスケールを適用してサイズを決める（後から変更しない）
        var window = _services.GetRequiredService<SubWindowHost>();
        window.Initialize(typeof(TwoFactorWindowPage), null, initParams, Guid.NewGuid());
        window.Title = "二段階認証";
        // The size is fixed at open time: scale 1.25 gives 450 × 287.5, and NoResize keeps it
        // there.
        var scale = _appSettings.CurrentScale;
        window.Width = TwoFactorWindowSize.WidthFor(scale);
        window.Height = TwoFactorWindowSize.HeightFor(scale);
        window.ResizeMode = ResizeMode.NoResize;
        // Owner is null when there is no current application or main window.
        window.Owner = System.Windows.Application.Current?.MainWindow;
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // SubWindowHost 標準の × が押されたとき、保留中の呼出元を至急復帰させ競合しないようにする
        window.Closed += OnWindowClosed;

        // Assigned before Show, so an Open re-entered while the window is showing already finds it
        // set.
        _currentWindow = window;
        window.Show();

        _logger.LogInformation("二段階認証ウィンドウを開きました。");
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // 本ハンドラは SubWindowHost の × 押下・Alt+F4 等の閉じ経路を検出するためのもの
        var wasPending = _coordinator.IsPending;
        _currentWindow = null;

        if (wasPending)
        {
            _logger.LogWarning("二段階認証ウィンドウが検証完了前に破棄されました。");
            // Completing with false first releases callers awaiting the coordinator before
            // subscribers react to the event.
            _coordinator.Complete(false);
            WindowClosedBeforeComplete?.Invoke();
        }
    }

    /// <summary>
    /// ダイアログ完了通知を受け、0.4 秒の表示猶予の後にウィンドウを閉じる。
    /// </summary>
    private void OnDialogCompleted(bool success)
    {
        // Runs on the thread pool so the code raising DialogCompleted is not blocked; the 400 ms
        // delay applies whether success is true or false.
        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            await System.Threading.Tasks.Task.Delay(400);
            try
            {
                var app = System.Windows.Application.Current;
                // During shutdown there may be no application, and the close is then skipped.
                if (app is null)
                {
                    return;
                }
                // Close touches the WPF window, so it must run on the dispatcher thread.
                await app.Dispatcher.InvokeAsync(Close);
            }
            catch (Exception ex)
            {
                // The task is discarded and nothing awaits it, so errors are only logged.
                _logger.LogWarning(ex, "遅延クローズで例外");
            }
        });
    }

    /// <summary>
    /// 現在開いている二段階認証ウィンドウを閉じる。
    /// </summary>
    public void Close()
    {
        _logger.LogInformation("二段階認証ウィンドウのクローズを開始");

        if (_currentWindow is null)
        {
            return;
        }

        try
        {
            // Detaching first means a programmatic close neither completes the coordinator with
            // false nor raises WindowClosedBeforeComplete.
            _currentWindow.Closed -= OnWindowClosed;
            _currentWindow.Close();
            _logger.LogInformation("二段階認証ウィンドウを閉じました。");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "二段階認証ウィンドウのクローズに失敗");
        }
        finally
        {
            // Cleared even if closing threw, so a later Open is not blocked.
            _currentWindow = null;
        }
    }

    /// <summary>
    /// リソースを解放する。冪等（2 回以上呼び出しても例外は投げない）。
    /// </summary>
    public void Dispose()
    {
        // Removing a handler that is no longer attached does nothing, so repeated calls are
        // harmless.
        _coordinator.DialogCompleted -= OnDialogCompleted;
    }
}

/// <summary>
/// 二段階認証ウィンドウのサイズ算出。<see cref="TwoFactorWindowService.Open"/> で作成直後に本クラスを用いて Width/Height を適用する。
/// 表示中のスケール変更には追従しない。
/// </summary>
internal static class TwoFactorWindowSize
{
    /// <summary>
    /// 基準幅（スケール 1.0 時）。
    /// </summary>
    public const double BaseWidth = 360;

    /// <summary>
    /// 基準高（スケール 1.0 時）。
    /// </summary>
    public const double BaseHeight = 230;

    /// <summary>
    /// 指定スケールに対する幅。
    /// </summary>
    public static double WidthFor(double scale) => BaseWidth * NormalizeScale(scale);

    /// <summary>
    /// 指定スケールに対する高さ。
    /// </summary>
    public static double HeightFor(double scale) => BaseHeight * NormalizeScale(scale);

    /// <summary>
    /// Zero, negative and NaN scales become 1.0, so a scale of 0 yields a 360 × 230 window.
    /// </summary>
    private static double NormalizeScale(double scale)
    {
        if (scale is <= 0 or double.NaN)
        {
            return 1.0;
        }
        return scale;
    }
}
