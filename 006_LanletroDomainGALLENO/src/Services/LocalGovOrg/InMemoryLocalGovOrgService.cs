/*
 * In-memory store for 団体コード rows, seeded with three entries, that serves list, create, update,
 * bulk save, delete and import calls. Every method works on the same `_rows` list and ignores its
 * GallenoSeq argument, so all callers share one data set. Lookups match on exact 団体コード equality.
 * Reads hand out copies, while the write paths change the stored objects in place.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.LocalGovOrg;

/// <summary>
/// 団体独自情報サービスのインメモリ実装（DB 未接続時）。
/// </summary>
public class InMemoryLocalGovOrgService : ILocalGovOrgService
{
    /// <summary>
    /// Mutable backing list shared by all methods. Seeded rows have no 団体名, so it stays "".
    /// </summary>
    private readonly List<LocalGovOrgDto> _rows =
    [
        new() { 団体コード = "13101", 徴収義務者番号 = "1000012345" },
        new() { 団体コード = "14100", 徴収義務者番号 = "1400034567" },
        new() { 団体コード = "27100", 徴収義務者番号 = "2700045678" },
    ];

    /// <summary>
    /// Each row is cloned, so a caller that edits the returned DTOs does not change the stored
    /// rows.
    /// </summary>
    public Task<IReadOnlyList<LocalGovOrgDto>> GetListAsync(GallenoSeq gallenoSeq)
        => Task.FromResult<IReadOnlyList<LocalGovOrgDto>>(
            _rows.Select(r => r.Clone()).ToList());

    public Task CreateAsync(GallenoSeq gallenoSeq, CreateLocalGovOrgRequest request)
    {
        // Duplicate codes are rejected before insert, so existing codes stay unique. A null
        // request field is stored as "".
        if (_rows.Any(r => r.団体コード == request.団体コード))
            throw new LocalGovOrgCodeDuplicateException();
        _rows.Add(new LocalGovOrgDto { 団体コード = request.団体コード ?? "", 徴収義務者番号 = request.徴収義務者番号 ?? "" });
        return Task.CompletedTask;
    }

    public Task UpdateAsync(GallenoSeq gallenoSeq, string 団体コード, UpdateLocalGovOrgRequest request)
    {
        // An unknown code is a silent no-op rather than an error.
        var row = _rows.FirstOrDefault(r => r.団体コード == 団体コード);
        if (row is null) return Task.CompletedTask;
        // Changes the number only when the field is listed in ChangedFields and has a non-null
        // value.
        if (request.ChangedFields.Contains("徴収義務者番号") && request.徴収義務者番号 is not null)
            row.徴収義務者番号 = request.徴収義務者番号;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Updates only rows that already exist and never inserts. Unknown codes are skipped. For
    /// example, items 13101 and 99999 return 1.
    /// </summary>
    public Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkLocalGovOrgItem> items)
    {
        var affected = 0;
        foreach (var item in items)
        {
            var row = _rows.FirstOrDefault(r => r.団体コード == item.団体コード);
            if (row is not null)
            {
                row.徴収義務者番号 = item.徴収義務者番号;
                affected++;
            }
        }
        return Task.FromResult(affected);
    }

    /// <summary>
    /// Removes every match. A missing code does nothing.
    /// </summary>
    public Task DeleteAsync(GallenoSeq gallenoSeq, string 団体コード)
    {
        _rows.RemoveAll(r => r.団体コード == 団体コード);
        return Task.CompletedTask;
    }

    public Task<Lanletro.Shared.Import.MasterImportResult> ImportAsync(IReadOnlyList<LocalGovOrgImportRowDto> rows, GallenoSeq 事業所SEQ, DuplicateHandling duplicateHandling = default, IReadOnlyList<string>? boundFieldIds = null)
    {
        var result = new Lanletro.Shared.Import.MasterImportResult();

        foreach (var row in rows)
        {
            // Rows with a blank code are dropped without being counted in the result.
            if (string.IsNullOrEmpty(row.団体コード)) continue;

            // Rows inserted earlier in the same batch count as existing. So if "50000" appears
            // twice, the first is Inserted and the second is handled as a duplicate.
            var existing = _rows.FirstOrDefault(r => r.団体コード == row.団体コード);
            if (existing is not null)
            {
                if (duplicateHandling == DuplicateHandling.Skip)
                {
                    result.Skipped++;
                    continue;
                }

                // The throw leaves rows handled earlier in this call already applied.
                if (duplicateHandling == DuplicateHandling.Error)
                    throw new InvalidOperationException($"既存の団体コードが含まれています: {row.団体コード}");

                existing.徴収義務者番号 = row.徴収義務者番号 ?? "";
                result.Updated++;
            }
            else
            {
                _rows.Add(new LocalGovOrgDto { 団体コード = row.団体コード, 徴収義務者番号 = row.徴収義務者番号 ?? "" });
                result.Inserted++;
            }
        }

        return Task.FromResult(result);
    }
}
