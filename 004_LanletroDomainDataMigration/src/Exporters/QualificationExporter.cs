/*
 * Exports 資格テーブル from SHMSTR01.DB as code, name and allowance for each row that has an office
 * code. The source column 手当額 becomes the output column 資格手当 through IntStr.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>資格マスタ — SHMSTR01.DB の資格テーブル（役職マスタの職位テーブルと同じ形）。</summary>
public sealed class QualificationExporter : GallenoChildExporter
{
    public override string LogicalTable => "資格マスタ";
    public override int Order => 32;
    protected override string DbName => "SHMSTR01.DB";
    protected override string SourceTable => "資格テーブル";

    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        ExportColumn.Narrow("資格コード", "資格コード"),
        ExportColumn.RemoveSp("資格名称", "資格名称"),
        ExportColumn.IntStr("資格手当", "手当額"),
    };
}
