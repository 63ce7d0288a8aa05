/*
 * Holds one row of an office's scheduled-work master: flat header fields plus a list of yearly
 * records, each owning its monthly records. The year list is read-only to callers and changes only
 * through Replace年度別; JsonInclude lets the serializer fill it despite the private setter. The
 * label properties format the start month, the start date and the daily minutes through
 * SyoteiFormat, treating a null month or date as empty. Those labels and the holiday names are
 * left out of JSON.
 */
using System.Text.Json.Serialization;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 事務所の所定労働マスター 1 行。
/// </summary>
/// <remarks>
/// <list type="bullet">
///   <item>ヘッダー部 → 本クラスのフラットプロパティ。</item>
///   <item>年度別 → <see cref="年度別"/>。</item>
/// </list>
/// </remarks>
public class OfficeSyoteiEntry
{
    /// <summary>所定労働SEQ。</summary>
    public SyoteiSeq 所定労働SEQ { get; set; }

    /// <summary>所定労働コード。</summary>
    public string 所定労働コード { get; set; }

    /// <summary>所定労働名称。</summary>
    public string 所定労働名称 { get; set; }

    /// <summary>所定労働起算月度。</summary>
    public string 所定労働起算月度 { get; set; }

    /// <summary>所定労働起算日付。</summary>
    public string 所定労働起算日付 { get; set; }

    /// <summary>基準月オフセット区分。</summary>
    public BaseMonthOffset 基準月オフセット区分 { get; set; }

    /// <summary>法定休日曜日。</summary>
    public string 法定休日曜日 { get; set; }

    /// <summary>所定休日曜日。</summary>
    public string 所定休日曜日 { get; set; }

    /// <summary>法定休日名称 (grid 表示用)。</summary>
    [JsonIgnore]
    public string 法定休日名称 { get; set; } = "";

    /// <summary>所定休日名称 (grid 表示用)。</summary>
    [JsonIgnore]
    public string 所定休日名称 { get; set; } = "";

    /// <summary>年間休日数。</summary>
    public int 年間休日数 { get; set; }

    /// <summary>一日所定時間。</summary>
    public int 一日所定時間 { get; set; }

    /// <summary>年度別所定労働情報。</summary>
    [JsonInclude]
    public IReadOnlyList<OfficeSyoteiYear> 年度別
    {
        // Replace年度別 stores ToList of its input, a new list, so later changes to the passed
        // sequence do not reach this entry.
        get; private set;
    } = new List<OfficeSyoteiYear>();

    /// <summary>年度別所定労働情報を一括置換する。</summary>
    public void Replace年度別(IEnumerable<OfficeSyoteiYear> years) => 年度別 = years.ToList();

    // ---- 表示用ラベル ----

    /// <summary>起算月度表示。</summary>
    [JsonIgnore]
    public string 起算月度表示
        => SyoteiFormat.MonthLabel(所定労働起算月度 ?? "");

    /// <summary>起算日付表示。</summary>
    [JsonIgnore]
    public string 起算日付表示
        => SyoteiFormat.MmddLabel(所定労働起算日付 ?? "");

    /// <summary>所定時間表示。</summary>
    [JsonIgnore]
    public string 所定時間表示
        => SyoteiFormat.MinutesLabel(一日所定時間);

    /// <summary>Flat 列を複製し、年度別は各年度の <c>Clone()</c> で deep-copy する。</summary>
    public OfficeSyoteiEntry Clone()
    {
        // MemberwiseClone copies the year-list reference too, so at this point the copy shares the
        // original's years.
        OfficeSyoteiEntry c = (OfficeSyoteiEntry)MemberwiseClone();
        // Swapping in cloned years ends that sharing; without it, editing a year or month in the
        // copy would change the original.
        c.Replace年度別(年度別.Select(y => y.Clone()));
        return c;
    }
}
