/*
 * Shape of one imported location row, with each property bound to a source column by its header
 * text through ImportColumn. Only the code and name columns are marked required. The other
 * properties have no initializer, so an unset column stays null.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.Location;

public class LocationImportRowDto
{
    /// <summary>
    /// Required = true appears only here and on 事業場名称.
    /// </summary>
    [ImportColumn("事業場コード", Required = true)]   public string 事業場コード { get; set; }
    [ImportColumn("事業場名称", Required = true)]     public string 事業場名称 { get; set; }
    [ImportColumn("事業場カナ名")]                     public string 事業場カナ名 { get; set; }
    [ImportColumn("郵便番号")]                         public string 郵便番号 { get; set; }
    [ImportColumn("都道府県コード")]                   public string 都道府県コード { get; set; }
    [ImportColumn("住所1")]                            public string 住所1 { get; set; }
    [ImportColumn("住所2")]                            public string 住所2 { get; set; }
    /// <summary>
    /// There are no 住所3 or 住所カナ3 columns, although LocationEditWork has both fields.
    /// </summary>
    [ImportColumn("住所カナ1")]                        public string 住所カナ1 { get; set; }
    [ImportColumn("住所カナ2")]                        public string 住所カナ2 { get; set; }
    [ImportColumn("電話番号")]                         public string 電話番号 { get; set; }
    [ImportColumn("FAX番号")]                          public string FAX番号 { get; set; }
    [ImportColumn("代表者氏名")]                       public string 代表者氏名 { get; set; }
    [ImportColumn("代表者カナ氏名")]                   public string 代表者カナ氏名 { get; set; }
    [ImportColumn("代表者職名")]                       public string 代表者職名 { get; set; }
}
