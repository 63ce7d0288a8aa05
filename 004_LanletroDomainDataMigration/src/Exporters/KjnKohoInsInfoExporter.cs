/*
 * Column list PersonChildExporter reads from 個人基本: office and person codes, a fixed
 * 18000101–99999999 period, the cleaned 雇用保険料区分, and 雇用保険指定額 converted with IntStr.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>雇保保険料情報ファイル。個人基本から保険料区分と指定額を出力する。</summary>
public sealed class KjnKohoInsInfoExporter : PersonChildExporter
{
    public override string LogicalTable => "個人雇保保険料情報";
    public override int Order => 104;

    protected override string DbName => "SHMSTR02.DB";
    protected override string SourceTable => "個人基本";

    protected override IReadOnlyList<ExportColumn> Columns =>
    [
        GallenoCodeColumn, KjnCodeColumn,
        ExportColumn.Literal("適用開始日", "18000101"),
        ExportColumn.Literal("適用終了日", "99999999"),
        ExportColumn.RemoveSp("雇保保険料区分", "雇用保険料区分"),
        ExportColumn.IntStr("雇保保険料指定額", "雇用保険指定額"),
    ];
}
