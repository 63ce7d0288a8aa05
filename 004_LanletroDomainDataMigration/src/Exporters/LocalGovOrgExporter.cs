/*
 * Reads 住民税納付先 from the database that GallenoMasterExporter uses and writes three columns for each
 * kept row. Its row filter is layered on top of the base filter.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 事業所団体（団体独自情報） — SHMSTR01.DB の住民税納付先。団体コードは市町村コードの上 5 桁、
/// 徴収義務者番号は指定番号。協会けんぽ整理記号を置く疑似行（市町村コード 999997）は出さない。
/// </summary>
public sealed class LocalGovOrgExporter : GallenoChildExporter
{
    private const string KyokaiKenpoCityCode = "999997";

    public override string LogicalTable => "事業所団体";
    public override int Order => 37;
    protected override string DbName => GallenoMasterExporter.DbName;
    protected override string SourceTable => "住民税納付先";

    /// <summary>
    /// The base check runs first, so a row without 事業所コード is dropped before its city code is read;
    /// the city code passes through ToIntString before it is compared with the constant.
    /// </summary>
    protected override bool IncludeRow(DataRow row)
        => base.IncludeRow(row) && MigrationFieldUtil.ToIntString(row.Cell("市町村コード")) != KyokaiKenpoCityCode;

    /// <summary>
    /// 団体コード narrows the alphanumerics before it cuts, so the five characters are taken from the
    /// converted text.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        ExportColumn.Custom("団体コード", r => MigrationFieldUtil.Left(MigrationFieldUtil.ConvertNarrowAlnum(r.Cell("市町村コード")), 5)),
        ExportColumn.Custom("徴収義務者番号", r => MigrationFieldUtil.CodeWithoutSpaces(r.Cell("指定番号"))),
    };
}
