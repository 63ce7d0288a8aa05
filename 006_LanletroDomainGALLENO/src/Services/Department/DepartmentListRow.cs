/*
 * Represents one row of the department list or staging view. FromDto copies the four fields of a
 * DepartmentDto, and Clone makes a shallow copy so a staged row can be edited apart from its
 * source.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門マスタ一覧・ステージングの１行（仕様 §C.2.2）。</summary>
public sealed class DepartmentListRow
{
    /// <summary>保存先 SEQ</summary>
    public DepartmentSeq 部門SEQ { get; set; }
    public string 部門コード { get; set; } = string.Empty;
    public string 部門名称 { get; set; } = string.Empty;
    public DepartmentSeq 親部門SEQ { get; set; }

    public static DepartmentListRow FromDto(DepartmentDto d) => new()
    {
        部門SEQ = d.部門SEQ,
        部門コード = d.部門コード,
        部門名称 = d.部門名称,
        親部門SEQ = d.親部門SEQ
    };

    public DepartmentListRow Clone() => (DepartmentListRow)MemberwiseClone();
}
