/*
 * Builds the twelve monthly display slots of a 所定労働 year from the start month, start day and
 * BaseMonthOffset, and computes monthly minutes and rounded yearly averages. SyoteiMonthSlot
 * carries each month's 月度, YYYYMM key and its inclusive period. FindYearContaining and CurrentYear
 * both rebuild slots through BuildSlots. They test a date against the first slot's start and the
 * last slot's end.
 */
namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>表示月 1 枠分（月度と期間）</summary>
public sealed class SyoteiMonthSlot
{
    public int Index { get; init; }
    public int 月度 { get; init; }
    public DateTime 期間開始 { get; init; }
    public DateTime 期間終了 { get; init; }
    public int 暦日数 { get; init; }
    public string MonthLabel => $"{月度}月度";
    public string PeriodLabel => $"{期間開始.Month}/{期間開始.Day}～{期間終了.Month}/{期間終了.Day}";
    /// <summary>
    /// The YYYYMM key comes from the 月度 month, not from the shifted period month.
    /// </summary>
    public string 所定労働年月 { get; init; } = "";
}

/// <summary>
/// 所定労働・年計_月単位の表示月フレームと計算式集
/// </summary>
public static class SyoteiWorkCalc
{
    /// <summary>
    /// The upper limit that Rounding clamps decLen to.
    /// </summary>
    public const int MaxDecimalPlaces = 4;

    /// <summary>
    /// 指定年（起算月度の年）の表示月 12 枠を生成
    /// </summary>
    public static IReadOnlyList<SyoteiMonthSlot> BuildSlots(int year, int startMonth, int startDay, BaseMonthOffset offset)
    {
        var slots = new List<SyoteiMonthSlot>(12);
        // An empty list signals invalid input; FindYearContaining skips it and CurrentYear treats
        // it as no match.
        if (year <= 0 || startMonth is < 1 or > 12) return slots;
        // A day outside 1 to 31 falls back to 1.
        var day = startDay is >= 1 and <= 31 ? startDay : 1;
        var shift = (int)offset;
        for (var i = 0; i < 12; i++)
        {
            // 月度・年月キーは起算月度からの年月、期間は月度の基準月で移した月から取る
            var k = startMonth - 1 + i;
            // For example, startMonth 4 and i = 10 give k = 13, which is month 2 of year + 1.
            var listYear = year + k / 12;
            var listMonth = k % 12 + 1;
            var time = new DateTime(listYear, listMonth, 1).AddMonths(shift);
            var start = ClampDay(time.Year, time.Month, day);
            var afterNext = time.AddMonths(1);
            // Each period ends the day before the same clamped day of the next month, so periods
            // stay contiguous. With day 31 in a non-leap year, the January slot runs Jan 31 to Feb
            // 27 and the February slot starts Feb 28.
            var end = ClampDay(afterNext.Year, afterNext.Month, day).AddDays(-1);
            slots.Add(new SyoteiMonthSlot
            {
                Index = i,
                月度 = listMonth,
                所定労働年月 = $"{listYear:0000}{listMonth:00}",
                期間開始 = start,
                期間終了 = end,
                暦日数 = (end - start).Days + 1,
            });
        }
        return slots;
    }

    private static DateTime ClampDay(int year, int month, int day)
    {
        var daysInMonth = DateTime.DaysInMonth(year, month);
        return new DateTime(year, month, Math.Min(day, daysInMonth));
    }

    /// <summary>指定日を期間に含む年度（無ければ null）</summary>
    public static int? FindYearContaining(DateTime today, IEnumerable<int> years, int startMonth, int startDay, BaseMonthOffset offset)
    {
        var d = today.Date;
        foreach (var y in years)
        {
            var slots = BuildSlots(y, startMonth, startDay, offset);
            if (slots.Count == 0) continue;
            // Both ends are inclusive, and the first matching year in the order of years wins.
            if (d >= slots[0].期間開始 && d <= slots[^1].期間終了) return y;
        }
        return null;
    }

    /// <summary>現在年度。取得できない場合はカレンダー上の当日の年</summary>
    public static int CurrentYear(DateTime today, int startMonth, int startDay, BaseMonthOffset offset)
    {
        var d = today.Date;
        // An invalid start month is replaced by 1 so that a year can still be found.
        var sm = startMonth is >= 1 and <= 12 ? startMonth : 1;
        // Searches two years back and one forward because the offset and start day can move
        // periods away from the calendar year.
        for (var y = d.Year - 2; y <= d.Year + 1; y++)
        {
            if (y is < 2 or > 9997 || BuildSlots(y, sm, startDay, offset) is not { Count: > 0 } slots) continue; // 日付の表現範囲外へ踏み出す年は対象外
            if (d >= slots[0].期間開始 && d <= slots[^1].期間終了) return y;
        }
        // Falls back to the calendar year when no slot range contains the date.
        return d.Year;
    }

    /// <summary>月別所定労働時間（分）＝一日時間(分)×月の所定労働日数</summary>
    public static int MonthMinutes(int dailyMinutes, int days) => dailyMinutes * days;

    /// <summary>分を時と分へ分解</summary>
    public static (int Hour, int Minute) SplitMinutes(int minutes) => (minutes / 60, minutes % 60);

    /// <summary>
    /// 「年間」欄の式：所定労働日数・所定労働時間をそれぞれ有日月数で割り、端数処理する
    /// </summary>
    public static (decimal Days, decimal Minutes) CalcYearAverage(
        IReadOnlyList<int> monthDays, IReadOnlyList<int> monthMinutes, string roundId, int decLen)
    {
        // Only months with days above 0 count as active, yet minutes are summed over all 12
        // months. Missing entries count as 0. For example, days of 20 and 20 with the rest 0 give
        // 40 / 2 = 20.
        var activeMonths = 0;
        decimal totalDays = 0;
        decimal totalMinutes = 0;
        for (var i = 0; i < 12; i++)
        {
            var d = i < monthDays.Count ? monthDays[i] : 0;
            if (d > 0)
            {
                activeMonths++;
                totalDays += d;
            }
            totalMinutes += i < monthMinutes.Count ? monthMinutes[i] : 0;
        }

        // Returns zeros instead of dividing by zero when no month has days.
        if (activeMonths == 0) return (0m, 0m);
        return (
            Rounding(totalDays / activeMonths, roundId, decLen),
            Rounding(totalMinutes / activeMonths, roundId, decLen));
    }

    /// <summary>
    /// 端数処理区分（1=切上げ／2=四捨五入／3=切捨て）と小数桁数で丸める。
    /// 小数桁数は 0～MaxDecimalPlaces へ丸める
    /// </summary>
    public static decimal Rounding(decimal target, string roundId, int decLen)
    {
        decLen = Math.Clamp(decLen, 0, MaxDecimalPlaces);
        var tmp = 1m;
        switch (roundId)
        {
            case "1":
                for (var i = 0; i < decLen; i++) tmp *= 10;
                // Scales, takes the ceiling, then scales back: 20.123 with decLen 1 gives
                // ceil(201.23) / 10 = 20.2.
                return Math.Ceiling(target * tmp) / tmp;
            case "2":
                // Ties round away from zero, so 2.25 with decLen 1 becomes 2.3.
                return Math.Round(target, decLen, MidpointRounding.AwayFromZero);
            case "3":
                for (var i = 0; i < decLen; i++) tmp *= 10;
                return Math.Floor(target * tmp) / tmp;
            default:
                // An unrecognised roundId returns the value unrounded.
                return target;
        }
    }
}
