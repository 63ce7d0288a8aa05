/*
 * Logs unhandled exceptions that reach the WPF host from the UI dispatcher, from unobserved tasks
 * and from the AppDomain's process-wide handler. Install wires up all three handlers once.
 * MarkStartupCompleted sets a flag that is passed to HostExceptionPolicy, so the same exception
 * can be treated differently before and after startup. Every handler goes through Record, which
 * logs the exception and returns the policy's decision. Only the dispatcher path acts on
 * NotifyAndShutDown.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lanletro.Menu.Wpf.Platform;
using Lanletro.Shared.Diagnostics;
using Serilog;

namespace Lanletro.Menu.Wpf.Diagnostics;

/// <summary>
/// ホスト（Wpf）側の未捕捉例外を一元記録する。
///
/// Dispatcher／Task／AppDomain の3つの終端で発生した未捕捉例外をログに記録する。
///
/// 方針（<see cref="HostExceptionPolicy"/>）:
///   例外を処理済みとするか、ログをフラッシュするか、通知して終了するかは
///   発生元と起動完了済みかどうかに応じてポリシーが決定する。
/// </summary>
internal sealed class HostExceptionGuard
{
    private const string ScopeName = "Host.Wpf";

    /// <summary>
    /// 起動失敗を通知する Win32 MessageBox の自動クローズ待機[ms]。
    /// </summary>
    private const uint NotifyTimeoutMs = 30000;

    private readonly System.Windows.Application _app;

    private bool _installed;
    /// <summary>
    /// Volatile because the task and process-wide handlers can run on threads other than the one
    /// that sets it.
    /// </summary>
    private volatile bool _startupCompleted;
    private bool _shuttingDown;

    internal HostExceptionGuard(System.Windows.Application app)
    {
        _app = app;
    }

    internal void Install()
    {
        // Prevents a second subscription, which would log every exception twice.
        if (_installed) return;

        _app.DispatcherUnhandledException += OnDispatcherUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        AppDomain.CurrentDomain.UnhandledException += OnProcessWideUnhandledException;

        _installed = true;
    }

    internal void MarkStartupCompleted()
    {
        _startupCompleted = true;
    }

    private void OnDispatcherUnhandledException(
        object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        var decision = Record(UnhandledErrorOrigin.UiThread, "Dispatcher", e.Exception);

        // Handled=true keeps the dispatcher loop running. With false, the exception goes on to the
        // process-wide handler and is logged again there.
        e.Handled = decision.MarkHandled;

        // ポリシーが要求した場合は通知してアプリケーションを終了する。
        if (decision.NotifyAndShutDown) NotifyAndShutDown();
    }

    private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        if (Record(UnhandledErrorOrigin.UnobservedTask, "Task", e.Exception).MarkHandled) e.SetObserved();
    }

    private void OnProcessWideUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        // ExceptionObject need not be an Exception; then ex is null and is still passed to Record.
        var ex = e.ExceptionObject as Exception;

        // ここに到達する＝プロセスは終了へ進む。型とスタックを残すのが目的。
        Record(UnhandledErrorOrigin.ProcessWide, "AppDomain", ex);
    }

    private UnhandledErrorDecision Record(UnhandledErrorOrigin origin, string op, Exception ex)
    {
        // ログが死んでも失敗しない。ここが落ちると終端通知と後始末が効かなくなる
        var decision = new UnhandledErrorDecision(MarkHandled: true, FlushLog: false, NotifyAndShutDown: false);

        try
        {
            decision = HostExceptionPolicy.Decide(origin, startupCompleted: _startupCompleted);

            var kind = UnhandledError.KindOf(ex);
            var traceId = UnhandledError.CurrentTraceId();

            // 既知の終了時副作用は Warning に落とす。
            if (UnhandledError.IsKnownTeardownException(ex))
                Log.Warning(ex, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                    ScopeName, op, kind, traceId);
            else
                Log.Error(ex, "UnhandledError Scope={Scope} Op={Op} Kind={Kind} TraceId={TraceId}",
                    ScopeName, op, kind, traceId);

            // CloseAndFlush closes the shared Serilog logger, so later Log calls are not written.
            if (decision.FlushLog) Log.CloseAndFlush();
        }
        catch
        {
            // 記録経路自体の失敗は無視する
        }

        return decision;
    }

    private void NotifyAndShutDown()
    {
        // Several dispatcher exceptions can arrive before shutdown finishes; this flag shows the
        // box only once.
        if (_shuttingDown) return;
        _shuttingDown = true;

        try
        {
            // Each step has its own try, so Shutdown still runs if the box fails.
            Win32MessageBox.ShowAutoClose(
                "起動処理でエラーが発生したため、Lunoma を終了します。\n" +
                "時間をおいてもう一度起動してください。",
                "起動エラー", NotifyTimeoutMs, Win32MessageBox.Icon.Error);
        }
        catch
        {
        }

        try
        {
            _app.Shutdown();
        }
        catch
        {
        }
    }
}
