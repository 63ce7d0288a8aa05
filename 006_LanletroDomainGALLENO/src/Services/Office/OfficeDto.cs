/*
 * Holds one office's detail record as a single flat object, with columns for identity and address,
 * the representative, fiscal and payroll settings, paid leave, insurance rounding, health and
 * pension insurance, the fund, and labour insurance. OfficeDetailWorkMapper reads a subset of
 * these columns into the Work's sub-objects and writes the same subset back. All properties except
 * 事業所SEQ and 契約満期 are declared nullable, so null stands for no value.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office
{
    /// <summary>
    /// 事業所詳細の単票 DTO。事業所の基本・設定・社保・労保の各項目を 1 つにまとめて保持する。
    /// </summary>
    public class OfficeDto
    {
        /// <summary>事業所マスタの参照キー。</summary>
        public GallenoSeq 事業所SEQ { get; set; }

        public string? 事業所コード { get; set; }

        public string? 事業所名称 { get; set; }

        public string? 事業所カナ名 { get; set; }

        public string? 事業所略称 { get; set; }

        public string? 事業所カナ略称 { get; set; }

        public string? 事業形態区分 { get; set; }

        public string? 法人番号 { get; set; }

        public string? 郵便番号 { get; set; }

        public string? 都道府県コード { get; set; }

        public string? 住所1 { get; set; }

        public string? 住所2 { get; set; }

        public string? 住所カナ1 { get; set; }

        public string? 住所カナ2 { get; set; }

        public string? 電話番号 { get; set; }

        public string? FAX番号 { get; set; }

        public string? 代表者氏名 { get; set; }

        public string? 代表者カナ名 { get; set; }

        public string? 代表者職名 { get; set; }

        /// <summary>
        /// This is the only date held as DateTime?. The other dates in this record are strings that
        /// the mapper copies to and from the Work without parsing.
        /// </summary>
        public DateTime? 代表者生年月日 { get; set; }

        public string? 代表者郵便番号 { get; set; }

        public string? 代表者都道府県コード { get; set; }

        public string? 代表者住所1 { get; set; }

        public string? 代表者住所2 { get; set; }

        public string? 代表者住所1カナ { get; set; }

        public string? 代表者住所2カナ { get; set; }

        public string? 代表者電話番号 { get; set; }

        public string? 代表者FAX番号 { get; set; }

        public string? 代表者携帯電話番号 { get; set; }

        public string? 代表者メールアドレス { get; set; }

        public string? 事業開始年月日 { get; set; }

        public string? 契約終了日 { get; set; }

        /// <summary>
        /// A plain bool that defaults to false. ToOfficeDto does not assign it, so every DTO it
        /// builds carries false.
        /// </summary>
        public bool 契約満期 { get; set; }

        /// <summary>
        /// FromOfficeDto canonicalizes this value, so "04" loads as "4", and ToOfficeDto then
        /// writes back "4".
        /// </summary>
        public string? 決算月 { get; set; }

        public string? 処理コード { get; set; }

        public string? 地区コード { get; set; }

        public string? 産業分類コード { get; set; }

        public string? メモ { get; set; }

        public string? 給与計算有無 { get; set; }

        public string? 賃金入力方法区分 { get; set; }

        public string? 所得税_年末調整有無 { get; set; }

        public string? 所得税_計算区分 { get; set; }

        public string? 部門使用有無 { get; set; }

        public string? 所得税_徴収義務者番号 { get; set; }

        public string? 所得税_税務署コード { get; set; }

        public string? 給与現金支払初期値設定区分 { get; set; }

        public string? 有給_有給管理区分 { get; set; }

        public string? 有給_繰越区分 { get; set; }

        public string? 有給_付与月_区分 { get; set; }

        public string? 有給_付与月_初年度 { get; set; }

        public string? 有給_付与月_開始月_事業所単位 { get; set; }

        public string? 有給_付与日数_区分 { get; set; }

        /// <summary>
        /// The day counts are decimal?. NewWork seeds 10, 1, 2 and 20 for this property and the
        /// next three, and SeedInMemoryDetail uses the same numbers when the Work's values are
        /// null.
        /// </summary>
        public decimal? 有給_付与日数_初年度 { get; set; }

        public decimal? 有給_付与日数_次年度増加日数 { get; set; }

        public decimal? 有給_付与日数_次次年度増加日数 { get; set; }

        public decimal? 有給_付与日数_上限 { get; set; }

        public string? 有給_管理簿作成区分 { get; set; }

        public string? 有給_基準日区分 { get; set; }

        public string? 社保_健保_端数処理法令区分 { get; set; }

        public string? 社保_健保_端数処理区分 { get; set; }

        /// <summary>
        /// NewWork sets both 切上額 values to 51. They are int?, so an absent value stays distinct
        /// from 0.
        /// </summary>
        public int? 社保_健保_切上額 { get; set; }

        public string? 社保_厚年_端数処理法令区分 { get; set; }

        public string? 社保_厚年_端数処理区分 { get; set; }

        public int? 社保_厚年_切上額 { get; set; }

        public string? 社保_健保_介護保険料調整方法 { get; set; }

        public string? 社保_控除月区分 { get; set; }

        public string? 労保_端数処理区分 { get; set; }

        /// <summary>
        /// Codes follow DateFormat: "1" is 和暦 and "2" is 西暦, and DateFormat.IsJapanese treats
        /// anything other than "2", null included, as 和暦. FromOfficeDto does not read this property
        /// and sets "1" in the Work instead.
        /// </summary>
        public string? 日付入力形式 { get; set; }

        public string? 健保_保険者区分 { get; set; }

        public string? 健保_適用年月日 { get; set; }

        public string? 厚年_適用区分 { get; set; }

        public string? 厚年_適用年月日 { get; set; }

        public string? 管轄年金事務所コード { get; set; }

        public string? 特定適用事業所区分 { get; set; }

        public string? 健保_協会支部コード { get; set; }

        /// <summary>
        /// Declared int?, whereas SeedInMemoryDetail treats 0 in the Work's counterpart as missing
        /// and replaces it with 2.
        /// </summary>
        public int? 健保_最終番号 { get; set; }

        public string? 健保_自動採番 { get; set; }

        public string? 健保_社会保険事業所整理記号_漢字 { get; set; }

        public string? 健保_社会保険事業所整理記号_カナ { get; set; }

        public string? 健保_社会保険事業所整理記号_協会けんぽ_前 { get; set; }

        public string? 健保_社会保険事業所整理記号_協会けんぽ_後 { get; set; }

        public string? 健保_社会保険事業所整理記号_CSV用_数字 { get; set; }

        public string? 健保_社会保険事業所整理記号_CSV用_カナ { get; set; }

        public string? 健保_社会保険事業所番号 { get; set; }

        public string? 健保組合名称 { get; set; }

        public string? 健組_編入年月日 { get; set; }

        public string? 健組_社会保険事業所整理記号_前 { get; set; }

        public string? 健組_社会保険事業所整理記号_後 { get; set; }

        public string? 健組_社会保険事業所番号 { get; set; }

        public string? 基金団体名称 { get; set; }

        public string? 基金_加入年月日 { get; set; }

        public string? 基金_事業所整理記号_前 { get; set; }

        public string? 基金_事業所整理記号_後 { get; set; }

        public string? 基金_事業所番号 { get; set; }

        public string? 主となる労災業種 { get; set; }

        public string? 主となる雇用保険事業種類 { get; set; }

        /// <summary>
        /// A shallow copy: each property value is copied into a new instance, so assigning a
        /// property on the clone leaves the original unchanged, while any reference-typed value is
        /// shared rather than duplicated.
        /// </summary>
        public OfficeDto Clone() => (OfficeDto)MemberwiseClone();
    }
}
