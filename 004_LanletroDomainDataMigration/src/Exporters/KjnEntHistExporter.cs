/*
 * Declares 個人入退社履歴 as a PersonChildExporter over 個人基本 in SHMSTR02.DB, leaving the reading and row
 * building to the base class.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>個人入退社履歴 ← SHMSTR02 <c>個人基本</c>。</summary>
public sealed class KjnEntHistExporter : PersonChildExporter
{
    public override string LogicalTable => "個人入退社履歴";
    public override int Order => 101;
    protected override string DbName => "SHMSTR02.DB";
    protected override string SourceTable => "個人基本";

    /// <summary>
    /// The getter returns a new array on every read; the two inherited code columns come first,
    /// followed by the two dates and four cleaned fields.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        KjnCodeColumn,
        ExportColumn.DateKey("入社年月日", "入社年月日", false, false),
        ExportColumn.DateKey("退職年月日", "退職年月日", true, false),
        ExportColumn.RemoveSp("入社区分", "入社区分"),
        ExportColumn.RemoveSp("雇用形態", "雇用形態"),
        ExportColumn.RemoveSp("退職区分", "退職区分"),
        ExportColumn.RemoveSp("退職者フラグ", "退職者フラグ")
    };
}
