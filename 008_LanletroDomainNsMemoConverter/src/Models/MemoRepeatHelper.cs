/*
 * Scans day by day from the start date for the first day that every rule option accepts.
 */
namespace Lanletro.Domain.NsMemoConverter.Models;

/// <summary>
/// 繰り返し設定の計算。
/// </summary>
public static class MemoRepeatHelper
{
    /// <summary>
    /// 開始日以降で、繰り返し設定の各項目（日・月・曜日・第何週）をすべて満たす最初の日。
    /// 終了日まで（無ければ 8 年先まで: 2 月 29 日が 2100 年を越えても見つかる範囲）に無ければ null。
    /// </summary>
    public static DateTime? FindFirstOccurrence(DateTime start, MemoRepeatSetting setting)
    {
        var last = setting.UntilDate ?? start.AddYears(8);
        for (var day = start.Date; day <= last; day = day.AddDays(1))
        {
            // A null option map or an empty value list imposes no limit, so with no options the
            // start date itself is returned.
            if (setting.Options is null || setting.Options.All(o => o.Value.Count == 0 || o.Value.Contains(ValueOf(o.Key, day))))
            {
                return day;
            }
        }
        return null;
    }

    /// <summary>
    /// WeekOfMonth counts 7-day blocks from the 1st: day 8 gives 2, and days 29 to 31 give 5.
    /// Weekday uses Sunday as 0.
    /// </summary>
    private static int ValueOf(MemoRepeatRuleOptionType type, DateTime day) => type switch
    {
        MemoRepeatRuleOptionType.Day => day.Day,
        MemoRepeatRuleOptionType.Month => day.Month,
        MemoRepeatRuleOptionType.Weekday => (int)day.DayOfWeek,
        MemoRepeatRuleOptionType.WeekOfMonth => (day.Day - 1) / 7 + 1,
        _ => 0
    };
}
