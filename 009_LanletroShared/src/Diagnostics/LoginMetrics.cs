/*
 * Logs every login attempt as a structured line and tracks one session per instance. The first
 * successful login fixes the start time, and each later success only replaces the customer ID.
 * RecordSessionEnd logs the duration and whether MarkForcedShutdown was called. All session fields
 * are read and written under _gate. The end line is written at most once, and only after a
 * successful login.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// ログイン実績とセッション終了を構造化ログとして記録する詳細実装。
/// </summary>
public sealed class LoginMetrics : ILoginMetrics
{
  private const string UnknownCustomerId = "-";

  private readonly ILogger<LoginMetrics> _logger;
  private readonly object _gate = new object();
  private DateTime? _sessionStartUtc;
  private string _sessionCustomerId = UnknownCustomerId;
  private bool _forced;
  private bool _sessionEnded;
  public LoginMetrics(ILogger<LoginMetrics> logger)
  {
    _logger = logger;
  }

  /// <inheritdoc />
  public void RecordLoginResult(
      LoginOutcome outcome,
      CustomerId customerId,
      bool isResume,
      bool wasSilent,
      TwoFactorDisposition twoFactor,
      long durationMs)
  {
    // A null, blank or whitespace customer ID is logged as "-", so the CustomerId field always has
    // a value.
    var customer = Normalize(customerId);
    _logger.LogInformation(
      "ログイン完了 LoginResult Outcome={Outcome} CustomerId={CustomerId} Kind=\"{Kind}\" Auth=\"{Auth}\" TwoFactor={TwoFactor} DurationMs={DurationMs}",
        outcome, customer, isResume ? "Resume" : "Initial", wasSilent ? "Silent" : "Interactive", twoFactor, durationMs);

    if (outcome != LoginOutcome.Success)
    {
      return;
    }

    lock (_gate)
    {
      // Later successful logins keep the original start, so the session length counts from the
      // first success.
      var start = _sessionStartUtc ?? DateTime.UtcNow;
      if (_sessionStartUtc is null)
      {
        _sessionStartUtc = start;
      }

      _sessionCustomerId = customer;
    }
  }

  /// <inheritdoc />
  public void MarkForcedShutdown(string reason)
  {
    lock (_gate)
    {
      _forced = true;
    }
  }

  /// <inheritdoc />
  public void RecordSessionEnd()
  {
    DateTime start;
    string customer;
    bool forced;

    lock (_gate)
    {
      // Without a prior successful login there is no session to end, and _sessionEnded stops a
      // second call from logging it twice.
      if (_sessionStartUtc is null || _sessionEnded)
      {
        return;
      }

      _sessionEnded = true;
      start = _sessionStartUtc.Value;
      customer = _sessionCustomerId;
      forced = _forced;
    }

    // Clamped so a backward clock change gives 0. For example, a start of 10:00:00 and a current
    // time of 10:05:30.9 gives 330 seconds after truncation.
    var sessionSec = (long)Math.Max(0, (DateTime.UtcNow - start).TotalSeconds);
    _logger.LogInformation(
      "セッション終了 SessionEnd CustomerId={CustomerId} SessionSec={SessionSec} EndKind=\"{EndKind}\"",
      customer, sessionSec, forced ? "Forced" : "Normal");
  }

  private static string Normalize(CustomerId customerId)
  {
    return !string.IsNullOrWhiteSpace((string)customerId) ? customerId.Value.Trim() : UnknownCustomerId;
  }
}
