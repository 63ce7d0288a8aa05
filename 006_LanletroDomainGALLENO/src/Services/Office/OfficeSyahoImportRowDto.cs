/*
 * Holds one row of the social insurance bulk import, each column bound by its ImportColumn header
 * name. Every property is a non-nullable string and none is flagged Required. Columns declared as
 * Date are still held as text.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.Import;

/// <summary>
/// 事業所（社保）一括取り込みの行 DTO。
/// </summary>
public class OfficeSyahoImportRowDto
{
    [ImportColumn("健保_保険者区分")]
    public string 健保_保険者区分 { get; set; }

    [ImportColumn("健保_協会支部コード")]
    public string 健保_協会支部コード { get; set; }

    [ImportColumn("健保_最終番号")]
    public string 健保_最終番号 { get; set; }

    [ImportColumn("健保_自動採番")]
    public string 健保_自動採番 { get; set; }

    /// <summary>
    /// One of four Date columns on this row, all kept as string.
    /// </summary>
    [ImportColumn("健保_適用年月日", Type = ImportColumnType.Date)]
    public string 健保_適用年月日 { get; set; }

    [ImportColumn("健保組合コード")]
    public string 健保組合コード { get; set; }

    [ImportColumn("健組_編入年月日", Type = ImportColumnType.Date)]
    public string 健組_編入年月日 { get; set; }

    /// <summary>
    /// The 健組 office symbol is split into a 前 and a 後 part, as the 基金 symbol is below.
    /// </summary>
    [ImportColumn("健組_社会保険事業所整理記号_前")]
    public string 健組_社会保険事業所整理記号_前 { get; set; }

    [ImportColumn("健組_社会保険事業所整理記号_後")]
    public string 健組_社会保険事業所整理記号_後 { get; set; }

    [ImportColumn("健組_社会保険事業所番号")]
    public string 健組_社会保険事業所番号 { get; set; }

    [ImportColumn("厚年_適用区分")]
    public string 厚年_適用区分 { get; set; }

    [ImportColumn("厚年_適用年月日", Type = ImportColumnType.Date)]
    public string 厚年_適用年月日 { get; set; }

    [ImportColumn("基金団体コード")]
    public string 基金団体コード { get; set; }

    [ImportColumn("基金_加入年月日", Type = ImportColumnType.Date)]
    public string 基金_加入年月日 { get; set; }

    [ImportColumn("基金_事業所整理記号_前")]
    public string 基金_事業所整理記号_前 { get; set; }

    [ImportColumn("基金_事業所整理記号_後")]
    public string 基金_事業所整理記号_後 { get; set; }

    [ImportColumn("基金_事業所番号")]
    public string 基金_事業所番号 { get; set; }

    /// <summary>
    /// The 健保 office symbol appears in several forms: kanji, kana, a 協会けんぽ 前/後 pair and a CSV pair
    /// of digits and kana.
    /// </summary>
    [ImportColumn("健保_社会保険事業所整理記号_漢字")]
    public string 健保_社会保険事業所整理記号_漢字 { get; set; }

    [ImportColumn("健保_社会保険事業所整理記号_カナ")]
    public string 健保_社会保険事業所整理記号_カナ { get; set; }

    [ImportColumn("健保_社会保険事業所整理記号_協会けんぽ_前")]
    public string 健保_社会保険事業所整理記号_協会けんぽ_前 { get; set; }

    [ImportColumn("健保_社会保険事業所整理記号_協会けんぽ_後")]
    public string 健保_社会保険事業所整理記号_協会けんぽ_後 { get; set; }

    [ImportColumn("健保_社会保険事業所整理記号_CSV用_数字")]
    public string 健保_社会保険事業所整理記号_CSV用_数字 { get; set; }

    [ImportColumn("健保_社会保険事業所整理記号_CSV用_カナ")]
    public string 健保_社会保険事業所整理記号_CSV用_カナ { get; set; }

    [ImportColumn("管轄年金事務所コード")]
    public string 管轄年金事務所コード { get; set; }

    /// <summary>
    /// Distinct from the number carried under the 健組 prefix above.
    /// </summary>
    [ImportColumn("健保_社会保険事業所番号")]
    public string 健保_社会保険事業所番号 { get; set; }

    [ImportColumn("特定適用事業所区分")]
    public string 特定適用事業所区分 { get; set; }
}
