/*
 * Exports the SHMSTR01.DB position table as the job post TSV, declaring only its names, order and
 * column mappings and leaving everything else to GallenoChildExporter.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 「役職マスタ.tsv」書き出し。元データは SHMSTR01.DB の職位テーブル。
/// </summary>
public sealed class JobPostExporter : GallenoChildExporter
{
    public override string LogicalTable => "役職マスタ";
    public override int Order => 31;
    protected override string DbName => "SHMSTR01.DB";
    protected override string SourceTable => "職位テーブル";

    /// <summary>
    /// The Galleno code column comes first, and a new array is built on each access.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns => new ExportColumn[]
    {
        GallenoChildExporter.GallenoCodeColumn,
        ExportColumn.Narrow("役職コード", "職位コード"),
        ExportColumn.RemoveSp("役職名称", "職位名称"),
        ExportColumn.IntStr("役職手当", "手当額"),
    };
}
