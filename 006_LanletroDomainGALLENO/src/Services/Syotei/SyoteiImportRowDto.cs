/*
 * Describes one row of the bulk import. ImportColumn binds each property to a column by its header
 * text, and the first three columns are required. Every value is read as a string, and the
 * optional ones may be null.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>所定労働の一括取込の行（コード・名称・起算月度は必須）。</summary>
public class SyoteiImportRowDto
{
    [ImportColumn("所定労働コード", Required = true)] public string 所定労働コード { get; set; }
    [ImportColumn("所定労働名称", Required = true)] public string 所定労働名称 { get; set; }
    [ImportColumn("所定労働起算月度", Required = true)] public string 所定労働起算月度 { get; set; }
    [ImportColumn("所定労働起算日付")] public string? 所定労働起算日付 { get; set; }
    [ImportColumn("基準月オフセット区分")] public string? 基準月オフセット区分 { get; set; }
    [ImportColumn("法定休日曜日")] public string? 法定休日曜日 { get; set; }
    [ImportColumn("所定休日曜日")] public string? 所定休日曜日 { get; set; }
    [ImportColumn("一日所定時間")] public string? 一日所定時間 { get; set; }
}
