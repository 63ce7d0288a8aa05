/*
 * Exports the 個人社会保険 table of SHMSTR02.DB, one TSV row per row that has both codes, with the
 * reference numbers as Narrow columns and the monthly amounts as IntStr columns.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>個人社保共通情報 — 個人社会保険の健保・厚年に共通の項目（整理番号・標準報酬）。</summary>
public sealed class KjnSyahoCommonInfoExporter : PersonChildExporter
{
    public override string LogicalTable => "個人社保共通情報";
    public override int Order => 159;
    protected override string DbName => "SHMSTR02.DB";
    protected override string SourceTable => "個人社会保険";

    /// <summary>
    /// The output names 報酬月額_通貨 and 報酬月額_現物 read source columns that are spelled without the
    /// underscore.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns =>
    [
        GallenoCodeColumn, KjnCodeColumn,
        ExportColumn.Narrow("健保整理番号", "健保整理番号"),
        ExportColumn.Narrow("厚年整理番号", "厚年整理番号"),
        ExportColumn.IntStr("健保標準報酬月額", "健保標準報酬月額"),
        ExportColumn.IntStr("厚年標準報酬月額", "厚年標準報酬月額"),
        ExportColumn.IntStr("報酬月額_通貨", "報酬月額通貨"),
        ExportColumn.IntStr("報酬月額_現物", "報酬月額現物"),
    ];
}
