/*
 * Builds one location row for each 事業所基本 row that has an office code. Every row gets the literal
 * code 01 and copies the office's name, address, contact and representative fields.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 事業場マスタ — 事業所基本から事業所ごとに事業場 1 件（コード 01・事業所自身の所在地）を作る。
/// </summary>
public sealed class LocationExporter : GallenoChildExporter
{
    public override string LogicalTable => "事業場マスタ";
    public override int Order => 34;
    protected override string DbName => GallenoMasterExporter.DbName;
    protected override string SourceTable => "事業所基本";

    /// <summary>
    /// PrefectureCode receives the two cleaned cells joined with no separator. Phone and fax go
    /// through Tel, and the other text goes through RemoveSp or Narrow. The source address columns
    /// use full-width digits (住所１), while the output names use ASCII digits.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        ExportColumn.Literal("事業場コード", "01"),
        ExportColumn.RemoveSp("事業場名称", "事業所名称"),
        ExportColumn.RemoveSp("事業場カナ名", "名称フリガナ"),
        ExportColumn.Narrow("郵便番号", "郵便番号"),
        // 都道府県コードは事業所マスタと同じく 都道府県名＋都道府県区分 から引く。
        ExportColumn.Custom("都道府県コード", r => MigrationFieldUtil.PrefectureCode(
            MigrationFieldUtil.RemoveSpChar(r.Cell("都道府県名")) + MigrationFieldUtil.RemoveSpChar(r.Cell("都道府県区分")))),
        ExportColumn.RemoveSp("住所1", "住所１"),
        ExportColumn.RemoveSp("住所2", "住所２"),
        ExportColumn.RemoveSp("住所カナ1", "住所１フリガナ"),
        ExportColumn.RemoveSp("住所カナ2", "住所２フリガナ"),
        ExportColumn.Tel("電話番号", "電話番号"),
        ExportColumn.Tel("FAX番号", "FAX番号"),
        ExportColumn.RemoveSp("代表者氏名", "代表者氏名"),
        ExportColumn.RemoveSp("代表者カナ氏名", "代表者氏名フリガナ"),
        ExportColumn.RemoveSp("代表者職名", "代表者職名"),
    };
}
