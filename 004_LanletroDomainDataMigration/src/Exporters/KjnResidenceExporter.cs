using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>在留資格情報取込ファイル。
/// SHMSTR02.DB.個人外国人等 のうち連番=0 の行だけを出力する。</summary>
public sealed class KjnResidenceExporter : PersonChildExporter
{
    /// <inheritdoc/>
    public override string LogicalTable => "在留資格情報";

    /// <inheritdoc/>
    public override int Order => 109;

    /// <inheritdoc/>
    protected override string DbName => "SHMSTR02.DB";

    /// <inheritdoc/>
    protected override string SourceTable => "個人外国人等";

    /// <inheritdoc/>
    protected override bool IncludeRow(DataRow row) =>
        base.IncludeRow(row) && MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "連番")) == "0";

    /// <inheritdoc/>
    protected override IReadOnlyList<ExportColumn> Columns { get; } =
    [
        GallenoCodeColumn,
        KjnCodeColumn,
        ExportColumn.RemoveSp("在留カード番号", "在留カード番号"),
        ExportColumn.DateKey("在留期間", "在留期間", endDate: false, blank: true),
        ExportColumn.RemoveSp("派遣請負就労区分", "別事業所就労"),
        ExportColumn.RemoveSp("資格外活動許可有無", "資格外活動許可"),
        ExportColumn.RemoveSp("国籍地域コード", "国籍地域コード"),
        ExportColumn.RemoveSp("在留資格コード", "在留資格コード"),
        ExportColumn.RemoveSp("在留資格不明印字文字", "在留資格名称"),
    ];
}
