/*
 * Keeps a department master in a process-local list, seeded with two root departments and three
 * children. Reads hand out clones, so only SaveBatchAsync and ImportAsync change stored rows. A
 * batch save first checks the projected result for duplicate codes and parent cycles and throws
 * before touching the list. It then deletes, inserts with new keys and updates, and resolves
 * parent links last, because an added row's parent may be another row added in the same batch
 * under a temporary SEQ. Import matches rows by department code.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門マスタの InMemory 実装。</summary>
public class InMemoryDepartmentService : IDepartmentService
{
    private readonly List<DepartmentDto> _rows = new()
    {
        new()
        {
            部門SEQ = DepartmentSeq.Existing(1),
            部門コード = "100",
            部門名称 = "本社",
            親部門SEQ = DepartmentSeq.Unset,
        },
        new()
        {
            部門SEQ = DepartmentSeq.Existing(2),
            部門コード = "110",
            部門名称 = "総務部",
            親部門SEQ = DepartmentSeq.Existing(1),
        },
        new()
        {
            部門SEQ = DepartmentSeq.Existing(3),
            部門コード = "120",
            部門名称 = "経理部",
            親部門SEQ = DepartmentSeq.Existing(1),
        },
        new()
        {
            部門SEQ = DepartmentSeq.Existing(4),
            部門コード = "200",
            部門名称 = "営業本部",
            親部門SEQ = DepartmentSeq.Unset,
        },
        new()
        {
            部門SEQ = DepartmentSeq.Existing(5),
            部門コード = "210",
            部門名称 = "第一営業部",
            親部門SEQ = DepartmentSeq.Existing(4),
        },
    };

    /// <inheritdoc />
    public Task<IReadOnlyList<DepartmentDto>> GetListAsync(GallenoSeq gallenoSeq)
        => Task.FromResult<IReadOnlyList<DepartmentDto>>(_rows.Select(r => r.Clone()).ToList());

    /// <inheritdoc />
    public Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<BulkDepartmentItem> adds,
        IReadOnlyList<BulkDepartmentItem> updates,
        IReadOnlyList<DepartmentSeq> deleteSeqs)
    {
        var deleteSet = deleteSeqs.ToHashSet();
        // ToDictionary throws if two updates carry the same 部門SEQ.
        var updateBySeq = updates.ToDictionary(u => u.部門SEQ);

        // 部門コード重複検査を新規採番前に実施する。
        var seqsAfterDelete = _rows
            .Where(r => !deleteSet.Contains(r.部門SEQ))
            .Select(r =>
            {
                // An update with a null or empty code keeps the stored code, which matches the
                // update loop below, so the check sees the codes that will actually be stored.
                var code = updateBySeq.TryGetValue(r.部門SEQ, out var upd) ? upd.部門コード.Value : null;
                return string.IsNullOrEmpty(code) ? r.部門コード : code;
            })
            .Concat(adds.Select(a => a.部門コード.Value!))
            .ToList();
        // Codes are grouped by their canonical form, so different spellings that canonicalize
        // alike count as duplicates; every spelling in a group of two or more is reported once.
        // Example: keeping "100" and adding "100" reports ["100"].
        var dupCodes = seqsAfterDelete
            .Where(c => !string.IsNullOrEmpty(c))
            .GroupBy(DepartmentValidation.CanonicalizeCode, StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        if (dupCodes.Count > 0)
        {
            // Thrown before any mutation, so the stored rows stay unchanged.
            throw new GallenoMasterSaveDuplicateCodesException(dupCodes);
        }

        // 親の対応表（削除済みを除外し、更新分を上書き）
        var parentSeqByChild = new Dictionary<DepartmentSeq, DepartmentSeq>();
        // Builds the projected parent map: surviving rows with updated parents, plus added rows
        // keyed by their temporary SEQ; any cycle found aborts the save before mutation.
        foreach (var r in _rows.Where(r => !deleteSet.Contains(r.部門SEQ)))
            parentSeqByChild[r.部門SEQ]
                = updateBySeq.TryGetValue(r.部門SEQ, out var u) ? u.親部門SEQ : r.親部門SEQ;
        foreach (var a in adds)
            parentSeqByChild[a.部門SEQ] = a.親部門SEQ;
        if (DepartmentTree.BySeq(parentSeqByChild).FindCycles().Count > 0)
        {
            throw new DepartmentCycleException();
        }

        // 一時採番部門 SEQ → 部門SEQ 空間の本採番後部門SEQ へ境界で変換する（天井は確定済み最大 PK）。
        var tempToReal = new Dictionary<DepartmentSeq, DepartmentSeq>();
        // Taken before the deletes, so the keys of rows deleted in this batch are not reused by
        // it. With keys 1–5, two adds get 6 and 7; an empty list starts at 1.
        var nextPk = _rows.Count == 0 ? 0 : _rows.Max(r => r.部門SEQ.Value);
        var inserted = 0;
        var updatedCount = 0;
        var deleted = 0;

        // 削除
        foreach (var seq in deleteSeqs)
        {
            var idx = _rows.FindIndex(r => r.部門SEQ == seq);
            // Unknown SEQs are skipped, so the deleted count covers only rows actually removed.
            if (idx < 0) continue;
            _rows.RemoveAt(idx);
            deleted++;
        }

        // 登録：部門SEQ は空間内の次 PK（順序は最後の追加から 1 ずつ増やす）
        foreach (var a in adds)
        {
            nextPk++;
            var realSeq = DepartmentSeq.Existing(nextPk);
            // The parent starts unset because it may be an add that has not yet been numbered; the
            // second pass fills it in.
            _rows.Add(new DepartmentDto
            {
                部門SEQ = realSeq,
                部門コード = a.部門コード.Value ?? "",
                部門名称 = a.部門名称 ?? "",
                親部門SEQ = DepartmentSeq.Unset,
            });
            tempToReal[a.部門SEQ] = realSeq;
            inserted++;
        }

        // 更新（削除されていない対象のみ。仕様上の未発生は防御的にスキップ）
        foreach (var u in updates)
        {
            // Targets missing from the list, for example rows deleted in this batch, are skipped
            // and not counted.
            var ex = _rows.FirstOrDefault(r => r.部門SEQ == u.部門SEQ);
            if (ex is null) continue;
            if (u.部門コード.Value is { } c && c.Length > 0)
                ex.部門コード = c;
            ex.部門名称 = u.部門名称 ?? "";
            updatedCount++;
        }

        // 一時採番の解決（登録した部門SEQ→本採番後部門SEQ）。
        DepartmentSeq Resolve(DepartmentSeq raw)
        {
            // Unset stays unset and values for which IsPersisted is true pass through; a temporary
            // SEQ maps to its new key, and one with no mapping becomes unset, which makes the row
            // a root.
            if (raw.IsUnset()) return DepartmentSeq.Unset;
            if (raw.IsPersisted()) return raw;
            return tempToReal.TryGetValue(raw, out var mapped) ? mapped : DepartmentSeq.Unset;
        }

        // 登録行の親を第2パスで解決（探索対象は登録済みの全行）。
        foreach (var a in adds)
        {
            var resolved = Resolve(a.親部門SEQ);
            // Finds the inserted row through the temporary-to-new key map.
            _rows.First(r => r.部門SEQ == tempToReal[a.部門SEQ]).親部門SEQ = resolved;
        }

        // 更新行の親を解決
        foreach (var u in updates)
        {
            var ex = _rows.FirstOrDefault(r => r.部門SEQ == u.部門SEQ);
            if (ex is null) continue;
            // Runs after the inserts, so an existing row can be moved under a department added in
            // the same batch.
            ex.親部門SEQ = Resolve(u.親部門SEQ);
        }

        return Task.FromResult(new GallenoMasterBatchSaveResult(inserted, updatedCount, deleted, 0, global::System.Array.Empty<GallenoMasterRestoredEntry>()));
    }

    /// <inheritdoc />
    public Task<Lanletro.Shared.Import.MasterImportResult> ImportAsync(
        IReadOnlyList<DepartmentImportRowDto> rows,
        GallenoSeq jgyseq,
        Lanletro.Shared.Import.DuplicateHandling duplicateHandling =
            Lanletro.Shared.Import.DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var res = new Lanletro.Shared.Import.MasterImportResult();
        // Rows are handled in order, so a parent code resolves only if it is already stored or was
        // inserted by an earlier row; rows with an empty code are skipped without being counted.
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            if (string.IsNullOrEmpty(row.部門コード))
                continue;
            var parentSeq = DepartmentSeq.Unset;
            if (!string.IsNullOrEmpty(row.親部門コード))
            {
                var p = _rows.FirstOrDefault(r => r.部門コード == row.親部門コード);
                if (p is null)
                {
                    res.Failed++;
                    res.FailedCodes.Add(row.部門コード);
                    // Records the row's index in the input list for the failure report.
                    res.FailedRows.Add(new Lanletro.Shared.Import.MasterImportFailedRow(
                        i, "親部門コードが見つかりません", false));
                    continue;
                }
                parentSeq = p.部門SEQ;
            }
            // Matches existing rows by ordinal code equality.
            var ex = _rows.FirstOrDefault(r => r.部門コード == row.部門コード);
            if (ex is not null)
            {
                if (duplicateHandling == Lanletro.Shared.Import.DuplicateHandling.Skip)
                {
                    res.Skipped++;
                    continue;
                }
                if (duplicateHandling == Lanletro.Shared.Import.DuplicateHandling.Error)
                    throw new InvalidOperationException("既存の部門コードが含まれています: " + row.部門コード);
                // Overwrite replaces the name and parent but keeps the key and code.
                ex.部門名称 = row.部門名称 ?? "";
                ex.親部門SEQ = parentSeq;
                res.Updated++;
                continue;
            }
            _rows.Add(new DepartmentDto
            {
            部門SEQ = DepartmentSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.部門SEQ.Value) + 1),
                部門コード = row.部門コード,
                部門名称 = row.部門名称 ?? "",
                親部門SEQ = parentSeq,
            });
            res.Inserted++;
        }
        return Task.FromResult(res);
    }
}
