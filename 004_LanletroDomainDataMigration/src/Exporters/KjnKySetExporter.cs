/*
 * Column list PersonChildExporter reads from 個人基本 in SHMSTR02.DB: office and person codes, a fixed
 * 18000101–99999999 period, then the salary settings. RemoveSp entries handle flags and classes,
 * and IntStr entries handle amounts and counts.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>給与設定ファイル。個人基本から給与計算の対象区分を出力する。</summary>
public sealed class KjnKySetExporter : PersonChildExporter
{
    public override string LogicalTable => "個人給与設定マスタ";
    public override int Order => 102;

    protected override string DbName => "SHMSTR02.DB";
    protected override string SourceTable => "個人基本";

    /// <summary>
    /// Each ExportColumn pairs an output name with a 個人基本 column. Several pairs differ, for example
    /// 報酬区分 from 支払調書区分, 家族手当対象有無 from 扶養手当対象区分 and 年末調整有無 from 年調区分, so match on the second string
    /// when tracing a source field.
    /// </summary>
    protected override IReadOnlyList<ExportColumn> Columns =>
    [
        GallenoCodeColumn,
        KjnCodeColumn,
        ExportColumn.Literal("適用開始日", "18000101"),
        ExportColumn.Literal("適用終了日", "99999999"),
        ExportColumn.RemoveSp("給与区分", "給与区分"),
        ExportColumn.IntStr("基本給", "基本給"),
        ExportColumn.RemoveSp("報酬区分", "支払調書区分"),
        ExportColumn.RemoveSp("給与計算対象有無", "給与計算対象区分"),
        ExportColumn.RemoveSp("賞与計算対象有無", "賞与計算対象区分"),
        ExportColumn.RemoveSp("時間外対象有無", "時間外対象区分"),
        ExportColumn.RemoveSp("不就労対象有無", "不就労対象区分"),
        ExportColumn.RemoveSp("精皆勤対象有無", "精皆勤対象区分"),
        ExportColumn.RemoveSp("職位対象有無", "職位対象区分"),
        ExportColumn.RemoveSp("資格対象有無", "資格対象区分"),
        ExportColumn.RemoveSp("住宅手当対象有無", "住宅手当対象区分"),
        ExportColumn.RemoveSp("宿日直手当対象有無", "宿日直手当対象区分"),
        ExportColumn.RemoveSp("食事手当対象有無", "食事手当対象区分"),
        ExportColumn.RemoveSp("家族手当対象有無", "扶養手当対象区分"),
        ExportColumn.RemoveSp("家族手当配偶者有無", "手当対象配偶者"),
        ExportColumn.IntStr("家族手当人数", "家族人数"),
        ExportColumn.IntStr("家族手当その他", "その他家族数"),
        ExportColumn.IntStr("家族手当子供", "子供数"),
        ExportColumn.RemoveSp("年末調整有無", "年調区分"),
    ];
}
