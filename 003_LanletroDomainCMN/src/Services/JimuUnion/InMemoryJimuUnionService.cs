/*
 * Keeps union master rows in a list, and each union's labour-insurance number rows and bank
 * account rows in two dictionaries keyed by union code, all in process memory. Create, update,
 * delete and import change these stores directly, and each child dictionary key must follow the
 * row's current code, so an update that renames a code moves its child entries. GetAsync and the
 * child getters hand out Clone results. GetListAsync hands out a new list that holds the stored
 * row objects themselves. Two counters starting at 100 number new union rows and new bank rows.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// IJimuUnionService のインメモリ実装。
///
/// 使い方:
/// - Program.cs で DB 接続が無い環境の DI 登録に使う。
/// - xUnit 等の単体テストでサービスロジックを検証するときに使う。
///
/// 初期データ: 固定データ。
/// </summary>
public class InMemoryJimuUnionService : IJimuUnionService
{
    /// <summary>
    /// Seed rows use codes "01", "02" and "05" with SEQ 1 to 3; only "01" has child entries in the
    /// dictionaries below.
    /// </summary>
    private readonly List<JimuUnionDto> _rows = new()
    {
        new JimuUnionDto { 事務組合SEQ=JimuUnionSeq.Existing(1), 事務組合コード = "01", 事務組合名称 = "東京労働保険事務組合", 都道府県コード = "13", 郵便番号 = "1050011", 住所1 = "港区芝公園", 住所2 = "1-2-3", 住所3 = "事務組合会館3F", 電話番号 = "03-3333-4444", FAX番号 = "03-3333-4445", 代表者職名 = "理事長", 代表者氏名 = "田中 一郎", 担当者氏名 = "佐藤 花子", 法人番号登録有無 = "1", 法人番号 = "9234567890123", 登録番号 = "12345678", 予備欄01 = "予備A" },
        new JimuUnionDto { 事務組合SEQ=JimuUnionSeq.Existing(2), 事務組合コード = "02", 事務組合名称 = "神奈川県商工会事務組合", 都道府県コード = "14", 郵便番号 = "2310023", 住所1 = "横浜市中区山下町", 住所2 = "10-1", 電話番号 = "045-555-6666", FAX番号 = "045-555-6667", 代表者職名 = "会長", 代表者氏名 = "鈴木 次郎", 担当者氏名 = "高橋 三郎", 法人番号登録有無 = "0", 法人番号 = "2345678901234", 登録番号 = "23456789" },
        new JimuUnionDto { 事務組合SEQ=JimuUnionSeq.Existing(3), 事務組合コード = "05", 事務組合名称 = "大阪中小企業労働保険事務組合", 都道府県コード = "27", 郵便番号 = "5400008", 住所1 = "大阪市中央区大手前", 住所2 = "2-1-1", 電話番号 = "06-7777-8888", 代表者職名 = "理事長", 代表者氏名 = "山本 四郎", 法人番号登録有無 = "0", 法人番号 = "3456789012345", 登録番号 = "34567890" },
    };

    // 事務組合労保番号と口座は JimuUnionDto 本体とは別の配列。
    // 再 SELECT 等で上書きされないことを保つため、別リストで保持する。
    // 事務組合労保番号: 保険種別FK・保険者番号FK を持たない。

    private readonly Dictionary<string, List<JimuUnionRohoDto>> _rohoRows = new()
    {
        ["01"] = new()
        {
            new() { 事務組合労働保険設定区分 = "0", 事務組合労働保険末尾区分 = "0", 労保番号1 = "13", 労保番号2 = "1", 労保番号3 = "01", 労保番号4 = "123450" },
            new() { 事務組合労働保険設定区分 = "0", 事務組合労働保険末尾区分 = "1", 労保番号1 = "13", 労保番号2 = "1", 労保番号3 = "01", 労保番号4 = "123451" }
        }
    };

    // 口座: 銀行・支店の名称も非正規化して持つ（ADR-0010）
    private readonly Dictionary<string, List<JimuUnionBankAccountDto>> _bankRows = new()
    {
        ["01"] = new()
        {
            new() { 事務組合口座SEQ = JimuUnionBankSeq.Existing(1), 事務組合口座コード = "01", 全銀銀行コード = "0001", 全銀支店コード = "001", 銀行名称="みずほ銀行", 支店名称="東京営業部", 預金種別 = "1", 口座番号 = "1234567", 口座名義 = "トウキョウロウドウホケンジムクミアイ" },
            new() { 事務組合口座SEQ = JimuUnionBankSeq.Existing(2), 事務組合口座コード = "03", 全銀銀行コード = "0005", 全銀支店コード = "100", 銀行名称="三菱ＵＦＪ銀行", 支店名称="本店", 預金種別 = "2", 口座番号 = "7654321", 口座名義 = "トウキョウロウドウホケンジムクミアイ" },
        }
    };
    /// <summary>
    /// Shared by CreateAsync and UpdateAsync and only ever incremented, so a bank SEQ is not handed
    /// out twice while this instance lives.
    /// </summary>
    private int _nextBankSeq = 100;   // 新規追加用の採番カウンタ（既定の 1・2 と衝突しない起点）

    /// <summary>
    /// Shared by CreateAsync and the insert path of ImportAsync; the seeds use 1 to 3, so the first
    /// new row gets 100, the next 101.
    /// </summary>
    private int _nextSeq = 100; // 新規追加用

    // ── 取得（事業所照会・controller-design-081 と同型の引き）──────────────────────
    public Task<IReadOnlyList<JimuUnionDto>> GetListAsync()
        => Task.FromResult<IReadOnlyList<JimuUnionDto>>(_rows.ToList());

    /// <summary>
    /// The match goes through Clone, so editing the returned object does not change the stored row;
    /// null comes back when no row has the code.
    /// </summary>
    public Task<JimuUnionDto?> GetAsync(JimuUnionCode code)
        => Task.FromResult(Clone(_rows.FirstOrDefault(r => r.事務組合コード == code.Value)));

    public Task CreateAsync(CreateJimuUnionRequest request)
    {
        // 同一コードでの先行登録があれば重複例外
        if (_rows.Any(r => r.事務組合コード == request.事務組合コード))
        {
            // Thrown before anything is added, so a duplicate leaves the list and both
            // dictionaries unchanged.
            throw new JimuUnionCodeDuplicateException();
        }
        // The registration flag falls back to "0" when the request leaves it null.
        _rows.Add(new JimuUnionDto
        {
            // SEQ は画面から受け取らず、このストア（本番は DB の sequence）の責務で採番する
            事務組合SEQ = JimuUnionSeq.Existing(_nextSeq++),
            事務組合コード = request.事務組合コード,
            事務組合名称 = request.事務組合名称,
            都道府県コード = request.都道府県コード,
            郵便番号 = request.郵便番号,
            住所1 = request.住所1,
            住所2 = request.住所2,
            住所3 = request.住所3,
            電話番号 = request.電話番号,
            FAX番号 = request.FAX番号,
            代表者職名 = request.代表者職名,
            代表者氏名 = request.代表者氏名,
            担当者氏名 = request.担当者氏名,
            法人番号登録有無 = request.法人番号登録有無 ?? "0",
            法人番号 = request.法人番号,
            登録番号 = request.登録番号,
            予備欄01 = request.予備欄01,
            予備欄02 = request.予備欄02,
            予備欄03 = request.予備欄03,
        });

        // 事務組合労保番号: キー付けは「入力された コード」
        var rohoKey = request.事務組合コード.RequiredValue();
        // Any child lists already under this key are dropped first, so a create that sends no
        // children leaves none stored.
        _rohoRows.Remove(rohoKey);
        _bankRows.Remove(rohoKey);
        if (request.RohoNumbers is { Count: > 0 })
        {
            // A null or empty list stores nothing, and the key stays absent; the getters then
            // return an empty list.
            _rohoRows[rohoKey] = request.RohoNumbers.Select(r => r.Clone()).ToList();
        }
        if (request.BankAccounts is { Count: > 0 })
        {
            // Any SEQ sent on the request is overwritten; with the counter at 100, two accounts
            // get SEQ 100 and 101 and the counter ends at 102.
            _bankRows[rohoKey] = request.BankAccounts
                .Select(b => { var c = b.Clone(); c.事務組合口座SEQ = JimuUnionBankSeq.Existing(_nextBankSeq++); return c; }).ToList();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the fields named in ChangedFields are copied onto the stored row; a field that is not
    /// named keeps its value even if the request carries one.
    /// </summary>
    public Task UpdateAsync(JimuUnionCode code, UpdateJimuUnionRequest request)
    {
        // Fails when no stored row has the code, before any check or change.
        var row = _rows.FirstOrDefault(r => r.事務組合コード == code.Value)
                  ?? throw new InvalidOperationException(MsgText.NotFound("事務組合"));

        // 事務組合コードを入力された値へ変更して、既に使われている値なら重複例外
        if (request.ChangedFields.Contains("事務組合コード")
            && request.事務組合コード != code.Value
            && _rows.Any(r => r.事務組合コード == request.事務組合コード))
        {
            // The duplicate check runs before any field is written, so a rejected rename leaves
            // the row as it was; resending the row's own code passes.
            throw new JimuUnionCodeDuplicateException();
        }

        // A listed name is copied even when the request value is null, and unlike create there is
        // no "0" default for the registration flag; names that match no case are ignored.
        foreach (var grp in request.ChangedFields)
        {
            switch (grp)
            {
                case "事務組合コード": row.事務組合コード = request.事務組合コード; break;
                case "事務組合名称": row.事務組合名称 = request.事務組合名称; break;
                case "都道府県コード": row.都道府県コード = request.都道府県コード; break;
                case "郵便番号": row.郵便番号 = request.郵便番号; break;
                case "住所1": row.住所1 = request.住所1; break;
                case "住所2": row.住所2 = request.住所2; break;
                case "住所3": row.住所3 = request.住所3; break;
                case "電話番号": row.電話番号 = request.電話番号; break;
                case "FAX番号": row.FAX番号 = request.FAX番号; break;
                case "代表者職名": row.代表者職名 = request.代表者職名; break;
                case "代表者氏名": row.代表者氏名 = request.代表者氏名; break;
                case "担当者氏名": row.担当者氏名 = request.担当者氏名; break;
                case "法人番号登録有無": row.法人番号登録有無 = request.法人番号登録有無; break;
                case "法人番号": row.法人番号 = request.法人番号; break;
                case "登録番号": row.登録番号 = request.登録番号; break;
                case "予備欄01": row.予備欄01 = request.予備欄01; break;
                case "予備欄02": row.予備欄02 = request.予備欄02; break;
                case "予備欄03": row.予備欄03 = request.予備欄03; break;
            }
        }

        // 配列の キー を コードの変更に合わせる（解消ロードは入力コードで引くため）
        var finalCode = row.事務組合コード ?? code.RequiredValue();
        // finalCode falls back to the old code if the row's code became null. Renaming "01" to
        // "09" moves both child lists from "01" to "09", so the getters find them under the new
        // code.
        if (finalCode != code.Value)   // 変わった場合のみ付け替える
        {
            if (_rohoRows.Remove(code.RequiredValue(), out var moved))
            {
                _rohoRows[finalCode] = moved;
            }
            if (_bankRows.Remove(code.RequiredValue(), out var mv))
            {
                _bankRows[finalCode] = mv;
            }
        }

        // 事務組合労保番号: 全置換（DELETE→INSERT）
        if (request.RohoNumbers is not null)
        {
            // A null RohoNumbers keeps the stored list; an empty list replaces it with an empty
            // one.
            _rohoRows[finalCode] = request.RohoNumbers.Select(r => r.Clone()).ToList();
        }

        // 口座: 全置換（変更保存方式・SEQ は旧行一致で保持／なければ新規採番）
        if (request.BankAccounts is not null)
        {
            // Existing accounts under the final key, after any rename move, are the only source of
            // SEQs that may be kept.
            var kept = _bankRows.TryGetValue(finalCode, out var olds) ? olds : new List<JimuUnionBankAccountDto>();
            var oldSeqs = kept.Where(b => b.事務組合口座SEQ.IsPersisted()).Select(b => b.事務組合口座SEQ).ToHashSet();
            var next = new List<JimuUnionBankAccountDto>();
            foreach (var b in request.BankAccounts)
            {
                var c = b.Clone();
                // With stored SEQs {1, 2}, an account sent with SEQ 2 keeps 2, an unpersisted one
                // or one with SEQ 7 gets the next counter value, and account 1 is dropped because
                // it was not sent.
                if (!c.事務組合口座SEQ.IsPersisted() || !oldSeqs.Contains(c.事務組合口座SEQ))
                {
                    c.事務組合口座SEQ = JimuUnionBankSeq.Existing(_nextBankSeq++);
                }
                next.Add(c);
            }
            _bankRows[finalCode] = next;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removing a code that is not stored changes nothing and does not throw.
    /// </summary>
    public Task DeleteAsync(JimuUnionCode code)
    {
        // The main row and its entries in _rohoRows and _bankRows under this code are removed.
        _rows.RemoveAll(r => r.事務組合コード == code.Value);
        // Child entries are removed only when the code has a non-null value.
        if (code.Value is { } delKey)
        {
            _rohoRows.Remove(delKey);
            _bankRows.Remove(delKey);
        }
        return Task.CompletedTask;
    }

    // ── 事務組合労働保険番号（事務組合ごと・子）──────────

    public Task<IReadOnlyList<JimuUnionRohoDto>> GetRohoNumbersAsync(JimuUnionCode code)
        => Task.FromResult<IReadOnlyList<JimuUnionRohoDto>>(
            _rohoRows.TryGetValue(code.RequiredValue(), out var rns) ? rns.Select(r => r.Clone()).ToList() : new List<JimuUnionRohoDto>());

    // ── 事務組合口座（事務組合ごと・子・表示順 事務組合口座コード）────

    public Task<IReadOnlyList<JimuUnionBankAccountDto>> GetBankAccountsAsync(JimuUnionCode code)
        => Task.FromResult<IReadOnlyList<JimuUnionBankAccountDto>>(
            (_bankRows.TryGetValue(code.RequiredValue(), out var bs) ? bs : new List<JimuUnionBankAccountDto>())
                .OrderBy(b => b.事務組合口座コード).Select(b => b.Clone()).ToList());

    // ── 一括 インポート（メモリ・E9）──────────────────────

    public Task<MasterImportResult> ImportAsync(
        IReadOnlyList<JimuUnionImportRowDto> rows,
        DuplicateHandling duplicateHandling = default,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        // Rows are applied one at a time against the live list, and the counters are returned at
        // the end.
        var result = new MasterImportResult();
        foreach (var row in rows)
        {
            // Rows without a code are passed over and are not counted as skipped.
            if (string.IsNullOrEmpty(row.事務組合コード)) continue;
            // The lookup also sees rows inserted earlier in the same batch, so a code that appears
            // twice is inserted first and then handled as a duplicate.
            var existing = _rows.FirstOrDefault(r => r.事務組合コード == row.事務組合コード);
            if (existing is not null)
            {
                // Error throws in mid-loop, so rows processed before it stay changed and no result
                // is returned.
                if (duplicateHandling == DuplicateHandling.Skip) { result.Skipped++; }
                else if (duplicateHandling == DuplicateHandling.Error) { throw new JimuUnionCodeDuplicateException(); }
                else
                {
                    // Any other handling value overwrites only these fields; code, SEQ, the
                    // registration flag, the spare fields and the child entries stay as they were.
                    existing.事務組合名称 = row.事務組合名称;
                    existing.都道府県コード = row.都道府県コード;
                    existing.郵便番号 = row.郵便番号; existing.住所1 = row.住所1; existing.住所2 = row.住所2; existing.住所3 = row.住所3;
                    existing.電話番号 = row.電話番号; existing.FAX番号 = row.FAX番号;
                    existing.代表者職名 = row.代表者職名; existing.代表者氏名 = row.代表者氏名; existing.担当者氏名 = row.担当者氏名;
                    existing.法人番号 = row.法人番号; existing.登録番号 = row.登録番号;
                    result.Updated++;
                }
            }
            else
            {
                // Inserted rows get the flag "0" and no child entries.
                _rows.Add(new JimuUnionDto
                {
                    事務組合SEQ = JimuUnionSeq.Existing(_nextSeq++),   // in-memory はダミー。本番は DB の sequence
                    事務組合コード = row.事務組合コード, 事務組合名称 = row.事務組合名称, 都道府県コード = row.都道府県コード,
                    郵便番号 = row.郵便番号, 住所1 = row.住所1, 住所2 = row.住所2, 住所3 = row.住所3,
                    電話番号 = row.電話番号, FAX番号 = row.FAX番号, 代表者職名 = row.代表者職名,
                    代表者氏名 = row.代表者氏名, 担当者氏名 = row.担当者氏名,
                    法人番号登録有無 = "0", 法人番号 = row.法人番号, 登録番号 = row.登録番号,
                });
                result.Inserted++;
            }
        }
        return Task.FromResult(result);
    }

    /// <summary>
    /// Every field of the row is copied, the SEQ as it stands; a null source gives null.
    /// </summary>
    private static JimuUnionDto? Clone(JimuUnionDto? s) => s is null ? null : new JimuUnionDto
    {
        事務組合SEQ = s.事務組合SEQ,
        事務組合コード = s.事務組合コード, 事務組合名称 = s.事務組合名称, 都道府県コード = s.都道府県コード,
        郵便番号 = s.郵便番号, 住所1 = s.住所1, 住所2 = s.住所2, 住所3 = s.住所3,
        電話番号 = s.電話番号, FAX番号 = s.FAX番号, 代表者職名 = s.代表者職名,
        代表者氏名 = s.代表者氏名, 担当者氏名 = s.担当者氏名, 法人番号登録有無 = s.法人番号登録有無, 法人番号 = s.法人番号,
        登録番号 = s.登録番号, 予備欄01 = s.予備欄01, 予備欄02 = s.予備欄02, 予備欄03 = s.予備欄03,
    };
}
