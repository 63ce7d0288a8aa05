/*
 * Supplies GallenoChildExporter with the DB name SHMSTR01.DB, the source table 事業所基本 and a column
 * list that makes one prescribed-working row per office. The code and name are fixed literals. The
 * start month uses the format 00. The daily prescribed time is turned into a total number of
 * minutes.
 */
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 事業所所定労働マスタ。事業所基本から所定 1 件/事業所を作る
/// （一日所定時間は時×60＋分）。
/// </summary>
public sealed class SyoteiExporter : GallenoChildExporter
{
    /// <inheritdoc />
    public override string LogicalTable => "事業所所定労働マスタ";

    /// <inheritdoc />
    public override int Order => 36;

    /// <inheritdoc />
    protected override string DbName => "SHMSTR01.DB";

    /// <inheritdoc />
    protected override string SourceTable => "事業所基本";

    /// <inheritdoc />
    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoChildExporter.GallenoCodeColumn,
        ExportColumn.Literal("所定労働コード", "01"),
        ExportColumn.Literal("所定労働名称", "基本情報"),
        ExportColumn.Custom(
            "所定労働起算月度",
            r => MigrationFieldUtil.ToIntFormat(r.Cell("所定労働起算月度"), "00")),
        ExportColumn.RemoveSp("所定労働起算日付", "所定労働起算日付"),
        ExportColumn.RemoveSp("法定休日曜日", "法定休日曜日"),
        ExportColumn.RemoveSp("所定休日曜日", "所定休日曜日"),
        ExportColumn.Custom("一日所定時間", r =>
        {
            // long.Parse throws a FormatException when the ToIntString result is not plain integer
            // text, so that row stops the export instead of producing a blank.
            var hours = long.Parse(MigrationFieldUtil.ToIntString(r.Cell("１日所定時間")), CultureInfo.InvariantCulture);
            var minutes = long.Parse(MigrationFieldUtil.ToIntString(r.Cell("１日所定分")), CultureInfo.InvariantCulture);
            // The result is stored in minutes. For example, 7 hours and 45 minutes gives 7*60+45 =
            // 465.
            return (hours * 60 + minutes).ToString(CultureInfo.InvariantCulture);
        }),
    };
}
