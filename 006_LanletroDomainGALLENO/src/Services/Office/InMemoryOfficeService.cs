/*
 * Keeps offices in a mutable list seeded with six sample rows, labor-insurance entries in a
 * dictionary keyed by office SEQ, and copy-job results in a dictionary keyed by job id. Reads
 * return clones or newly built objects. Saves, bulk updates, copies, deletes and imports change
 * those collections in place. Each new office SEQ is the largest SEQ present at call time plus
 * one, so it depends on which rows exist then. Every method runs synchronously and returns an
 * already completed Task.
 */
using System.Globalization;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>UI 確認用のインメモリ実装</summary>
public class InMemoryOfficeService : IOfficeService
{
    /// <summary>UI 確認用の労保（事業所労保）ストア</summary>
    private readonly Dictionary<GallenoSeq, List<OfficeRouhoEntry>> _rouhoRows = new();
    
    /// <summary>
    /// Office store shared by every method. Lookups match on 事業所SEQ (detail, save, bulk, delete) or
    /// on 事業所コード (duplicate checks, imports). With the seed data the largest SEQ is 44, so the next
    /// office created by a save, copy or import gets 45.
    /// </summary>
    private readonly List<OfficeDto> _rows = new()
    {
        new OfficeDto
        {
            // Seed SEQs are not contiguous (1, 2, 3, 6, 10, 44), so new SEQs are not the row count
            // plus one.
            事業所SEQ = GallenoSeq.Existing(1),
            事業所コード = "000001",
            事業所名称 = "株式会社デモテスト",
            事業所カナ名 = "カブシキガイシャデモテスト",
            事業所略称 = "デモ",
            事業所カナ略称 = "デモ",
            事業形態区分 = "1",
            法人番号 = "9234567890123",
            郵便番号 = "1000001",
            都道府県コード = "13",
            住所1 = "千代田区千代田",
            住所2 = "1-1",
            住所カナ1 = "チヨダクチヨダ",
            電話番号 = "03-1234-5678",
            FAX番号 = "03-1234-5679",
            代表者氏名 = "山田 太郎",
            代表者カナ名 = "ヤマダ タロウ",
            代表者職名 = "代表取締役",
            代表者生年月日 = new DateTime(1970, 4, 1),
            代表者郵便番号 = "1000001",
            代表者都道府県コード = "13",
            代表者住所1 = "千代田区",
            代表者電話番号 = "03-1234-5678",
            代表者メールアドレス = "taro@demo.example",
            事業開始年月日 = "20200401",
            決算月 = "3",
            地区コード = "001",
            産業分類コード = "39",
            メモ = "サンプル",
            給与計算有無 = "1",
            賃金入力方法区分 = "1",
            所得税_年末調整有無 = "1",
            所得税_計算区分 = "1",
            部門使用有無 = "1",
            所得税_徴収義務者番号 = "1000012345",
            健保_保険者区分 = "1",
            健保_適用年月日 = "20200401",
            厚年_適用区分 = "1",
            厚年_適用年月日 = "20200401",
            管轄年金事務所コード = "1310",
            特定適用事業所区分 = "0",
            主となる労災業種 = "9801",
        },
        new OfficeDto
        {
            事業所SEQ = GallenoSeq.Existing(2),
            事業所コード = "000002",
            事業所名称 = "株式会社北山テスト",
            事業所カナ名 = "カブシキガイシャキタヤマテスト",
            事業所略称 = "北山",
            事業所カナ略称 = "キタヤマ",
            事業形態区分 = "1",
            法人番号 = "1345678901234",
            郵便番号 = "2200011",
            都道府県コード = "14",
            住所1 = "横浜市西区高島",
            住所2 = "2-2",
            電話番号 = "045-222-3333",
            代表者氏名 = "北山 花子",
            代表者カナ名 = "キタヤマ ハナコ",
            代表者職名 = "代表取締役社長",
            事業開始年月日 = "20180715",
            決算月 = "9",
            地区コード = "002",
            産業分類コード = "29",
            給与計算有無 = "1",
            賃金入力方法区分 = "2",
            所得税_年末調整有無 = "1",
            所得税_計算区分 = "1",
            部門使用有無 = "0",
            所得税_徴収義務者番号 = "1400034567",
            健保_保険者区分 = "2",
            健保_適用年月日 = "20180715",
            厚年_適用区分 = "1",
            厚年_適用年月日 = "20180715",
            管轄年金事務所コード = "1420",
            特定適用事業所区分 = "1",
            主となる労災業種 = "3801",
        },
        new OfficeDto
        {
            事業所SEQ = GallenoSeq.Existing(3),
            事業所コード = "000003",
            事業所名称 = "年調テクノ山川",
            事業所カナ名 = "ネンチョウテクノヤマカワ",
            事業所略称 = "山川",
            事業形態区分 = "2",
            郵便番号 = "5300001",
            都道府県コード = "27",
            住所1 = "大阪市北区梅田",
            電話番号 = "06-1234-5678",
            代表者氏名 = "山川 一郎",
            代表者カナ名 = "ヤマカワ イチロウ",
            事業開始年月日 = "20150110",
            決算月 = "12",
            産業分類コード = "39",
            契約終了日 = "20240331",
            契約満期 = true,
        },
        new OfficeDto
        {
            事業所SEQ = GallenoSeq.Existing(6),
            事業所コード = "000006",
            事業所名称 = "帝愛グループ",
            事業所カナ名 = "テイアイグループ",
            事業所略称 = "帝愛",
            事業形態区分 = "1",
            法人番号 = "7789012345678",
            郵便番号 = "1066126",
            都道府県コード = "13",
            住所1 = "港区六本木",
            住所2 = "6-10-1",
            電話番号 = "03-9999-0000",
            代表者氏名 = "兵藤 和尊",
            代表者カナ名 = "ヒョウドウ カズタカ",
            代表者職名 = "会長",
            事業開始年月日 = "20051101",
            決算月 = "3",
            産業分類コード = "64",
        },
        new OfficeDto
        {
            事業所SEQ = GallenoSeq.Existing(10),
            事業所コード = "000010",
            事業所名称 = "テスト事業所",
            事業所カナ名 = "テストジギョウショ",
            事業所略称 = "テスト",
            郵便番号 = "4600008",
            都道府県コード = "23",
            住所1 = "名古屋市中区栄",
            電話番号 = "052-111-2222",
            代表者氏名 = "鈴木 次郎",
            代表者カナ名 = "スズキ ジロウ",
            事業開始年月日 = "20211215",
            決算月 = "6",
            契約終了日 = "20991231",
            契約満期 = false,
        },
        new OfficeDto
        {
            事業所SEQ = GallenoSeq.Existing(44),
            事業所コード = "000044",
            事業所名称 = "千葉除草王",
            事業所カナ名 = "チバジョソウオウ",
            事業所略称 = "千葉除草",
            郵便番号 = "2600001",
            都道府県コード = "12",
            住所1 = "千葉市中央区",
            電話番号 = "043-333-4444",
            代表者氏名 = "千葉 三郎",
            代表者カナ名 = "チバ サブロウ",
            事業開始年月日 = "20170520",
            決算月 = "3",
        },
    };

    /// <summary>
    /// Copy-job results keyed by the Guid that StartCopyAsync returns. Only StartCopyAsync writes
    /// here, and no shown method removes an entry, so every job status stays readable for the life
    /// of the instance.
    /// </summary>
    private readonly Dictionary<Guid, OfficeCopyJobStatus> _copyJobs = new();

    /// <summary>UI 確認用の部分集合 1:N</summary>
    private static readonly List<OfficeCalcClassification> _calcClassifications =
    [
        new() { 事業所SEQ = GallenoSeq.Existing(1), 労保関係計算区分 = "1" },
        new() { 事業所SEQ = GallenoSeq.Existing(1), 労保関係計算区分 = "2" },
        new() { 事業所SEQ = GallenoSeq.Existing(2), 労保関係計算区分 = "2" },
        new() { 事業所SEQ = GallenoSeq.Existing(2), 労保関係計算区分 = "1", 労保関係消滅年月日 = DateTime.Today.AddDays(-1) },
        new() { 事業所SEQ = GallenoSeq.Existing(3), 労保関係計算区分 = "1" },
        new() { 事業所SEQ = GallenoSeq.Existing(6), 労保関係計算区分 = "1" },
        new() { 事業所SEQ = GallenoSeq.Existing(10), 労保関係計算区分 = "2" },
    ];

    /// <summary>
    /// Hands out Clone() results instead of the stored OfficeDto instances, so callers editing a
    /// returned item do not work on the objects in _rows.
    /// </summary>
    public Task<IReadOnlyList<OfficeDto>> GetListAsync()
    {
        IReadOnlyList<OfficeDto> result = _rows.Select(r => r.Clone()).ToList();
        return Task.FromResult(result);
    }

    /// <summary>UI 確認用の事業所コード重複チェック。excludeSeq と一致する事業所は除外して判定する</summary>
    public Task<bool> IsCodeDuplicateAsync(string 事業所コード, GallenoSeq excludeSeq)
    {
        // A null or empty code never counts as a duplicate, so a blank code is left to other
        // validation.
        if (string.IsNullOrEmpty(事業所コード))
            return Task.FromResult(false);

        // excludeSeq lets an office being edited keep its own code. Checking "000001" with
        // excludeSeq 1 gives false, and with excludeSeq 2 gives true. The comparison is exact
        // string equality with no trimming, unlike CollectDuplicateCodes.
        var duplicate = _rows.Any(r => r.事業所SEQ != excludeSeq && r.事業所コード == 事業所コード);
        return Task.FromResult(duplicate);
    }

    /// <summary>
    /// Returns every entry for every office and leaves filtering by office to the caller. Office 2
    /// has two entries, one of them with an end date.
    /// </summary>
    public Task<IReadOnlyList<OfficeCalcClassification>> GetCalcClassificationsAsync()
    {
        // Each element is rebuilt field by field, so callers get objects separate from the static
        // list and cannot change what later calls return.
        IReadOnlyList<OfficeCalcClassification> result = _calcClassifications
            .Select(c => new OfficeCalcClassification { 事業所SEQ = c.事業所SEQ, 労保関係計算区分 = c.労保関係計算区分, 労保関係消滅年月日 = c.労保関係消滅年月日 })
            .ToList();
        return Task.FromResult(result);
    }

    /// <summary>
    /// Unlike GetAddressPrefCodeAsync, an unknown SEQ is an error here rather than a null result.
    /// </summary>
    public Task<OfficeDetailWork> GetDetailAsync(GallenoSeq 事業所SEQ)
    {
        var dto = _rows.FirstOrDefault(r => r.事業所SEQ == 事業所SEQ);
        if (dto == null)
            throw new InvalidOperationException($"事業所が見つかりません: 事業所SEQ={事業所SEQ}");

        // The mapper builds the detail work from the stored DTO. The labor-insurance list is then
        // replaced only when the store has entries for this office.
        var work = OfficeDetailWorkMapper.FromOfficeDtoForPreview(dto);

        // UI 確認用: _rouhoRows から対象事業所の労保一覧を復元する
        if (_rouhoRows.TryGetValue(事業所SEQ, out var rouhoList) && rouhoList.Count > 0)
        {
            // When _rouhoRows has no list for the office, or only an empty one, the work keeps
            // whatever list the mapper produced. When entries exist, clones are passed so that
            // editing the work does not change the stored entries.
            work.ReplaceRouhoList(rouhoList.Select(r => r.Clone()));
        }

        return Task.FromResult(work);
    }

    /// <summary>
    /// Returns null for an unknown SEQ instead of throwing, and null when the office has no
    /// prefecture code.
    /// </summary>
    public Task<string?> GetAddressPrefCodeAsync(GallenoSeq 事業所SEQ)
    {
        var dto = _rows.FirstOrDefault(r => r.事業所SEQ == 事業所SEQ);
        return Task.FromResult(dto?.都道府県コード);
    }
    
    /// <summary>
    /// A new two-item list is built on every call. SEQs 1 and 2 pair with codes "0001" and "0002".
    /// </summary>
    public Task<IReadOnlyList<OfficeCodeOption<KenpoUnionSeq>>> GetKenpoUnionOptionsAsync()
    {
        return Task.FromResult<IReadOnlyList<OfficeCodeOption<KenpoUnionSeq>>>(new List<OfficeCodeOption<KenpoUnionSeq>>
        {
            new() { SEQ = KenpoUnionSeq.Existing(1), コード = "0001", 名称 = "○○健康保険組合" },
            new() { SEQ = KenpoUnionSeq.Existing(2), コード = "0002", 名称 = "△△健康保険組合" },
        });
    }

    /// <summary>
    /// Same shape as the health-insurance union options: a fixed two-item list rebuilt on every
    /// call.
    /// </summary>
    public Task<IReadOnlyList<OfficeCodeOption<KikinOrgSeq>>> GetKikinOrgOptionsAsync()
    {
        return Task.FromResult<IReadOnlyList<OfficeCodeOption<KikinOrgSeq>>>(new List<OfficeCodeOption<KikinOrgSeq>>
        {
            new() { SEQ = KikinOrgSeq.Existing(1), コード = "0001", 名称 = "○○厚生年金基金" },
            new() { SEQ = KikinOrgSeq.Existing(2), コード = "0002", 名称 = "△△厚生年金基金" },
        });
    }

    /// <summary>
    /// The codes returned here ("01", "02") are the keys that GetJimuUnionRohoNumbersAsync and
    /// GetJimuUnionBankAccountsAsync switch on.
    /// </summary>
    public Task<IReadOnlyList<OfficeCodeOption<JimuUnionSeq>>> GetJimuUnionOptionsAsync()
    {
        return Task.FromResult<IReadOnlyList<OfficeCodeOption<JimuUnionSeq>>>(new List<OfficeCodeOption<JimuUnionSeq>>
        {
            new() { SEQ = JimuUnionSeq.Existing(1), コード = "01", 名称 = "○○労働保険事務組合" },
            new() { SEQ = JimuUnionSeq.Existing(2), コード = "02", 名称 = "△△労働保険事務組合" },
        });
    }

    public Task<IReadOnlyList<JimuUnionRohoNumber>> GetJimuUnionRohoNumbersAsync(string 事務組合コード)
    {
        // Only "01" (two numbers) and "02" (one number) have data. Any other code gets an empty
        // list, including null, which falls to the discard arm.
        IReadOnlyList<JimuUnionRohoNumber> data = 事務組合コード switch
        {
            "01" => new List<JimuUnionRohoNumber>
            {
                new() { 事務組合労働保険設定区分 = "1", 事務組合労働保険末尾区分 = "0", 労保番号1 = "13", 労保番号2 = "1", 労保番号3 = "01", 労保番号4 = "123456" },
                new() { 事務組合労働保険設定区分 = "1", 事務組合労働保険末尾区分 = "1", 労保番号1 = "13", 労保番号2 = "1", 労保番号3 = "01", 労保番号4 = "123457" },
            },
            "02" => new List<JimuUnionRohoNumber>
            {
                new() { 事務組合労働保険設定区分 = "1", 事務組合労働保険末尾区分 = "0", 労保番号1 = "14", 労保番号2 = "1", 労保番号3 = "02", 労保番号4 = "654321" },
            },
            _ => new List<JimuUnionRohoNumber>(),
        };

        return Task.FromResult(data);
    }

    public Task<IReadOnlyList<JimuUnionBankAccountDto>> GetJimuUnionBankAccountsAsync(string 事務組合コード)
    {
        // Bank-account codes are numbered within each union, so "01" appears under both unions
        // with different account SEQs (1 and 3). Callers must use the account SEQ, not the code,
        // to tell accounts apart.
        var data = 事務組合コード switch
        {
            "01" => new List<JimuUnionBankAccountDto>
            {
                new() { 事務組合口座SEQ = JimuUnionBankSeq.Existing(1), 事務組合口座コード = "01", 銀行名称 = "みずほ銀行", 支店名称 = "東京営業部" },
                new() { 事務組合口座SEQ = JimuUnionBankSeq.Existing(2), 事務組合口座コード = "02", 銀行名称 = "三井住友銀行", 支店名称 = "丸の内支店" },
            },
            "02" => new List<JimuUnionBankAccountDto>
            {
                new() { 事務組合口座SEQ = JimuUnionBankSeq.Existing(3), 事務組合口座コード = "01", 銀行名称 = "三菱UFJ銀行", 支店名称 = "横浜支店" },
            },
            _ => new List<JimuUnionBankAccountDto>(),
        };

        // An unknown union code yields an empty list, not an error.
        return Task.FromResult<IReadOnlyList<JimuUnionBankAccountDto>>(data);
    }

    /// <summary>
    /// All duplicate checks run before _rows is touched, so a save that fails on duplicates leaves
    /// the store as it was. Only the mapped OfficeDto is stored. The rouho list and the location
    /// arguments are used only for the duplicate checks.
    /// </summary>
    public Task<OfficeSaveDetailResult> SaveDetailAsync(
        OfficeDetailWork work,
        OfficeDetailWork baseline,
        IReadOnlyList<LocationDto> provisionalLocations,
        IReadOnlyList<LocationDto> existingLocationUpdates,
        IReadOnlyList<int> existingLocationDeletes)
    {
        // 重複判定を最初に行い、途中の更新が確定してしまう事故を防ぐ。
        var duplicates = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);

        // Duplicates are checked only within the work's own labor-insurance list, not against
        // other offices.
        var rouhoDups = CollectDuplicateCodes(work.RouhoList.Select(r => r.事業所労保コード));
        if (rouhoDups.Count > 0)
            duplicates["Rouho"] = rouhoDups;

        // New and updated locations are pooled into one check, so a new location reusing the code
        // of an updated existing location is reported just like two new locations sharing a code.
        var locationDups = CollectDuplicateCodes(
            provisionalLocations.Select(l => l.事業場コード)
                .Concat(existingLocationUpdates.Select(l => l.事業場コード)));
        if (locationDups.Count > 0)
            duplicates["Location"] = locationDups;

        // The exception carries a map keyed "Rouho" and/or "Location". A key is present only when
        // that group has duplicates, and each value lists each clashing code once.
        if (duplicates.Count > 0)
            throw new OfficeSaveDuplicateCodesException("コードが重複しています。", duplicates);

        var seq = work.事業所SEQ;
        if (!seq.IsPersisted())
        {
            // An unsaved work gets the largest SEQ plus one, for example 45 with the seed rows.
            // With no rows at all it gets 100001. A persisted SEQ is kept even if no row has it,
            // and the row is then appended under that SEQ.
            seq = GallenoSeq.Existing((_rows.Count == 0 ? 100000 : _rows.Max(r => r.事業所SEQ.Value)) + 1);
        }

        var dto = OfficeDetailWorkMapper.ToOfficeDto(work);
        // The SEQ is set after mapping so a newly assigned SEQ overrides whatever the mapper
        // copied from the work.
        dto.事業所SEQ = seq;

        // A matching row is replaced by the new DTO object rather than edited in place, so clones
        // handed out earlier are unaffected.
        var idx = _rows.FindIndex(r => r.事業所SEQ == seq);
        if (idx >= 0)
            _rows[idx] = dto;
        else
            _rows.Add(dto);

        return Task.FromResult(new OfficeSaveDetailResult { 事業所SEQ = seq });
    }

    /// <summary>UI 確認用の重複判定。trim + Ordinal で比較し、重複が複数あっても各コードを 1 度だけ返す。</summary>
    private static List<string> CollectDuplicateCodes(IEnumerable<string?> codes)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var dup = new List<string>();
        foreach (var raw in codes)
        {
            var code = (raw ?? string.Empty).Trim();
            if (code.Length == 0) continue;
            if (!seen.Add(code))
            {
                // Without this check a code appearing three times would be listed twice.
                if (!dup.Contains(code)) dup.Add(code);
            }
        }
        return dup;
    }

    /// <summary>
    /// UI 確認用の一括更新。事業所SEQ が一致する既存事業所のみ更新し、見つからない項目はスキップする。
    /// </summary>
    public Task<BulkOfficeSaveResult> SaveBulkAsync(IReadOnlyList<BulkOfficeItem> items)
    {
        int updated = 0;
        foreach (var item in items)
        {
            // An item whose SEQ matches no row is counted only through Skipped. Two items with the
            // same SEQ both apply, the later one winning, and both count as updated.
            var existing = _rows.FirstOrDefault(r => r.事業所SEQ == item.事業所SEQ);
            if (existing == null) continue;

            existing.事業所名称 = item.事業所名称;
            existing.事業所カナ名 = item.事業所カナ名;
            existing.事業所略称 = item.事業所略称;
            existing.事業所カナ略称 = item.事業所カナ略称;
            existing.事業形態区分 = item.事業形態区分;
            existing.法人番号 = item.法人番号;
            existing.郵便番号 = item.郵便番号;
            existing.都道府県コード = item.都道府県コード;
            existing.住所1 = item.住所1;
            existing.住所2 = item.住所2;
            existing.住所カナ1 = item.住所カナ1;
            existing.住所カナ2 = item.住所カナ2;
            existing.電話番号 = item.電話番号;
            existing.FAX番号 = item.FAX番号;
            existing.代表者氏名 = item.代表者氏名;
            existing.代表者カナ名 = item.代表者カナ名;
            existing.代表者職名 = item.代表者職名;
            existing.代表者生年月日 = item.代表者生年月日;
            existing.代表者郵便番号 = item.代表者郵便番号;
            existing.代表者都道府県コード = item.代表者都道府県コード;
            existing.代表者住所1 = item.代表者住所1;
            existing.代表者住所2 = item.代表者住所2;
            existing.代表者住所1カナ = item.代表者住所1カナ;
            existing.代表者住所2カナ = item.代表者住所2カナ;
            existing.代表者電話番号 = item.代表者電話番号;
            existing.代表者FAX番号 = item.代表者FAX番号;
            existing.代表者携帯電話番号 = item.代表者携帯電話番号;
            existing.代表者メールアドレス = item.代表者メールアドレス;
            existing.事業開始年月日 = item.事業開始年月日;
            existing.決算月 = item.決算月;
            existing.処理コード = item.処理コード;
            existing.地区コード = item.地区コード;
            existing.産業分類コード = item.産業分類コード;
            existing.メモ = item.メモ;
            existing.給与計算有無 = item.給与計算有無;
            existing.賃金入力方法区分 = item.賃金入力方法区分;
            existing.所得税_年末調整有無 = item.所得税_年末調整有無;
            existing.所得税_計算区分 = item.所得税_計算区分;
            existing.部門使用有無 = item.部門使用有無;
            existing.所得税_徴収義務者番号 = item.所得税_徴収義務者番号;
            existing.健保_保険者区分 = item.健保_保険者区分;
            existing.健保_適用年月日 = item.健保_適用年月日;
            existing.厚年_適用区分 = item.厚年_適用区分;
            existing.厚年_適用年月日 = item.厚年_適用年月日;
            existing.管轄年金事務所コード = item.管轄年金事務所コード;
            existing.特定適用事業所区分 = item.特定適用事業所区分;
            existing.主となる労災業種 = item.主となる労災業種;
            updated++;
        }

        // Skipped is derived rather than counted. With 5 items of which 3 match, the result is
        // Requested 5, Updated 3, Skipped 2.
        return Task.FromResult(new BulkOfficeSaveResult { Requested = items.Count, Updated = updated, Skipped = items.Count - updated });
    }

    /// <summary>
    /// The copy runs to completion before returning. A missing source or a taken code is never
    /// thrown; it is recorded as a failed job status under the returned id, so callers must poll
    /// GetCopyJobStatusAsync to learn the outcome.
    /// </summary>
    public Task<Guid> StartCopyAsync(GallenoSeq sourceSeq, OfficeCopyRequest request)
    {
        var jobId = Guid.NewGuid();
        var source = _rows.FirstOrDefault(r => r.事業所SEQ == sourceSeq);
        if (source == null)
        {
            _copyJobs[jobId] = new OfficeCopyJobStatus
            {
                JobId = jobId,
                状態 = "失敗",
                エラーメッセージ = "複写元事業所が存在しません。",
            };
            return Task.FromResult(jobId);
        }

        // Uniqueness is exact string equality against every stored office, the source included, so
        // copying with the source's own code fails.
        if (_rows.Any(r => r.事業所コード == request.事業所コード))
        {
            _copyJobs[jobId] = new OfficeCopyJobStatus
            {
                JobId = jobId,
                状態 = "失敗",
                エラーメッセージ = OfficeCopyValidation.CodeDuplicateMessage,
            };
            return Task.FromResult(jobId);
        }

        // Apart from SEQ, code and the four name fields, every value comes from the cloned source.
        var copy = source.Clone();
        // Same SEQ rule as SaveDetailAsync, for example 45 when the seed rows are the only rows.
        copy.事業所SEQ = GallenoSeq.Existing((_rows.Count == 0 ? 100000 : _rows.Max(r => r.事業所SEQ.Value)) + 1);
        copy.事業所コード = request.事業所コード;
        // A null name in the request keeps the source's value. An empty string is not null and
        // replaces it.
        copy.事業所名称 = request.事業所名称 ?? source.事業所名称;
        copy.事業所カナ名 = request.事業所カナ名 ?? source.事業所カナ名;
        copy.事業所略称 = request.事業所略称 ?? source.事業所略称;
        copy.事業所カナ略称 = request.事業所カナ略称 ?? source.事業所カナ略称;
        _rows.Add(copy);

        // A successful copy is one step, so 全ステップ数 and 完了ステップ数 are both 1 and 新事業所SEQ points at
        // the added row.
        _copyJobs[jobId] = new OfficeCopyJobStatus
        {
            JobId = jobId,
            状態 = "成功",
            全ステップ数 = 1,
            完了ステップ数 = 1,
            新事業所SEQ = copy.事業所SEQ,
        };

        return Task.FromResult(jobId);
    }

    /// <summary>
    /// An unknown id produces a new failed status object that is not stored, so repeated polls for
    /// it each get a fresh object.
    /// </summary>
    public Task<OfficeCopyJobStatus> GetCopyJobStatusAsync(Guid jobId)
    {
        if (_copyJobs.TryGetValue(jobId, out var job))
            return Task.FromResult(job);

        return Task.FromResult(new OfficeCopyJobStatus
        {
            JobId = jobId,
            状態 = "失敗",
            エラーメッセージ = "事業所複写ジョブが見つかりません。",
        });
    }

    /// <summary>
    /// Always returns an empty array. StartCopyAsync finishes its work before returning, so no copy
    /// is ever in progress.
    /// </summary>
    public Task<IReadOnlyList<OfficeActiveCopyJob>> GetActiveCopyJobsAsync()
    {
        return Task.FromResult<IReadOnlyList<OfficeActiveCopyJob>>(Array.Empty<OfficeActiveCopyJob>());
    }

    /// <summary>
    /// A SEQ that was never present and one that was already removed both raise the same
    /// OfficeSaveException.
    /// </summary>
    public Task DeleteAsync(GallenoSeq 事業所SEQ)
    {
        var dto = _rows.FirstOrDefault(r => r.事業所SEQ == 事業所SEQ);
        if (dto == null)
            throw new OfficeSaveException("対象の事業所が見つからないか、既に削除されています。");
        _rows.Remove(dto);
        return Task.CompletedTask;
    }

    // =====================================================
    // Import
    // =====================================================

    /// <summary>
    /// UI 確認用の Import 実装。
    /// 新規の事業所は追加。
    /// 重複ハンドリング: Skip=スキップ、Error=例外、それ以外=上書き。
    /// <para>
    /// officeSettingRows / officeSyahoRows / officeRouhoSettingRows は
    /// 同じインデックスの行から付帯フィールドを取得して上書き・追加する。
    /// </para>
    /// </summary>
    public Task<MasterImportResult> ImportOfficeAsync(
        IReadOnlyList<OfficeImportRowDto> officeRows,
        IReadOnlyList<OfficeSettingImportRowDto> officeSettingRows,
        IReadOnlyList<OfficeSyahoImportRowDto> officeSyahoRows,
        IReadOnlyList<OfficeRouhoSettingImportRowDto> officeRouhoSettingRows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundOfficeFields = null,
        IReadOnlyList<string>? boundOfficeSettingFields = null,
        IReadOnlyList<string>? boundOfficeSyahoFields = null,
        IReadOnlyList<string>? boundOfficeRouhoSettingFields = null)
    {
        // Each row is counted once as Inserted, Updated or Skipped. Rows with an empty 事業所コード are
        // dropped without being counted anywhere.
        var result = new MasterImportResult();

        for (int i = 0; i < officeRows.Count; i++)
        {
            var row = officeRows[i];
            // The companion lists are aligned with officeRows by position. When one is shorter,
            // later office rows get null for it. On insert this leaves those fields null, and on
            // overwrite it leaves the existing values untouched.
            var settingRow = i < officeSettingRows.Count ? officeSettingRows[i] : null;
            var syahoRow = i < officeSyahoRows.Count ? officeSyahoRows[i] : null;
            var rouhoSettingRow = i < officeRouhoSettingRows.Count ? officeRouhoSettingRows[i] : null;

            if (string.IsNullOrEmpty(row.事業所コード)) continue;

            // _rows already contains rows inserted earlier in this loop, so a code repeated within
            // one import is inserted once and then handled by the duplicate branch on its second
            // row.
            var existing = _rows.FirstOrDefault(r => r.事業所コード == row.事業所コード);

            if (existing != null)
            {
                if (duplicateHandling == DuplicateHandling.Skip)
                {
                    result.Skipped++;
                }
                else
                {
                    // Rows before the first existing code have already been applied to _rows when
                    // this throws, and they stay applied.
                    if (duplicateHandling == DuplicateHandling.Error)
                    {
                        // DuplicateHandling.Error: UI モックでは最初の重複で例外
                        throw new InvalidOperationException(
                            $"既存の事業所コードが含まれています: {row.事業所コード}");
                    }

                    existing.事業所名称 = row.事業所名称;
                    existing.事業所カナ名 = row.事業所カナ名;
                    existing.事業所略称 = row.事業所略称;
                    existing.事業所カナ略称 = row.事業所カナ略称;
                    existing.事業形態区分 = row.事業形態区分;
                    existing.法人番号 = row.法人番号;
                    existing.郵便番号 = row.郵便番号;
                    existing.都道府県コード = row.都道府県コード;
                    existing.住所1 = row.住所1;
                    existing.住所2 = row.住所2;
                    existing.住所カナ1 = row.住所カナ1;
                    existing.住所カナ2 = row.住所カナ2;
                    existing.電話番号 = row.電話番号;
                    existing.FAX番号 = row.FAX番号;
                    existing.代表者氏名 = row.代表者氏名;
                    existing.代表者カナ名 = row.代表者カナ名;
                    existing.代表者職名 = row.代表者職名;
                    existing.代表者生年月日 = row.代表者生年月日;
                    existing.代表者郵便番号 = row.代表者郵便番号;
                    existing.代表者都道府県コード = row.代表者都道府県コード;
                    existing.代表者住所1 = row.代表者住所1;
                    existing.代表者住所2 = row.代表者住所2;
                    existing.代表者住所1カナ = row.代表者住所1カナ;
                    existing.代表者住所2カナ = row.代表者住所2カナ;
                    existing.代表者電話番号 = row.代表者電話番号;
                    existing.代表者携帯電話番号 = row.代表者携帯電話番号;
                    existing.代表者FAX番号 = row.代表者FAX番号;
                    existing.代表者メールアドレス = row.代表者メールアドレス;
                    existing.事業開始年月日 = row.事業開始年月日;
                    existing.決算月 = row.決算月;
                    existing.処理コード = row.処理コード;
                    existing.地区コード = row.地区コード;
                    existing.産業分類コード = row.産業分類コード;
                    existing.メモ = row.メモ;
                    existing.契約終了日 = row.契約終了日;
                    // 契約満期 is recomputed from the end date. "20240331" gives true once today is
                    // after that date. An empty or unparseable value parses to null and gives
                    // false.
                    existing.契約満期 = ParseYyyyMmDd(row.契約終了日) is DateTime existingEnd && existingEnd < DateTime.Today;
                    if (settingRow != null)
                    {
                        existing.給与計算有無 = settingRow.給与計算有無;
                        existing.賃金入力方法区分 = settingRow.賃金入力方法区分;
                        existing.所得税_年末調整有無 = settingRow.所得税_年末調整有無;
                        existing.所得税_計算区分 = settingRow.所得税_計算区分;
                        existing.部門使用有無 = settingRow.部門使用有無;
                        existing.所得税_徴収義務者番号 = settingRow.所得税_徴収義務者番号;
                    }
                    if (syahoRow != null)
                    {
                        existing.健保_保険者区分 = syahoRow.健保_保険者区分;
                        existing.健保_協会支部コード = syahoRow.健保_協会支部コード;
                        existing.健保_適用年月日 = syahoRow.健保_適用年月日;
                        existing.厚年_適用区分 = syahoRow.厚年_適用区分;
                        existing.厚年_適用年月日 = syahoRow.厚年_適用年月日;
                        existing.管轄年金事務所コード = syahoRow.管轄年金事務所コード;
                        existing.特定適用事業所区分 = syahoRow.特定適用事業所区分;
                    }
                    if (rouhoSettingRow != null)
                    {
                        existing.主となる労災業種 = rouhoSettingRow.主となる労災業種;
                        existing.主となる雇用保険事業種類 = rouhoSettingRow.主となる雇用保険事業種類;
                    }
                    result.Updated++;
                }
            }
            else
            {
                // The next SEQ is the current maximum plus one, for example 45 when only the seed
                // rows exist.
                var newSeq = GallenoSeq.Existing(_rows.Count == 0 ? 100000 : _rows.Max(r => r.事業所SEQ.Value) + 1);
                var newDto = new OfficeDto
                {
                    事業所SEQ = newSeq,
                    事業所コード = row.事業所コード,
                    事業所名称 = row.事業所名称,
                    事業所カナ名 = row.事業所カナ名,
                    事業所略称 = row.事業所略称,
                    事業所カナ略称 = row.事業所カナ略称,
                    事業形態区分 = row.事業形態区分,
                    法人番号 = row.法人番号,
                    郵便番号 = row.郵便番号,
                    都道府県コード = row.都道府県コード,
                    住所1 = row.住所1,
                    住所2 = row.住所2,
                    住所カナ1 = row.住所カナ1,
                    住所カナ2 = row.住所カナ2,
                    電話番号 = row.電話番号,
                    FAX番号 = row.FAX番号,
                    代表者氏名 = row.代表者氏名,
                    代表者カナ名 = row.代表者カナ名,
                    代表者職名 = row.代表者職名,
                    代表者生年月日 = row.代表者生年月日,
                    代表者郵便番号 = row.代表者郵便番号,
                    代表者都道府県コード = row.代表者都道府県コード,
                    代表者住所1 = row.代表者住所1,
                    代表者住所2 = row.代表者住所2,
                    代表者住所1カナ = row.代表者住所1カナ,
                    代表者住所2カナ = row.代表者住所2カナ,
                    代表者電話番号 = row.代表者電話番号,
                    代表者携帯電話番号 = row.代表者携帯電話番号,
                    代表者FAX番号 = row.代表者FAX番号,
                    代表者メールアドレス = row.代表者メールアドレス,
                    事業開始年月日 = row.事業開始年月日,
                    決算月 = row.決算月,
                    処理コード = row.処理コード,
                    地区コード = row.地区コード,
                    産業分類コード = row.産業分類コード,
                    メモ = row.メモ,
                    契約終了日 = row.契約終了日,
                    契約満期 = ParseYyyyMmDd(row.契約終了日) is DateTime newEnd && newEnd < DateTime.Today,
                    給与計算有無 = settingRow?.給与計算有無,
                    賃金入力方法区分 = settingRow?.賃金入力方法区分,
                    所得税_年末調整有無 = settingRow?.所得税_年末調整有無,
                    所得税_計算区分 = settingRow?.所得税_計算区分,
                    部門使用有無 = settingRow?.部門使用有無,
                    所得税_徴収義務者番号 = settingRow?.所得税_徴収義務者番号,
                    健保_保険者区分 = syahoRow?.健保_保険者区分,
                    健保_協会支部コード = syahoRow?.健保_協会支部コード,
                    健保_適用年月日 = syahoRow?.健保_適用年月日,
                    厚年_適用区分 = syahoRow?.厚年_適用区分,
                    厚年_適用年月日 = syahoRow?.厚年_適用年月日,
                    管轄年金事務所コード = syahoRow?.管轄年金事務所コード,
                    特定適用事業所区分 = syahoRow?.特定適用事業所区分,
                    主となる労災業種 = rouhoSettingRow?.主となる労災業種,
                    主となる雇用保険事業種類 = rouhoSettingRow?.主となる雇用保険事業種類,
                };
                // The new row is appended at once, so the next row in the same import sees it for
                // both code lookup and SEQ assignment.
                _rows.Add(newDto);
                result.Inserted++;
            }
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Flattens the labor-insurance store into office-code and rouho-code pairs. Entries filed
    /// under a SEQ that no row in _rows has produce no pairs, because the inner Where finds no
    /// office.
    /// </summary>
    public Task<IReadOnlyList<OfficeRouhoKeyDto>> GetOfficeRouhoKeysAsync()
    {
        var result = _rouhoRows.SelectMany(kv =>
            _rows.Where(o => o.事業所SEQ == kv.Key)
                 .SelectMany(o => kv.Value.Select(r => new OfficeRouhoKeyDto
                 {
                     事業所コード = o.事業所コード,
                     事業所労保コード = r.事業所労保コード,
                 }))).ToList();

        return Task.FromResult<IReadOnlyList<OfficeRouhoKeyDto>>(result);
    }

    /// <summary>
    /// Rows are matched to offices by 事業所コード, and to existing entries by 事業所労保コード within that one
    /// office only, so the same rouho code under two offices gives two separate entries.
    /// </summary>
    public Task<MasterImportResult> ImportOfficeRouhoAsync(
        IReadOnlyList<OfficeRouhoImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null)
    {
        var result = new MasterImportResult();

        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // Rows with no rouho code are dropped without being counted.
            if (string.IsNullOrEmpty(row.事業所労保コード)) continue;

            var office = _rows.FirstOrDefault(o => o.事業所コード == row.事業所コード);
            if (office == null)
            {
                result.Failed++;
                // The failure is recorded under the rouho code, and the row position i is
                // zero-based.
                result.FailedCodes.Add(row.事業所労保コード);
                result.FailedRows.Add(new MasterImportFailedRow(i, "事業所コードが見つかりません", false));
                continue;
            }

            // An office's list is created at its first imported entry and registered before any
            // match, so later rows for the same office find it.
            if (!_rouhoRows.TryGetValue(office.事業所SEQ, out var list))
            {
                list = new List<OfficeRouhoEntry>();
                _rouhoRows[office.事業所SEQ] = list;
            }

            var existing = list.FirstOrDefault(r => r.事業所労保コード == row.事業所労保コード);
            if (existing != null)
            {
                if (duplicateHandling == DuplicateHandling.Skip)
                {
                    result.Skipped++;
                }
                else
                {
                    // As in ImportOfficeAsync, rows applied before the throw are kept.
                    if (duplicateHandling == DuplicateHandling.Error)
                    {
                        // DuplicateHandling.Error: UI モックでは最初の重複で例外
                        throw new InvalidOperationException(
                            $"既存の事業所労保コードが含まれています: {row.事業所労保コード}");
                    }

                    existing.労働保険名称 = row.労働保険名称;
                    existing.事業場コード = row.事業場コード;
                    existing.労保番号1 = row.労保番号1;
                    existing.労保番号2 = row.労保番号2;
                    existing.労保番号3 = row.労保番号3;
                    existing.労保番号4 = row.労保番号4;
                    existing.労保枝番号 = row.労保枝番号;
                    existing.労保末尾番号 = row.労保末尾番号;
                    existing.労保関係成立区分 = row.労保関係成立区分;
                    // Dates are parsed as yyyyMMdd. A value in any other form is stored as null
                    // rather than rejected.
                    existing.労保関係成立年月日 = ParseYyyyMmDd(row.労保関係成立年月日);
                    existing.労保関係適用区分 = row.労保関係適用区分;
                    existing.労保関係計算区分 = row.労保関係計算区分;
                    existing.労保関係消滅年月日 = ParseYyyyMmDd(row.労保関係消滅年月日);
                    existing.労保関係消滅理由 = row.労保関係消滅理由;
                    existing.労保保険料支払区分 = row.労保保険料支払区分;
                    existing.労保担当者氏名 = row.労保担当者氏名;
                    existing.雇保事業所番号1 = row.雇保事業所番号1;
                    existing.雇保事業所番号2 = row.雇保事業所番号2;
                    existing.雇保事業所番号3 = row.雇保事業所番号3;
                    existing.雇保区分 = row.雇保区分;
                    existing.安定所コード = row.安定所コード;
                    existing.監督署コード = row.監督署コード;
                    existing.事業概要 = row.事業概要;
                    existing.事業種類コード = row.事業種類コード;
                    existing.事業種類細目コード = row.事業種類細目コード;
                    result.Updated++;
                }
            }
            else
            {
                // Entry SEQs are numbered per office, starting at 1. An office with entries 1 and
                // 2 gets 3 next, while a different office's first entry gets 1 again.
                var newSeq = GallenoRouhoSeq.Existing(list.Count == 0 ? 1 : list.Max(r => r.事業所労保SEQ.Value) + 1);
                list.Add(new OfficeRouhoEntry
                {
                    事業所労保SEQ = newSeq,
                    事業所労保コード = row.事業所労保コード,
                    労働保険名称 = row.労働保険名称,
                    事業場コード = row.事業場コード,
                    労保番号1 = row.労保番号1,
                    労保番号2 = row.労保番号2,
                    労保番号3 = row.労保番号3,
                    労保番号4 = row.労保番号4,
                    労保枝番号 = row.労保枝番号,
                    労保末尾番号 = row.労保末尾番号,
                    労保関係成立区分 = row.労保関係成立区分,
                    労保関係成立年月日 = ParseYyyyMmDd(row.労保関係成立年月日),
                    労保関係適用区分 = row.労保関係適用区分,
                    労保関係計算区分 = row.労保関係計算区分,
                    労保関係消滅年月日 = ParseYyyyMmDd(row.労保関係消滅年月日),
                    労保関係消滅理由 = row.労保関係消滅理由,
                    労保保険料支払区分 = row.労保保険料支払区分,
                    労保担当者氏名 = row.労保担当者氏名,
                    雇保事業所番号1 = row.雇保事業所番号1,
                    雇保事業所番号2 = row.雇保事業所番号2,
                    雇保事業所番号3 = row.雇保事業所番号3,
                    雇保区分 = row.雇保区分,
                    安定所コード = row.安定所コード,
                    監督署コード = row.監督署コード,
                    事業概要 = row.事業概要,
                    事業種類コード = row.事業種類コード,
                    事業種類細目コード = row.事業種類細目コード,
                });
                result.Inserted++;
            }
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Requires exactly eight digits in year-month-day order under the invariant culture.
    /// "20240331" gives 31 March 2024, while "2024-03-31", "20240231" and blank input all give
    /// null, never an exception.
    /// </summary>
    private static DateTime? ParseYyyyMmDd(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        return DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
            ? dt
            : null;
    }
}
