/*
 * Builds a department record from a DepartmentListRow in one of two ways: new rows pass the code
 * text to DepartmentCode.FromInput, while existing rows trim it and pass it to FromRaw. Both ways
 * trim the name and copy both SEQ values unchanged.
 */
using Lanletro.Shared.ValueObjects;
using System;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>
/// 一括処理用の部門 DTO（Application 層向け）。
/// </summary>
public sealed record BulkDepartmentItem
{
    public DepartmentSeq 部門SEQ { get; init; }
    /// <summary>
    /// FromInput gets the untrimmed code text, and FromRaw gets the trimmed text.
    /// </summary>
    public DepartmentCode 部門コード { get; init; }
    /// <summary>
    /// Both factories always assign this from the row's trimmed name.
    /// </summary>
    public string 部門名称 { get; init; } = null!;

    /// <summary>
    /// 親部門SEQ。
    /// </summary>
    public DepartmentSeq 親部門SEQ { get; init; }

    /// <summary>DepartmentListRow から新規部門 DTO を生成</summary>
    public static BulkDepartmentItem FromNewRow(DepartmentListRow row) => new()
    {
        部門SEQ = row.部門SEQ,
        部門コード = DepartmentCode.FromInput(row.部門コード),
        部門名称 = row.部門名称.Trim(),
        親部門SEQ = row.親部門SEQ
    };

    /// <summary>DepartmentListRow から既存部門 DTO を生成（部門SEQ を引き継ぐ）</summary>
    public static BulkDepartmentItem FromExistingRow(DepartmentListRow row) => new()
    {
        部門SEQ = row.部門SEQ,
        部門コード = DepartmentCode.FromRaw(row.部門コード.Trim()),
        部門名称 = row.部門名称.Trim(),
        親部門SEQ = row.親部門SEQ
    };
}
