/*
 * Declares one import row of union data as a set of string properties, each tied to a source
 * column by an ImportColumn attribute carrying that column's header text. Only the code and name
 * columns are marked Required and declared non-nullable; every other column is a nullable string.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

public class JimuUnionImportRowDto
{
    /// <summary>
    /// Required = true is set on only these two columns, so a row that lacks the code or the name
    /// is the case the import attribute flags.
    /// </summary>
    [ImportColumn("事務組合コード", Required = true)]
    public string 事務組合コード { get; set; }

    [ImportColumn("事務組合名称", Required = true)]
    public string 事務組合名称 { get; set; }

    [ImportColumn("都道府県コード")]
    public string? 都道府県コード { get; set; }

    [ImportColumn("郵便番号")]
    public string? 郵便番号 { get; set; }

    [ImportColumn("住所1")]
    public string? 住所1 { get; set; }

    [ImportColumn("住所2")]
    public string? 住所2 { get; set; }

    [ImportColumn("住所3")]
    public string? 住所3 { get; set; }

    [ImportColumn("電話番号")]
    public string? 電話番号 { get; set; }

    [ImportColumn("FAX番号")]
    public string? FAX番号 { get; set; }

    [ImportColumn("代表者職名")]
    public string? 代表者職名 { get; set; }

    [ImportColumn("代表者氏名")]
    public string? 代表者氏名 { get; set; }

    [ImportColumn("担当者氏名")]
    public string? 担当者氏名 { get; set; }

    [ImportColumn("法人番号登録有無")]
    public string? 法人番号登録有無 { get; set; }

    [ImportColumn("法人番号")]
    public string? 法人番号 { get; set; }

    [ImportColumn("登録番号")]
    public string? 登録番号 { get; set; }

    [ImportColumn("予備欄01")]
    public string? 予備欄01 { get; set; }

    [ImportColumn("予備欄02")]
    public string? 予備欄02 { get; set; }

    [ImportColumn("予備欄03")]
    public string? 予備欄03 { get; set; }
}
