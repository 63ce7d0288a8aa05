/*
 * Serves the payroll system group interface from an instance list seeded with two rows and a
 * static list of office closing days, with no HTTP. Reads return copies, so callers cannot change
 * the stored rows through them. SaveBatchAsync checks codes against the state the batch would
 * produce before changing anything, then applies deletes, adds and updates in that order.
 * ImportAsync matches rows by canonical code and applies the duplicate-handling mode row by row.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

public class InMemoryPayrollSystemGroupService : IPayrollSystemGroupService
{
    /// <summary>
    /// Shared by every call on this instance; SaveBatchAsync and ImportAsync change it in place.
    /// </summary>
    private readonly List<PayrollSystemGroupDto> _rows = new()
    {
        new PayrollSystemGroupDto { 体系グループSEQ = PayrollSystemGroupSeq.Existing(1), 体系グループコード = "01", 体系グループ名称 = "月給社員", 締日 = "20", 支払日 = "25", 支払月区分 = "1", 支払休日区分 = "1", 月度表示 = "1" },
        new PayrollSystemGroupDto { 体系グループSEQ = PayrollSystemGroupSeq.Existing(2), 体系グループコード = "02", 体系グループ名称 = "日給社員", 締日 = "99", 支払日 = "10", 支払月区分 = "2", 支払休日区分 = "2", 月度表示 = "1" },
    };

    public Task<IReadOnlyList<PayrollSystemGroupDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        // Each row is a MemberwiseClone, so editing a returned DTO's fields does not touch _rows.
        return Task.FromResult<IReadOnlyList<PayrollSystemGroupDto>>(_rows.Select(r => r.Clone()).ToList());
    }

    /// <summary>締日一覧（モック）</summary>
    private static readonly List<OfficeClosingDay> _closingDays = new()
    {
        // 事業所 1: 締日 20 / 99 の2体系
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(1), 締日 = "20" },
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(1), 締日 = "99" },
        // 事業所 2: 締日 99 単独
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(2), 締日 = "99" },
        // 事業所 3: 締日 15 単独
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(3), 締日 = "15" },
        // 事業所 6: 締日 10 / 25
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(6), 締日 = "10" },
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(6), 締日 = "25" },
        // 事業所 10: 締日 05
        new OfficeClosingDay { 事業所SEQ = GallenoSeq.Existing(10), 締日 = "05" },
    };

    public Task<IReadOnlyList<OfficeClosingDay>> GetClosingDaysAsync()
    {
        // Entries for all offices are returned, each copied into a new object so the static list
        // stays unchanged.
        return Task.FromResult<IReadOnlyList<OfficeClosingDay>>(
            _closingDays.Select(c => new OfficeClosingDay { 事業所SEQ = c.事業所SEQ, 締日 = c.締日 }).ToList());
    }

    /// <summary>
    /// Max plus one, or 1 when empty. With seqs 1 and 2 the next is 3; after deleting 2 it is 2
    /// again. Each add inserts before the next call, so two adds in a row get 3 and 4.
    /// </summary>
    private PayrollSystemGroupSeq NextSeq() =>
        PayrollSystemGroupSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.体系グループSEQ.Value) + 1);

    public Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<PayrollSystemGroupBatchItem> adds,
        IReadOnlyList<PayrollSystemGroupBatchItem> updates,
        IReadOnlyList<PayrollSystemGroupSeq> deleteSeqs)
    {
        var deleteSet = deleteSeqs.ToHashSet();
        // ToDictionary throws if two updates share a seq.
        var updateBySeq = updates.ToDictionary(u => u.体系グループSEQ);

        var codesForDupCheck = new List<string>();
        foreach (var r in _rows)
        {
            if (deleteSet.Contains(r.体系グループSEQ))
                continue;
            // A surviving row contributes its updated code if an update targets it, else its
            // stored code, so the check sees codes as they would be after the save.
            codesForDupCheck.Add(updateBySeq.TryGetValue(r.体系グループSEQ, out var ub) ? ub.体系グループコード.Value : r.体系グループコード);
        }

        foreach (var a in adds)
            codesForDupCheck.Add(a.体系グループコード.Value);

        // Null and empty codes are ignored. Codes are grouped by canonical form, and each group
        // with more than one member contributes all its spellings, with exact repeats removed. Two
        // adds both coded "05" give ["05"].
        var duplicateCodes = codesForDupCheck
            .Where(c => !string.IsNullOrEmpty(c))
            .GroupBy(c => PayrollSystemGroupValidation.CanonicalizeCode(c), StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // Thrown before any delete, add or update, so a rejected batch leaves _rows as it was.
        if (duplicateCodes.Count > 0)
            throw new GallenoMasterSaveDuplicateCodesException(duplicateCodes);

        var created = 0;
        var updated = 0;
        var deleted = 0;

        foreach (var seq in deleteSeqs)
        {
            var idx = _rows.FindIndex(r => r.体系グループSEQ == seq);
            // Seqs that are not found are ignored and not counted.
            if (idx >= 0)
            {
                _rows.RemoveAt(idx);
                deleted++;
            }
        }

        foreach (var a in adds)
        {
            _rows.Add(new PayrollSystemGroupDto
            {
                体系グループSEQ = NextSeq(),
                体系グループコード = a.体系グループコード.Value ?? "",
                体系グループ名称 = a.体系グループ名称 ?? "",
                締日 = a.締日 ?? "",
                支払日 = a.支払日 ?? "",
                支払月区分 = a.支払月区分 ?? "",
                支払休日区分 = a.支払休日区分 ?? "",
                月度表示 = a.月度表示 ?? "",
            });
            created++;
        }

        foreach (var u in updates)
        {
            // Updates run after deletes, so an update for a seq deleted in the same batch finds
            // nothing and is skipped uncounted.
            var target = _rows.FirstOrDefault(r => r.体系グループSEQ == u.体系グループSEQ);
            if (target is null)
                continue;
            target.体系グループコード = u.体系グループコード.Value ?? "";
            target.体系グループ名称 = u.体系グループ名称 ?? "";
            target.締日 = u.締日 ?? "";
            target.支払日 = u.支払日 ?? "";
            target.支払月区分 = u.支払月区分 ?? "";
            target.支払休日区分 = u.支払休日区分 ?? "";
            target.月度表示 = u.月度表示 ?? "";
            updated++;
        }

        // Skipped is always 0 here and no restored entries are reported.
        return Task.FromResult(new GallenoMasterBatchSaveResult(created, updated, deleted, 0, Array.Empty<GallenoMasterRestoredEntry>()));
    }

    public Task<MasterImportResult> ImportAsync(
        IReadOnlyList<PayrollSystemGroupImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var result = new MasterImportResult();
        foreach (var row in rows)
        {
            // Rows without a code are dropped without being counted.
            if (string.IsNullOrEmpty(row.体系グループコード))
                continue;
            // Matching here compares canonical codes, like SaveBatchAsync.
            var existing = _rows.FirstOrDefault(r => PayrollSystemGroupValidation.CanonicalizeCode(r.体系グループコード) == PayrollSystemGroupValidation.CanonicalizeCode(row.体系グループコード));
            // The lookup sees rows inserted earlier in this import, so a second row with the same
            // canonical code counts as existing.
            if (existing != null)
            {
                if (duplicateHandling == DuplicateHandling.Skip)
                {
                    result.Skipped++;
                    continue;
                }
                if (duplicateHandling == DuplicateHandling.Error)
                    throw new InvalidOperationException($"既存の体系グループコードが含まれています: {row.体系グループコード}");
                // Any mode other than Skip or Error overwrites. The stored code and seq are kept,
                // and every other field is replaced, with null turned into an empty string.
                existing.体系グループ名称 = row.体系グループ名称 ?? "";
                existing.締日 = row.締日 ?? "";
                existing.支払日 = row.支払日 ?? "";
                existing.支払月区分 = row.支払月区分 ?? "";
                existing.支払休日区分 = row.支払休日区分 ?? "";
                existing.月度表示 = row.月度表示 ?? "";
                result.Updated++;
            }
            else
            {
                _rows.Add(new PayrollSystemGroupDto
                {
                    体系グループSEQ = NextSeq(),
                    体系グループコード = row.体系グループコード,
                    体系グループ名称 = row.体系グループ名称 ?? "",
                    締日 = row.締日 ?? "",
                    支払日 = row.支払日 ?? "",
                    支払月区分 = row.支払月区分 ?? "",
                    支払休日区分 = row.支払休日区分 ?? "",
                    月度表示 = row.月度表示 ?? "",
                });
                result.Inserted++;
            }
        }
        return Task.FromResult(result);
    }
}
