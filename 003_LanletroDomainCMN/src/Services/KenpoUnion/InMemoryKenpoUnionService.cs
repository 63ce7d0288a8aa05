/*
 * Holds health insurance union rows in a list and each union's rate history in a dictionary keyed
 * by union code string, both seeded with sample data, and serves them as completed tasks. Reads
 * hand back clones, so callers edit copies rather than the stored objects. The two counters are
 * shared by every path that creates a row or a rate period, so each new row or period gets the
 * next number. Because rates are keyed by code, any path that changes a union's code must move its
 * rate list to the new key.
 */
using System.Linq;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

public class InMemoryKenpoUnionService : IKenpoUnionService
{
    /// <summary>
    /// Seed rows with SEQs 1 to 4; only code "001" gets rate periods in _rates, so the other three
    /// start with none.
    /// </summary>
    private readonly List<KenpoUnionDto> _rows = new()
    {
        new KenpoUnionDto { 健保組合SEQ = KenpoUnionSeq.Existing(1), 健保組合コード = "001", 健保組合名称 = "東京デモ健康保険組合", 保険者番号 = "06130012", 都道府県コード = "13", 郵便番号 = "1000005", 住所1 = "千代田区丸の内", 住所2 = "1-1-1", 電話番号 = "03-1111-2222", FAX番号 = "03-1111-2223", メモ = "サンプル", 健組介護保険料調整方法 = "1", 健組調整保険料調整方法 = "1", 資格取得届名称 = "資格取得", 資格喪失届名称 = "資格喪失", 算定基礎届名称 = "算定基礎", 月額変更届名称 = "月額変更", 賞与支払届名称 = "賞与支払", 被扶養者異動届名称 = "被扶養者異動" },
        new KenpoUnionDto { 健保組合SEQ = KenpoUnionSeq.Existing(2), 健保組合コード = "002", 健保組合名称 = "関東機械工業健康保険組合", 保険者番号 = "06140025", 都道府県コード = "14", 郵便番号 = "2200012", 住所1 = "横浜市西区みなとみらい", 住所2 = "2-3-4", 電話番号 = "045-333-4444", FAX番号 = "045-333-4445", 健組介護保険料調整方法 = "0", 健組調整保険料調整方法 = "0" },
        new KenpoUnionDto { 健保組合SEQ = KenpoUnionSeq.Existing(3), 健保組合コード = "010", 健保組合名称 = "大阪商工健康保険組合", 保険者番号 = "06270033", 都道府県コード = "27", 郵便番号 = "5300001", 住所1 = "大阪市北区梅田", 住所2 = "3-1-1", 電話番号 = "06-5555-6666" },
        new KenpoUnionDto { 健保組合SEQ = KenpoUnionSeq.Existing(4), 健保組合コード = "021", 健保組合名称 = "愛知製造業健康保険組合", 保険者番号 = "06230041", 都道府県コード = "23", 郵便番号 = "4600003", 住所1 = "名古屋市中区錦", 住所2 = "1-2-3", 電話番号 = "052-777-8888", メモ = "テスト組合" },
    };

    /// <summary>
    /// Each list holds one entry per period, identified by its 適用開始日 string in yyyyMMdd form. The
    /// later Max and OrderByDescending calls compare these strings, so ordering depends on that
    /// fixed width: "20251001" sorts after "20240401".
    /// </summary>
    private readonly Dictionary<string, List<SyahoRateViewDto>> _rates = new()
    {
        ["001"] = new()
        {
            new SyahoRateViewDto { 健保組合料率SEQ = KenpoUnionRateSeq.Existing(10000001), 適用開始日 = "20240401",
                従業員 = new SyahoRateBurden { 健保料率 = 4.900m, 特定料率 = 0.300m, 調整料率 = 0m, 小計料率 = 4.900m, 合計料率 = 5.800m, 賞与料率 = 4.900m, 介護料率 = 0.900m, 賞与介護料率 = 0.900m },
                事業主 = new SyahoRateBurden { 健保料率 = 4.900m, 特定料率 = 0m, 調整料率 = 0m, 小計料率 = 4.900m, 合計料率 = 5.800m, 賞与料率 = 4.900m, 介護料率 = 0.900m, 賞与介護料率 = 0.900m } },
            new SyahoRateViewDto { 健保組合料率SEQ = KenpoUnionRateSeq.Existing(10000002), 適用開始日 = "20251001",
                従業員 = new SyahoRateBurden { 健保料率 = 5.000m, 特定料率 = 0.300m, 調整料率 = 0m, 小計料率 = 5.000m, 合計料率 = 5.900m, 賞与料率 = 5.000m, 介護料率 = 0.900m, 賞与介護料率 = 0.900m },
                事業主 = new SyahoRateBurden { 健保料率 = 5.000m, 特定料率 = 0m, 調整料率 = 0m, 小計料率 = 5.000m, 合計料率 = 5.900m, 賞与料率 = 5.000m, 介護料率 = 0.900m, 賞与介護料率 = 0.900m } },
        },
    };

    /// <summary>
    /// Both start above the seeded values (rows 1–4, rates up to 10000002), so new numbers do not
    /// collide with seed data.
    /// </summary>
    private int _nextSeq = 100, _nextRateSeq = 10000003;

    // ===== KenpoUnion =====
    public Task<IReadOnlyList<KenpoUnionDto>> GetListAsync() => Task.FromResult<IReadOnlyList<KenpoUnionDto>>(_rows.Select(Clone).Select(r => r!).ToList());
    /// <summary>
    /// Returns null when no row has the code, since Clone passes null through.
    /// </summary>
    public Task<KenpoUnionDto?> GetAsync(KenpoUnionCode code) => Task.FromResult(Clone(_rows.FirstOrDefault(r => r.健保組合コード == code.Value)));

    public Task CreateAsync(CreateKenpoUnionRequest request, SaveSyahoRateRequest? rateDraft = null)
    {
        // The duplicate check runs before any state changes, so a rejected create uses up no
        // sequence numbers.
        if (_rows.Any(r => r.健保組合コード == request.健保組合コード)) throw new KenpoUnionCodeDuplicateException();
        var dto = FromCreate(request);
        dto.健保組合SEQ = KenpoUnionSeq.Existing(_nextSeq++);
        // A draft with a blank start date is ignored, and a rate SEQ is taken only when the draft
        // is actually stored.
        if (rateDraft != null && !string.IsNullOrWhiteSpace(rateDraft.適用開始日))
            _rates[dto.健保組合コード] = new List<SyahoRateViewDto> { BuildView(rateDraft, KenpoUnionRateSeq.Existing(_nextRateSeq++)) };
        _rows.Add(dto);
        return Task.CompletedTask;
    }

    public Task UpdateAsync(KenpoUnionCode code, UpdateKenpoUnionRequest request)
    {
        // A missing code throws InvalidOperationException before anything is changed.
        var row = _rows.FirstOrDefault(r => r.健保組合コード == code.Value) ?? throw new InvalidOperationException(MsgText.NotFound("健保組合"));
        // The duplicate check applies only when the code is listed as changed and actually
        // differs, so re-sending the union's own code is allowed.
        if (request.ChangedFields.Contains("健保組合コード") && request.健保組合コード != code.Value && _rows.Any(r => r.健保組合コード == request.健保組合コード)) throw new KenpoUnionCodeDuplicateException();
        // Only fields named in ChangedFields are copied; any name not matched by a case is
        // ignored.
        foreach (var f in request.ChangedFields)
        {
            switch (f)
            {
                case "健保組合コード": row.健保組合コード = request.健保組合コード; break;
                case "健保組合名称": row.健保組合名称 = request.健保組合名称; break;
                case "保険者番号": row.保険者番号 = request.保険者番号; break;
                case "都道府県コード": row.都道府県コード = request.都道府県コード; break;
                case "郵便番号": row.郵便番号 = request.郵便番号; break;
                case "住所1": row.住所1 = request.住所1; break;
                case "住所2": row.住所2 = request.住所2; break;
                case "電話番号": row.電話番号 = request.電話番号; break;
                case "FAX番号": row.FAX番号 = request.FAX番号; break;
                case "健組介護保険料調整方法": row.健組介護保険料調整方法 = request.健組介護保険料調整方法; break;
                case "健組調整保険料調整方法": row.健組調整保険料調整方法 = request.健組調整保険料調整方法; break;
                case "メモ": row.メモ = request.メモ; break;
                // 料率は記録の入口が別
            }
        }
        // The six notification names are overwritten on every update, whether or not they appear
        // in ChangedFields.
        row.資格取得届名称 = request.資格取得届名称; row.資格喪失届名称 = request.資格喪失届名称;
        row.算定基礎届名称 = request.算定基礎届名称; row.月額変更届名称 = request.月額変更届名称;
        row.賞与支払届名称 = request.賞与支払届名称; row.被扶養者異動届名称 = request.被扶養者異動届名称;
        // codeStr is the code after the update; the code argument still holds the old key, which
        // the branches below use to find and remove the old rate entry.
        var codeStr = row.健保組合コード;
        // RateChanges があれば差分適用、なければ Rates で差替、どちらもなければ料率を保持(コード変更時はキーを付替)。
        if (request.RateChanges is { } c)
        {
            // When a list already exists it is edited in place, otherwise deletes and updates act
            // on an empty list and only the adds survive.
            var list = _rates.TryGetValue(code.RequiredValue(nameof(code)), out var rl) ? rl : new List<SyahoRateViewDto>();
            var deleteSet = c.DeleteSeqs.ToHashSet();
            // Entries whose SEQ is unset are never removed by a delete.
            list.RemoveAll(p => !p.健保組合料率SEQ.IsUnset() && deleteSet.Contains(p.健保組合料率SEQ.Value));
            foreach (var upd in c.Updates)
            {
                // An update replaces the entry with the same SEQ and keeps that SEQ; an update
                // whose SEQ is not found is dropped silently.
                var idx = list.FindIndex(p => p.健保組合料率SEQ == upd.健保組合料率SEQ);
                if (idx >= 0) list[idx] = BuildView(upd, upd.健保組合料率SEQ);
            }
            foreach (var add in c.Adds) list.Add(BuildView(add, KenpoUnionRateSeq.Existing(_nextRateSeq++)));
            // Removing the old key and then storing under codeStr moves the list when the code
            // changed; when it did not, the same key is simply stored again.
            _rates.Remove(code.RequiredValue(nameof(code))); _rates[codeStr] = list;
        }
        else if (request.Rates != null) { _rates.Remove(code.RequiredValue(nameof(code))); _rates[codeStr] = request.Rates.Select(r => BuildView(r, KenpoUnionRateSeq.Existing(_nextRateSeq++))).ToList(); }
        else if (codeStr != code.Value && _rates.TryGetValue(code.RequiredValue(nameof(code)), out var list)) // キー変更→料率集合をキー付替
        { _rates.Remove(code.RequiredValue(nameof(code))); _rates[codeStr] = list; }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deleting a code that does not exist is not an error; both removals simply do nothing.
    /// </summary>
    public Task DeleteAsync(KenpoUnionCode code)
    {
        _rows.RemoveAll(r => r.健保組合コード == code.Value);
        _rates.Remove(code.RequiredValue(nameof(code)));
        return Task.CompletedTask;
    }

    // ===== 料率。内部キー=健保組合コード=組合入口 code.Value。 =====
    public Task<SyahoRateViewDto?> GetRateAsync(KenpoUnionCode code, string? startDate = null)
    {
        // A union with no entry or an empty list gives null.
        if (!_rates.TryGetValue(code.RequiredValue(nameof(code)), out var rates) || rates.Count == 0) return Task.FromResult<SyahoRateViewDto?>(null);
        // Without a startDate the latest period by string order is picked. With one, only an exact
        // match is returned, not the period in effect on that date: asking for "20250101" on the
        // seed data gives null.
        var target = startDate ?? rates.Max(p => p.適用開始日);
        var hit = rates.FirstOrDefault(p => p.適用開始日 == target);
        return Task.FromResult(hit?.Clone());
    }

    public Task<IReadOnlyList<SyahoRatePeriodDto>> GetRatePeriodsAsync(KenpoUnionCode code)
    {
        // Gives an empty list rather than null when there are no periods.
        if (!_rates.TryGetValue(code.RequiredValue(nameof(code)), out var rates) || rates.Count == 0) return Task.FromResult<IReadOnlyList<SyahoRatePeriodDto>>(new List<SyahoRatePeriodDto>());
        // Periods come out newest first.
        return Task.FromResult<IReadOnlyList<SyahoRatePeriodDto>>(rates.Select(p => new SyahoRatePeriodDto { 適用開始日 = p.適用開始日 }).OrderByDescending(p => p.適用開始日).ToList());
    }

    public Task SaveRateAsync(KenpoUnionCode code, SaveSyahoRateRequest request)
    {
        // A blank start date makes the save a silent no-op.
        if (string.IsNullOrWhiteSpace(request.適用開始日)) return Task.CompletedTask;
        // Creates the union's rate list on first save.
        if (!_rates.TryGetValue(code.RequiredValue(nameof(code)), out var rates)) _rates[code.RequiredValue(nameof(code))] = rates = new List<SyahoRateViewDto>();
        // Saving an existing start date replaces that period, and the replacement gets a fresh SEQ
        // instead of the old one.
        rates.RemoveAll(p => p.適用開始日 == request.適用開始日);
        rates.Add(BuildView(request, KenpoUnionRateSeq.Existing(_nextRateSeq++)));
        return Task.CompletedTask;
    }

    // ===== 料率を従たる行として扱う =====
    public Task<IReadOnlyList<SyahoRateViewDto>> GetRatesAsync(KenpoUnionCode code)
    {
        // Same empty-list rule as GetRatePeriodsAsync; results are clones, newest first.
        if (!_rates.TryGetValue(code.RequiredValue(nameof(code)), out var rates) || rates.Count == 0) return Task.FromResult<IReadOnlyList<SyahoRateViewDto>>(new List<SyahoRateViewDto>());
        return Task.FromResult<IReadOnlyList<SyahoRateViewDto>>(
            rates.OrderByDescending(p => p.適用開始日).Select(p => p.Clone()).ToList());
    }

    /// <summary>
    /// dto is copied and must not be null, since Clone's result is dereferenced with the
    /// null-forgiving operator.
    /// </summary>
    public Task CreateAsync(KenpoUnionDto dto, IReadOnlyList<SyahoRateViewDto> rates)
    {
        if (_rows.Any(r => r.健保組合コード == dto.健保組合コード)) throw new KenpoUnionCodeDuplicateException();
        var copy = Clone(dto)!; copy.健保組合SEQ = KenpoUnionSeq.Existing(_nextSeq++);
        _rows.Add(copy);
        // An empty rate list leaves the union with no _rates entry at all.
        if (rates.Count > 0) _rates[copy.健保組合コード] = WithSeqs(rates);
        return Task.CompletedTask;
    }

    public Task SaveWithRatesAsync(KenpoUnionCode code, KenpoUnionDto dto, IReadOnlyList<SyahoRateViewDto> rates)
    {
        // Unlike UpdateAsync, every field of dto is copied, with no changed-field filter.
        var row = _rows.FirstOrDefault(r => r.健保組合コード == code.Value) ?? throw new InvalidOperationException(MsgText.NotFound("健保組合"));
        // A code change to one already used by another union is rejected before any field is
        // written.
        if (dto.健保組合コード != code.Value && _rows.Any(r => r.健保組合コード == dto.健保組合コード)) throw new KenpoUnionCodeDuplicateException();
        row.健保組合コード = dto.健保組合コード;
        row.健保組合名称 = dto.健保組合名称; row.保険者番号 = dto.保険者番号; row.都道府県コード = dto.都道府県コード;
        row.郵便番号 = dto.郵便番号; row.住所1 = dto.住所1; row.住所2 = dto.住所2;
        row.電話番号 = dto.電話番号; row.FAX番号 = dto.FAX番号;
        row.健組介護保険料調整方法 = dto.健組介護保険料調整方法; row.健組調整保険料調整方法 = dto.健組調整保険料調整方法;
        row.メモ = dto.メモ;
        row.資格取得届名称 = dto.資格取得届名称; row.資格喪失届名称 = dto.資格喪失届名称;
        row.算定基礎届名称 = dto.算定基礎届名称; row.月額変更届名称 = dto.月額変更届名称;
        row.賞与支払届名称 = dto.賞与支払届名称; row.被扶養者異動届名称 = dto.被扶養者異動届名称;
        // The whole rate set is replaced: the old key is dropped first, and an empty rates list
        // leaves the union with no rates.
        _rates.Remove(code.RequiredValue(nameof(code)));
        if (rates.Count > 0) _rates[row.健保組合コード] = WithSeqs(rates); // 料率集合を差替
        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies each rate, keeping any SEQ it already has and numbering only those left unset, so
    /// rates read earlier keep their SEQs when saved back.
    /// </summary>
    private List<SyahoRateViewDto> WithSeqs(IReadOnlyList<SyahoRateViewDto> rates)
    {
        var list = new List<SyahoRateViewDto>();
        foreach (var r in rates) { var c = r.Clone(); if (c.健保組合料率SEQ.IsUnset()) c.健保組合料率SEQ = KenpoUnionRateSeq.Existing(_nextRateSeq++); list.Add(c); }
        return list;
    }

    /// <summary>
    /// The two burden objects are cloned so the stored view does not share them with the request.
    /// </summary>
    private static SyahoRateViewDto BuildView(SaveSyahoRateRequest req, KenpoUnionRateSeq seq) => new()
    {
        健保組合料率SEQ = seq, 適用開始日 = req.適用開始日,
        従業員 = req.従業員.Clone(), 事業主 = req.事業主.Clone()
    };

    private static KenpoUnionDto FromCreate(CreateKenpoUnionRequest s) => new()
    {
        健保組合コード = s.健保組合コード,
        健保組合名称 = s.健保組合名称, 保険者番号 = s.保険者番号, 都道府県コード = s.都道府県コード,
        郵便番号 = s.郵便番号, 住所1 = s.住所1, 住所2 = s.住所2,
        電話番号 = s.電話番号, FAX番号 = s.FAX番号,
        健組介護保険料調整方法 = s.健組介護保険料調整方法, 健組調整保険料調整方法 = s.健組調整保険料調整方法,
        メモ = s.メモ,
        資格取得届名称 = s.資格取得届名称, 資格喪失届名称 = s.資格喪失届名称, 算定基礎届名称 = s.算定基礎届名称,
        月額変更届名称 = s.月額変更届名称, 賞与支払届名称 = s.賞与支払届名称, 被扶養者異動届名称 = s.被扶養者異動届名称
    };

    /// <summary>
    /// A field-by-field copy used both to protect stored rows on read and to copy incoming dtos on
    /// create.
    /// </summary>
    private static KenpoUnionDto? Clone(KenpoUnionDto? s) => s == null ? null : new KenpoUnionDto
    {
        健保組合SEQ = s.健保組合SEQ,
        健保組合コード = s.健保組合コード,
        健保組合名称 = s.健保組合名称, 保険者番号 = s.保険者番号, 都道府県コード = s.都道府県コード,
        郵便番号 = s.郵便番号, 住所1 = s.住所1, 住所2 = s.住所2,
        電話番号 = s.電話番号, FAX番号 = s.FAX番号,
        健組介護保険料調整方法 = s.健組介護保険料調整方法, 健組調整保険料調整方法 = s.健組調整保険料調整方法,
        メモ = s.メモ,
        資格取得届名称 = s.資格取得届名称, 資格喪失届名称 = s.資格喪失届名称, 算定基礎届名称 = s.算定基礎届名称,
        月額変更届名称 = s.月額変更届名称, 賞与支払届名称 = s.賞与支払届名称, 被扶養者異動届名称 = s.被扶養者異動届名称
    };
    // 健保組合コードをキーに新規/更新、健組固有項目01～06→各届名称。料率は取り込まない。
    public Task<Lanletro.Shared.Import.MasterImportResult> ImportAsync(IReadOnlyList<KenpoUnionImportRowDto> rows, Lanletro.Shared.Import.DuplicateHandling duplicateHandling = Lanletro.Shared.Import.DuplicateHandling.Overwrite, IReadOnlyList<string>? boundFieldIds = null)
    {
        // Counts only inserts, updates and skips; rows with an empty code are passed over without
        // being counted.
        var result = new Lanletro.Shared.Import.MasterImportResult();
        foreach (var row in rows)
        {
            if (string.IsNullOrEmpty(row.健保組合コード)) continue;
            // Matches against rows already in the list, including rows added earlier in this same
            // import, so a code repeated in the input is inserted once and then handled as a
            // duplicate.
            var hit = _rows.FirstOrDefault(r => r.健保組合コード == row.健保組合コード);
            if (hit != null)
            {
                if (duplicateHandling == Lanletro.Shared.Import.DuplicateHandling.Skip) { result.Skipped++; continue; }
                // Error mode throws mid-loop, and rows processed before the failing one stay
                // applied.
                if (duplicateHandling == Lanletro.Shared.Import.DuplicateHandling.Error) throw new InvalidOperationException("既存の健保組合コードが含まれています: " + row.健保組合コード);
                hit.健保組合名称 = row.健保組合名称;
                hit.保険者番号 = row.保険者番号; hit.都道府県コード = row.都道府県コード;
                hit.郵便番号 = row.郵便番号; hit.住所1 = row.住所1; hit.住所2 = row.住所2; hit.電話番号 = row.電話番号; hit.FAX番号 = row.FAX番号;
                hit.健組介護保険料調整方法 = row.健組介護保険料調整方法; hit.健組調整保険料調整方法 = row.健組調整保険料調整方法;
                // The six numbered import fields map in order 01 to 06 onto the six notification
                // names.
                hit.資格取得届名称 = row.健組固有項目01; hit.資格喪失届名称 = row.健組固有項目02; hit.算定基礎届名称 = row.健組固有項目03; hit.月額変更届名称 = row.健組固有項目04; hit.賞与支払届名称 = row.健組固有項目05; hit.被扶養者異動届名称 = row.健組固有項目06;
                hit.メモ = row.メモ;
                result.Updated++;
            }
            else
            {
                // New rows take the next SEQ from the shared counter; no rate entries are created
                // for them.
                _rows.Add(new KenpoUnionDto
                {
                    健保組合SEQ = KenpoUnionSeq.Existing(_nextSeq++),
                    健保組合コード = row.健保組合コード, 健保組合名称 = row.健保組合名称,
                    保険者番号 = row.保険者番号, 都道府県コード = row.都道府県コード,
                    郵便番号 = row.郵便番号, 住所1 = row.住所1, 住所2 = row.住所2, 電話番号 = row.電話番号, FAX番号 = row.FAX番号,
                    健組介護保険料調整方法 = row.健組介護保険料調整方法, 健組調整保険料調整方法 = row.健組調整保険料調整方法,
                    資格取得届名称 = row.健組固有項目01, 資格喪失届名称 = row.健組固有項目02, 算定基礎届名称 = row.健組固有項目03, 月額変更届名称 = row.健組固有項目04, 賞与支払届名称 = row.健組固有項目05, 被扶養者異動届名称 = row.健組固有項目06,
                    メモ = row.メモ
                });
                result.Inserted++;
            }
        }
        return Task.FromResult(result);
    }
}
