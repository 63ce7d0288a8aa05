namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// 移送機能の UI 向け窓口。UI は本インターフェース経由で操作する。
/// </summary>
public interface IMigrationCoordinator
{
    /// <summary>
    /// This is the current screen state. Subscribers to StateChanged re-read it after each change.
    /// </summary>
    MigrationUiState State { get; }
    event Action? StateChanged;

    /// <summary>
    /// 状態の監視を開始する。
    /// </summary>
    Task StartMonitoringAsync();
    /// <summary>
    /// This stops the monitoring that StartMonitoringAsync began.
    /// </summary>
    Task StopMonitoringAsync();

    /// <summary>
    /// 未取得時に限り状態を読み込む。
    /// </summary>
    Task EnsureLoadedAsync();

    /// <summary>
    /// 開始確認で「はい」が選ばれたときの実行起点。
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// 開始確認で「いいえ」が選ばれたことを通知する。
    /// </summary>
    Task NotifyStartDeclinedAsync();

    /// <summary>
    /// 中断を要求する。
    /// </summary>
    Task RequestCancelAsync();

    /// <summary>
    /// データベース移送機能をロックするかどうか。
    /// </summary>
    bool IsLockedOut { get; }

    /// <summary>
    /// This is raised when IsLockedOut changes, so the UI can enable or disable the migration
    /// feature.
    /// </summary>
    event Action<MigrationLockoutChanged>? LockoutChanged;
}

/// <summary>
/// These are screen phases. The Previously* phases and InterruptedUpload describe a run found
/// before this session started.
/// </summary>
public enum MigrationUiPhase
{
    Loading,
    NotStarted,
    PreviouslySucceeded,
    PreviouslyFailed,
    InterruptedUpload,
    BlockedByOther,
    StatusError,
    Converting,
    ServerImporting,
    Succeeded,
    Failed,
    Cancelled,
}
