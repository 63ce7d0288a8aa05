/*
 * Keeps a fund-organisation master and each organisation's rate periods in memory, acting as an
 * IKikinOrgService without a database. _rows holds the organisation records and _rates maps each
 * organisation code to its list of rate rows, so any operation that changes a code must also move
 * that code's _rates key. Two counters, _nextSeq and _nextRateSeq, hand out sequence numbers for
 * new organisations and new rate rows. Writes copy the incoming DTOs before storing them, and
 * GetAsync and GetRatesAsync return clones. A static history table resolves the nationwide pension
 * rate for a given date.
 */
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;

namespace Lanletro.Domain.CMN.Services.KikinOrg;

/// <summary>
/// 基金団体マスタ のインメモリ実装。
/// SPEC.md §3.1.1 参照。DB未接続時の開発・試験用。
/// </summary>
public class InMemoryKikinOrgService : IKikinOrgService
{
    /// <summary>
    /// Seed organisations. Their codes "01", "02" and "08" are the keys every method matches on,
    /// and their SEQs 1 to 3 sit below the starting _nextSeq, so new rows cannot reuse them.
    /// </summary>
    private readonly List<KikinOrgDto> _rows = new()
    {
        new KikinOrgDto
        {
            基金団体SEQ = KikinOrgSeq.Existing(1),
            基金団体コード = "01", 基金団体名称 = "東京総合厚生年金基金", 基金番号 = "1301",
            都道府県コード = "13", 郵便番号 = "1600023", 住所1 = "新宿区西新宿", 住所2 = "2-8-1",
            住所3 = "基金ビル10F", 電話番号 = "03-2222-3333", FAX番号 = "03-2222-3334",
            厚年料率設定区分 = "1", 六五歳以上設定区分 = "0", 賞与設定区分 = "1", 共済区分 = "0",
        },
        new KikinOrgDto
        {
            基金団体SEQ = KikinOrgSeq.Existing(2),
            基金団体コード = "02", 基金団体名称 = "近畿建設業厚生年金基金", 基金番号 = "2701",
            都道府県コード = "27", 郵便番号 = "5410041", 住所1 = "大阪市中央区北浜", 住所2 = "1-1-1",
            電話番号 = "06-4444-5555", FAX番号 = "06-4444-5556",
            厚年料率設定区分 = "2", 六五歳以上設定区分 = "1", 賞与設定区分 = "0", 共済区分 = "1",
        },
        new KikinOrgDto
        {
            基金団体SEQ = KikinOrgSeq.Existing(3),
            基金団体コード = "08", 基金団体名称 = "中部運輸厚生年金基金", 基金番号 = "2301",
            都道府県コード = "23", 郵便番号 = "4500002", 住所1 = "名古屋市中村区名駅", 住所2 = "4-5-6",
            電話番号 = "052-666-7777",
            厚年料率設定区分 = "1", 賞与設定区分 = "1",
        },
    };

    // 基金団体料率・適用期間（画面設計書 §10.2.10 / §10.4.10）
    private readonly Dictionary<string, List<KikinOrgRateDto>> _rates = new()
    {
        ["01"] = new List<KikinOrgRateDto>
        {
            new()
            {
                // Only code "01" has seeded rates. "02" and "08" have no _rates entry, so
                // GetRatesAsync returns an empty list for them. Seeded rate SEQs 1 and 2 lie below
                // the starting _nextRateSeq of 3.
                基金団体料率SEQ = KikinOrgRateSeq.Existing(1),
                適用開始日 = "20240401",
                厚年保険料率 = 9.10m,
                厚年基金_免除_料率 = 2.40m,
                厚年基金_料率 = 9.10m,
                厚年基金_掛金率 = 1.30m,
                厚年基金_合計 = 10.40m,
                厚年基金_個人男_料率 = 9.10m,
                厚年基金_個人男_掛金率 = 1.20m,
                厚年基金_個人男_合計 = 10.30m,
                厚年基金_個人女_料率 = 9.10m,
                厚年基金_個人女_掛金率 = 1.20m,
                厚年基金_個人女_合計 = 10.30m,
                六五歳以上設定区分 = "0",
                賞与設定区分 = "1",
                厚年基金_賞与_料率_事業主 = 9.10m,
                厚年基金_賞与_料率_個人 = 9.10m,
                厚年基金_賞与_掛金率_事業主 = 1.30m,
                厚年基金_賞与_掛金率_個人 = 1.20m,
            },
            new()
            {
                基金団体料率SEQ = KikinOrgRateSeq.Existing(2),
                適用開始日 = "20250401",
                厚年保険料率 = 9.15m,
                厚年基金_免除_料率 = 2.40m,
                厚年基金_料率 = 9.15m,
                厚年基金_掛金率 = 1.35m,
                厚年基金_合計 = 10.50m,
                厚年基金_個人男_料率 = 9.15m,
                厚年基金_個人男_掛金率 = 1.25m,
                厚年基金_個人男_合計 = 10.40m,
                厚年基金_個人女_料率 = 9.15m,
                厚年基金_個人女_掛金率 = 1.25m,
                厚年基金_個人女_合計 = 10.40m,
                六五歳以上設定区分 = "1",
                厚年基金_高齢者_掛金率_事業主 = 1.10m,
                厚年基金_高齢者_掛金率_個人 = 1.00m,
                賞与設定区分 = "1",
                厚年基金_賞与_料率_事業主 = 9.15m,
                厚年基金_賞与_料率_個人 = 9.15m,
                厚年基金_賞与_掛金率_事業主 = 1.35m,
                厚年基金_賞与_掛金率_個人 = 1.25m,
                厚年基金_賞与_高齢者_事業主 = 1.10m,
                厚年基金_賞与_高齢者_個人 = 1.00m,
            },
        },
    };

    /// <summary>厚生年金保険料率（全国一律）の改定履歴。区分 1=一般 / 2=坑内員・船員。</summary>
    private static readonly List<(string Kubun, string From, string To, decimal Rate)> _konenHistory =
        new()
        {
            ("1", "20200401", "20250331", 9.10m),
            ("2", "20200401", "20250331", 9.10m),
            ("1", "20250401", "99999999", 9.15m),
            ("2", "20250401", "99999999", 9.15m),
        };

    /// <summary>
    /// Next rate-row SEQ. It starts at 3 to follow the seeded 1 and 2, and WithSeqs and the diff
    /// adds in UpdateAsync advance it.
    /// </summary>
    private int _nextRateSeq = 3;

    /// <summary>
    /// Next organisation SEQ, taken by CreateAsync and by ImportAsync inserts. It starts at 100,
    /// well above the seeded 1 to 3.
    /// </summary>
    private int _nextSeq = 100;

    public InMemoryKikinOrgService()
    {
    }

    /// <summary>
    /// ToList builds a new list, so callers that add or remove items do not change _rows.
    /// </summary>
    public Task<IReadOnlyList<KikinOrgDto>> GetListAsync()
        => Task.FromResult<IReadOnlyList<KikinOrgDto>>(_rows.ToList());

    /// <summary>
    /// Matches the code exactly. When nothing matches, Clone receives null and the result is null,
    /// with no exception.
    /// </summary>
    public Task<KikinOrgDto?> GetAsync(KikinOrgCode code)
        => Task.FromResult(Clone(_rows.FirstOrDefault(r => r.基金団体コード == code.Value)));

    public Task CreateAsync(KikinOrgDto dto, IReadOnlyList<KikinOrgRateDto> rates)
    {
        // The duplicate check runs before anything is stored, so a rejected create leaves both
        // _rows and _rates unchanged.
        if (_rows.Any(r => r.基金団体コード == dto.基金団体コード))
        {
            throw new KikinOrgCodeDuplicateException();
        }
        var copy = Clone(dto)!;
        // Any SEQ on the incoming dto is replaced. For example, the first create gets 100 and the
        // next gets 101.
        copy.基金団体SEQ = KikinOrgSeq.Existing(_nextSeq++);
        _rows.Add(copy);
        // Replaces any rate list already stored under this code. Rates without a SEQ receive new
        // ones in WithSeqs.
        _rates[copy.基金団体コード] = WithSeqs(rates);
        return Task.CompletedTask;
    }

    public Task SaveWithRatesAsync(KikinOrgCode code, KikinOrgDto dto, IReadOnlyList<KikinOrgRateDto> rates)
    {
        // An unknown original code throws before any field is touched.
        var row = _rows.FirstOrDefault(r => r.基金団体コード == code.Value)
            ?? throw new InvalidOperationException(MsgText.NotFound("基金団体"));
        // Duplicates are checked only when the code changes, because keeping the same code is not
        // a clash with the row itself.
        if (dto.基金団体コード != code.Value && _rows.Any(r => r.基金団体コード == dto.基金団体コード))
        {
            throw new KikinOrgCodeDuplicateException();
        }
        row.基金団体コード = dto.基金団体コード;
        row.基金団体名称 = dto.基金団体名称;
        row.基金番号 = dto.基金番号;
        row.都道府県コード = dto.都道府県コード;
        row.郵便番号 = dto.郵便番号;
        row.住所1 = dto.住所1;
        row.住所2 = dto.住所2;
        row.住所3 = dto.住所3;
        row.電話番号 = dto.電話番号;
        row.FAX番号 = dto.FAX番号;
        row.共済区分 = dto.共済区分;
        // The old key is removed before the list is stored under the new code, so a rename re-keys
        // the rates. When the code is unchanged, this simply replaces the whole list with the
        // supplied one.
        _rates.Remove(code.RequiredValue());
        _rates[dto.基金団体コード] = WithSeqs(rates);
        return Task.CompletedTask;
    }

    /// <summary>
    /// 明細差分を反映した上で単体 UPDATE。SPEC.md §3.1.9（UPDATE 列リスト方式）。
    /// </summary>
    public Task UpdateAsync(KikinOrgCode code, UpdateKikinOrgRequest request)
    {
        var row = _rows.FirstOrDefault(r => r.基金団体コード == code.Value)
            ?? throw new InvalidOperationException(MsgText.NotFound("基金団体"));

        // The rename clash is checked before any field is written, so a rejected request leaves
        // the row untouched.
        if (request.ChangedFields.Contains("基金団体コード")
            && (string?)request.基金団体コード != code.Value
            && _rows.Any(r => r.基金団体コード == (string?)request.基金団体コード))
        {
            throw new KikinOrgCodeDuplicateException();
        }

        // Only fields named in ChangedFields are written, and each takes the request value as it
        // is, including null. The switch ignores names it does not list.
        foreach (var field in request.ChangedFields)
        {
            switch (field)
            {
                case "基金団体コード":
                    row.基金団体コード = (string?)request.基金団体コード;
                    break;
                case "基金団体名称":
                    row.基金団体名称 = request.基金団体名称;
                    break;
                case "基金番号":
                    row.基金番号 = request.基金番号;
                    break;
                case "都道府県コード":
                    row.都道府県コード = request.都道府県コード;
                    break;
                case "郵便番号":
                    row.郵便番号 = request.郵便番号;
                    break;
                case "住所1":
                    row.住所1 = request.住所1;
                    break;
                case "住所2":
                    row.住所2 = request.住所2;
                    break;
                case "住所3":
                    row.住所3 = request.住所3;
                    break;
                case "電話番号":
                    row.電話番号 = request.電話番号;
                    break;
                case "FAX番号":
                    row.FAX番号 = request.FAX番号;
                    break;
                case "共済区分":
                    row.共済区分 = request.共済区分;
                    break;
            }
        }

        // Captures the code after any rename for use as the new _rates key. The parameter code
        // still names the old key.
        var orgCode = row.基金団体コード;

        // 料率更新の指定方式（差分優先）
        var diff = request.RateChanges;
        // Three modes in priority order. A diff edits the existing list in place. Otherwise a full
        // Rates list replaces it. With neither, the list only moves to a renamed code.
        if (diff is not null)
        {
            // The existing list is taken by reference under the old code. If there is none, the
            // diff starts from an empty list.
            _rates.TryGetValue(code.RequiredValue(), out var list);
            list ??= new List<KikinOrgRateDto>();

            // 削除: DELETE 対象の SEQ に一致する行を除去
            var deleteSet = diff.DeleteSeqs.ToHashSet();
            // Rows with an unset SEQ can never match a delete.
            list.RemoveAll(p => !p.基金団体料率SEQ.IsUnset() && deleteSet.Contains(p.基金団体料率SEQ.Value));

            // 変更: SEQ 一致の行を差分で上書き
            foreach (var upd in diff.Updates)
            {
                // For example, an update carrying SEQ 2 replaces the 20250401 row of "01". An
                // update whose SEQ matches no row is dropped silently.
                var idx = list.FindIndex(p => p.基金団体料率SEQ == upd.基金団体料率SEQ);
                if (idx >= 0)
                {
                    list[idx] = upd.Clone();
                }
                // SEQ 一致の行が無い場合は skip
            }

            // 追加: SEQ を採番して追加
            foreach (var add in diff.Adds)
            {
                var row2 = add.Clone();
                // Added rows always get a fresh SEQ, even if they arrived with one.
                row2.基金団体料率SEQ = KikinOrgRateSeq.Existing(_nextRateSeq++);
                list.Add(row2);
            }

            // Removing before storing re-keys the list on a rename. When the code is unchanged,
            // the same list is stored back.
            _rates.Remove(code.RequiredValue());
            _rates[orgCode] = list;
        }
        else if (request.Rates is not null)
        {
            _rates.Remove(code.RequiredValue());
            _rates[orgCode] = WithSeqs(request.Rates);
        }
        else
        {
            // 料率変更なし（コード変更時は紐付けを張り替え）
            if (orgCode != code.Value && _rates.TryGetValue(code.RequiredValue(), out var moved))
            {
                _rates.Remove(code.RequiredValue());
                _rates[orgCode] = moved;
            }
        }
        return Task.CompletedTask;
    }

    public Task DeleteAsync(KikinOrgCode code)
    {
        // An unknown code removes nothing and raises no error. Both the row and its rate list go.
        _rows.RemoveAll(r => r.基金団体コード == code.Value);
        _rates.Remove(code.RequiredValue());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies each rate so the caller's objects are never stored. An existing SEQ is kept and an
    /// unset one gets the next counter value. Empty input gives an empty list.
    /// </summary>
    private List<KikinOrgRateDto> WithSeqs(IReadOnlyList<KikinOrgRateDto> rates)
    {
        var list = new List<KikinOrgRateDto>();
        foreach (var rate in rates)
        {
            var copy = rate.Clone();
            if (copy.基金団体料率SEQ.IsUnset())
            {
                copy.基金団体料率SEQ = KikinOrgRateSeq.Existing(_nextRateSeq++);
            }
            list.Add(copy);
        }
        return list;
    }

    public Task<IReadOnlyList<KikinOrgRateDto>> GetRatesAsync(KikinOrgCode code)
    {
        // A missing key and an empty list both yield a fresh empty list.
        if (!_rates.TryGetValue(code.RequiredValue(), out var list) || list.Count == 0)
        {
            return Task.FromResult<IReadOnlyList<KikinOrgRateDto>>(new List<KikinOrgRateDto>());
        }
        // Newest period first. With the eight-digit dates, 20250401 sorts before 20240401. Each
        // row is cloned.
        return Task.FromResult<IReadOnlyList<KikinOrgRateDto>>(
            list.OrderByDescending(r => r.適用開始日).Select(r => r.Clone()).ToList());
    }

    /// <summary>
    /// 厚生年金の保険料率（全国一律）を改定履歴から解決する。
    /// SPEC.md §4.3.60 / 画面設計書 §11.2。
    /// </summary>
    public Task<IReadOnlyList<KonenRateDto>> GetKonenRateAsync(string asOfDate)
        => Task.FromResult<IReadOnlyList<KonenRateDto>>(_konenHistory
            .Where(k => string.CompareOrdinal(asOfDate, k.From) >= 0
                && string.CompareOrdinal(asOfDate, k.To) <= 0)
            .OrderBy(k => k.Kubun)
            .Select(k => new KonenRateDto { 負担区分 = k.Kubun, 厚年保険料率 = k.Rate })
            .ToList());

    /// <summary>
    /// Copies every KikinOrgDto property one by one. Null in gives null out.
    /// </summary>
    private static KikinOrgDto? Clone(KikinOrgDto? s) => s is null
        ? null
        : new KikinOrgDto
        {
            基金団体SEQ = s.基金団体SEQ,
            基金団体コード = s.基金団体コード,
            基金団体名称 = s.基金団体名称,
            基金番号 = s.基金番号,
            都道府県コード = s.都道府県コード,
            郵便番号 = s.郵便番号,
            住所1 = s.住所1,
            住所2 = s.住所2,
            住所3 = s.住所3,
            電話番号 = s.電話番号,
            FAX番号 = s.FAX番号,
            厚年料率設定区分 = s.厚年料率設定区分,
            六五歳以上設定区分 = s.六五歳以上設定区分,
            賞与設定区分 = s.賞与設定区分,
            共済区分 = s.共済区分,
        };

    /// <summary>
    /// 基金団体マスタ のインメモリ帳票取込。SPEC.md §5.1 / §5.2。
    /// INSERT 中心の簡易実装（既存はスキップまたは上書き）。
    /// </summary>
    public Task<MasterImportResult> ImportAsync(
        IReadOnlyList<KikinOrgImportRowDto> rows,
        DuplicateHandling duplicateHandling = default,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Rows with an empty code are skipped without being counted. A DuplicateHandling.Error
        // abort leaves the rows already processed applied.
        var result = new MasterImportResult();
        foreach (var row in rows)
        {
            if (string.IsNullOrEmpty(row.基金団体コード))
            {
                continue;
            }
            var existing = _rows.FirstOrDefault(r => r.基金団体コード == row.基金団体コード);
            if (existing is not null)
            {
                // Any value other than Skip and Error overwrites the existing row and counts it as
                // Updated. The existing SEQ and code are kept.
                switch (duplicateHandling)
                {
                    case DuplicateHandling.Skip:
                        result.Skipped++;
                        break;
                    case DuplicateHandling.Error:
                        throw new InvalidOperationException(
                            $"既存の基金団体コードが含まれています: {row.基金団体コード}");
                    default:
                        existing.基金団体名称 = row.基金団体名称;
                        existing.基金番号 = row.基金番号;
                        existing.都道府県コード = row.都道府県コード;
                        existing.郵便番号 = row.郵便番号;
                        existing.住所1 = row.住所1;
                        existing.住所2 = row.住所2;
                        existing.電話番号 = row.電話番号;
                        existing.FAX番号 = row.FAX番号;
                        existing.共済区分 = row.共済区分;
                        result.Updated++;
                        break;
                }
            }
            else
            {
                // A new code is inserted with the next organisation SEQ and counted as Inserted.
                // No rate list is created for it.
                _rows.Add(new KikinOrgDto
                {
                    基金団体SEQ = KikinOrgSeq.Existing(_nextSeq++),
                    基金団体コード = row.基金団体コード,
                    基金団体名称 = row.基金団体名称,
                    基金番号 = row.基金番号,
                    都道府県コード = row.都道府県コード,
                    郵便番号 = row.郵便番号,
                    住所1 = row.住所1,
                    住所2 = row.住所2,
                    電話番号 = row.電話番号,
                    FAX番号 = row.FAX番号,
                    共済区分 = row.共済区分,
                });
                result.Inserted++;
            }
        }
        return Task.FromResult(result);
    }
}
