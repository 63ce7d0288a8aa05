namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// 移送本体（解列 → 分割送信）を端から端まで実行する。進捗は
/// <see cref="OnUploadProgress"/> で流す（送信フェーズのみ）。
/// </summary>
public interface IMigrationOrchestrator
{
    /// <summary>送信フェーズの進捗。</summary>
    event Action<MigrationUploadProgress>? OnUploadProgress;

    /// <summary>
    /// 移送を開始し、各テーブルを送信して、結果を返す。
    /// </summary>
    Task<MigrationStartResult> RunAsync(CancellationToken ct = default);
}
