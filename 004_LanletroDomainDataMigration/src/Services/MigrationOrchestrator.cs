/*
 * Runs one migration upload. A server job is started, then each exporter runs in Order, and its
 * TSV is split into chunks and uploaded under that job. Import is requested once, after every
 * table has been sent. Pausing and cancelling take effect only between tables and between chunks.
 * The missing-column audit is reported whether the loop succeeds, is cancelled or fails. Only an
 * OperationCanceledException leads to the server cancel call.
 */
using System.Collections;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Api.Dtos;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Services;

/// <summary>
/// 移行アップロードの配線。
/// <list type="bullet">
/// <item>エクスポーターを Order 順に並べて各エクスポーターを実行し、
/// 得た TSV を <see cref="TsvChunker"/> で 4MB 単位に分割して start/chunk/import へ送る</item>
/// <item>全テーブルの送信後に import アクションを 1 回呼ぶ</item>
/// <item>キャンセルでは送信を止めて cancel を呼ぶ（消されない取込中の Job は次回 start で掃除される）</item>
/// </list>
/// </summary>
internal sealed class MigrationOrchestrator : IMigrationOrchestrator
{
    private readonly IMigrationApiClient _api;
    private readonly IMigrationAccessReader _reader;
    private readonly IReadOnlyList<ITableExporter> _exporters;
    private readonly IMigrationUploadPause _pause;
    private readonly IMigrationColumnAuditLog _auditLog;
    private readonly ILogger<MigrationOrchestrator> _logger;

    public MigrationOrchestrator(IMigrationApiClient api, IMigrationAccessReader reader,
        IEnumerable<ITableExporter> exporters, IMigrationUploadPause pause, IMigrationColumnAuditLog auditLog, ILogger<MigrationOrchestrator> logger)
    {
        _api = api;
        _reader = reader;
        // OrderBy is stable, so exporters with equal Order keep their registration order, and this
        // sorted list stays fixed for the object's lifetime.
        _exporters = exporters.OrderBy(e => e.Order).ToList();
        _pause = pause;
        _auditLog = auditLog;
        _logger = logger;
    }

    public event Action<MigrationUploadProgress>? OnUploadProgress;

    public async Task<MigrationStartResult> RunAsync(CancellationToken ct = default)
    {
        // This is checked before StartAsync, so an empty registration never creates a server job.
        if (_exporters.Count == 0)
        {
            throw new InvalidOperationException("エクスポーターが 1 つも登録されていません。");
        }

        var jobId = await _api.StartAsync(ct);
        _logger.LogInformation("移行アップロード開始: JobId={JobId} 対象テーブル数={Count}", jobId, _exporters.Count);

        // 旧世代 Access の不足列名をこの実行の間だけ集める。
        var audit = new MigrationColumnAudit();
        using var auditScope = MigrationColumnAuditScope.Begin(audit);

        try
        {
            var total = _exporters.Count;
            for (var i = 0; i < total; i++)
            {
                await _pause.WaitWhilePausedAsync(ct); // 一時中断はテーブル・チャンク境界で
                ct.ThrowIfCancellationRequested();

                var exporter = _exporters[i];
                // The index is zero-based and names the table about to be processed. With three
                // exporters the event sees 0/3, 1/3 and 2/3, then 3/3 with an empty name after the
                // loop.
                OnUploadProgress?.Invoke(new MigrationUploadProgress(i, total, exporter.LogicalTable));

                var tsv = await exporter.BuildTsvAsync(_reader, ct);
                var chunks = TsvChunker.Split(tsv, TsvChunker.DefaultMaxChunkBytes);
                _logger.LogInformation("移行アップロード: {Table} を {Chunks} チャンクで送信", exporter.LogicalTable, chunks.Count);

                for (var c = 0; c < chunks.Count; c++)
                {
                    await _pause.WaitWhilePausedAsync(ct);
                    ct.ThrowIfCancellationRequested();
                    // The chunk index c restarts at 0 for each table, and the table name is passed
                    // alongside it.
                    await _api.UploadChunkAsync(jobId, exporter.LogicalTable, c, chunks[c], ct);
                }
            }

            OnUploadProgress?.Invoke(new MigrationUploadProgress(total, total, string.Empty));
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("移行アップロードがキャンセルされました。サーバの cancel を呼びます。JobId={JobId}", jobId);
            await SafeCancelAsync(jobId);
            // The exception is rethrown after the server cancel, so the caller still sees the
            // cancellation and import is never requested.
            throw;
        }
        finally
        {
            // 成功・キャンセル・失敗いずれでも、集めた欠損の記録を報告する。
            ReportColumnAudit(jobId, audit);
        }

        // This is reached only when the loop completed, and it runs after the finally block has
        // already reported the audit.
        var imported = await _api.ImportAsync(jobId, ct);
        _logger.LogInformation("移行取込をキックしました: JobId={JobId} 全テーブル数={Total}", jobId, imported.TotalTables);

        return new MigrationStartResult(jobId, imported.TotalTables);
    }

    /// <summary>集めた旧世代 Access の不足列名の記録を報告する（エラーログには出さない）。</summary>
    private void ReportColumnAudit(Guid jobId, MigrationColumnAudit audit)
    {
        // Every exception is swallowed here because this runs in a finally block, where a throw
        // would replace the cancellation or failure already in flight.
        try
        {
            // Publish runs before BuildReport, so a null report only skips the warning and the
            // audit is still published.
            _auditLog.Publish(audit);
            var report = audit.BuildReport();
            if (report is null)
            {
                return;
            }

            _logger.LogWarning("移行アップロード: {Report} JobId={JobId} 件数={Count}",
                report, jobId, audit.MissingColumns.Count);
        }
        catch (Exception ex)
        {
            // 記録が送信を壊してはならない
            _logger.LogWarning(ex, "移行アップロード: 参照列の記録の報告に失敗しました。JobId={JobId}", jobId);
        }
    }

    private async Task SafeCancelAsync(Guid jobId)
    {
        try
        {
            // CancellationToken.None is passed because the run's token is already cancelled here.
            // Failures are only logged, so the original cancellation is rethrown unchanged.
            await _api.CancelAsync(jobId, CancellationToken.None);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "移行アップロードの cancel に失敗しました (次回 start で掃除されます)。JobId={JobId}", jobId);
        }
    }
}
