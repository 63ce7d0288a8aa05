/*
 * Holds one row of the office bulk import, each property bound to a column by the header name in
 * its ImportColumn attribute. Properties flagged Required are non-nullable strings and the rest
 * are nullable; most values, dates included, stay as text.
 * OfficeImportDisplayValueReverter.RevertRow rewrites 法人番号 on this type.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.Import;

/// <summary>
/// 事業所一括取り込みの行 DTO
/// </summary>
public class OfficeImportRowDto
{
    [ImportColumn("事業所コード", Required = true)]
    public string 事業所コード { get; set; }

    [ImportColumn("事業所名称", Required = true)]
    public string 事業所名称 { get; set; }

    [ImportColumn("事業所カナ名", Required = true)]
    public string 事業所カナ名 { get; set; }

    [ImportColumn("事業所略称")]
    public string? 事業所略称 { get; set; }

    [ImportColumn("事業所カナ略称")]
    public string? 事業所カナ略称 { get; set; }

    /// <summary>
    /// Declared as a Date column yet held as string, unlike 代表者生年月日 below.
    /// </summary>
    [ImportColumn("事業開始年月日", Type = ImportColumnType.Date)]
    public string? 事業開始年月日 { get; set; }

    [ImportColumn("事業形態区分")]
    public string? 事業形態区分 { get; set; }

    /// <summary>
    /// A hyphenated digit string here, such as "1234-5678", is collapsed to "12345678" by
    /// OfficeImportDisplayValueReverter.RevertRow.
    /// </summary>
    [ImportColumn("法人番号")]
    public string? 法人番号 { get; set; }

    /// <summary>
    /// Required, like the address and phone columns; the 代表者 address and contact columns below are
    /// all optional.
    /// </summary>
    [ImportColumn("郵便番号", Required = true)]
    public string 郵便番号 { get; set; }

    /// <summary>
    /// OfficeAddressPrefDto carries a property of the same name.
    /// </summary>
    [ImportColumn("都道府県コード", Required = true)]
    public string 都道府県コード { get; set; }

    [ImportColumn("住所1", Required = true)]
    public string 住所1 { get; set; }

    [ImportColumn("住所2")]
    public string? 住所2 { get; set; }

    [ImportColumn("住所カナ1")]
    public string? 住所カナ1 { get; set; }

    [ImportColumn("住所カナ2")]
    public string? 住所カナ2 { get; set; }

    [ImportColumn("電話番号", Required = true)]
    public string 電話番号 { get; set; }

    [ImportColumn("FAX番号")]
    public string? FAX番号 { get; set; }

    [ImportColumn("代表者氏名", Required = true)]
    public string 代表者氏名 { get; set; }

    [ImportColumn("代表者カナ名")]
    public string? 代表者カナ名 { get; set; }

    [ImportColumn("代表者職名")]
    public string? 代表者職名 { get; set; }

    /// <summary>
    /// The only property on this row typed as DateTime? rather than text.
    /// </summary>
    [ImportColumn("代表者生年月日", Type = ImportColumnType.Date)]
    public DateTime? 代表者生年月日 { get; set; }

    [ImportColumn("代表者郵便番号")]
    public string? 代表者郵便番号 { get; set; }

    [ImportColumn("代表者都道府県コード")]
    public string? 代表者都道府県コード { get; set; }

    [ImportColumn("代表者住所1")]
    public string? 代表者住所1 { get; set; }

    [ImportColumn("代表者住所2")]
    public string? 代表者住所2 { get; set; }

    [ImportColumn("代表者住所1カナ")]
    public string? 代表者住所1カナ { get; set; }

    [ImportColumn("代表者住所2カナ")]
    public string? 代表者住所2カナ { get; set; }

    [ImportColumn("代表者電話番号")]
    public string? 代表者電話番号 { get; set; }

    [ImportColumn("代表者携帯電話番号")]
    public string? 代表者携帯電話番号 { get; set; }

    [ImportColumn("代表者FAX番号")]
    public string? 代表者FAX番号 { get; set; }

    [ImportColumn("代表者メールアドレス")]
    public string? 代表者メールアドレス { get; set; }

    [ImportColumn("処理コード")]
    public string? 処理コード { get; set; }

    [ImportColumn("地区コード")]
    public string? 地区コード { get; set; }

    [ImportColumn("産業分類コード")]
    public string? 産業分類コード { get; set; }

    [ImportColumn("決算月")]
    public string? 決算月 { get; set; }

    [ImportColumn("メモ")]
    public string? メモ { get; set; }

    /// <summary>
    /// Another Date column held as string.
    /// </summary>
    [ImportColumn("契約終了日", Type = ImportColumnType.Date)]
    public string? 契約終了日 { get; set; }
}
