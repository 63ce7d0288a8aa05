/*
 * Defines the import row shape for these records and the validation entry point for it. Each
 * property is bound by its ImportColumn header name, and the code and name columns are marked
 * Required. Validate passes the rows, their row numbers and an optional set of bound field IDs,
 * together with the Fields.KenpoUnionImport.Fields specification, to the shared
 * ImportRowValidator.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

/// <summary>健保組合インポートの列バインディング DTO。フィールド仕様は
/// <see cref="Fields.KenpoUnionImport.Fields"/>、ルール（型/必須/サイズ/enum）は
/// <see cref="ImportRowValidator"/> が担う。</summary>
public class KenpoUnionImportRowDto
{
    [ImportColumn("健保組合コード", Required = true)]
    public string? 健保組合コード { get; set; }

    [ImportColumn("健保組合名称", Required = true)]
    public string? 健保組合名称 { get; set; }

    [ImportColumn("保険者番号")] public string? 保険者番号 { get; set; }
    [ImportColumn("都道府県コード")] public string? 都道府県コード { get; set; }
    [ImportColumn("郵便番号")] public string? 郵便番号 { get; set; }
    [ImportColumn("住所1")] public string? 住所1 { get; set; }
    [ImportColumn("住所2")] public string? 住所2 { get; set; }
    [ImportColumn("電話番号")] public string? 電話番号 { get; set; }
    [ImportColumn("FAX番号")] public string? FAX番号 { get; set; }
    [ImportColumn("健組介護保険料調整方法")] public string? 健組介護保険料調整方法 { get; set; }
    [ImportColumn("健組調整保険料調整方法")] public string? 健組調整保険料調整方法 { get; set; }
    /// <summary>
    /// The header 資格取得届名称 binds to 健組固有項目01, and the next five headers likewise bind to 02 to 06.
    /// </summary>
    [ImportColumn("資格取得届名称")] public string? 健組固有項目01 { get; set; }
    [ImportColumn("資格喪失届名称")] public string? 健組固有項目02 { get; set; }
    [ImportColumn("算定基礎届名称")] public string? 健組固有項目03 { get; set; }
    [ImportColumn("月額変更届名称")] public string? 健組固有項目04 { get; set; }
    [ImportColumn("賞与支払届名称")] public string? 健組固有項目05 { get; set; }
    [ImportColumn("被扶養者異動届名称")] public string? 健組固有項目06 { get; set; }
    [ImportColumn("メモ")] public string? メモ { get; set; }
}

/// <summary>健保組合インポート行のバリデーション入口。</summary>
public static class KenpoUnionImportRowValidation
{
    /// <summary>
    /// Passes all arguments through unchanged and returns the validator's error list.
    /// </summary>
    public static List<ImportError> Validate(
        IReadOnlyList<KenpoUnionImportRowDto> rows, IReadOnlyList<int> rowNumbers,
        IReadOnlySet<string>? boundFieldIds = null)
        => ImportRowValidator.Validate(Fields.KenpoUnionImport.Fields,
            rows, rowNumbers, boundFieldIds);
}
