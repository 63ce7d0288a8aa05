/*
 * Exports the housing table of SHMSTR01.DB under the base code column. The housing kind is
 * narrowed and written as the housing code, the name has special characters stripped, and the
 * allowance becomes an integer string.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>住居マスタ — 住居テーブル。区分は半角化。</summary>
public sealed class HousingExporter : GallenoChildExporter
{
    public override string LogicalTable => "住居マスタ";
    public override int Order => 30;
    protected override string DbName => "SHMSTR01.DB";
    protected override string SourceTable => "住居テーブル";

    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        ExportColumn.Narrow("住居コード", "住居区分"),
        ExportColumn.RemoveSp("住居名称", "名称"),
        ExportColumn.IntStr("住居手当", "手当額"),
    };
}
