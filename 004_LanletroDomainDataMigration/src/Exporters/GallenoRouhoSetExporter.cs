/*
 * Emits 事業所労保設定マスタ from 事業所基本 as three columns: the shared office-code column and the narrowed
 * 事業所労災業種 and 事業所雇保区分, at order 40.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

using Lanletro.Domain.DataMigration.Shaping;

// 事業所労保設定マスタ ← SHMSTR01.DB/事業所基本 射影
//   （労災業種・雇保区分は MigrationFieldUtil.ConvertNarrow で半角化）。
public sealed class GallenoRouhoSetExporter : GallenoChildExporter
{
    public override string LogicalTable => "事業所労保設定マスタ";
    public override int Order => 40;
    protected override string DbName => GallenoMasterExporter.DbName;
    protected override string SourceTable => "事業所基本";
    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        ExportColumn.Narrow("主となる労災業種", "事業所労災業種"),
        ExportColumn.Narrow("主となる雇用保険事業種類", "事業所雇保区分"),
    };
}
