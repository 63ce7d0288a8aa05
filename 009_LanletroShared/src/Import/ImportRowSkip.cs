/*
 * Merges rows that the screen dropped before sending into the server's import result, so that the
 * failure list covers every import row. Server failure indexes are mapped back to import-row
 * positions. Client skips are added as failed rows marked FromClient, and the combined list is
 * sorted by file row number.
 */
namespace Lanletro.Shared.Import;

/// <summary>画面側で送信前に除いた取込行。Index は取込行（Map の結果）の位置。</summary>
public sealed record ImportRowSkip(int Index, string Code, string Reason);

/// <summary>送信した行の取込結果に、送信前に除いた行を失敗として加える。</summary>
public static class ImportRowSkipMerger
{
    /// <summary>
    /// result の行位置（送信順）は sentOriginalIndexes で取込行の位置へ戻す。
    /// 失敗行はファイルの行番号順に並べる。
    /// </summary>
    public static MasterImportResult Merge(
        MasterImportResult result,
        IReadOnlyList<ImportRowSkip> skips,
        IReadOnlyList<int> sentOriginalIndexes,
        IReadOnlyList<int> rowNumbers)
    {
        // A server index outside sentOriginalIndexes is kept as it is. Example: with
        // sentOriginalIndexes [0, 2, 5], server index 1 becomes import row 2 and index 3 stays 3.
        // Skip indexes are already import-row positions, so they go in unmapped. OrderBy is
        // stable, so on equal row numbers server rows stay ahead of skips.
        var failedRows = result.FailedRows
            .Select(r => r with { Index = r.Index >= 0 && r.Index < sentOriginalIndexes.Count ? sentOriginalIndexes[r.Index] : r.Index })
            .Concat(skips.Select(s => new MasterImportFailedRow(s.Index, s.Reason, FromClient: true)))
            .OrderBy(r => ImportRowNumbers.At(rowNumbers, r.Index))
            .ToList();
        // Inserted, Updated and Skipped come from the server unchanged. Client skips raise Failed,
        // not Skipped, by one each, and their codes follow the server's codes in FailedCodes.
        return new MasterImportResult
        {
            Inserted = result.Inserted,
            Updated = result.Updated,
            Skipped = result.Skipped,
            Failed = result.Failed + skips.Count,
            FailedCodes = [.. result.FailedCodes, .. skips.Select(s => s.Code)],
            FailedRows = failedRows,
        };
    }
}
