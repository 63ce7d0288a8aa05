/*
 * Keeps 所定労働 master rows in a private list seeded with two entries, and serves list, create,
 * update, bulk rename, delete and import against that list. Per-year data is not stored here:
 * GetListAsync, CreateWithYearsAsync and UpdateWithYearsAsync read and write it through the
 * injected ISyoteiWorkService. A new SEQ is the current maximum plus one. CreateAsync and both
 * update paths keep 所定労働コード unique by throwing SyoteiCodeDuplicateException.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働台帳のメモリ実装（開発・テスト用）。
/// </summary>
public class InMemorySyoteiService : ISyoteiService
{
    private readonly ISyoteiWorkService _work;

    /// <summary>
    /// The seed rows use SEQ 1 and 2 with codes 01 and 02, so the first CreateAsync returns SEQ 3.
    /// </summary>
    private readonly List<SyoteiDto> _rows = new()
    {
        new SyoteiDto { 所定労働SEQ = SyoteiSeq.Existing(1), 所定労働コード = "01", 所定労働名称 = "通常勤務", 所定労働起算月度 = "04", 所定労働起算日付 = "0401", 法定休日曜日 = "0", 所定休日曜日 = "6", 一日所定時間 = 480 },
        new SyoteiDto { 所定労働SEQ = SyoteiSeq.Existing(2), 所定労働コード = "02", 所定労働名称 = "時短勤務", 所定労働起算月度 = "04", 所定労働起算日付 = "0401", 法定休日曜日 = "0", 所定休日曜日 = "6", 一日所定時間 = 360 }
    };

    public InMemorySyoteiService(ISyoteiWorkService work)
    {
        _work = work;
    }

    public async Task<IReadOnlyList<SyoteiDto>> GetListAsync(GallenoSeq gallenoSeq)
    {
        // Rows are handed out through Clone, and the year settings below are attached to those
        // results rather than set on _rows.
        var list = _rows.Select(r => r.Clone()).ToList();
        // 年度設定区分も返す（1画面用）
        foreach (var row in list)
        {
            // This makes one GetAllAsync call per row. The years are sorted by 年度数値 and then
            // reduced to the year and its 最終設定区分.
            var years = await _work.GetAllAsync(gallenoSeq, row.所定労働SEQ);
            row.年度設定区分 = years
                .OrderBy(d => d.Year.年度数値)
                .Select(d => new SyoteiYearSettingDto
                {
                    所定労働年度 = d.Year.所定労働年度,
                    所定労働最終設定区分 = d.Year.所定労働最終設定区分,
                })
                .ToList();
        }
        return list;
    }

    public Task<SyoteiSeq> CreateAsync(GallenoSeq gallenoSeq, CreateSyoteiRequest request)
    {
        // Codes are compared as exact strings, so "1" and "01" count as different codes.
        if (_rows.Any(r => r.所定労働コード == (string)request.所定労働コード))
            throw new SyoteiCodeDuplicateException();

        // The new SEQ is the maximum plus one, not the count plus one. With rows 1 and 3 the next
        // SEQ is 4. If the highest row was deleted, its SEQ is handed out again: with rows 1 and
        // 2, deleting 2 makes the next SEQ 2.
        var seq = SyoteiSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.所定労働SEQ.Value) + 1);
        _rows.Add(new SyoteiDto
        {
            所定労働SEQ = seq,
            所定労働コード = request.所定労働コード.Value ?? "",
            所定労働名称 = request.所定労働名称 ?? "",
            所定労働起算月度 = request.所定労働起算月度 ?? "",
            所定労働起算日付 = request.所定労働起算日付 ?? "",
            法定休日曜日 = request.法定休日曜日 ?? "",
            所定休日曜日 = request.所定休日曜日 ?? "",
            一日所定時間 = request.一日所定時間,
            基準月オフセット区分 = request.基準月オフセット区分,
        });
        return Task.FromResult(seq);
    }

    public async Task<SyoteiSeq> CreateWithYearsAsync(GallenoSeq gallenoSeq, CreateSyoteiRequest request, IReadOnlyList<SaveSyoteiWorkRequest> years)
    {
        // The master row is added first so its SEQ exists for the year saves. If a save throws,
        // the row stays and the remaining years are not saved.
        var seq = await CreateAsync(gallenoSeq, request);
        foreach (var y in years)
            await _work.SaveAsync(gallenoSeq, seq, y);
        return seq;
    }

    public async Task UpdateWithYearsAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ, CreateSyoteiRequest request, IReadOnlyList<SaveSyoteiWorkRequest> years)
    {
        var existing = _rows.FirstOrDefault(r => r.所定労働SEQ == 所定労働SEQ);
        // An unknown SEQ returns without an exception and without touching any years.
        if (existing is null) return;

        // A null code skips the duplicate check and is then stored as an empty string.
        var newCode = request.所定労働コード.Value;
        if (newCode != null && _rows.Any(r => r.所定労働SEQ != 所定労働SEQ && r.所定労働コード == newCode))
            throw new SyoteiCodeDuplicateException();

        existing.所定労働コード = request.所定労働コード.Value ?? "";
        existing.所定労働名称 = request.所定労働名称 ?? "";
        existing.所定労働起算月度 = request.所定労働起算月度 ?? "";
        existing.所定労働起算日付 = request.所定労働起算日付 ?? "";
        existing.法定休日曜日 = request.法定休日曜日 ?? "";
        existing.所定休日曜日 = request.所定休日曜日 ?? "";
        existing.一日所定時間 = request.一日所定時間;
        existing.基準月オフセット区分 = request.基準月オフセット区分;

        // Years are replaced rather than merged: every stored year is deleted first and then the
        // given list is saved, so the stored years end up matching years. An empty list clears
        // them all.
        var currentYears = await _work.GetAllAsync(gallenoSeq, 所定労働SEQ);
        foreach (var y in currentYears)
            await _work.DeleteYearAsync(gallenoSeq, 所定労働SEQ, y.Year.所定労働年度);

        foreach (var y in years)
            await _work.SaveAsync(gallenoSeq, 所定労働SEQ, y);
    }

    public Task UpdateAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ, UpdateSyoteiRequest request)
    {
        var row = _rows.FirstOrDefault(r => r.所定労働SEQ == 所定労働SEQ);
        if (row == null) return Task.CompletedTask;

        // Only fields named in ChangedFields are touched. A listed field whose value is null keeps
        // its old value, so this path cannot clear a field.
        if (request.ChangedFields.Contains("所定労働コード"))
        {
            var newCode = request.所定労働コード.Value;
            if (newCode != null && _rows.Any(r => r.所定労働SEQ != 所定労働SEQ && r.所定労働コード == newCode))
                throw new SyoteiCodeDuplicateException();
            if (newCode != null) row.所定労働コード = newCode;
        }
        if (request.ChangedFields.Contains("所定労働名称"))
            if (request.所定労働名称 != null) row.所定労働名称 = request.所定労働名称;
        if (request.ChangedFields.Contains("所定労働起算月度"))
            if (request.所定労働起算月度 != null) row.所定労働起算月度 = request.所定労働起算月度;
        if (request.ChangedFields.Contains("所定労働起算日付"))
            if (request.所定労働起算日付 != null) row.所定労働起算日付 = request.所定労働起算日付;
        if (request.ChangedFields.Contains("法定休日曜日"))
            if (request.法定休日曜日 != null) row.法定休日曜日 = request.法定休日曜日;
        if (request.ChangedFields.Contains("所定休日曜日"))
            if (request.所定休日曜日 != null) row.所定休日曜日 = request.所定休日曜日;
        if (request.ChangedFields.Contains("一日所定時間"))
            if (request.一日所定時間.HasValue) row.一日所定時間 = request.一日所定時間.Value;
        if (request.ChangedFields.Contains("基準月オフセット区分"))
            if (request.基準月オフセット区分.HasValue) row.基準月オフセット区分 = request.基準月オフセット区分.Value;

        return Task.CompletedTask;
    }

    public Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkSyoteiItem> items)
    {
        var saved = 0;
        foreach (var item in items)
        {
            // Only the name is updated. SEQ values with no matching row are skipped and not
            // counted, so the result can be smaller than items.Count.
            var row = _rows.FirstOrDefault(r => r.所定労働SEQ == item.所定労働SEQ);
            if (row == null) continue;
            row.所定労働名称 = item.所定労働名称;
            saved++;
        }
        return Task.FromResult(saved);
    }

    public Task DeleteAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ)
    {
        // Removing an unknown SEQ changes nothing and does not throw.
        _rows.RemoveAll(r => r.所定労働SEQ == 所定労働SEQ);
        return Task.CompletedTask;
    }

    public Task<MasterImportResult> ImportAsync(IReadOnlyList<SyoteiImportRowDto> rows, int? jgyseq, DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite, IReadOnlyList<string>? boundFieldIds = null)
    {
        var result = new MasterImportResult();
        foreach (var row in rows)
        {
            // Rows without a code are dropped without raising any counter in the result.
            if (string.IsNullOrEmpty(row.所定労働コード)) continue;

            // The lookup runs against the live list. A code repeated within one import therefore
            // finds the row inserted earlier in the same call, and that row is updated or skipped.
            var existing = _rows.FirstOrDefault(r => r.所定労働コード == row.所定労働コード);
            if (existing is not null)
            {
                switch (duplicateHandling)
                {
                    case DuplicateHandling.Skip:
                        result.Skipped++;
                        continue;
                    case DuplicateHandling.Error:
                        // Rows handled before this one stay applied, and the exception stops the
                        // rest.
                        throw new InvalidOperationException("既存の所定労働コードが含まれています: " + row.所定労働コード);
                    default:
                        existing.所定労働名称 = row.所定労働名称 ?? "";
                        existing.所定労働起算月度 = row.所定労働起算月度 ?? "";
                        existing.所定労働起算日付 = row.所定労働起算日付 ?? "";
                        // An unparsable number keeps the existing value here, while null text
                        // fields are overwritten with empty strings. For an inserted row, an
                        // unparsable number becomes 0 instead.
                        existing.基準月オフセット区分 = int.TryParse(row.基準月オフセット区分, out var b1) ? (BaseMonthOffset)b1 : existing.基準月オフセット区分;
                        existing.法定休日曜日 = row.法定休日曜日 ?? "";
                        existing.所定休日曜日 = row.所定休日曜日 ?? "";
                        existing.一日所定時間 = int.TryParse(row.一日所定時間, out var h1) ? h1 : existing.一日所定時間;
                        result.Updated++;
                        break;
                }
            }
            else
            {
                // Imported rows get the next 所定労働SEQ in the same way as CreateAsync, so lookups
                // by SEQ find them.
                _rows.Add(new SyoteiDto
                {
                    所定労働SEQ = SyoteiSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.所定労働SEQ.Value) + 1),
                    所定労働コード = row.所定労働コード,
                    所定労働名称 = row.所定労働名称 ?? "",
                    所定労働起算月度 = row.所定労働起算月度 ?? "",
                    所定労働起算日付 = row.所定労働起算日付 ?? "",
                    基準月オフセット区分 = int.TryParse(row.基準月オフセット区分, out var b1) ? (BaseMonthOffset)b1 : 0,
                    法定休日曜日 = row.法定休日曜日 ?? "",
                    所定休日曜日 = row.所定休日曜日 ?? "",
                    一日所定時間 = int.TryParse(row.一日所定時間, out var h) ? h : 0
                });
                result.Inserted++;
            }
        }
        return Task.FromResult(result);
    }
}
