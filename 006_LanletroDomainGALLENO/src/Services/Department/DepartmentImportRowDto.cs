/*
 * Holds one raw import row as nullable strings; the code and name columns are marked required, and
 * the parent code column is optional.
 */
using Lanletro.Shared.Import;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門取込１行</summary>
public class DepartmentImportRowDto
{
    [ImportColumn("部門コード", Required = true)]
    public string? 部門コード { get; set; }

    [ImportColumn("部門名称", Required = true)]
    public string? 部門名称 { get; set; }

    [ImportColumn("親部門コード")]
    public string? 親部門コード { get; set; }
}
