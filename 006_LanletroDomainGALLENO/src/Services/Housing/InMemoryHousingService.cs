/*
 * Keeps housing master rows in one instance-level list that listing, batch save and import all
 * read and change. GetListAsync returns each row through Clone. SaveBatchAsync checks code
 * uniqueness against the state the batch would produce, then applies deletes, then adds, then
 * updates. ImportAsync upserts by code according to the duplicate-handling option. New SEQs come
 * from NextSeq, which is the current maximum plus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Housing;

/// <summary>
/// 住居マスタのInMemory実装。
/// </summary>
public class InMemoryHousingService : IHousingService
{
    /// <summary>
    /// Rows are shared across all GallenoSeq values; gallenoSeq is never used to filter or partition them.
    /// </summary>
    private readonly List<HousingDto> _rows = new()
    {
        new() { 住居SEQ = HousingSeq.Existing(1), 住居コード = "1", 住居名称 = "社有社宅",              住居手当 = 30000 },
        new() { 住居SEQ = HousingSeq.Existing(2), 住居コード = "2", 住居名称 = "借上社宅",              住居手当 = 25000 },
        new() { 住居SEQ = HousingSeq.Existing(3), 住居コード = "3", 住居名称 = "持家",                  住居手当 = 10000 },
        new() { 住居SEQ = HousingSeq.Existing(4), 住居コード = "4", 住居名称 = "賃貸（本人契約）",      住居手当 = 20000 },
        new() { 住居SEQ = HousingSeq.Existing(5), 住居コード = "5", 住居名称 = "その他",                住居手当 = 0 },
    };

    public Task<IReadOnlyList<HousingDto>> GetListAsync(GallenoSeq gallenoSeq)
        => Task.FromResult<IReadOnlyList<HousingDto>>(_rows.Select(r => r.Clone()).ToList());

    /// <summary>
    /// With SEQs 1 to 5 the next is 6. After deleting SEQ 5 it becomes 5 again, so a deleted number
    /// can be reused.
    /// </summary>
    private HousingSeq NextSeq()
        => HousingSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.住居SEQ.Value) + 1);

    public Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<HousingBatchItem> adds,
        IReadOnlyList<HousingBatchItem> updates,
        IReadOnlyList<HousingSeq> deleteSeqs)
    {
        var deleteSet = deleteSeqs.ToHashSet();
        // ToDictionary throws ArgumentException if two updates share a SEQ.
        var updateBySeq = updates.ToDictionary(u => u.住居SEQ);

        // 一意制約チェック
        var sendCodes = new List<string>();
        // Projects the codes after the save: each surviving row with its updated code where one
        // exists, plus the added codes. E.g. deleting SEQ 3, changing SEQ 4 to code "3" and adding
        // "6" gives 1,2,3,5,6, which has no duplicates.
        foreach (var r in _rows)
        {
            if (!deleteSet.Contains(r.住居SEQ))
                sendCodes.Add(updateBySeq.TryGetValue(r.住居SEQ, out var u) ? u.住居コード.Value : r.住居コード);
        }
        foreach (var a in adds)
            sendCodes.Add(a.住居コード.Value);

        // Empty codes are ignored and the comparison is case-sensitive. The throw happens before
        // any change, so a rejected batch leaves the rows untouched.
        var dup = sendCodes.Where(c => !string.IsNullOrEmpty(c))
            .GroupBy(c => c, StringComparer.Ordinal).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (dup.Count > 0) throw new GallenoMasterSaveDuplicateCodesException(dup);

        int insertedCount = 0, updatedCount = 0, deletedCount = 0;

        // Unknown SEQs are ignored and not counted.
        foreach (var seq in deleteSeqs)
        {
            int idx = _rows.FindIndex(r => r.住居SEQ == seq);
            if (idx >= 0) { _rows.RemoveAt(idx); deletedCount++; }
        }

        foreach (var a in adds)
        {
            // NextSeq runs once per add, so consecutive adds get increasing SEQs.
            _rows.Add(new HousingDto { 住居SEQ = NextSeq(), 住居コード = a.住居コード.Value ?? "", 住居名称 = a.住居名称 ?? "", 住居手当 = a.住居手当 });
            insertedCount++;
        }

        foreach (var u in updates)
        {
            // An update whose SEQ was deleted in the same batch finds no row and is not counted.
            var row = _rows.FirstOrDefault(r => r.住居SEQ == u.住居SEQ);
            if (row is not null) { row.住居コード = u.住居コード.Value ?? ""; row.住居名称 = u.住居名称 ?? ""; row.住居手当 = u.住居手当; updatedCount++; }
        }

        // The restored count is always 0 here, and the restored list is empty.
        return Task.FromResult(new GallenoMasterBatchSaveResult(insertedCount, updatedCount, deletedCount, 0, System.Array.Empty<GallenoMasterRestoredEntry>()));
    }

    /// <summary>一括登録。</summary>
    public Task<MasterImportResult> ImportAsync(
        IReadOnlyList<HousingImportRowDto> rows, int? gallenoSeq,
        DuplicateHandling duplicateHandling = default,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var res = new MasterImportResult();
        foreach (var row in rows)
        {
            // Rows without a code are skipped and not counted.
            if (string.IsNullOrEmpty(row.住居コード)) continue;
            // Rows inserted earlier in the same import are also found, so a code repeated in the
            // input is inserted once and then handled by the duplicate option.
            var ex = _rows.FirstOrDefault(r => r.住居コード == row.住居コード);

            if (ex is not null)
            {
                if (duplicateHandling == DuplicateHandling.Skip) { res.Skipped++; continue; }
                // Rows processed before the throw keep their changes.
                if (duplicateHandling == DuplicateHandling.Error)
                    throw new InvalidOperationException($"既存の住居コードが含まれています: {row.住居コード}");
                ex.住居名称 = row.住居名称 ?? "";
                // An allowance that fails to parse leaves the old value, while a new row gets 0
                // instead.
                if (int.TryParse(row.住居手当, out var updatedAllowance)) ex.住居手当 = updatedAllowance;
                res.Updated++;
            }
            else
            {
                _rows.Add(new HousingDto { 住居SEQ = NextSeq(), 住居コード = row.住居コード, 住居名称 = row.住居名称 ?? "", 住居手当 = int.TryParse(row.住居手当, out var newAllowance) ? newAllowance : 0 });
                res.Inserted++;
            }
        }
        return Task.FromResult(res);
    }
}
