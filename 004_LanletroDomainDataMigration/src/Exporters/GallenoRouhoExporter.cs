/*
 * Declares the 事業所労保マスタ export as configuration only: its logical name, order 60, the shared
 * database, the 事業所労働保険 source table and a column list. Each ExportColumn pairs an output name
 * with a rule that derives the value from a source row.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

using Lanletro.Domain.DataMigration.Shaping;
using Lanletro.Shared.Galleno;

// 事業所労保マスタ。
// 消滅理由 4→9/5→4 の変換は CreateGallenoRoFile の列変換ロジック。
public sealed class GallenoRouhoExporter : GallenoChildExporter
{
    public override string LogicalTable => "事業所労保マスタ";
    public override int Order => 60;
    protected override string DbName => GallenoMasterExporter.DbName;
    protected override string SourceTable => "事業所労働保険";

    /// <summary>
    /// A new array is built on each access. 事務組合コード is set only when 成立区分 is "2". 取引銀行コード and
    /// 事務組合口座コード both come from 振込振替口座 but are mutually exclusive: 支払方法 "2" fills the first, "1"
    /// fills the second, and any other value leaves both "". 事業分類コード and 事業種類コード both narrow
    /// 労災適用業種.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns => new[]
    {
        GallenoCodeColumn,
        // 事業所労保コード = 連番（2桁）。
        ExportColumn.Custom("事業所労保コード", r => MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "連番"), "00")),
        ExportColumn.Literal("労働保険名称", ""),
        ExportColumn.Custom("事業場コード", r => MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "集計コード"), "00")),
        // 成立区分=2 のときだけ 事組所属コード を採る。
        ExportColumn.Custom("事務組合コード", r => Kbn(r, "労保関係成立区分") == "2"
            ? MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "事組所属コード"), "00") : ""),
        // 支払方法=2 は 取引銀行コード、支払方法=1 は 事務組合口座コード（いずれも 振込振替口座）。
        ExportColumn.Custom("取引銀行コード", r => Kbn(r, "労保保険料支払方法") == "2"
            ? UnsetToEmpty(AccessRow.Cell(r, "振込振替口座")) : ""),
        ExportColumn.Custom("事務組合口座コード", r => Kbn(r, "労保保険料支払方法") == "1"
            ? UnsetToEmpty(AccessRow.Cell(r, "振込振替口座")) : ""),
        ExportColumn.Narrow("労保番号1", "労保番号１"),
        ExportColumn.Narrow("労保番号2", "労保番号２"),
        ExportColumn.Narrow("労保番号3", "労保番号３"),
        ExportColumn.Narrow("労保番号4", "労保番号４"),
        ExportColumn.Narrow("労保枝番号", "枝番号"),
        ExportColumn.Narrow("労保末尾番号", "労保番号末尾"),
        ExportColumn.RemoveSp("労保関係成立区分", "労保関係成立区分"),
        ExportColumn.DateStr("労保関係成立年月日", "労保関係成立年月日"),
        ExportColumn.RemoveSp("労保関係適用区分", "労保関係適用区分"),
        ExportColumn.RemoveSp("労保関係計算区分", "計算区分"),
        ExportColumn.DateStr("労保関係消滅年月日", "労保関係消滅年月日"),
        ExportColumn.Custom("労保関係消滅理由", r =>
        {
            // The value is compared after cleaning. "4" becomes "9" and "5" becomes "4", while
            // everything else, including "" and "9", passes through. As a result, source values 4
            // and 9 both export as "9".
            string v = Kbn(r, "労保関係消滅理由");
            return v switch { "4" => "9", "5" => "4", _ => v };
        }),
        ExportColumn.RemoveSp("労保保険料支払区分", "労保保険料支払方法"),
        ExportColumn.RemoveSp("労保担当者氏名", "現場事業名称"),
        ExportColumn.Narrow("雇保事業所番号1", "雇保事業所番号１"),
        ExportColumn.Narrow("雇保事業所番号2", "雇保事業所番号２"),
        ExportColumn.Narrow("雇保事業所番号3", "雇保事業所番号３"),
        ExportColumn.SearchCode("安定所コード", "安定所コード"),
        ExportColumn.RemoveSp("雇保区分", "雇保区分"),
        ExportColumn.SearchCode("監督署コード", "管轄監督署コード"),
        ExportColumn.Narrow("事業分類コード", "労災適用業種"),
        ExportColumn.Narrow("事業種類コード", "労災適用業種"),
        ExportColumn.Custom("事業種類細目コード", r => RosaiIndustryCode.Compose(
            MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "労災適用業種")),
            MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "現場郵便番号")))),
        ExportColumn.RemoveSp("事業概要", "業務内容"),
    };

    /// <summary>
    /// Strips special characters before comparison so that padding in a code cell cannot change
    /// which branch a column takes.
    /// </summary>
    private static string Kbn(System.Data.DataRow r, string field)
        => MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, field));

    // 2桁化した値が "00"（未設定）なら空白。
    private static string UnsetToEmpty(object value)
    {
        string s = MigrationFieldUtil.ToIntFormat(value, "00");
        // Any other formatted value is returned as is, so a set account keeps its two-digit form.
        return s == "00" ? "" : s;
    }
}
