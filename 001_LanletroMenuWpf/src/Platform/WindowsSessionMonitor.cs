/*
 * Watches Windows lock, unlock, logon, logoff, remote connect and disconnect, and power suspend
 * and resume, and records when the session went away. On return it asks the startup service to run
 * its resume check if the absence lasted at least a configured threshold. Start picks the event
 * set once from the legacy service's ASP flag, and Dispose removes the same set. The shared
 * _suspendedAtUtc timestamp is set by MarkSuspended and read and cleared by TriggerResumeCheck,
 * and the check itself is posted to the WPF dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Platform;

/// <summary>
/// Windows のセッションロック解除・PC復帰を監視し、中断が閾値以上であれば
/// 起動サービスの復帰チェックを実行する。
/// </summary>
public sealed class WindowsSessionMonitor : IDisposable
{
    private readonly IStartupService _startup;
    private readonly ILegacySystemService _legacy;
    private readonly ILogger<WindowsSessionMonitor> _logger;
    private readonly TimeSpan _threshold;

    private DateTime? _suspendedAtUtc;
    private bool _isAsp;
    private bool _started;
    private bool _disposed;

    public WindowsSessionMonitor(
        IStartupService startup,
        ILegacySystemService legacy,
        Microsoft.Extensions.Configuration.IConfiguration configuration,
        ILogger<WindowsSessionMonitor> logger)
    {
        _startup = startup;
        _legacy = legacy;
        _logger = logger;
        // A missing setting defaults to 5 minutes and negative values are clamped to 0; with a
        // threshold of 0 no resume is ever skipped for being too short.
        var minutes = configuration.GetValue<int?>("Startup:ResumeCheckThresholdMinutes") ?? 5;
        _threshold = TimeSpan.FromMinutes(Math.Max(0, minutes));
    }

    /// <summary>監視を開始する。2回目以降の呼び出しは無視する。</summary>
    public void Start()
    {
        if (_started) return;
        _started = true;

        // ASP の場合はセッション切替のみを監視し、PowerModeChanged は購読しない。
        _isAsp = _legacy.IsAsp;

        SystemEvents.SessionSwitch += OnSessionSwitch;
        if (!_isAsp)
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        _logger.LogInformation("WindowsSessionMonitor 開始: IsAsp={IsAsp}, Threshold={ThresholdMinutes}分", _isAsp, _threshold.TotalMinutes);
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        switch (e.Mode)
        {
            case PowerModes.Resume:
                TriggerResumeCheck("PowerMode.Resume");
                break;
            case PowerModes.Suspend:
                MarkSuspended("PowerMode.Suspend");
                break;
        }
    }

    private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        // For ASP, remote disconnect and connect count as suspend and resume alongside lock and
        // unlock, and logon and logoff are ignored. Any reason not listed falls through both
        // switches with no effect.
        if (_isAsp)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLock:
                    MarkSuspended(e.Reason.ToString());
                    break;
                case SessionSwitchReason.RemoteConnect:
                case SessionSwitchReason.SessionUnlock:
                    TriggerResumeCheck(e.Reason.ToString());
                    break;
            }
            return;
        }

        switch (e.Reason)
        {
            case SessionSwitchReason.SessionLock:
            case SessionSwitchReason.SessionLogoff:
                MarkSuspended(e.Reason.ToString());
                break;
            case SessionSwitchReason.SessionUnlock:
            case SessionSwitchReason.SessionLogon:
                TriggerResumeCheck(e.Reason.ToString());
                break;
        }
    }

    private void MarkSuspended(string reason)
    {
        _suspendedAtUtc = DateTime.UtcNow;
        _logger.LogInformation("中断検知: {Reason}", reason);
    }

    private void TriggerResumeCheck(string reason)
    {
        // A resume with no recorded suspend gets TimeSpan.MaxValue and always passes the
        // threshold. Example with a 5-minute threshold: lock at 10:00 and unlock at 10:03 gives 3
        // minutes and is skipped; unlock at 10:06 goes on to the phase check.
        var elapsed = _suspendedAtUtc.HasValue ? DateTime.UtcNow - _suspendedAtUtc.Value : TimeSpan.MaxValue;
        // Cleared before any early return, so a later resume with no new suspend counts as
        // unmeasured and does not reuse the old timestamp.
        _suspendedAtUtc = null;

        if (elapsed < _threshold)
        {
            _logger.LogInformation("復帰チェックをスキップ: {Reason}, 中断={ElapsedSeconds}秒 < 閾値={ThresholdSeconds}秒",
                reason, elapsed.TotalSeconds, _threshold.TotalSeconds);
            return;
        }

        // 起動フェーズが復帰チェックを許可しない場合は実行しない
        if (!StartupPhaseRules.AllowsResumeCheck(_startup.CurrentPhase))
        {
            _logger.LogInformation("復帰チェックをスキップ: 起動未完了 phase={Phase}", _startup.CurrentPhase);
            return;
        }

        _logger.LogInformation("復帰チェックを実行: {Reason}, 中断={ElapsedMinutes:F1}分",
            reason, elapsed.TotalMinutes);

        // UI スレッドで復帰チェックを実行する
        var app = Application.Current;
        // Without a current Application there is no dispatcher to post to, and the check is
        // dropped without logging.
        if (app is null) return;
        // The async lambda runs as a fire-and-forget Action, so the try/catch inside it is the
        // only place exceptions from RunResumeCheckAsync are observed.
        app.Dispatcher.BeginInvoke(new Action(async () =>
        {
            try
            {
                await _startup.RunResumeCheckAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "復帰チェック実行中にエラー");
            }
        }));
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // SystemEvents is static and keeps its subscribers alive, so the handlers added by Start
        // are removed here. _isAsp still holds the value Start used, so the same events are
        // unsubscribed.
        if (_started)
        {
            SystemEvents.SessionSwitch -= OnSessionSwitch;
            if (!_isAsp)
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            }
        }
    }
}
