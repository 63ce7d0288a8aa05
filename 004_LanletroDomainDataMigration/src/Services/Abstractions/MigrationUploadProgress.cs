namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// 送信フェーズの進捗。<paramref name="Index"/> は送信済みテーブル数（Order 順）、
/// 全テーブル送信後は Index = Total・Table は空。
/// </summary>
public sealed record MigrationUploadProgress(int Index, int Total, string Table);

/// <summary>送信を終えて取込を依頼したジョブと、サーバが取り込むテーブル数。</summary>
public sealed record MigrationStartResult(Guid JobId, int TotalTables);
