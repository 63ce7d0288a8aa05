/*
 * Keeps the qualification master in a process-local list seeded with five rows and implements the
 * same service contract without any network. Reads hand out clones, so callers cannot alter stored
 * rows. The batch save first checks the set of codes that would result and rejects duplicates
 * before changing anything. Only then does it apply deletes, adds and updates, in that order.
 * Import works row by row on the live list.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Qualification;

public class InMemoryQualificationService : IQualificationService {
    private readonly List<QualificationDto> _rows = new() {
        new QualificationDto { 資格SEQ = QualificationSeq.Existing(1), 資格コード = "001", 資格名称 = "社会保険労務士", 資格手当 = 30000 },
        new QualificationDto { 資格SEQ = QualificationSeq.Existing(2), 資格コード = "002", 資格名称 = "簿記1級", 資格手当 = 15000 },
        new QualificationDto { 資格SEQ = QualificationSeq.Existing(3), 資格コード = "003", 資格名称 = "基本情報技術者", 資格手当 = 10000 },
        new QualificationDto { 資格SEQ = QualificationSeq.Existing(4), 資格コード = "004", 資格名称 = "宅地建物取引士", 資格手当 = 12000 },
        new QualificationDto { 資格SEQ = QualificationSeq.Existing(5), 資格コード = "005", 資格名称 = "普通自動車免許", 資格手当 = 0 }
    };

    /// <summary>
    /// A new seq is one above the current maximum, so gaps below it are not reused. For example,
    /// with seqs 1, 2, 4 and 5 the next seq is 6. An empty list starts at 1.
    /// </summary>
    private QualificationSeq NextSeq() =>
        QualificationSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.資格SEQ.Value) + 1);

    public Task<IReadOnlyList<QualificationDto>> GetListAsync(GallenoSeq gallenoSeq) =>
        Task.FromResult<IReadOnlyList<QualificationDto>>(_rows.Select(r => r.Clone()).ToList());

    public Task<GallenoMasterBatchSaveResult> SaveBatchAsync(GallenoSeq gallenoSeq,
        IReadOnlyList<QualificationBatchItem> adds, IReadOnlyList<QualificationBatchItem> updates,
        IReadOnlyList<QualificationSeq> deleteSeqs) {
        var deleteSet = deleteSeqs.ToHashSet();
        // ToDictionary throws if two updates share the same seq.
        var updateMap = updates.ToDictionary(u => u.資格SEQ);

        // Builds the codes as they would stand after the save: each surviving row with its updated
        // code, plus every added code.
        var finalCodes = new List<string>();
        foreach (var row in _rows) {
            if (deleteSet.Contains(row.資格SEQ)) {
                continue;
            }

            finalCodes.Add(updateMap.TryGetValue(row.資格SEQ, out var u) ? u.資格コード.Value! : row.資格コード);
        }

        foreach (var a in adds) {
            finalCodes.Add(a.資格コード.Value!);
        }

        // Empty codes are ignored. Codes are grouped by canonical form, and every raw spelling in
        // a clashing group is reported once. For example, if "001" exists and "001" is added, that
        // group has two members, so "001" is reported and nothing is saved.
        var duplicateCodes = finalCodes.Where(c => !string.IsNullOrEmpty(c))
            .GroupBy(QualificationValidation.CanonicalizeCode, StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        if (duplicateCodes.Count > 0) {
            throw new GallenoMasterSaveDuplicateCodesException(duplicateCodes);
        }

        var created = 0;
        var updated = 0;
        var deleted = 0;

        // Seqs that match no row are ignored and not counted as deleted.
        foreach (var seq in deleteSeqs) {
            var idx = _rows.FindIndex(r => r.資格SEQ == seq);
            if (idx >= 0) {
                _rows.RemoveAt(idx);
                deleted++;
            }
        }

        foreach (var a in adds) {
            _rows.Add(new QualificationDto {
                資格SEQ = NextSeq(),
                資格コード = a.資格コード.Value ?? "",
                資格名称 = a.資格名称 ?? "",
                資格手当 = a.資格手当
            });
            created++;
        }

        // Updates whose seq was just deleted or never existed are skipped. A null code or name is
        // stored as an empty string.
        foreach (var u in updates) {
            var row = _rows.FirstOrDefault(r => r.資格SEQ == u.資格SEQ);
            if (row == null) {
                continue;
            }

            row.資格コード = u.資格コード.Value ?? "";
            row.資格名称 = u.資格名称 ?? "";
            row.資格手当 = u.資格手当;
            updated++;
        }

        // Nothing is ever skipped or restored here, so those parts of the result are always zero
        // or empty.
        return Task.FromResult(new GallenoMasterBatchSaveResult(created, updated, deleted, 0, Array.Empty<GallenoMasterRestoredEntry>()));
    }

    public Task<MasterImportResult> ImportAsync(IReadOnlyList<QualificationImportRowDto> rows, int? gallenoSeq,
        DuplicateHandling duplicateHandling = default, IReadOnlyList<string>? boundFieldIds = null) {
        // Each row is checked against the live list, so a row inserted earlier in the same import
        // counts as existing for a later row with the same canonical code.
        var result = new MasterImportResult();

        foreach (var row in rows) {
            // Rows with an empty code are dropped silently and appear in no count.
            if (string.IsNullOrEmpty(row.資格コード)) {
                continue;
            }

            // Import matches codes by canonical form, like the batch save check.
            var existing = _rows.FirstOrDefault(r => QualificationValidation.CanonicalizeCode(r.資格コード) == QualificationValidation.CanonicalizeCode(row.資格コード));
            if (existing != null) {
                switch (duplicateHandling) {
                    case DuplicateHandling.Skip:
                        result.Skipped++;
                        break;
                    case DuplicateHandling.Error:
                        // Throwing here leaves the rows already processed in this import applied.
                        throw new InvalidOperationException($"既存の資格コードが含まれています: {row.資格コード}");
                    // Any other handling value overwrites the name and allowance but keeps the
                    // stored code. An allowance that does not parse as an int keeps the old value,
                    // whereas a new row gets 0.
                    default:
                        existing.資格名称 = row.資格名称 ?? "";
                        existing.資格手当 = int.TryParse(row.資格手当, out var a) ? a : existing.資格手当;
                        result.Updated++;
                        break;
                }
            } else {
                _rows.Add(new QualificationDto {
                    資格SEQ = NextSeq(),
                    資格コード = row.資格コード,
                    資格名称 = row.資格名称 ?? "",
                    資格手当 = int.TryParse(row.資格手当, out var allowance) ? allowance : 0
                });
                result.Inserted++;
            }
        }

        return Task.FromResult(result);
    }
}
