/*
 * Maps one imported row to named import columns. Code and name are marked Required, and the other
 * five columns are optional, so any of them may be null.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

public class PayrollSystemGroupImportRowDto
{
    [ImportColumn("体系グループコード", Required = true)]
    public string? 体系グループコード { get; set; }

    [ImportColumn("体系グループ名称", Required = true)]
    public string? 体系グループ名称 { get; set; }

    [ImportColumn("締日")]
    public string? 締日 { get; set; }

    [ImportColumn("支払日")]
    public string? 支払日 { get; set; }

    [ImportColumn("支払月区分")]
    public string? 支払月区分 { get; set; }

    [ImportColumn("支払休日区分")]
    public string? 支払休日区分 { get; set; }

    [ImportColumn("月度表示")]
    public string? 月度表示 { get; set; }
}
