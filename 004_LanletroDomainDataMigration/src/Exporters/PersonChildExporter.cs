/*
 * Adds a shared person-code column and a person-code check on top of GallenoChildExporter, for
 * tables keyed by both codes.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 個人配下のテーブルを 1 行ずつ射影する exporter の基底。事業所コード・個人コードのどちらかが空の行は出さない。
/// </summary>
public abstract class PersonChildExporter : GallenoChildExporter
{
    /// <summary>個人コード（特殊文字除去のみ）。</summary>
    public static readonly ExportColumn KjnCodeColumn = ExportColumn.RemoveSp("個人コード", "個人コード");

    /// <summary>
    /// The office check runs first and short-circuits the person check.
    /// </summary>
    protected override bool IncludeRow(DataRow row)
        => base.IncludeRow(row) && MigrationFieldUtil.RemoveSpChar(row.Cell("個人コード")).Length > 0;
}
