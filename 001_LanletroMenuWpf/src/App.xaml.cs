/*
 * Starts the WPF application and shuts it down. On startup it installs the exception guard and
 * activity listener first, then leaves early if the single-instance check fails. Otherwise it
 * builds and starts the generic host, initializes the navigation bridge, resolves and shows the
 * main window from the host's services, and starts session monitoring. On exit it records the
 * session end, stops and disposes the host synchronously, flushes Serilog and forces the process
 * to end. A background watchdog kills the process if exit takes longer than five seconds.
 */
using System.Threading;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Versioning;
using Lanletro.Menu.Wpf.Hosting;
using Lanletro.Menu.Wpf.Diagnostics;
using Lanletro.Menu.Wpf.Navigation;
using Lanletro.Menu.Wpf.Platform;
using Lanletro.Menu.Wpf.Versioning;
using Serilog;

namespace Lanletro.Menu.Wpf;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Assigned only after the single-instance check passes, so it stays null when startup returns
    /// early; OnExit checks for null for that reason.
    /// </summary>
    public static IHost? AppHost { get; private set; }

    private HostExceptionGuard? _exceptionGuard;

    // ActivitySource の購読。プロセス全体（App ライフサイクル）で生かす。
    private static System.Diagnostics.ActivityListener? _activityListener;

    /// <summary>
    /// The method is async void, so WPF does not wait for it. The await yields back to WPF, and the
    /// code after it runs as a continuation on the UI thread's dispatcher.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        // Host 構築より前で例外ガードを入れる。
        _exceptionGuard = new HostExceptionGuard(this);
        _exceptionGuard.Install();

        // Host 構築より前に立ち上げ、起動初期の span も捉える。
        _activityListener = ActivityTracing.Install();

        base.OnStartup(e);

        // 2重起動防止: Named Mutex で排他する。
        if (!SingleInstanceGuard.TryEnter())
        {
            Win32MessageBox.ShowAutoClose(
                "Lunomaまたはアップデーターが起動中のため、起動できません。\n※メッセージは8秒後に自動で閉じます",
                "2重起動不可",
                timeoutMs: 8000,
                icon: Win32MessageBox.Icon.Error);
            // Shutdown leads to OnExit while AppHost is still null, so only the watchdog, the log
            // flush and the process exit run there.
            Shutdown();
            return;
        }

        // Set only on the path that creates a main window, so closing that window ends the
        // application.
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        AppHost = AppHostBuilder.Build();
        await AppHost.StartAsync();

        // 起動ログ。
        Serilog.Log.Information("Lunoma start: {Version}", AppVersion.InformationalVersion);

        // ナビゲーションキー用の JS ブリッジを初期化する。
        NavKeyJsBridge.Initialize(
            AppHost.Services.GetRequiredService<INavigationDriver>(),
            AppHost.Services.GetRequiredService<ILogger<App>>());

        var mainWindow = AppHost.Services.GetRequiredService<MainWindow>();
        MainWindow = mainWindow;
        mainWindow.Show();

        // Called only after the host has started and the main window is shown.
        _exceptionGuard?.MarkStartupCompleted();

        // Windows のセッション切替通知の購読を開始する。
        AppHost.Services.GetRequiredService<WindowsSessionMonitor>().Start();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Captured first because Environment.Exit at the end reuses it as the process exit code.
        var exitCode = e.ApplicationExitCode;

        // スレッドが残ると OnExit が復帰してもプロセスが残存するため、
        // OnExit のどの分岐でも必ずプロセスを終了させるよう最初に watchdog を仕掛ける。
        // 閾値到達時点で残存なら強制終了する。
        new Thread(() =>
        {
            // Gives the rest of OnExit five seconds; the thread is a background thread, so it does
            // not keep the process alive by itself.
            System.Threading.Thread.Sleep(5000);
            try
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch
            {
                // ignore: kill 失敗時は通常経路の exit を待つ
            }
        })
        { IsBackground = true, Name = "OnExitWatchdog" }.Start();

        // ホスト停止より前にセッション終了を記録する。
        try
        {
            // Runs before the host is stopped so the service can still be resolved; GetService
            // returns null for an unregistered type, and the call is then skipped.
            AppHost?.Services.GetService<ILoginMetrics>()?.RecordSessionEnd();
        }
        catch (Exception sessionEx)
        {
            Serilog.Log.Warning(sessionEx, "SessionEnd 計測ログの出力に失敗 (終了処理は継続)");
        }

        // ここでは同期ブロック(.GetAwaiter().GetResult())で終了処理を行う。
        if (AppHost is not null)
        {
            try
            {
                // Blocks the UI thread because OnExit cannot be awaited, and the host must finish
                // stopping before the process exit below.
                AppHost.StopAsync().GetAwaiter().GetResult();
                if (AppHost is System.IAsyncDisposable ad)
                {
                    // Async disposal is preferred when the host supports it, again waited
                    // synchronously.
                    ad.DisposeAsync().AsTask().GetAwaiter().GetResult();
                }
                else
                {
                    AppHost.Dispose();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AppHost 終了処理で例外");
            }

            AppHost = null;
        }

        // Flushes buffered log events before Environment.Exit ends the process.
        Serilog.Log.CloseAndFlush();

        base.OnExit(e);

        // Ends the process with the captured code even if foreground threads are still running.
        Environment.Exit(exitCode);
    }
}
