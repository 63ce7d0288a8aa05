using Lanletro.Domain.DataMigration.Services.Api.Dtos;

namespace Lanletro.Domain.DataMigration.Services.Abstractions;

/// <summary>
/// サーバーの移送 API を呼ぶクライアント。
/// </summary>
public interface IMigrationApiClient
{
    // ---- 移送 ----
    /// <summary>移送ジョブを開始する。</summary>
    Task<Guid> StartAsync(CancellationToken ct = default);

    /// <summary>TSV 本体を 1 チャンク送信する。</summary>
    Task UploadChunkAsync(Guid jobId, string logicalTable, int chunkNo, string tsv, CancellationToken ct = default);

    /// <summary>移送ジョブの中断を要求する。</summary>
    Task CancelAsync(Guid jobId, CancellationToken ct = default);

    /// <summary>送信済みデータの取込を要求する。</summary>
    Task<ImportResponse> ImportAsync(Guid jobId, CancellationToken ct = default);

    /// <summary>現在の移送状態を取得する。</summary>
    Task<MigrationStatus?> GetStatusAsync(CancellationToken ct = default);

    // ---- 事後検証 ----
    /// <summary>検証ジョブを開始する。</summary>
    Task<Guid> BeginVerifyAsync(CancellationToken ct = default);

    /// <summary>検証データを 1 チャンク送信する。</summary>
    Task UploadVerifyChunkAsync(Guid verifyJobId, string logicalTable, int chunkNo, string tsv, CancellationToken ct = default);

    /// <summary>検証を実行し、テーブルごとの結果を返す。</summary>
    Task<IReadOnlyList<TableVerifyResult>> RunVerifyAsync(
        Guid verifyJobId, CancellationToken ct = default);
}
