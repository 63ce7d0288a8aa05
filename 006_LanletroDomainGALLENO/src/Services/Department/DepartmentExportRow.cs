namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門の CSV 書出し 1 行（部門コード / 部門名称 / 親部門コード / 親部門名称）。</summary>
public sealed class DepartmentExportRow
{
    /// <summary>
    /// All columns default to empty rather than null, so a root department exports an empty parent
    /// code and name.
    /// </summary>
    public string 部門コード { get; set; } = string.Empty;
    public string 部門名称 { get; set; } = string.Empty;
    public string 親部門コード { get; set; } = string.Empty;
    public string 親部門名称 { get; set; } = string.Empty;
}
