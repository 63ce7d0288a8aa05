/*
 * Supervises a realtime hub connection after the automatic reconnect attempts are exhausted.
 * NotifyClosed starts at most one background loop, which waits per SupervisorDelay, calls the
 * reconnect delegate, and on success runs the catch-up delegate. NotifyReconnectedAsync runs the
 * same catch-up directly. The _gate lock guards _cts and _stopped, so a Stop makes any later
 * NotifyClosed a no-op.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanletro.Shared.Realtime;

public static class HubReconnectSchedule
{
    public const int SupervisorDelayCapSeconds = 60;
    public static TimeSpan[] AutomaticReconnectDelays() => new[] { TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60) };
    /// <summary>
    /// Delays double from 5 s and are capped at 60 s. Attempts 1 to 5 give 5, 10, 20, 40 and 60
    /// seconds (80 capped to 60), and later attempts give 60. Values below 1 are treated as 1, and
    /// the early return for attempts above 5 keeps the shift small.
    /// </summary>
    public static TimeSpan SupervisorDelay(int attempt) { if (attempt < 1) attempt = 1; if (attempt > 5) return TimeSpan.FromSeconds(SupervisorDelayCapSeconds); return TimeSpan.FromSeconds(Math.Min(5 * (1 << (attempt - 1)), SupervisorDelayCapSeconds)); }
}

public sealed class HubReconnectSupervisor : IAsyncDisposable
{
    private CancellationTokenSource? _cts;
    public Task RunningLoop { get; private set; } = Task.CompletedTask;
    private readonly string _hubName;
    private readonly Func<CancellationToken, Task> _reconnectAsync;
    private readonly Func<Task> _onReconnectedAsync;
    private readonly Func<TimeSpan, CancellationToken, Task> _delayAsync;
    private readonly ILogger _logger;
    private bool _stopped;
    private readonly object _gate = new();

    /// <summary>
    /// When no delay delegate is passed, Task.Delay is used.
    /// </summary>
    public HubReconnectSupervisor(string hubName, Func<CancellationToken, Task> reconnectAsync, Func<Task> onReconnectedAsync, ILogger logger, Func<TimeSpan, CancellationToken, Task>? delayAsync = null) { _hubName = hubName; _reconnectAsync = reconnectAsync; _onReconnectedAsync = onReconnectedAsync; _logger = logger; _delayAsync = delayAsync ?? Task.Delay; }

    /// <summary>
    /// Returns early if the supervisor is stopped or a loop is already running, so repeated close
    /// notifications start only one loop.
    /// </summary>
    public void NotifyClosed() { CancellationTokenSource cts; lock (_gate) { if (_stopped) return; if (_cts is not null) return; cts = _cts = new CancellationTokenSource(); } _logger.LogWarning("{Hub} の自動再接続が尽きたため、再接続ループを開始します。", _hubName); RunningLoop = ReconnectLoopAsync(cts.Token); }

    public async Task NotifyReconnectedAsync() { _logger.LogInformation("{Hub} が再接続しました。取りこぼした状態を取得します。", _hubName); await RunCatchUpAsync(); }

    /// <summary>
    /// Cancelling the token ends the loop at its next wait or reconnect call. Once _stopped is set,
    /// NotifyClosed no longer starts a loop.
    /// </summary>
    public void Stop() { CancellationTokenSource? cts; lock (_gate) { _stopped = true; cts = _cts; _cts = null; } cts?.Cancel(); cts?.Dispose(); }

    public ValueTask DisposeAsync() { Stop(); return ValueTask.CompletedTask; }

    private async Task ReconnectLoopAsync(CancellationToken ct)
    {
        var attempt = 0;
        while (!ct.IsCancellationRequested)
        {
            attempt++; var wait = HubReconnectSchedule.SupervisorDelay(attempt);
            // A cancellation during the wait ends the loop without a reconnect attempt.
            try { await _delayAsync(wait, ct); } catch (OperationCanceledException) { break; }
            if (ct.IsCancellationRequested) return;
            // A failure not caused by this loop's own cancellation is logged, and the loop
            // continues with the next, longer wait.
            try { await _reconnectAsync(ct); } catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; } catch (Exception ex) { _logger.LogWarning(ex, "{Hub} への再接続に失敗しました (試行 {Attempt} 回目)。", _hubName, attempt); continue; }
            _logger.LogInformation("{Hub} への再接続に成功しました (試行 {Attempt} 回目)。", _hubName, attempt);
            // Clears _cts so a later NotifyClosed can start a fresh loop. This step is skipped
            // when Stop has already taken and disposed it.
            lock (_gate) { if (!_stopped) { _cts?.Dispose(); _cts = null; } }
            await RunCatchUpAsync(); return;
        }
    }

    /// <summary>
    /// Catch-up errors are only logged, so a failed catch-up never fails the reconnect path or
    /// NotifyReconnectedAsync.
    /// </summary>
    private async Task RunCatchUpAsync() { try { await _onReconnectedAsync(); } catch (Exception ex) { _logger.LogWarning(ex, "{Hub} の再接続後のキャッチアップに失敗しました (無視)。", _hubName); } }
}
