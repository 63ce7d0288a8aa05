namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>移送ジョブの開始通知（MigrationStarted）。</summary>
public sealed record MigrationStartedEvent(Guid JobId);

/// <summary>移送ジョブの中止通知（MigrationCancelled）。</summary>
public sealed record MigrationCancelledEvent(Guid JobId);

/// <summary>サーバ取込の進捗通知（MigrationProgress）。</summary>
public sealed record MigrationProgressEvent(Guid JobId, int CompletedTables, int TotalTables, string? CurrentTable);

/// <summary>サーバ取込の完了通知（MigrationCompleted）。</summary>
public sealed record MigrationCompletedEvent(Guid JobId, bool Success, string? Error);
