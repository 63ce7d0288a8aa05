namespace Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;

/// <summary>事業所複写の開始通知（GallenoCopyStarted）。</summary>
public sealed record GallenoCopyStartedEvent(
    Guid JobId, string UserName, string SourceCode, string SourceName, string TargetCode, string TargetName);

/// <summary>事業所複写の進捗通知（GallenoCopyProgress）。</summary>
public sealed record GallenoCopyProgressEvent(Guid JobId, int CompletedSteps, int TotalSteps, string? CurrentStep);

/// <summary>事業所複写の完了通知（GallenoCopyCompleted）。</summary>
public sealed record GallenoCopyCompletedEvent(Guid JobId, string UserName, bool Success, string? Error);

/// <summary>自端末で開始した複写ジョブの表示情報（完了時に進捗ウィンドウを開くため）。</summary>
public sealed record OwnGallenoCopyJobInfo(string SourceInfo, string TargetCode, string TargetName);
