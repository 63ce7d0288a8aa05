/*
 * Holds one row of the labour insurance bulk import, bound column by column through ImportColumn
 * header names, with Required columns as non-nullable strings and optional ones nullable. Its
 * first two columns are the same pair that OfficeRouhoKeyDto holds. All values, dates included,
 * are kept as text.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.Import;

/// <summary>
/// 事業所（労保）一括取り込みの行 DTO。
/// </summary>
public class OfficeRouhoImportRowDto
{
    [ImportColumn("事業所コード", Required = true)]
    public string 事業所コード { get; set; }

    [ImportColumn("事業所労保コード", Required = true)]
    public string 事業所労保コード { get; set; }

    [ImportColumn("労働保険名称", Required = true)]
    public string 労働保険名称 { get; set; }

    [ImportColumn("事業場コード")]
    public string? 事業場コード { get; set; }

    /// <summary>
    /// The number is split over 労保番号1 to 4, 労保枝番号 and 労保末尾番号; only the 末尾 part is flagged Required.
    /// </summary>
    [ImportColumn("労保番号1")]
    public string? 労保番号1 { get; set; }

    [ImportColumn("労保番号2")]
    public string? 労保番号2 { get; set; }

    [ImportColumn("労保番号3")]
    public string? 労保番号3 { get; set; }

    [ImportColumn("労保番号4")]
    public string? 労保番号4 { get; set; }

    [ImportColumn("労保枝番号")]
    public string? 労保枝番号 { get; set; }

    [ImportColumn("労保末尾番号", Required = true)]
    public string 労保末尾番号 { get; set; }

    [ImportColumn("労保関係成立区分", Required = true)]
    public string 労保関係成立区分 { get; set; }

    /// <summary>
    /// Date column held as string; both this and 労保関係消滅年月日 are optional while the 区分 columns around
    /// them are Required.
    /// </summary>
    [ImportColumn("労保関係成立年月日", Type = ImportColumnType.Date)]
    public string? 労保関係成立年月日 { get; set; }

    [ImportColumn("労保関係適用区分", Required = true)]
    public string 労保関係適用区分 { get; set; }

    [ImportColumn("労保関係計算区分", Required = true)]
    public string 労保関係計算区分 { get; set; }

    [ImportColumn("労保関係消滅年月日", Type = ImportColumnType.Date)]
    public string? 労保関係消滅年月日 { get; set; }

    [ImportColumn("労保関係消滅理由")]
    public string? 労保関係消滅理由 { get; set; }

    [ImportColumn("労保保険料支払区分", Required = true)]
    public string 労保保険料支払区分 { get; set; }

    [ImportColumn("労保担当者氏名")]
    public string? 労保担当者氏名 { get; set; }

    /// <summary>
    /// Required, while the two bank code columns after it are optional.
    /// </summary>
    [ImportColumn("事務組合コード", Required = true)]
    public string 事務組合コード { get; set; }

    [ImportColumn("取引銀行コード")]
    public string? 取引銀行コード { get; set; }

    [ImportColumn("事務組合銀行コード")]
    public string? 事務組合銀行コード { get; set; }

    /// <summary>
    /// All three parts of 雇保事業所番号 are Required, unlike the four optional 労保番号 parts.
    /// </summary>
    [ImportColumn("雇保事業所番号1", Required = true)]
    public string 雇保事業所番号1 { get; set; }

    [ImportColumn("雇保事業所番号2", Required = true)]
    public string 雇保事業所番号2 { get; set; }

    [ImportColumn("雇保事業所番号3", Required = true)]
    public string 雇保事業所番号3 { get; set; }

    [ImportColumn("雇保区分", Required = true)]
    public string 雇保区分 { get; set; }

    [ImportColumn("安定所コード")]
    public string? 安定所コード { get; set; }

    [ImportColumn("監督署コード")]
    public string? 監督署コード { get; set; }

    [ImportColumn("事業概要")]
    public string? 事業概要 { get; set; }

    /// <summary>
    /// Both the type code and its 細目 code are Required.
    /// </summary>
    [ImportColumn("事業種類コード", Required = true)]
    public string 事業種類コード { get; set; }

    [ImportColumn("事業種類細目コード", Required = true)]
    public string 事業種類細目コード { get; set; }
}
