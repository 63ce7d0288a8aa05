using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 給与体系配下（SHMSTR03.DB）のテーブルを 1 行ずつ射影する exporter の基底。
/// </summary>
public abstract class TaikeiChildExporter : GallenoChildExporter
{
    /// <summary>給与体系コード → 体系グループコード（2 桁）。</summary>
    public static readonly ExportColumn TaikeiCodeColumn = ExportColumn.Custom("体系グループコード",
        row => MigrationFieldUtil.ToIntFormat(row.Cell("給与体系コード"), "00"));
}
