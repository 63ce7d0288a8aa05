/*
 * Exports commute allowance settings from 個人基本 in SHMSTR02.DB, one row per person row with both
 * codes, each carrying identical literal start and end values.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>個人通勤手当設定 — 個人基本の通勤手当関連項目（期間は 1 件の開いた期間）。</summary>
public sealed class KjnTsukinAllowExporter : PersonChildExporter
{
    public override string LogicalTable => "個人通勤手当設定";
    public override int Order => 115;
    protected override string DbName => "SHMSTR02.DB";
    protected override string SourceTable => "個人基本";

    /// <summary>
    /// 通勤距離 goes through DecStr, while the allowance amount uses IntStr.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns =>
    [
        GallenoCodeColumn, KjnCodeColumn,
        ExportColumn.Literal("適用開始日", "18000101"),
        ExportColumn.Literal("適用終了日", "99999999"),
        ExportColumn.RemoveSp("通勤手当区分", "通勤手当区分"),
        ExportColumn.RemoveSp("通勤非課税区分", "通勤非課税区分"),
        ExportColumn.DecStr("通勤距離", "通勤距離"),
        ExportColumn.IntStr("通勤手当", "通勤手当"),
    ];
}
