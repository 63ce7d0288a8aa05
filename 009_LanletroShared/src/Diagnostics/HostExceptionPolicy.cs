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

/// <summary>どう扱うか。</summary>
/// <param name="Mark">未処理として記録するか。</param>
/// <param name="Handled">飲み込むか。</param>
/// <param name="Escalate">UI スレッドへ再送するか。</param>
public readonly record struct UnhandledErrorDecision(
  bool Mark, bool Handled, bool Escalate);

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
        // Before startup completes, a UI-thread error is swallowed here and re-sent to the UI
        // thread; after startup it is only marked and left unhandled.
        return startupCompleted
            ? new UnhandledErrorDecision(Mark: true, Handled: false, Escalate: false)
            : new UnhandledErrorDecision(Mark: true, Handled: true, Escalate: true);
      case UnhandledErrorOrigin.UnobservedTask:
        return new UnhandledErrorDecision(Mark: true, Handled: false, Escalate: false);
      case UnhandledErrorOrigin.ProcessWide:
        // Process-wide errors are not marked here, only escalated, since the process may already
        // be ending.
        return new UnhandledErrorDecision(Mark: false, Handled: false, Escalate: true);
      default:
        throw new ArgumentOutOfRangeException(nameof(origin), origin, "未知の経路");
    }
  }
}
