/*
 * Contract for tracking office copy notifications. It exposes start, progress and completion
 * events, an in-progress flag with its own change event, and a reconnect signal. It also keeps a
 * registry of jobs this client started, which callers can register, test and take back by job id.
 */
namespace Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;

/// <summary>GALLENO 事業所複写通知の進捗保存と Hub 連携を管理する。</summary>
public interface IGallenoCopyNotificationCoordinator
{
    event Action<GallenoCopyStartedEvent>? Started;

    event Action<GallenoCopyProgressEvent>? Progress;

    event Action<GallenoCopyCompletedEvent>? Completed;

    bool IsCopyInProgress { get; }

    event Action<bool>? InProgressChanged;

    event Action? Reconnected;

    Task StartMonitoringAsync();

    Task StopMonitoringAsync();

    void ApplyActiveJobs(IEnumerable<Guid> activeJobIds);

    void RegisterOwnJob(Guid jobId, string sourceInfo, string targetCode, string targetName);

    bool TryTakeOwnJob(Guid jobId, out OwnGallenoCopyJobInfo info);

    bool IsOwnJob(Guid jobId);
}
