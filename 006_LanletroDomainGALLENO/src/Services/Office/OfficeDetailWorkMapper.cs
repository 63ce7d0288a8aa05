/*
 * Converts between the flat OfficeDto detail record and the OfficeDetailWork editing model, which
 * spreads the same columns over Basic, Setting, Syaho and RouhoSet sub-objects plus Rouho and
 * Syotei lists. NewWork builds a work for a new office filled with default codes. FromOfficeDto
 * copies a loaded DTO into a work, canonicalizing 決算月 and forcing 日付入力形式 to "1".
 * FromOfficeDtoForPreview does the same and then fills the remaining nulls and empty lists with
 * placeholder values. ToOfficeDto flattens a work back into a DTO, so a DTO-to-work-to-DTO round
 * trip keeps the mapped columns except that 決算月 comes back in canonical form. The class keeps no
 * state, so its methods can be called in any order.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所詳細 DTO と編集用 Work（サブ DTO 構成）との写像を担うユーティリティ。
/// </summary>
public static class OfficeDetailWorkMapper
{
    /// <summary>
    /// 新規作成用に、設定・社保の既定値を入れた編集用 Work を返す。
    /// </summary>
    public static OfficeDetailWork NewWork() => new()
    {
        Basic = new OfficeBasic
        {
            決算月 = "1",
        },
        Setting = new OfficeSetting
        {
            日付入力形式 = "1",
            給与計算有無 = "1",
            所得税_年末調整有無 = "1",
            所得税_計算区分 = "2",
            部門使用有無 = "1",
            有給_有給管理区分 = "0",
            有給_繰越区分 = "1",
            有給_管理簿作成区分 = "1",
            有給_基準日区分 = "2",
            有給_付与月_区分 = "1",
            有給_付与月_開始月_事業所単位 = "1",
            有給_付与月_初年度 = "6",
            有給_付与日数_区分 = "2",
            有給_付与日数_初年度 = 10m,
            有給_付与日数_次年度増加日数 = 1m,
            有給_付与日数_次次年度増加日数 = 2m,
            有給_付与日数_上限 = 20m,
            社保_健保_端数処理法令区分 = "1",
            社保_健保_端数処理区分 = "2",
            社保_健保_切上額 = 51,
            社保_厚年_端数処理法令区分 = "1",
            社保_厚年_端数処理区分 = "2",
            社保_厚年_切上額 = 51,
            社保_健保_介護保険料調整方法 = "0",
            社保_控除月区分 = "1",
            労保_端数処理区分 = "4",
        },
        Syaho = new OfficeSyaho
        {
            健保_保険者区分 = "1",
            健保_自動採番 = "1",
            厚年_適用区分 = "1",
        },
    };

    /// <summary>
    /// 月文字列を 1〜12 の正規形（"1"〜"12"）に正規化する。
    /// 整数に変換できない場合・1〜12 の範囲外の場合はトリム済み文字列をそのまま返す。
    /// "04" のような先頭 0 付きの値は "4" に正規化される。
    /// </summary>
    public static string CanonicalizeMonth(string v)
    {
        // The null-conditional Trim keeps a null input as null instead of throwing, and
        // surrounding whitespace is dropped before parsing, so " 4 " and "4" are handled the same.
        var trimmed = v?.Trim();
        // Null, empty and whitespace-only input all take this branch, because whitespace-only
        // input becomes the empty string after the trim.
        if (string.IsNullOrEmpty(trimmed))
        {
            // The null-forgiving operator only quiets the compiler: a null input comes back as
            // null despite the non-nullable return type, and blank input comes back as "".
            return trimmed!;
        }

        // Example: "04" parses to 4, which is in range, so "4" is returned. "13" and "0" parse but
        // fall outside 1 to 12, so each is returned trimmed but otherwise unchanged. "abc" fails
        // to parse and is also returned as is.
        return int.TryParse(trimmed, out var n) && n >= 1 && n <= 12 ? n.ToString() : trimmed;
    }

    /// <summary>
    /// DB 詳細クエリ（<see cref="OfficeDto"/>）を編集用 Work（サブ DTO 構成）へ写す。
    /// 日付入力形式は "1"（和暦）固定とする。
    /// </summary>
    public static OfficeDetailWork FromOfficeDto(OfficeDto s)
    {
        // Only the listed columns are copied; every other Setting and Syaho property and both the
        // Rouho and Syotei lists keep whatever the Work types start them with. The DTO is not
        // null-checked, so a null argument throws NullReferenceException at the first member
        // access.
        var work = new OfficeDetailWork
        {
            事業所SEQ = s.事業所SEQ,
            Basic = new OfficeBasic
            {
                事業所コード = s.事業所コード,
                事業所名称 = s.事業所名称,
                事業所カナ名 = s.事業所カナ名,
                事業所略称 = s.事業所略称,
                事業所カナ略称 = s.事業所カナ略称,
                事業形態区分 = s.事業形態区分,
                法人番号 = s.法人番号,
                郵便番号 = s.郵便番号,
                都道府県コード = s.都道府県コード,
                住所1 = s.住所1,
                住所2 = s.住所2,
                住所カナ1 = s.住所カナ1,
                住所カナ2 = s.住所カナ2,
                電話番号 = s.電話番号,
                FAX番号 = s.FAX番号,
                代表者氏名 = s.代表者氏名,
                代表者カナ名 = s.代表者カナ名,
                代表者職名 = s.代表者職名,
                代表者生年月日 = s.代表者生年月日,
                代表者郵便番号 = s.代表者郵便番号,
                代表者都道府県コード = s.代表者都道府県コード,
                代表者住所1 = s.代表者住所1,
                代表者住所2 = s.代表者住所2,
                代表者住所1カナ = s.代表者住所1カナ,
                代表者住所2カナ = s.代表者住所2カナ,
                代表者電話番号 = s.代表者電話番号,
                代表者FAX番号 = s.代表者FAX番号,
                代表者携帯電話番号 = s.代表者携帯電話番号,
                代表者メールアドレス = s.代表者メールアドレス,
                事業開始年月日 = s.事業開始年月日,
                契約終了日 = s.契約終了日,

                // 月値は正規化して渡す。
                決算月 = OfficeDetailWorkMapper.CanonicalizeMonth(s.決算月),
                処理コード = s.処理コード,
                地区コード = s.地区コード,
                産業分類コード = s.産業分類コード,
                メモ = s.メモ,
            },
            Setting = new OfficeSetting
            {
                給与計算有無 = s.給与計算有無,
                賃金入力方法区分 = s.賃金入力方法区分,
                所得税_年末調整有無 = s.所得税_年末調整有無,
                所得税_計算区分 = s.所得税_計算区分,
                部門使用有無 = s.部門使用有無,
                所得税_徴収義務者番号 = s.所得税_徴収義務者番号,
                日付入力形式 = "1",
            },
            Syaho = new OfficeSyaho
            {
                健保_保険者区分 = s.健保_保険者区分,
                健保_協会支部コード = s.健保_協会支部コード,
                健保_適用年月日 = s.健保_適用年月日,
                厚年_適用区分 = s.厚年_適用区分,
                厚年_適用年月日 = s.厚年_適用年月日,
                管轄年金事務所コード = s.管轄年金事務所コード,
                特定適用事業所区分 = s.特定適用事業所区分,
            },
            RouhoSet = new OfficeRouhoSet
            {
                主となる労災業種 = s.主となる労災業種,
            },
        };
        return work;
    }

    /// <summary>
    /// 保存済みの事業所で詳細 Work を読み込む際、必要に応じて仮のデータを補完する。
    /// </summary>
    public static OfficeDetailWork FromOfficeDtoForPreview(OfficeDto s)
    {
        // Mapping runs first so the values loaded from the DTO are already in place. Seeding then
        // fills only members that are still null, zero, unset or empty, so a value read from the
        // DTO is never overwritten.
        var w = FromOfficeDto(s);
        SeedInMemoryDetail(w);
        return w;
    }

    /// <summary>
    /// 編集用 Work から OfficeDto へ戻す。
    /// </summary>
    public static OfficeDto ToOfficeDto(OfficeDetailWork w) => new()
    {
        事業所SEQ = w.事業所SEQ,
        事業所コード = w.Basic.事業所コード,
        事業所名称 = w.Basic.事業所名称,
        事業所カナ名 = w.Basic.事業所カナ名,
        事業所略称 = w.Basic.事業所略称,
        事業所カナ略称 = w.Basic.事業所カナ略称,
        事業形態区分 = w.Basic.事業形態区分,
        法人番号 = w.Basic.法人番号,
        郵便番号 = w.Basic.郵便番号,
        都道府県コード = w.Basic.都道府県コード,
        住所1 = w.Basic.住所1,
        住所2 = w.Basic.住所2,
        住所カナ1 = w.Basic.住所カナ1,
        住所カナ2 = w.Basic.住所カナ2,
        電話番号 = w.Basic.電話番号,
        FAX番号 = w.Basic.FAX番号,
        代表者氏名 = w.Basic.代表者氏名,
        代表者カナ名 = w.Basic.代表者カナ名,
        代表者職名 = w.Basic.代表者職名,
        代表者生年月日 = w.Basic.代表者生年月日,
        代表者郵便番号 = w.Basic.代表者郵便番号,
        代表者都道府県コード = w.Basic.代表者都道府県コード,
        代表者住所1 = w.Basic.代表者住所1,
        代表者住所2 = w.Basic.代表者住所2,
        代表者住所1カナ = w.Basic.代表者住所1カナ,
        代表者住所2カナ = w.Basic.代表者住所2カナ,
        代表者電話番号 = w.Basic.代表者電話番号,
        代表者FAX番号 = w.Basic.代表者FAX番号,
        代表者携帯電話番号 = w.Basic.代表者携帯電話番号,
        代表者メールアドレス = w.Basic.代表者メールアドレス,
        事業開始年月日 = w.Basic.事業開始年月日,
        契約終了日 = w.Basic.契約終了日,
        決算月 = w.Basic.決算月,
        処理コード = w.Basic.処理コード,
        地区コード = w.Basic.地区コード,
        産業分類コード = w.Basic.産業分類コード,
        メモ = w.Basic.メモ,
        給与計算有無 = w.Setting.給与計算有無,
        賃金入力方法区分 = w.Setting.賃金入力方法区分,
        所得税_年末調整有無 = w.Setting.所得税_年末調整有無,
        所得税_計算区分 = w.Setting.所得税_計算区分,
        部門使用有無 = w.Setting.部門使用有無,
        所得税_徴収義務者番号 = w.Setting.所得税_徴収義務者番号,
        健保_保険者区分 = w.Syaho.健保_保険者区分,
        健保_協会支部コード = w.Syaho.健保_協会支部コード,
        健保_適用年月日 = w.Syaho.健保_適用年月日,
        厚年_適用区分 = w.Syaho.厚年_適用区分,
        厚年_適用年月日 = w.Syaho.厚年_適用年月日,
        管轄年金事務所コード = w.Syaho.管轄年金事務所コード,
        特定適用事業所区分 = w.Syaho.特定適用事業所区分,
        主となる労災業種 = w.RouhoSet.主となる労災業種,
    };

    /// <summary>
    /// Fills gaps in the work in place and returns nothing. Each test looks only for null (or 0, an
    /// unset sequence, or an empty list), so an empty string counts as a value and is kept. The
    /// Rouho and Syotei lists are replaced as a whole, and only when they hold no entries; a list
    /// with even one entry is left as it is.
    /// </summary>
    private static void SeedInMemoryDetail(OfficeDetailWork w)
    {
        // 有給 / 社保詳細の未設定項目を仮の値で補完する。
        if (w.Setting.有給_有給管理区分 == null) { w.Setting.有給_有給管理区分 = "0"; }
        if (w.Setting.有給_繰越区分 == null) { w.Setting.有給_繰越区分 = "1"; }
        if (w.Setting.有給_付与月_区分 == null) { w.Setting.有給_付与月_区分 = "1"; }
        if (w.Setting.有給_付与月_初年度 == null) { w.Setting.有給_付与月_初年度 = "6"; }
        if (w.Setting.有給_付与日数_区分 == null) { w.Setting.有給_付与日数_区分 = "2"; }
        if (w.Setting.有給_付与日数_初年度 == null) { w.Setting.有給_付与日数_初年度 = 10; }
        if (w.Setting.有給_付与日数_次年度増加日数 == null) { w.Setting.有給_付与日数_次年度増加日数 = 1; }
        if (w.Setting.有給_付与日数_次次年度増加日数 == null) { w.Setting.有給_付与日数_次次年度増加日数 = 2; }
        if (w.Setting.有給_付与日数_上限 == null) { w.Setting.有給_付与日数_上限 = 20; }
        if (w.Setting.有給_管理簿作成区分 == null) { w.Setting.有給_管理簿作成区分 = "1"; }
        if (w.Syaho.健保_保険者区分 == null) { w.Syaho.健保_保険者区分 = "1"; }
        if (w.Syaho.健保_協会支部コード == null) { w.Syaho.健保_協会支部コード = "13"; }
        // 健保_最終番号 is tested against 0 rather than null, so a stored 0 is treated as missing and
        // becomes 2.
        if (w.Syaho.健保_最終番号 == 0) { w.Syaho.健保_最終番号 = 2; }
        if (w.Syaho.健保_自動採番 == null) { w.Syaho.健保_自動採番 = "1"; }
        if (w.Syaho.健保_適用年月日 == null) { w.Syaho.健保_適用年月日 = "19921230"; }
        // The fallback here is "2", while NewWork starts 厚年_適用区分 at "1". A saved office with no
        // value therefore previews differently from a brand-new work.
        if (w.Syaho.厚年_適用区分 == null) { w.Syaho.厚年_適用区分 = "2"; }
        if (w.Syaho.厚年_適用年月日 == null) { w.Syaho.厚年_適用年月日 = "19961010"; }
        if (w.Syaho.健保_社会保険事業所整理記号_漢字 == null) { w.Syaho.健保_社会保険事業所整理記号_漢字 = "漢字"; }
        if (w.Syaho.健保_社会保険事業所整理記号_カナ == null) { w.Syaho.健保_社会保険事業所整理記号_カナ = "かなああ"; }
        if (w.Syaho.健保_社会保険事業所整理記号_協会けんぽ_前 == null) { w.Syaho.健保_社会保険事業所整理記号_協会けんぽ_前 = "7"; }
        if (w.Syaho.健保_社会保険事業所整理記号_協会けんぽ_後 == null) { w.Syaho.健保_社会保険事業所整理記号_協会けんぽ_後 = "555"; }
        if (w.Syaho.健保_社会保険事業所整理記号_CSV用_数字 == null) { w.Syaho.健保_社会保険事業所整理記号_CSV用_数字 = "20"; }
        if (w.Syaho.健保_社会保険事業所整理記号_CSV用_カナ == null) { w.Syaho.健保_社会保険事業所整理記号_CSV用_カナ = "20AAY"; }
        if (w.Syaho.管轄年金事務所コード == null) { w.Syaho.管轄年金事務所コード = "1310"; }
        if (w.Syaho.健保_社会保険事業所番号 == null) { w.Syaho.健保_社会保険事業所番号 = "123456"; }
        if (w.Syaho.特定適用事業所区分 == null) { w.Syaho.特定適用事業所区分 = "1"; }
        // 基金_団体SEQ is a sequence value object, so its absence is tested with IsUnset instead of a
        // null check; when it is unset it becomes Existing(1).
        if (w.Syaho.基金_団体SEQ.IsUnset())
        {
            w.Syaho.基金_団体SEQ = KikinOrgSeq.Existing(1);
        }

        if (w.Syaho.基金_加入年月日 == null) { w.Syaho.基金_加入年月日 = "20000401"; }

        // When the list is empty, ReplaceRouhoList installs two entries keyed Existing(1) and
        // Existing(2), not unset keys, with distinct codes "01" and "02" and different 労保関係計算区分
        // values "1" and "2".
        if (w.RouhoList.Count == 0)
        {
            w.ReplaceRouhoList(new[]
            {
                new OfficeRouhoEntry
                {
                    事業所労保SEQ = GallenoRouhoSeq.Existing(1),
                    事業所労保コード = "01",
                    労働保険名称 = "本社 労働保険",
                    事業場コード = "00",
                    事業場名称 = "本社",
                    労保番号1 = "13",
                    労保番号2 = "1",
                    労保番号3 = "01",
                    労保番号4 = "123456",
                    労保枝番号 = "000",
                    労保関係成立区分 = "1",
                    労保関係適用区分 = "1",
                    労保関係計算区分 = "1",
                    労保関係成立年月日 = new DateTime(2020, 4, 1),
                    雇保区分 = "1",
                    事業種類コード = "94",
                },
                new OfficeRouhoEntry
                {
                    事業所労保SEQ = GallenoRouhoSeq.Existing(2),
                    事業所労保コード = "02",
                    労働保険名称 = "支店 労働保険",
                    事業場コード = "01",
                    事業場名称 = "東京支店",
                    労保番号1 = "13",
                    労保番号2 = "1",
                    労保番号3 = "02",
                    労保番号4 = "654321",
                    労保枝番号 = "000",
                    労保関係成立区分 = "2",
                    労保関係適用区分 = "1",
                    労保関係計算区分 = "2",
                    労保関係成立年月日 = new DateTime(2021, 10, 1),
                    雇保区分 = "1",
                    事業種類コード = "98",
                },
            });
        }

        // Two Syotei entries are seeded, but only the first one, a, gets a yearly row through
        // Replace年度別, so b has no year data.
        if (w.SyoteiList.Count == 0)
        {
            var a = new OfficeSyoteiEntry
            {
                所定労働SEQ = SyoteiSeq.Existing(1),
                所定労働コード = "001",
                所定労働名称 = "正社員",
                所定労働起算月度 = "04",
                所定労働起算日付 = "0401",
                法定休日曜日 = "0",
                所定休日曜日 = "6",
                一日所定時間 = 480,
                基準月オフセット区分 = Services.Syotei.BaseMonthOffset.当月,
            };
            // The year row agrees with a's daily hours: 一日所定時間 480 × 年平均所定労働日数 20 = 9600, the
            // value given for 年平均所定労働時間.
            a.Replace年度別(new[]
            {
                new OfficeSyoteiYear
                {
                    所定労働年度 = "2025",
                    所定労働最終設定区分 = "1",
                    年平均所定労働日数 = 20m,
                    年平均所定労働時間 = 9600,
                    年間休日数 = 120,
                },
            });
            var b = new OfficeSyoteiEntry
            {
                所定労働SEQ = SyoteiSeq.Existing(2),
                所定労働コード = "002",
                所定労働名称 = "パート",
                所定労働起算月度 = "04",
                所定労働起算日付 = "0401",
                法定休日曜日 = "0",
                所定休日曜日 = "6",
                一日所定時間 = 360,
                基準月オフセット区分 = Services.Syotei.BaseMonthOffset.当月,
            };
            // Both entries are passed in together, after a's year row has been attached.
            w.ReplaceSyoteiList(new[] { a, b });
        }
    }
}
