/*
 * Holds 所定労働 master rows and their per-year setting entries, with display text produced by
 * SyoteiFormat and SyoteiWorkSetting. CurrentSettingLabel works out which configured year covers a
 * given date and returns that year's setting label.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>所定労働 年度設定区分の1行。</summary>
public class SyoteiYearSettingDto
{
    public string 所定労働年度 { get; set; } = "";

    /// <summary>1=年平均値 / 2=月度</summary>
    public string 所定労働最終設定区分 { get; set; } = "";

    /// <summary>
    /// 年度（4 桁の数値）。<see cref="所定労働年度"/> が数値化できない場合は 0（対象外）。
    /// </summary>
    public int 年度数値 => int.TryParse(所定労働年度, out var n) ? n : 0;
}

/// <summary>所定労働マスタ1行分の情報。</summary>
public class SyoteiDto
{
    public SyoteiSeq 所定労働SEQ { get; set; }

    public string 所定労働コード { get; set; } = "";

    public string 所定労働名称 { get; set; } = "";

    /// <summary>起算月度。</summary>
    public string 所定労働起算月度 { get; set; } = "";

    /// <summary>起算日付（MMdd 4 桁）。</summary>
    public string 所定労働起算日付 { get; set; } = "";

    /// <summary>1 日の所定時間（分）。</summary>
    public int 一日所定時間 { get; set; }

    public string 法定休日曜日 { get; set; } = "";

    public string 所定休日曜日 { get; set; } = "";

    /// <summary>
    /// Clone uses MemberwiseClone, which copies this reference, so a clone and its source share one
    /// list and edits to it show in both.
    /// </summary>
    public List<SyoteiYearSettingDto> 年度設定区分 { get; set; } = new();

    public string 法定休日名称 { get; set; } = "";

    public string 所定休日名称 { get; set; } = "";

    public string 年月表示 { get; set; } = "";

    public BaseMonthOffset 基準月オフセット区分 { get; set; }

    /// <summary>
    /// 現在の設定区分の表示名。起算月度・起算日付・基準月オフセットから <paramref name="today"/> を含む
    /// 年度を探し、その年度の最終設定区分の表示名を返す。どの年度にも当たらなければ空文字を返す。
    /// </summary>
    public string CurrentSettingLabel(DateTime today)
    {
        // An unparsable 起算月度 becomes month 0 and is passed to FindYearContaining as it is.
        var startMonth = int.TryParse(所定労働起算月度, out var m) ? m : 0;
        var startDay = SyoteiFormat.DayOf(所定労働起算日付);
        // Years whose string is not numeric have 年度数値 0 and are filtered out before the search, so
        // they can never be the current year.
        var year = SyoteiWorkCalc.FindYearContaining(
            today,
            年度設定区分.Select(y => y.年度数値).Where(y => y > 0),
            startMonth,
            startDay,
            基準月オフセット区分);
        if (year == null)
        {
            return "";
        }
        // The year was taken from this same list, so a matching entry exists; if the same year
        // appears twice, the first entry's 区分 is used.
        var setting = 年度設定区分.FirstOrDefault(y => y.年度数値 == year.Value)?.所定労働最終設定区分;
        return SyoteiWorkSetting.Label(setting);
    }

    /// <summary>起算月度の表示。</summary>
    public string 起算月度表示 => SyoteiFormat.MonthLabel(所定労働起算月度);

    /// <summary>起算日付の表示。</summary>
    public string 起算日付表示 => SyoteiFormat.MmddLabel(所定労働起算日付);

    /// <summary>一日所定時間の表示。</summary>
    public string 所定時間表示 => SyoteiFormat.MinutesLabel(一日所定時間);

    /// <summary>値だけをコピーしたインスタンスを返す。</summary>
    public SyoteiDto Clone() => (SyoteiDto)MemberwiseClone();
}
