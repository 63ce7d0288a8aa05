/*
 * Exports the family allowance table of SHMSTR03.DB under the shared base and salary-scheme key
 * columns. The spouse, first-child, later-children and other amounts are each converted to an
 * integer string.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>家族手当マスタ — 家族手当テーブル。金額は int 文字列。</summary>
public sealed class FmAllowanceExporter : TaikeiChildExporter
{
    public override string LogicalTable => "家族手当マスタ";
    public override int Order => 127;
    protected override string DbName => "SHMSTR03.DB";
    protected override string SourceTable => "家族手当テーブル";

    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        TaikeiCodeColumn,
        ExportColumn.IntStr("家族手当配偶者", "配偶者"),
        ExportColumn.IntStr("家族手当第1子", "第１子"),
        ExportColumn.IntStr("家族手当第2子以降", "子供"),
        ExportColumn.IntStr("家族手当その他", "その他"),
    };
}
