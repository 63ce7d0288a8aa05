/*
 * Carries one department row with its SEQ, code, name and parent SEQ; Clone makes a shallow
 * member-by-member copy that can be edited apart from the original.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門１行（GALLENO.DEPARTMENT）。画面一覧の行射影は <see cref="DepartmentListRow"/>（仕様 §C.2.2）。</summary>
public class DepartmentDto
{
    public DepartmentSeq 部門SEQ { get; set; }
    public string 部門コード { get; set; } = string.Empty;
    public string 部門名称 { get; set; } = string.Empty;
    public DepartmentSeq 親部門SEQ { get; set; }

    public DepartmentDto Clone() => (DepartmentDto)MemberwiseClone();
}
