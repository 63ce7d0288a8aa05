/*
 * Implements an in-memory location service over a single mutable list seeded with two rows; every
 * method reads or changes that list. All methods ignore the galleno sequence, so every caller
 * shares one set of rows. Duplicate location codes are checked only on create, update and import.
 * New sequences come from NextSeq as one more than the current maximum. Update applies a field
 * only when it is named in ChangedFields and non-null, while bulk save overwrites a fixed set of
 * fields unconditionally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

/// <summary>
/// テスト・UI 開発用の in-memory 実装。
/// </summary>
public class InMemoryLocationService : ILocationService
{
    /// <summary>
    /// These are the seed rows present on construction, with sequences 1 and 2. NextSeq therefore
    /// starts new rows at 3.
    /// </summary>
    private readonly List<LocationDto> _rows = new()
    {
        new LocationDto
        {
            事業場SEQ = LocationSeq.Existing(1),
            事業場コード = "1",
            事業場名称 = "本社", 事業場カナ名 = "ホンシャ", 郵便番号 = "1000001",
            都道府県コード = "13", 住所1 = "千代田区", 住所2 = "千代田1-1",
            電話番号 = "03-1234-5678", 代表者氏名 = "山田太郎", 代表者職名 = "代表取締役",
        },
        new LocationDto
        {
            事業場SEQ = LocationSeq.Existing(2),
            事業場コード = "2",
            事業場名称 = "大阪支店", 事業場カナ名 = "オオサカシテン", 郵便番号 = "5300001",
            都道府県コード = "27", 住所1 = "大阪市北区", 住所2 = "梅田1-1",
            電話番号 = "06-1234-5678", 代表者氏名 = "鈴木花子", 代表者職名 = "支店長",
        },
    };

    /// <summary>
    /// Returns a new list of Clone() results rather than the stored row objects themselves.
    /// </summary>
    public Task<IReadOnlyList<LocationDto>> GetListAsync(GallenoSeq gallenoSeq)
        => Task.FromResult<IReadOnlyList<LocationDto>>(_rows.Select(r => r.Clone()).ToList());

    public Task<LocationSeq> CreateAsync(GallenoSeq gallenoSeq, CreateLocationRequest request)
    {
        // The stored code is compared with request.事業場コード.Value, and the new row stores that value
        // with null replaced by "".
        if (_rows.Any(r => r.事業場コード == request.事業場コード.Value))
            throw new LocationCodeDuplicateException();

        var seq = NextSeq();
        _rows.Add(new LocationDto
        {
            事業場SEQ = seq,
            事業場コード = request.事業場コード.Value ?? "",
            事業場名称 = request.事業場名称 ?? "",
            事業場カナ名 = request.事業場カナ名 ?? "",
            郵便番号 = request.郵便番号 ?? "",
            都道府県コード = request.都道府県コード ?? "",
            住所1 = request.住所1 ?? "",
            住所2 = request.住所2 ?? "",
            住所3 = request.住所3 ?? "",
            住所カナ1 = request.住所カナ1 ?? "",
            住所カナ2 = request.住所カナ2 ?? "",
            住所カナ3 = request.住所カナ3 ?? "",
            電話番号 = request.電話番号 ?? "",
            FAX番号 = request.FAX番号 ?? "",
            代表者氏名 = request.代表者氏名 ?? "",
            代表者カナ氏名 = request.代表者カナ氏名 ?? "",
            代表者職名 = request.代表者職名 ?? "",
        });
        return Task.FromResult(seq);
    }

    /// <summary>
    /// The next sequence is the highest existing value plus one, or 1 when the list is empty. With
    /// rows 1 and 5 the next is 6. After deleting the row holding the maximum, that number is
    /// handed out again.
    /// </summary>
    private LocationSeq NextSeq() => LocationSeq.Existing(_rows.Count == 0 ? 1 : _rows.Max(r => r.事業場SEQ.Value) + 1);

    public Task UpdateAsync(GallenoSeq gallenoSeq, LocationSeq 事業場SEQ, UpdateLocationRequest request)
    {
        var row = _rows.FirstOrDefault(r => r.事業場SEQ == 事業場SEQ);
        // An unknown sequence is silently ignored; no exception is raised.
        if (row == null) return Task.CompletedTask;

        // The code changes only when it is listed in ChangedFields and non-null. The duplicate
        // check skips the row being updated, so re-saving its own code passes.
        if (request.ChangedFields.Contains("事業場コード") && (request.事業場コード.Value is { } newCode))
        {
            if (_rows.Any(r => r.事業場SEQ != 事業場SEQ && r.事業場コード == newCode))
                throw new LocationCodeDuplicateException();
            row.事業場コード = newCode;
        }

        Apply(request, "事業場名称", request.事業場名称, v => row.事業場名称 = v);
        Apply(request, "事業場カナ名", request.事業場カナ名, v => row.事業場カナ名 = v);
        Apply(request, "郵便番号", request.郵便番号, v => row.郵便番号 = v);
        Apply(request, "都道府県コード", request.都道府県コード, v => row.都道府県コード = v);
        Apply(request, "住所1", request.住所1, v => row.住所1 = v);
        Apply(request, "住所2", request.住所2, v => row.住所2 = v);
        Apply(request, "住所3", request.住所3, v => row.住所3 = v);
        Apply(request, "住所カナ1", request.住所カナ1, v => row.住所カナ1 = v);
        Apply(request, "住所カナ2", request.住所カナ2, v => row.住所カナ2 = v);
        Apply(request, "住所カナ3", request.住所カナ3, v => row.住所カナ3 = v);
        Apply(request, "電話番号", request.電話番号, v => row.電話番号 = v);
        Apply(request, "FAX番号", request.FAX番号, v => row.FAX番号 = v);
        Apply(request, "代表者氏名", request.代表者氏名, v => row.代表者氏名 = v);
        Apply(request, "代表者カナ氏名", request.代表者カナ氏名, v => row.代表者カナ氏名 = v);
        Apply(request, "代表者職名", request.代表者職名, v => row.代表者職名 = v);

        return Task.CompletedTask;
    }

    /// <summary>
    /// A field is set only when it is both listed in ChangedFields and non-null, so an update can
    /// never clear a field to null.
    /// </summary>
    private static void Apply(UpdateLocationRequest req, string field, string? value, System.Action<string> set)
    {
        if (!req.ChangedFields.Contains(field)) return;
        if (value == null) return;
        set(value);
    }

    /// <summary>
    /// Items whose sequence is not found are skipped, and the returned count includes only matched
    /// rows. For example, 3 items with one unknown sequence returns 2.
    /// </summary>
    public Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkLocationItem> items)
    {
        var count = 0;
        foreach (var item in items)
        {
            var row = _rows.FirstOrDefault(r => r.事業場SEQ == item.事業場SEQ);
            if (row == null) continue;
            // These ten fields are overwritten whatever their values, with no ChangedFields check.
            // 都道府県コード, 住所2, 住所3 and the code itself are left unchanged.
            row.事業場名称 = item.事業場名称;
            row.事業場カナ名 = item.事業場カナ名;
            row.郵便番号 = item.郵便番号;
            row.住所1 = item.住所1;
            row.住所カナ1 = item.住所カナ1;
            row.電話番号 = item.電話番号;
            row.FAX番号 = item.FAX番号;
            row.代表者氏名 = item.代表者氏名;
            row.代表者カナ氏名 = item.代表者カナ氏名;
            row.代表者職名 = item.代表者職名;
            count++;
        }
        return Task.FromResult(count);
    }

    public Task DeleteAsync(GallenoSeq gallenoSeq, LocationSeq 事業場SEQ)
    {
        // Removes every row with this sequence. Nothing happens if none exists.
        _rows.RemoveAll(r => r.事業場SEQ == 事業場SEQ);
        return Task.CompletedTask;
    }

    public Task<MasterImportResult> ImportAsync(IReadOnlyList<LocationImportRowDto> rows, GallenoSeq jgyseq, DuplicateHandling duplicateHandling = default, IReadOnlyList<string>? boundFieldIds = null)
    {
        var r = new MasterImportResult();
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // A row with an empty code is recorded as failed with its zero-based index, and "" is
            // added to FailedCodes.
            if (string.IsNullOrEmpty(row.事業場コード))
            {
                r.Failed++;
                r.FailedCodes.Add(row.事業場コード ?? string.Empty);
                r.FailedRows.Add(new MasterImportFailedRow(i, "必須項目が未設定です", false));
                continue;
            }
            // Rows inserted earlier in the same call are also matched here. If the code "9"
            // appears twice, the first is inserted and the second is handled as an existing row.
            var existing = _rows.FirstOrDefault(x => x.事業場コード == row.事業場コード);
            if (existing != null)
            {
                // Skip only counts the row. Error throws partway through the loop, and rows
                // already inserted or updated in this call stay changed. Any other setting
                // overwrites the existing row.
                if (duplicateHandling == DuplicateHandling.Skip) r.Skipped++;
                else if (duplicateHandling == DuplicateHandling.Error)
                    throw new System.InvalidOperationException("既存の事業場コードが含まれています: " + row.事業場コード);
                else
                {
                    // The overwrite replaces nulls with "" and leaves 住所3 and 住所カナ3 unchanged.
                    existing.事業場名称 = row.事業場名称 ?? "";
                    existing.事業場カナ名 = row.事業場カナ名 ?? "";
                    existing.郵便番号 = row.郵便番号 ?? "";
                    existing.都道府県コード = row.都道府県コード ?? "";
                    existing.住所1 = row.住所1 ?? "";
                    existing.住所2 = row.住所2 ?? "";
                    existing.住所カナ1 = row.住所カナ1 ?? "";
                    existing.住所カナ2 = row.住所カナ2 ?? "";
                    existing.電話番号 = row.電話番号 ?? "";
                    existing.FAX番号 = row.FAX番号 ?? "";
                    existing.代表者氏名 = row.代表者氏名 ?? "";
                    existing.代表者カナ氏名 = row.代表者カナ氏名 ?? "";
                    existing.代表者職名 = row.代表者職名 ?? "";
                    r.Updated++;
                }
            }
            else
            {
                // NextSeq is evaluated per insert, so inserting two new rows after seeds 1 and 2
                // gives them 3 and 4.
                _rows.Add(new LocationDto
                {
                    事業場SEQ = NextSeq(),
                    事業場コード = row.事業場コード,
                    事業場名称 = row.事業場名称 ?? "", 事業場カナ名 = row.事業場カナ名 ?? "", 郵便番号 = row.郵便番号 ?? "",
                    都道府県コード = row.都道府県コード ?? "", 住所1 = row.住所1 ?? "", 住所2 = row.住所2 ?? "",
                    住所カナ1 = row.住所カナ1 ?? "", 住所カナ2 = row.住所カナ2 ?? "",
                    電話番号 = row.電話番号 ?? "", FAX番号 = row.FAX番号 ?? "",
                    代表者氏名 = row.代表者氏名 ?? "", 代表者カナ氏名 = row.代表者カナ氏名 ?? "", 代表者職名 = row.代表者職名 ?? "",
                });
                r.Inserted++;
            }
        }
        return Task.FromResult(r);
    }
}
