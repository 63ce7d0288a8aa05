/*
 * Merges server status reads, the background upload run and hub notices into one MigrationUiState
 * and a lockout flag, all changed under a single lock. StartAsync marks the session as running and
 * launches RunAsync on the thread pool. Upload progress drives the screen until the hub's progress
 * notices take over for the server import. IsOwn decides whose job a notice is for, and it adopts
 * the first job heard during an upload. Completion, failure or cancellation of the session's own
 * job publishes a notice on the event bus.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Api.Dtos;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Services.EventBus;

namespace Lanletro.Domain.DataMigration.Services;

/// <summary>
/// 移送機能の UI 向け窓口（シングルトン）。
/// <list type="bullet">
/// <item>状態の読込（GET status）から画面フェーズとロック状態を決める</item>
/// <item>開始でスコープ内の <see cref="IMigrationOrchestrator"/> を裏で走らせ、送信の進捗を画面状態へ流す</item>
/// <item>SignalR の開始・進捗・完了・中止通知から、画面状態・ロック切替・完了/中止の通知（<see cref="IAppEventBus"/>）を作る</item>
/// </list>
/// 自分の実行かどうかは、送信中に届いた開始通知のジョブ（または送信後に得たジョブ）で判定する。
/// </summary>
internal sealed class MigrationCoordinator : IMigrationCoordinator
{
    private readonly IServiceScopeFactory _scopes;
    private readonly IMigrationHubClient _hub;
    private readonly IMigrationUploadPause _pause;
    private readonly IAppEventBus _eventBus;
    private readonly IUsageLog _usageLog;
    private readonly ILogger<MigrationCoordinator> _logger;
    /// <summary>
    /// Guards the mutable fields below, State and IsLockedOut; StateChanged and LockoutChanged are
    /// always raised while it is held, so their handlers run inside the lock.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Set by a successful status read, by StartAsync, or by a hub started, completed or cancelled
    /// notice; StopMonitoringAsync clears it so that EnsureLoadedAsync reads again.
    /// </summary>
    private bool _loaded;
    // True from StartAsync until the orchestrator's RunAsync returns or throws.
    private bool _running;
    // The job this session started, until its completed or cancelled notice.
    private Guid? _ownJobId;
    /// <summary>
    /// Disposed and replaced on each StartAsync; RequestCancelAsync cancels the current source,
    /// whose token the running RunAsync holds.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MigrationCoordinator(IServiceScopeFactory scopes, IMigrationHubClient hub, IMigrationUploadPause pause,
        IAppEventBus eventBus, IUsageLog usageLog, ILogger<MigrationCoordinator> logger)
    {
        _scopes = scopes;
        _hub = hub;
        _pause = pause;
        _eventBus = eventBus;
        _usageLog = usageLog;
        _logger = logger;

        // Subscribed once for this singleton's lifetime; each handler takes _lock before it reads
        // or changes state.
        _hub.OnStarted += OnHubStarted;
        _hub.OnProgress += OnHubProgress;
        _hub.OnCompleted += OnHubCompleted;
        _hub.OnCancelled += OnHubCancelled;
    }

    public MigrationUiState State { get; private set; } = new(MigrationUiPhase.Loading, "データ変換の状態を確認しています。");
    public event Action? StateChanged;

    public bool IsLockedOut { get; private set; }
    public event Action<MigrationLockoutChanged>? LockoutChanged;

    public async Task StartMonitoringAsync()
    {
        // Called without await by the sidebar, so nothing may escape from here.
        try
        {
            // Connecting before the status read means a notice sent after the read is still heard;
            // a failed connect still lets the read go ahead.
            await _hub.ConnectAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "データ変換: 移行 Hub に接続できませんでした。");
        }

        // ログイン時点の状態（他の利用者の実行中ロックを含む）を読み直す。
        await LoadAsync();
    }

    public async Task StopMonitoringAsync()
    {
        try
        {
            await _hub.DisconnectAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "データ変換: 移行 Hub の切断に失敗しました。");
        }

        lock (_lock)
        {
            _loaded = false;
        }
    }

    /// <summary>
    /// Reads _loaded without the lock; a failed status read does not set it, so the next call tries
    /// again.
    /// </summary>
    public Task EnsureLoadedAsync() => _loaded ? Task.CompletedTask : LoadAsync();

    public async Task StartAsync()
    {
        CancellationTokenSource cts;
        lock (_lock)
        {
            if (_running)
            {
                return;
            }

            _running = true;
            _loaded = true;
            // Cleared so that IsOwn adopts the first started notice heard during this upload.
            _ownJobId = null;
            _cts?.Dispose();
            cts = _cts = new CancellationTokenSource();
            _pause.Reset();
            SetState(new MigrationUiState(MigrationUiPhase.Converting, "データ変換の準備をしています。"));
            SetLockout(true, bySelf: true, success: null);
        }

        // The admin check is awaited before Task.Run, so a cancel requested in the meantime
        // already applies to the token that RunAsync receives.
        _usageLog.MigrationAction(MigrationPhase.Start, MigrationOutcome.Confirmed, await IsAdminAsync());
        // The run goes on in the background so that the caller can open the progress window.
        _ = Task.Run(() => RunAsync(cts.Token));
    }

    public async Task NotifyStartDeclinedAsync()
        => _usageLog.MigrationAction(MigrationPhase.Start, MigrationOutcome.Declined, await IsAdminAsync());

    /// <summary>
    /// Only signals the token; the Cancelled state comes later, through RunAsync's
    /// OperationCanceledException or the hub's cancelled notice. Outside a run it does nothing.
    /// </summary>
    public Task RequestCancelAsync()
    {
        lock (_lock)
        {
            if (_running)
            {
                _cts?.Cancel();
            }
        }

        return Task.CompletedTask;
    }

    private async Task RunAsync(CancellationToken ct)
    {
        try
        {
            using var scope = _scopes.CreateScope();
            var orchestrator = scope.ServiceProvider.GetRequiredService<IMigrationOrchestrator>();
            orchestrator.OnUploadProgress += OnUploadProgress;
            var result = await orchestrator.RunAsync(ct);

            lock (_lock)
            {
                _running = false;
                // ??= keeps a job id that was already adopted from the started notice and
                // otherwise fills it in from the result.
                _ownJobId ??= result.JobId;
                // The hub may already have reported progress or completion for this job.
                if (State.Phase == MigrationUiPhase.Converting)
                {
                    SetState(new MigrationUiState(MigrationUiPhase.ServerImporting, "データを取り込んでいます。", 0, result.TotalTables));
                }
            }
        }
        catch (OperationCanceledException)
        {
            lock (_lock)
            {
                _running = false;
                // The usage log entry below is written even when FinishCancelled finds the state
                // already Cancelled and returns.
                FinishCancelled();
            }
            _usageLog.MigrationAction(MigrationPhase.Upload, MigrationOutcome.Cancelled, null);
        }
        catch (MigrationConflictException ex)
        {
            lock (_lock)
            {
                _running = false;
                // Another job holds the server, so the lockout set at start is released as bySelf,
                // and no completion notice or usage entry is written.
                _ownJobId = null;
                SetState(new MigrationUiState(MigrationUiPhase.BlockedByOther, ex.Message));
                SetLockout(false, bySelf: true, success: null);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "データ変換: アップロードに失敗しました。");
            lock (_lock)
            {
                _running = false;
                _ownJobId = null;
                SetState(new MigrationUiState(MigrationUiPhase.Failed, $"データ変換に失敗しました。\n{ex.Message}"));
                SetLockout(false, bySelf: true, success: false);
            }
            // Published after the lock is left, with the same exception text that the Failed state
            // shows on its second line.
            _eventBus.Publish(new MigrationCompletedNotice(false, ex.Message));
            _usageLog.MigrationAction(MigrationPhase.Upload, MigrationOutcome.Failed, null);
        }
    }

    private void OnUploadProgress(MigrationUploadProgress p)
    {
        lock (_lock)
        {
            // Ignored once the phase has left Converting, so a late upload event cannot overwrite
            // server import progress or a final state.
            if (State.Phase != MigrationUiPhase.Converting)
            {
                return;
            }

            // Example: Index 2, Total 40 and Table 個人基本 show (3/40) with the table name while the
            // bar stands at 2 of 40; an empty Table means every table was sent.
            var message = p.Table.Length > 0
                ? $"データを変換しています。（{p.Index + 1}/{p.Total}）\n{p.Table}"
                : "データの送信が終わりました。取込を依頼しています。";
            SetState(new MigrationUiState(MigrationUiPhase.Converting, message, p.Index, p.Total));
        }
    }

    private async Task LoadAsync()
    {
        MigrationStatus? status;
        try
        {
            using var scope = _scopes.CreateScope();
            status = await scope.ServiceProvider.GetRequiredService<IMigrationApiClient>().GetStatusAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "データ変換: 状態の取得に失敗しました。");
            lock (_lock)
            {
                // A failed read leaves the state alone while this session has a run in progress or
                // an own job.
                if (!_running && _ownJobId is null)
                {
                    SetState(new MigrationUiState(MigrationUiPhase.StatusError, "データ変換の状態を確認できませんでした。"));
                }
            }
            return;
        }

        lock (_lock)
        {
            _loaded = true;
            // This session's own run is fresher than the stored status while it uploads or the
            // server still imports it; a finished one whose notice was missed takes the status.
            if (_running || (_ownJobId is not null && status?.Status == "importing"))
            {
                return;
            }

            // Example: the own job finished while the hub was disconnected and the status reads
            // completed, so the job id is dropped and the outcome is shown as a previous run, with
            // no notice published.
            _ownJobId = null;
            ApplyStatus(status);
        }
    }

    /// <summary>この利用者の実行が無いときに、サーバに残る最後のジョブから状態を決める。</summary>
    private void ApplyStatus(MigrationStatus? status)
    {
        // Status strings are matched exactly; a null response or any unknown value falls through
        // to NotStarted.
        switch (status?.Status)
        {
            case "uploading":
                SetState(new MigrationUiState(MigrationUiPhase.InterruptedUpload, "前回のデータアップロードが中断しています。"));
                break;
            case "importing":
                SetState(new MigrationUiState(MigrationUiPhase.BlockedByOther, "他の利用者がデータ変換を実行中です。"));
                SetLockout(true, bySelf: false, success: null);
                // Returns before the release below, so the lockout stays held for another user.
                return;
            case "completed":
                SetState(new MigrationUiState(MigrationUiPhase.PreviouslySucceeded, "前回のデータ変換は完了しています。",
                    CompletedAt: status.CompletedAt));
                break;
            case "failed":
                SetState(new MigrationUiState(MigrationUiPhase.PreviouslyFailed, $"前回のデータ変換は失敗しています。\n{status.Error}".TrimEnd()));
                break;
            default:
                SetState(new MigrationUiState(MigrationUiPhase.NotStarted, "データ変換は実行されていません。"));
                break;
        }

        SetLockout(false, bySelf: false, success: null);
    }

    /// <summary>
    /// Every caller holds _lock, which this needs because it may set _ownJobId.
    /// </summary>
    private bool IsOwn(Guid jobId)
    {
        // The started notice can arrive before the orchestrator hands back the job id; a start
        // heard while this session is uploading is this session's.
        if (_ownJobId is null && _running)
        {
            _ownJobId = jobId;
        }
        // Outside a run and with no own job, every id returns false, so the notice counts as
        // another user's.
        return _ownJobId == jobId;
    }

    private void OnHubStarted(MigrationStartedEvent e)
    {
        lock (_lock)
        {
            _loaded = true;
            if (IsOwn(e.JobId))
            {
                return;
            }

            SetState(new MigrationUiState(MigrationUiPhase.BlockedByOther, "他の利用者がデータ変換を実行中です。"));
            SetLockout(true, bySelf: false, success: null);
        }
    }

    private void OnHubProgress(MigrationProgressEvent e)
    {
        lock (_lock)
        {
            // IsOwn is evaluated first, so a progress notice can adopt the job even when the phase
            // check then drops it.
            if (!IsOwn(e.JobId) || State.Phase is not (MigrationUiPhase.Converting or MigrationUiPhase.ServerImporting))
            {
                return;
            }

            SetState(new MigrationUiState(MigrationUiPhase.ServerImporting,
                $"データを取り込んでいます。（{e.CompletedTables}/{e.TotalTables}）\n{e.CurrentTable}".TrimEnd(),
                e.CompletedTables, e.TotalTables));
        }
    }

    private void OnHubCompleted(MigrationCompletedEvent e)
    {
        bool own;
        lock (_lock)
        {
            _loaded = true;
            own = IsOwn(e.JobId);
            // CompletedAt is this machine's local time when the notice is handled, not a time sent
            // by the server.
            var now = DateTime.Now;
            if (own)
            {
                _ownJobId = null;
                SetState(e.Success
                    ? new MigrationUiState(MigrationUiPhase.Succeeded, "データ変換が完了しました。", CompletedAt: now)
                    : new MigrationUiState(MigrationUiPhase.Failed, $"データ変換に失敗しました。\n{e.Error}".TrimEnd()));
            }
            else
            {
                SetState(e.Success
                    ? new MigrationUiState(MigrationUiPhase.PreviouslySucceeded, "前回のデータ変換は完了しています。", CompletedAt: now)
                    : new MigrationUiState(MigrationUiPhase.PreviouslyFailed, $"前回のデータ変換は失敗しています。\n{e.Error}".TrimEnd()));
            }
            SetLockout(false, own, e.Success);
        }

        // The notice and the usage entry go out only for this session's job, and only after the
        // lock is released.
        if (own)
        {
            _eventBus.Publish(new MigrationCompletedNotice(e.Success, e.Error ?? ""));
            _usageLog.MigrationAction(MigrationPhase.Import, e.Success ? MigrationOutcome.Succeeded : MigrationOutcome.Failed, null);
        }
    }

    private void OnHubCancelled(MigrationCancelledEvent e)
    {
        lock (_lock)
        {
            _loaded = true;
            if (IsOwn(e.JobId))
            {
                FinishCancelled();
                return;
            }

            SetState(new MigrationUiState(MigrationUiPhase.NotStarted, "データ変換は実行されていません。"));
            SetLockout(false, bySelf: false, success: null);
        }
    }

    /// <summary>
    /// 自分の実行の中止を一度だけ確定する（送信ループの中止とサーバの中止通知の両方から呼ばれる）。
    /// </summary>
    private void FinishCancelled()
    {
        // Example: the hub's cancel notice arrives first during the upload and sets Cancelled;
        // when RunAsync then catches the cancellation, this guard prevents a second notice.
        if (State.Phase == MigrationUiPhase.Cancelled)
        {
            return;
        }

        _ownJobId = null;
        SetState(new MigrationUiState(MigrationUiPhase.Cancelled, "データ変換を中止しました。"));
        SetLockout(false, bySelf: true, success: null);
        // Unlike the completion notice, this one is published while the caller still holds _lock.
        _eventBus.Publish(new MigrationCancelledNotice());
    }

    private void SetState(MigrationUiState state)
    {
        State = state;
        // Raised on every call, even when the new state equals the old one.
        StateChanged?.Invoke();
    }

    private void SetLockout(bool active, bool bySelf, bool? success)
    {
        // Only a real change raises LockoutChanged, so a release when already unlocked reports
        // nothing, its success value included.
        if (IsLockedOut == active)
        {
            return;
        }

        IsLockedOut = active;
        LockoutChanged?.Invoke(new MigrationLockoutChanged(active, bySelf, success));
    }

    /// <summary>利用ログ用の管理者判定。判定できなければ null（不明）。</summary>
    private async Task<bool?> IsAdminAsync()
    {
        try
        {
            using var scope = _scopes.CreateScope();
            // GetService is used rather than GetRequiredService, so with no provider registered
            // the result is null instead of an exception.
            return scope.ServiceProvider.GetService<IAdminStatusProvider>() is { } admin
                ? await admin.IsCurrentUserAdminAsync()
                : null;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "データ変換: 管理者判定に失敗しました。");
            return null;
        }
    }
}
