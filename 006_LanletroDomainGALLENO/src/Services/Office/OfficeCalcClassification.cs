using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事業所の労保関係計算区分と労保関係消滅年月日の射影。保存はしない。
/// </summary>
public class OfficeCalcClassification
{
    /// <summary>事業所内部キー（採番前のときは <see cref="GallenoSeq.Unset"/>）。</summary>
    public GallenoSeq 事業所SEQ { get; set; }

    /// <summary>労保関係計算区分（労働保険の計算区分）。</summary>
    public string 労保関係計算区分 { get; set; } = "";

    /// <summary>労保関係消滅年月日。</summary>
    public DateTime? 労保関係消滅年月日 { get; set; }
}
