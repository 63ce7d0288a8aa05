/*
 * Turns a repeat choice into the request rule. Built-in keys get interval 1, no end date and
 * options taken from the start date. Custom keys read frequency, interval, end and options from
 * the setting. AreSame compares two built rules but ignores their start dates.
 */
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// 繰返し設定の選択から、API へ送る繰返しルールを組み立てる。繰り返さないときは null。
/// 月の「第 n 曜日」は WeekOfMonth に n、「最後から 2 番目の曜日」は -2 を入れる（<see cref="MemoCustomRepeatSettingBuilder"/> の逆）。
/// </summary>
public static class RepeatRuleBuilder
{
    public static CreateRepeatRuleRequest? Build(RepeatOption? option, MemoCustomRepeatSetting? custom, DateTime startDate)
    {
        // The time of day is dropped, so StartDate and every derived option come from the calendar
        // day.
        var day = startDate.Date;
        // A custom key with a null setting, a null option and an unknown key all yield null.
        return option?.Key switch
        {
            "daily" => Rule(RepeatFrequency.Daily, 1, null, day),
            "weekly" => Rule(RepeatFrequency.Weekly, 1, null, day, ("Weekday", (int)day.DayOfWeek)),
            "monthly" => Rule(RepeatFrequency.Monthly, 1, null, day, ("Day", day.Day)),
            "yearly" => Rule(RepeatFrequency.Yearly, 1, null, day, ("Month", day.Month), ("Day", day.Day)),
            "custom" or "custom_result" when custom != null => FromSetting(custom, day),
            _ => null,
        };
    }

    /// <summary>頻度・間隔・終了日・条件（順不同）が同じルールか。</summary>
    public static bool AreSame(CreateRepeatRuleRequest? a, CreateRepeatRuleRequest? b) =>
        a != null && b != null && a.Frequency == b.Frequency && a.Interval == b.Interval && a.UntilDate == b.UntilDate
        && a.Options.Select(o => (o.OptionType, o.OptionValue)).Order().SequenceEqual(b.Options.Select(o => (o.OptionType, o.OptionValue)).Order());

    private static CreateRepeatRuleRequest FromSetting(MemoCustomRepeatSetting s, DateTime day)
    {
        // An end date counts only when the end type is "date", and its time of day is dropped.
        var until = s.EndType == "date" ? s.EndDate?.Date : null;
        var weekday = (int)day.DayOfWeek;
        // Weekly sends one Weekday option for each true flag, with index 0 being Sunday as in
        // (int)DayOfWeek. For "nth", day 15 gives (15-1)/7+1 = 3, the third such weekday. Daily
        // and any other frequency send no options.
        var options = s.Frequency switch
        {
            RepeatFrequency.Weekly => s.SelectedDays.Select((on, i) => (on, i)).Where(x => x.on).Select(x => ("Weekday", x.i)).ToArray(),
            RepeatFrequency.Monthly => s.MonthlyOptionKey switch
            {
                "nth" => [("Weekday", weekday), ("WeekOfMonth", (day.Day - 1) / 7 + 1)],
                "last2" => [("Weekday", weekday), ("WeekOfMonth", -2)],
                _ => new[] { ("Day", day.Day) },
            },
            RepeatFrequency.Yearly => [("Month", day.Month), ("Day", day.Day)],
            _ => [],
        };
        // The interval is at least 1, so 0 or a negative value is sent as 1.
        return Rule(s.Frequency, Math.Max(1, s.Interval), until, day, options);
    }

    private static CreateRepeatRuleRequest Rule(RepeatFrequency frequency, int interval, DateTime? until, DateTime start, params (string Type, int Value)[] options) => new()
    {
        Frequency = frequency.ToString(),
        Interval = interval,
        UntilDate = until,
        StartDate = start,
        Options = options.Select(o => new MemoRepeatOptionData { OptionType = o.Type, OptionValue = o.Value }).ToList(),
    };
}
