/*
 * Exports premium categories and designated amounts for health, care and pension from 個人基本 in
 * SHMSTR02.DB, one row per person row with both codes. Every row gets the same literal start and
 * end values.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 個人社保保険料情報 — 個人基本の健保・介護・厚年の保険料区分と指定額（雇保の <see cref="KjnKohoInsInfoExporter"/> と同じ形）。
/// </summary>
public sealed class KjnSyahoInsInfoExporter : PersonChildExporter
{
    public override string LogicalTable => "個人社保保険料情報";
    public override int Order => 163;
    protected override string DbName => "SHMSTR02.DB";
    protected override string SourceTable => "個人基本";

    /// <summary>
    /// Categories pass through RemoveSp and amounts through IntStr; the output names differ from
    /// the source names, for example 健康保険指定額 becomes 健保保険料指定額.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns =>
    [
        GallenoCodeColumn, KjnCodeColumn,
        ExportColumn.Literal("適用開始日", "18000101"),
        ExportColumn.Literal("適用終了日", "99999999"),
        ExportColumn.RemoveSp("健保保険料区分", "健康保険料区分"),
        ExportColumn.IntStr("健保保険料指定額", "健康保険指定額"),
        ExportColumn.RemoveSp("介護保険料区分", "介護保険料区分"),
        ExportColumn.IntStr("介護保険料指定額", "介護保険指定額"),
        ExportColumn.RemoveSp("厚年保険料区分", "厚生年金保険料区分"),
        ExportColumn.IntStr("厚年保険料指定額", "厚生年金指定額"),
    ];
}
