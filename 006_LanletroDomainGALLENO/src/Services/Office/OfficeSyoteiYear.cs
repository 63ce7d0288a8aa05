/*
 * Holds one year of scheduled-work settings, with defaults "1", "0" and "1" for the setting,
 * auto-average and rounding fields, and owns that year's monthly records. The month list is
 * read-only outside, replaced whole through Replace月別, and Clone copies every month.
 */
using System.Text.Json.Serialization;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 年度別所定労働情報。
/// </summary>
public class OfficeSyoteiYear
{
    /// <summary>所定労働年度。</summary>
    public string 所定労働年度 { get; set; } = "";

    /// <summary>所定労働最終設定区分。</summary>
    public string 所定労働最終設定区分 { get; set; } = "1";

    /// <summary>年平均自動計算有無。</summary>
    public string 年平均自動計算有無 { get; set; } = "0";

    /// <summary>年平均所定労働日数。</summary>
    public decimal 年平均所定労働日数 { get; set; }

    /// <summary>年平均所定労働時間。</summary>
    public int 年平均所定労働時間 { get; set; }

    /// <summary>年平均端数処理区分。</summary>
    public string 年平均端数処理区分 { get; set; } = "1";

    /// <summary>年平均小数桁数。</summary>
    public int 年平均小数桁数 { get; set; }

    /// <summary>年間休日数。</summary>
    public int 年間休日数 { get; set; }

    /// <summary>月別所定労働情報。</summary>
    [JsonInclude]
    public IReadOnlyList<OfficeSyoteiMonth> 月別
    {
        // The private setter forces changes through Replace月別, which stores a fresh list built by
        // ToList.
        get; private set;
    } = new List<OfficeSyoteiMonth>();

    /// <summary>月別所定労働情報を一括置換する。</summary>
    public void Replace月別(IEnumerable<OfficeSyoteiMonth> months) => 月別 = months.ToList();

    /// <summary>複製 (<see cref="月別"/> もディープコピーする)。</summary>
    public OfficeSyoteiYear Clone()
    {
        // MemberwiseClone leaves the copy pointing at the original month list; the next line
        // replaces it with cloned months so neither side's edits leak.
        OfficeSyoteiYear c = (OfficeSyoteiYear)MemberwiseClone();
        c.Replace月別(月別.Select(m => m.Clone()));
        return c;
    }
}
