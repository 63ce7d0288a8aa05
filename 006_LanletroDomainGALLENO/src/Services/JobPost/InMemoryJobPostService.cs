/*
 * Keeps job-post rows in a mutable list owned by the instance and implements the same contract as
 * the HTTP service. Save checks the code set the batch would produce for canonical duplicates
 * before it changes anything, then applies deletes, adds and updates in that order. Import matches
 * rows by canonical code and acts according to DuplicateHandling. New SEQ values are one above the
 * current maximum.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

/// <summary>
/// Sample-data service holding five fixed titles in memory; gallenoSeq is ignored, so every site shares
/// the same list.
/// </summary>
public class InMemoryJobPostService : IJobPostService
{
    private readonly List<JobPostDto> _rows = new()
    {
        new() { 役職SEQ = JobPostSeq.Existing(1), 役職コード = "01", 役職名称 = "部長", 役職手当 = 80000 },
        new() { 役職SEQ = JobPostSeq.Existing(2), 役職コード = "02", 役職名称 = "課長", 役職手当 = 50000 },
        new() { 役職SEQ = JobPostSeq.Existing(3), 役職コード = "03", 役職名称 = "係長", 役職手当 = 30000 },
        new() { 役職SEQ = JobPostSeq.Existing(4), 役職コード = "04", 役職名称 = "主任", 役職手当 = 15000 },
        new() { 役職SEQ = JobPostSeq.Existing(5), 役職コード = "05", 役職名称 = "一般", 役職手当 = 0 }
    };

    public Task<IReadOnlyList<JobPostDto>> GetListAsync(GallenoSeq gallenoSeq)
        => Task.FromResult((IReadOnlyList<JobPostDto>)_rows.Select(r => r.Clone()).ToList());

    /// <summary>
    /// The maximum is taken over the current rows, so freed numbers can be reused. For example,
    /// with rows 1–5, deleting 5 and then adding gives the new row SEQ 5. An empty list starts at
    /// 1.
    /// </summary>
    private JobPostSeq NextSeq() => JobPostSeq.Existing(
        _rows.Count == 0 ? 1 : _rows.Max(r => r.役職SEQ.Value) + 1);

    public Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<JobPostBatchItem> adds,
        IReadOnlyList<JobPostBatchItem> updates,
        IReadOnlyList<JobPostSeq> deleteSeqs)
    {
        var deleteSet = deleteSeqs.ToHashSet();
        // ToDictionary throws ArgumentException if two updates share a SEQ.
        var updateMap = updates.ToDictionary(u => u.役職SEQ);

        // This builds the codes as they would be after the save: surviving rows with any update
        // codes applied, followed by the added codes.
        var afterCodes = new List<string>();
        foreach (var r in _rows)
        {
            if (deleteSet.Contains(r.役職SEQ)) continue;
            afterCodes.Add(updateMap.TryGetValue(r.役職SEQ, out var u) ? u.役職コード.Value : r.役職コード);
        }
        foreach (var a in adds)
            afterCodes.Add(a.役職コード.Value);

        // Null and empty codes are left out. Codes are grouped by canonical form, and every group
        // with more than one member contributes all of its spellings, deduplicated by ordinal
        // comparison. For example, an existing "01" plus an added "01" yields ["01"].
        var dups = afterCodes
            .Where(c => !string.IsNullOrEmpty(c))
            .GroupBy(c => JobPostValidation.CanonicalizeCode(c), StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        // The exception is thrown before any mutation, so a rejected batch leaves _rows unchanged.
        if (dups.Count > 0) throw new GallenoMasterSaveDuplicateCodesException(dups);

        int created = 0, updated = 0, deleted = 0;
        foreach (var seq in deleteSeqs)
        {
            var idx = _rows.FindIndex(r => r.役職SEQ == seq);
            // A SEQ that is not found is ignored and not counted.
            if (idx >= 0) { _rows.RemoveAt(idx); deleted++; }
        }
        // Adds run after deletes, so NextSeq can hand out numbers freed in the same batch.
        foreach (var add in adds)
        {
            _rows.Add(new JobPostDto
            {
                役職SEQ = NextSeq(),
                役職コード = add.役職コード.Value ?? "",
                役職名称 = add.役職名称 ?? "",
                役職手当 = add.役職手当
            });
            created++;
        }
        foreach (var upd in updates)
        {
            var target = _rows.FirstOrDefault(r => r.役職SEQ == upd.役職SEQ);
            // An update whose SEQ was deleted above, or never existed, is skipped and not counted.
            // The skipped count is always returned as 0.
            if (target is null) continue;
            target.役職コード = upd.役職コード.Value ?? "";
            target.役職名称 = upd.役職名称 ?? "";
            target.役職手当 = upd.役職手当;
            updated++;
        }
        return Task.FromResult(new GallenoMasterBatchSaveResult(
            created, updated, deleted, 0,
            Array.Empty<GallenoMasterRestoredEntry>()));
    }

    public Task<MasterImportResult> ImportAsync(
        IReadOnlyList<JobPostImportRowDto> rows, int? gallenoSeq,
        DuplicateHandling duplicateHandling = default,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var result = new MasterImportResult();
        foreach (var row in rows)
        {
            // Rows without a code are dropped without being counted.
            if (string.IsNullOrEmpty(row.役職コード)) continue;
            // Matching compares canonical codes, like the check in SaveBatchAsync.
            var existing = _rows.FirstOrDefault(r => JobPostValidation.CanonicalizeCode(r.役職コード) == JobPostValidation.CanonicalizeCode(row.役職コード));
            if (existing is not null)
            {
                // With Error, the exception is raised mid-loop, so earlier rows of the same call
                // stay applied. Any value other than Skip or Error overwrites the name and
                // allowance.
                if (duplicateHandling == DuplicateHandling.Skip) result.Skipped++;
                else if (duplicateHandling == DuplicateHandling.Error)
                    throw new InvalidOperationException($"既存の役職コードが含まれています: {row.役職コード}");
                else
                {
                    existing.役職名称 = row.役職名称 ?? "";
                    // An allowance that cannot be parsed keeps the existing amount for matches;
                    // for new rows it becomes 0.
                    existing.役職手当 = int.TryParse(row.役職手当, out var v1) ? v1 : existing.役職手当;
                    result.Updated++;
                }
            }
            else
            {
                _rows.Add(new JobPostDto
                {
                    役職SEQ = NextSeq(),
                    役職コード = row.役職コード,
                    役職名称 = row.役職名称 ?? "",
                    役職手当 = int.TryParse(row.役職手当, out var v2) ? v2 : 0
                });
                result.Inserted++;
            }
        }
        return Task.FromResult(result);
    }
}
