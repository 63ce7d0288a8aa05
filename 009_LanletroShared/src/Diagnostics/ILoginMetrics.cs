/*
 * Declares the metrics calls for a login attempt, for a forced shutdown with its reason, and for a
 * normal session end.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// ログイン実績とセッション終了の計測。
/// </summary>
public interface ILoginMetrics
{
  void RecordLoginResult(LoginOutcome outcome, CustomerId customerId, bool isResume, bool wasSilent, TwoFactorDisposition twoFactor, long durationMs);

  /// <summary>強制終了として記録する（終了種別が Forced になる）。</summary>
  void MarkForcedShutdown(string reason);

  void RecordSessionEnd();
}
