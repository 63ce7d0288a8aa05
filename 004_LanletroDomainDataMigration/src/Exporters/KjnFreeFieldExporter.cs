/*
 * Exports personal free-field rows from SHMSTR11.DB, keeping only check-box and text items and
 * turning their category into a numeric code, while PersonChildExporter supplies the reading and
 * row handling.
 */
using System.Collections.Generic;
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 個人自由項目。元の source テーブルは <c>個人用自由項目</c>（SHMSTR11.DB）で、
/// 区分が CHECK（チェックボックス項目）と MOJI（文字列項目）の行のみを取り込む。
/// 区分は 1=文字列／3=チェック に変換して出力する。
/// </summary>
public sealed class KjnFreeFieldExporter : PersonChildExporter
{
    public override string LogicalTable => "個人自由項目";
    public override int Order => 108;

    protected override string DbName => "SHMSTR11.DB";
    protected override string SourceTable => "個人用自由項目";

    // 区分が CHECK / MOJI の行のみ取り込む。
    protected override bool IncludeRow(DataRow row)
    {
        // The base filter runs first, so its rules still apply before the category check.
        if (!base.IncludeRow(row)) return false;
        string kbn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "区分"));
        return kbn == "CHECK" || kbn == "MOJI"; // チェックボックス / 文字列
    }

    /// <summary>
    /// A new array is built on every read of this property. The category column yields "1" for
    /// MOJI, "3" for CHECK and empty for anything else.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns => new ExportColumn[]
    {
        GallenoCodeColumn, KjnCodeColumn,
        // 1=文字列 / 3=チェック
        ExportColumn.Custom("個人自由項目区分", r => MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "区分")) switch
        {
            "MOJI" => "1",
            "CHECK" => "3",
            _ => "",
        }),
        ExportColumn.IntStr("個人自由項目番号", "番号"),
        ExportColumn.RemoveSp("個人自由項目内容", "内容"),
    };
}
