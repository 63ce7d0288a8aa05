/*
 * Tracks copy jobs reported by the hub client. StartMonitoringAsync attaches four handlers:
 * started and completed notifications add and remove job ids in _activeJobs, and every handler
 * forwards its notification through the coordinator's own events. InProgressChanged fires only
 * when that set switches between empty and non-empty. It is raised after _activeGate is released
 * and before Started or Completed is forwarded. ApplyActiveJobs replaces the whole set from a
 * snapshot and StopMonitoringAsync empties it, while _ownJobs is a separate map of locally
 * registered jobs that callers add to and take from.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;

/// <summary>
/// 事業所複写通知の購読集約とローカル状態管理の実装。
/// GallenoCopyHubClient の OnStarted/OnProgress/OnCompleted 等を 1 箇所だけ購読し、
/// 全ユーザーの実行中 jobId 集合 (_activeJobs) と自端末の予約済み jobId (_ownJobs) を
/// メモリ上で管理する。実行中集合の空⇔非空の遷移で InProgressChanged を発火する。
/// </summary>
public sealed class GallenoCopyNotificationCoordinator : IGallenoCopyNotificationCoordinator
{
    private readonly IGallenoCopyHubClient _hub;
    private readonly ILogger<GallenoCopyNotificationCoordinator> _logger;
    private bool _monitoringStarted;
    // _monitoringStarted の check-and-set とイベント購読の付け外しを _lock で保護する。
    private readonly object _lock = new();
    /// <summary>
    /// Keyed by job id. Registering the same id again overwrites its info, and TryTakeOwnJob
    /// removes the entry, so a second take of that id returns false.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, OwnGallenoCopyJobInfo> _ownJobs = new();

    // 全ユーザーの実行中 jobId 集合。「集合が空でない間=実行中」を表すインメモリ集合で、
    // バッジ表示の一次信号 (IsCopyInProgress)。取りこぼしは ApplyActiveJobs で補正される。
    private readonly ConcurrentDictionary<Guid, byte> _activeJobs = new();

    // 空⇔非空の遷移検知を直列化するゲート (通知ハンドラと初期同期が競合したとき)。
    // ロック区間は短く保ち、イベント発火は解放後に行う。
    private readonly object _activeGate = new();

    public GallenoCopyNotificationCoordinator(IGallenoCopyHubClient hub, ILogger<GallenoCopyNotificationCoordinator> logger)
    {
        _hub = hub;
        _logger = logger;
    }

    #region IGallenoCopyNotificationCoordinator 実装

    /// <inheritdoc />
    public void RegisterOwnJob(Guid jobId, string sourceInfo, string targetCode, string targetName)
        => _ownJobs[jobId] = new OwnGallenoCopyJobInfo(sourceInfo, targetCode, targetName);

    /// <inheritdoc />
    public bool TryTakeOwnJob(Guid jobId, out OwnGallenoCopyJobInfo info)
        => _ownJobs.TryRemove(jobId, out info!);

    /// <inheritdoc />
    public bool IsOwnJob(Guid jobId) => _ownJobs.ContainsKey(jobId);

    /// <inheritdoc />
    public event Action<GallenoCopyStartedEvent>? Started;

    /// <inheritdoc />
    public event Action<GallenoCopyProgressEvent>? Progress;

    /// <inheritdoc />
    public event Action<GallenoCopyCompletedEvent>? Completed;

    /// <inheritdoc />
    public event Action<bool>? InProgressChanged;

    /// <inheritdoc />
    public event Action? Reconnected;

    /// <inheritdoc />
    public bool IsCopyInProgress => !_activeJobs.IsEmpty;

    /// <inheritdoc />
    public void ApplyActiveJobs(IEnumerable<Guid> activeJobIds)
    {
        // A null sequence counts as empty. The input is materialized before the gate is taken, so
        // the caller's enumeration runs outside the lock, and duplicate ids collapse into one key.
        var incoming = activeJobIds?.ToArray() ?? [];
        bool changed;
        lock (_activeGate)
        {
            bool wasEmpty = _activeJobs.IsEmpty;
            _activeJobs.Clear();
            foreach (var id in incoming)
            {
                _activeJobs[id] = 0;
            }
            // Only the empty/non-empty state is compared. Replacing {A} with {B} raises nothing,
            // while replacing {A} with an empty list raises InProgressChanged(false).
            changed = wasEmpty != _activeJobs.IsEmpty;
        }
        if (changed) RaiseInProgressChanged();
    }

    #endregion

    /// <summary>通知監視を起動する。冪等。</summary>
    public async Task StartMonitoringAsync()
    {
        lock (_lock)
        {
            // A repeated start returns here, so each handler is attached at most once.
            if (_monitoringStarted) return;
            _monitoringStarted = true;

            _hub.OnStarted += OnHubStarted;
            _hub.OnProgress += OnHubProgress;
            _hub.OnCompleted += OnHubCompleted;
            _hub.OnReconnected += OnHubReconnected;
        }

        // 接続失敗は致命的に扱わず、警告に留める。
        try
        {
            // Handlers are attached before connecting. A failed connect is only logged, and
            // _monitoringStarted stays true.
            await _hub.ConnectAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "事業所複写通知用 Hub 接続に失敗しました。");
        }
    }

    /// <summary>通知監視を停止する。</summary>
    public async Task StopMonitoringAsync()
    {
        lock (_lock)
        {
            if (!_monitoringStarted) return;
            _monitoringStarted = false;

            _hub.OnStarted -= OnHubStarted;
            _hub.OnProgress -= OnHubProgress;
            _hub.OnCompleted -= OnHubCompleted;
            _hub.OnReconnected -= OnHubReconnected;
        }

        // 実行中集合を空に戻し、古い状態が次の監視に持ち越されるのを防ぐ。
        ApplyActiveJobs([]);
        try
        {
            await _hub.DisconnectAsync();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "事業所複写通知監視停止時の Hub 切断に失敗(無視)。");
        }
    }

    private void OnHubStarted(GallenoCopyStartedEvent e)
    {
        bool changed;
        lock (_activeGate)
        {
            bool wasEmpty = _activeJobs.IsEmpty;
            // The same job id started twice just overwrites its key and raises no transition.
            _activeJobs[e.JobId] = 0;
            changed = wasEmpty != _activeJobs.IsEmpty;
        }
        if (changed) RaiseInProgressChanged();
        Started?.Invoke(e);
    }

    private void OnHubProgress(GallenoCopyProgressEvent e) => Progress?.Invoke(e);

    private void OnHubCompleted(GallenoCopyCompletedEvent e)
    {
        bool changed;
        lock (_activeGate)
        {
            bool wasEmpty = _activeJobs.IsEmpty;
            // A completion for an id not in the set removes nothing, so no transition is raised.
            _activeJobs.TryRemove(e.JobId, out _);
            changed = wasEmpty != _activeJobs.IsEmpty;
        }
        if (changed) RaiseInProgressChanged();
        Completed?.Invoke(e);
    }

    private void OnHubReconnected() => Reconnected?.Invoke();

    /// <summary>
    /// 進行中有無の変化を通知する。通知は best-effort のため、購読側の例外はローカル状態・他購読へ
    /// 波及させず警告のみとする。
    /// </summary>
    private void RaiseInProgressChanged()
    {
        // Reads the state at the moment of raising rather than taking a value from the caller.
        bool inProgress = IsCopyInProgress;
        try { InProgressChanged?.Invoke(inProgress); }
        // OperationCanceledException を含む Exception 全体を対象にするのは意図的。購読側で起きた
        // 例外がコーディネータ側へ到達しないよう best-effort で吸収する。
        catch (Exception ex) { _logger.LogWarning(ex, "事業所複写の進行中フラグ変化の通知に失敗しました (無視)。"); }
    }
}
