/*
 * Holds two optional text columns of a labour insurance settings import, bound by their
 * ImportColumn header names.
 */
namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.Import;

/// <summary>
/// 事業所（労保設定）の一括取り込み行 DTO。
/// </summary>
public class OfficeRouhoSettingImportRowDto
{
    [ImportColumn("主となる労災業種")]
    public string? 主となる労災業種 { get; set; }

    [ImportColumn("主となる雇用保険事業種類")]
    public string? 主となる雇用保険事業種類 { get; set; }
}
