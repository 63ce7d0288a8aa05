/*
 * Ends the WPF application on request. ForceShutdownAsync logs the reason, records it with the
 * login metrics and schedules the shutdown, then returns without waiting. The scheduled work runs
 * on a pool thread, waits briefly and hands the shutdown to the application's dispatcher, where
 * sub-window shutdown starts before Application.Shutdown. If there is no current Application, or
 * Shutdown throws, it falls back to Environment.Exit(0). LaunchUpdaterAndExitAsync only logs a
 * warning.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Startup;

public class AppLifecycleService : IAppLifecycleService
{
    private readonly IExternalLauncher _launcher;
    private readonly ILegacySystemService _legacySystem;
    private readonly ISubWindowService _subWindowService;
    private readonly ILoginMetrics _loginMetrics;
    private readonly ILogger<AppLifecycleService> _logger;

    public AppLifecycleService(
        IExternalLauncher launcher,
        ILegacySystemService legacySystem,
        ISubWindowService subWindowService,
        ILoginMetrics loginMetrics,
        ILogger<AppLifecycleService> logger)
    {
        _launcher = launcher;
        _legacySystem = legacySystem;
        _subWindowService = subWindowService;
        _loginMetrics = loginMetrics;
        _logger = logger;
    }

    /// <summary>
    /// Returns an already completed task, so callers never wait for the application to close; the
    /// close happens later on the scheduled task.
    /// </summary>
    public Task ForceShutdownAsync(string reason)
    {
        _logger.LogWarning("アプリケーション強制終了: {Reason}", reason);
        _loginMetrics.MarkForcedShutdown(reason);
        ScheduleShutdown();
        return Task.CompletedTask;
    }

    public async Task LaunchUpdaterAndExitAsync()
    {
        _logger.LogWarning("アップデータ起動は一時封鎖中です(到達不能経路)");
        await Task.CompletedTask;
    }

    private void ScheduleShutdown()
    {
        // Runs off the calling thread; after the 150 ms delay it either exits the process directly
        // or queues the shutdown steps on the UI thread.
        Task.Run(async () =>
        {
            await Task.Delay(150);

            var app = System.Windows.Application.Current;
            if (app is null)
            {
                _logger.LogWarning("Application.Current が null。Environment.Exit にフォールバック");
                Environment.Exit(0);
                return;
            }

            // Application.Shutdown must run on the dispatcher thread, so the steps are queued with
            // BeginInvoke rather than run on the pool thread.
            app.Dispatcher.BeginInvoke(() =>
            {
                // サブウィンドウの終了処理を先に開始する。
                _subWindowService.BeginShutdown();

                try
                {
                    app.Shutdown();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Application.Shutdown() に失敗。Environment.Exit にフォールバック");
                    Environment.Exit(0);
                }
            });
        });
    }
}
