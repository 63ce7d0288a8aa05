/*
 * Runs a verification pass. Each exporter, in Order, builds its TSV, which is split with the same
 * chunk size as the upload and sent under a verify job. The server then checks everything in one
 * call and returns per-table results. There is no pause gate here: cancellation is checked before
 * each table and each chunk and simply propagates to the caller.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Api.Dtos;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Services;

/// <summary>
/// 移行検証の配線。各エクスポーターを 1 回実行して得た TSV を、取込
/// (<see cref="MigrationOrchestrator"/>)と同じ 4MB 単位で分割して verify/chunk へ送り、
/// verify/run でテーブル単位の検証結果を受け取る。
/// </summary>
internal sealed class MigrationVerifier : IMigrationVerifier
{
    private readonly IMigrationApiClient _api;
    private readonly IMigrationAccessReader _reader;
    private readonly IReadOnlyList<ITableExporter> _exporters;
    private readonly ILogger<MigrationVerifier> _logger;

    public MigrationVerifier(IMigrationApiClient api, IMigrationAccessReader reader,
        IEnumerable<ITableExporter> exporters, ILogger<MigrationVerifier> logger)
    {
        _api = api;
        _reader = reader;
        _exporters = exporters.OrderBy(e => e.Order).ToList();
        _logger = logger;
    }

    public async Task<IReadOnlyList<TableVerifyResult>> VerifyAllAsync(
        IProgress<MigrationVerifyProgress>? progress = null, CancellationToken ct = default)
    {
        // This is thrown before BeginVerifyAsync, so an empty registration opens no verify job.
        if (_exporters.Count == 0)
        {
            throw new InvalidOperationException("エクスポーターが 1 つも登録されていません。");
        }

        var verifyJobId = await _api.BeginVerifyAsync(ct);
        _logger.LogInformation("移行検証: 開始 VerifyJobId={JobId} 対象テーブル数={Count}", verifyJobId, _exporters.Count);

        var total = _exporters.Count;
        for (var i = 0; i < total; i++)
        {
            ct.ThrowIfCancellationRequested();

            var exporter = _exporters[i];
            // The last flag is false while tables are being sent and true only in the report after
            // the loop. With two tables the reports are (0,2,A,false), (1,2,B,false), then
            // (2,2,"",true).
            progress?.Report(new MigrationVerifyProgress(i, total, exporter.LogicalTable, false));

            var tsv = await exporter.BuildTsvAsync(_reader, ct);
            var chunks = TsvChunker.Split(tsv, TsvChunker.DefaultMaxChunkBytes);
            for (var c = 0; c < chunks.Count; c++)
            {
                ct.ThrowIfCancellationRequested();
                await _api.UploadVerifyChunkAsync(verifyJobId, exporter.LogicalTable, c, chunks[c], ct);
            }
        }

        progress?.Report(new MigrationVerifyProgress(total, total, string.Empty, true));
        var results = await _api.RunVerifyAsync(verifyJobId, ct);

        // NG counts the results whose Ok is false, and the list is returned as the server gave it.
        _logger.LogInformation("移行検証: 完了 テーブル数={Count} NG={Ng}",
            results.Count, results.Count(r => !r.Ok));
        return results;
    }
}
