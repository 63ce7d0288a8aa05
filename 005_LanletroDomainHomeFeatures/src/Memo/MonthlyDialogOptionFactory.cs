namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// カスタム繰返し設定の「か月ごと」の選択肢。基準日の日付、第 n 曜日、最後から 2 番目の曜日
/// （<see cref="RepeatRuleBuilder"/> が WeekOfMonth -2 で送る）。
/// </summary>
public static class MonthlyDialogOptionFactory
{
    public static (string Key, string Label)[] Create(DateTime baseDate)
    {
        var weekday = "日月火水木金土"[(int)baseDate.DayOfWeek];
        return
        [
            ("day", $"毎月 {baseDate.Day}日"),
            ("nth", $"毎月 第{(baseDate.Day - 1) / 7 + 1}{weekday}曜日"),
            ("last2", $"毎月 最後から2番目の{weekday}曜日"),
        ];
    }
}
