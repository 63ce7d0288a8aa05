/*
 * Holds one row of the office settings bulk import, each column bound by its ImportColumn header
 * name as a non-nullable string with no Required flag, so amounts and day counts arrive as text.
 * OfficeImportDisplayValueReverter.RevertRow rewrites 有給_付与月_初年度 and 所得税_税務署コード in place.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.Import;

/// <summary>
/// 事業所（設定）の一括取り込み行 DTO。
/// </summary>
public class OfficeSettingImportRowDto
{
    [ImportColumn("給与計算有無")]
    public string 給与計算有無 { get; set; }

    [ImportColumn("賃金入力方法区分")]
    public string 賃金入力方法区分 { get; set; }

    [ImportColumn("部門使用有無")]
    public string 部門使用有無 { get; set; }

    [ImportColumn("給与現金支払初期値設定区分")]
    public string 給与現金支払初期値設定区分 { get; set; }

    [ImportColumn("社保_控除月区分")]
    public string 社保_控除月区分 { get; set; }

    /// <summary>
    /// OfficeSetting has a field of the same name that OfficeSettingDefaults fills with "1" when
    /// empty; the same holds for 社保_厚年_端数処理法令区分.
    /// </summary>
    [ImportColumn("社保_健保_端数処理法令区分")]
    public string 社保_健保_端数処理法令区分 { get; set; }

    [ImportColumn("社保_健保_端数処理区分")]
    public string 社保_健保_端数処理区分 { get; set; }

    /// <summary>
    /// Kept as text here, while OfficeRoundNormalizer.RoundUpSenOnSiteiChanged works with the
    /// amount as int?.
    /// </summary>
    [ImportColumn("社保_健保_切上額")]
    public string 社保_健保_切上額 { get; set; }

    [ImportColumn("社保_健保_介護保険料調整方法")]
    public string 社保_健保_介護保険料調整方法 { get; set; }

    [ImportColumn("社保_厚年_端数処理法令区分")]
    public string 社保_厚年_端数処理法令区分 { get; set; }

    [ImportColumn("社保_厚年_端数処理区分")]
    public string 社保_厚年_端数処理区分 { get; set; }

    [ImportColumn("社保_厚年_切上額")]
    public string 社保_厚年_切上額 { get; set; }

    [ImportColumn("所得税_年末調整有無")]
    public string 所得税_年末調整有無 { get; set; }

    [ImportColumn("所得税_計算区分")]
    public string 所得税_計算区分 { get; set; }

    /// <summary>
    /// May hold a code or a tax office name; a unique name becomes its code, and a name shared by
    /// several codes stays as typed and yields an ImportError.
    /// </summary>
    [ImportColumn("所得税_税務署コード")]
    public string 所得税_税務署コード { get; set; }

    [ImportColumn("所得税_徴収義務者番号")]
    public string 所得税_徴収義務者番号 { get; set; }

    [ImportColumn("労保_端数処理区分")]
    public string 労保_端数処理区分 { get; set; }

    [ImportColumn("雇保_計算区分")]
    public string 雇保_計算区分 { get; set; }

    [ImportColumn("有給_有給管理区分")]
    public string 有給_有給管理区分 { get; set; }

    [ImportColumn("有給_繰越区分")]
    public string 有給_繰越区分 { get; set; }

    [ImportColumn("有給_管理簿作成区分")]
    public string 有給_管理簿作成区分 { get; set; }

    [ImportColumn("有給_基準日区分")]
    public string 有給_基準日区分 { get; set; }

    [ImportColumn("有給_付与月_区分")]
    public string 有給_付与月_区分 { get; set; }

    [ImportColumn("有給_付与月_開始月_事業所単位")]
    public string 有給_付与月_開始月_事業所単位 { get; set; }

    /// <summary>
    /// "入社後6ヶ月" is reverted to "6"; other text is kept.
    /// </summary>
    [ImportColumn("有給_付与月_初年度")]
    public string 有給_付与月_初年度 { get; set; }

    [ImportColumn("有給_付与日数_区分")]
    public string 有給_付与日数_区分 { get; set; }

    [ImportColumn("有給_付与日数_初年度")]
    public string 有給_付与日数_初年度 { get; set; }

    [ImportColumn("有給_付与日数_次年度増加日数")]
    public string 有給_付与日数_次年度増加日数 { get; set; }

    [ImportColumn("有給_付与日数_次次年度増加日数")]
    public string 有給_付与日数_次次年度増加日数 { get; set; }

    [ImportColumn("有給_付与日数_上限")]
    public string 有給_付与日数_上限 { get; set; }

    [ImportColumn("日付入力形式")]
    public string 日付入力形式 { get; set; }

    [ImportColumn("住民税指定番号")]
    public string 住民税指定番号 { get; set; }
}
