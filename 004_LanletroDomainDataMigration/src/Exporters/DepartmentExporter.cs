/*
 * Exports the department table of SHMSTR01.DB through the shared child-exporter base. The code is
 * narrowed, the name has special characters stripped, and a parent department code is derived from
 * the department kind.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>部門マスタ — 部門テーブル。
/// 親部門コードは部門区分から導出（2=上位2桁、3=上位4桁、他は空=ルート）。</summary>
public sealed class DepartmentExporter : GallenoChildExporter
{
    public override string LogicalTable => "部門マスタ";
    public override int Order => 33;
    protected override string DbName => "SHMSTR01.DB";
    protected override string SourceTable => "部門テーブル";

    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        ExportColumn.Narrow("部門コード", "部門コード"),
        ExportColumn.RemoveSp("部門名称", "部門名"),
        ExportColumn.Custom("親部門コード", row =>
        {
            string code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "部門コード"));
            string kind = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "部門区分"));
            // The kind is stripped before matching, so a padded " 3" still selects the 4-digit
            // branch. With code "123456", kind "2" yields "120000", kind "3" yields "123400", and
            // any other kind yields an empty parent, which marks a root.
            return kind switch
            {
                "2" => MigrationFieldUtil.Left(code, 2) + "0000", // 上位2桁
                "3" => MigrationFieldUtil.Left(code, 4) + "00",   // 上位4桁
                _ => "",                                          // ルート → なし
            };
        }),
    };
}
