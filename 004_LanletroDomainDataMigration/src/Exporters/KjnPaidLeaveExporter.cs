/*
 * Describes the paid-leave import file as a column list for PersonChildExporter, with the basic
 * person table in SHMSTR02.DB as its source and Order 110, which sorts after the master export's
 * 100. Most columns convert directly. 有給付与月 is left-padded to two characters, so "4" becomes "04",
 * and 有給取得日数 is clamped as shown below.
 */
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>個人有給管理取込ファイル。
/// SHMSTR02.DB.個人基本 の有給関連項目を出力する。</summary>
public sealed class KjnPaidLeaveExporter : PersonChildExporter
{
    /// <inheritdoc/>
    public override string LogicalTable => "個人有給管理";

    /// <inheritdoc/>
    public override int Order => 110;

    /// <inheritdoc/>
    protected override string DbName => "SHMSTR02.DB";

    /// <inheritdoc/>
    protected override string SourceTable => "個人基本";

    /// <inheritdoc/>
    protected override IReadOnlyList<ExportColumn> Columns { get; } =
    [
        GallenoCodeColumn,
        KjnCodeColumn,
        ExportColumn.RemoveSp("有給付与設定区分", "有給付与設定区分"),
        ExportColumn.DecStr("入社時有給付与日数", "入社時有給付与日数"),
        ExportColumn.DecStr("有給付与経過月数", "有給付与経過月数"),
        ExportColumn.DecStr("初年度有給日数", "初年度有給日数"),
        ExportColumn.DecStr("次年度有給増加日数", "次年度有給増加日数"),
        ExportColumn.DecStr("次次年度有給増加日数", "次次年度有給増加日数"),
        ExportColumn.DecStr("有給最高付与日数", "有給最高付与日数"),
        ExportColumn.Custom("有給付与月", row => MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "有給付与月")).PadLeft(2, '0')),
        ExportColumn.DecStr("有給前年繰越日数", "有給前年繰越日数"),
        ExportColumn.DecStr("有給本年付与日数", "有給本年付与日数"),
        ExportColumn.Custom("有給取得日数", row =>
        {
            // 読めない値は 0、上限は 999。
            var take = decimal.TryParse(
                    MigrationFieldUtil.ToDecimalString(AccessRow.Cell(row, "有給取得日数")),
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var d)
                ? d : 0m;
            // Values that cannot be parsed become 0, and anything above 999 becomes 999. For
            // example, 1234.5 is written as "999". There is no lower bound, so negative values
            // pass through.
            if (take > 999m)
            {
                take = 999m;
            }

            // The decimal keeps the scale of the parsed text, so "2.50" is written back as "2.50".
            return take.ToString(CultureInfo.InvariantCulture);
        }),
    ];
}
