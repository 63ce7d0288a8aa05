namespace Lanletro.Shared.Diagnostics;

/// <summary>この経路はどこで取り出したか。</summary>
public enum UnhandledErrorOrigin
{
  /// <summary>AppDomain.UnhandledException。</summary>
  ProcessWide,
  /// <summary>TaskScheduler.UnobservedTaskException。</summary>
  UnobservedTask,
  /// <summary>
  /// メインウィンドウのスレッド（UI スレッド）で発生した未処理の例外。
  /// </summary>
  UiThread,
}

/// <summary>未処理例外を「どう記録し、どう扱うか」の素朴な判定。</summary>
public static class HostExceptionPolicy
{
  /// <summary>
  /// Pure mapping with no side effects; an unknown origin throws instead of picking a default.
  /// </summary>
  public static UnhandledErrorDecision Decide(
      UnhandledErrorOrigin origin, bool startupCompleted)
  {
    switch (origin)
    {
      case UnhandledErrorOrigin.UiThread:
        // Before startup completes, a UI-thread error is swallowed here, the log is flushed and the
        // user is told before the app shuts down; after startup it is only logged and left unhandled.
        return startupCompleted
            ? new UnhandledErrorDecision(MarkHandled: false, NotifyAndShutDown: false, FlushLog: false)
            : new UnhandledErrorDecision(MarkHandled: true, NotifyAndShutDown: true, FlushLog: true);
      case UnhandledErrorOrigin.UnobservedTask:
        return new UnhandledErrorDecision(MarkHandled: false, NotifyAndShutDown: false, FlushLog: false);
      case UnhandledErrorOrigin.ProcessWide:
        // Process-wide errors are not marked handled here, only flushed to the log, since the
        // process may already be ending.
        return new UnhandledErrorDecision(MarkHandled: false, NotifyAndShutDown: false, FlushLog: true);
      default:
        throw new ArgumentOutOfRangeException(nameof(origin), origin, "未知の経路");
    }
  }
}
