/*
 * Carries one import row as nullable strings; each attribute names the CSV header, and only code
 * and name are marked Required. The header names match the case labels in
 * KikinOrgValidation.ValidateImportField, which checks each value after reading.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.KikinOrg
{
    // 基金団体マスタメンテナンス（NSO01041相当）のDTO定義。

    /// <summary>基金団体マスタの取込行。汎用取込の入力DTO（CSVヘッダはこの項目名）。</summary>
    public class KikinOrgImportRowDto
    {
        [ImportColumn("基金団体コード", Required = true)] public string? 基金団体コード { get; set; }
        [ImportColumn("基金団体名称", Required = true)] public string? 基金団体名称 { get; set; }
        [ImportColumn("基金番号")] public string? 基金番号 { get; set; }
        [ImportColumn("都道府県コード")] public string? 都道府県コード { get; set; }
        [ImportColumn("郵便番号")] public string? 郵便番号 { get; set; }
        [ImportColumn("住所1")] public string? 住所1 { get; set; }
        [ImportColumn("住所2")] public string? 住所2 { get; set; }
        [ImportColumn("電話番号")] public string? 電話番号 { get; set; }
        [ImportColumn("FAX番号")] public string? FAX番号 { get; set; }
        [ImportColumn("共済区分")] public string? 共済区分 { get; set; }
    }
}
