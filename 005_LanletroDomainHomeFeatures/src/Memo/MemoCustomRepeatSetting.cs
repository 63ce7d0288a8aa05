/*
 * Holds the values of a custom repeat rule and turns them into a Japanese description.
 * GetDescription picks a phrase by Frequency, passing the weekly and monthly cases to two helpers,
 * then appends an end-date suffix. MonthlyOptionKey is carried but never read here.
 */
using System;
using System.Linq;

namespace Lanletro.Domain.Home.Features.Memo
{
    /// <summary>
    /// カスタム繰り返し設定
    /// </summary>
    public class MemoCustomRepeatSetting
    {
        public RepeatFrequency Frequency { get; set; } = RepeatFrequency.Weekly;
        /// <summary>
        /// Not validated here; set to 0 directly, the daily case would read 0日ごと.
        /// </summary>
        public int Interval { get; set; } = 1;
        /// <summary>曜日選択（[0]=日, [1]=月, ..., [6]=土）</summary>
        public bool[] SelectedDays { get; set; } = new bool[7];
        /// <summary>月の日付オプションキー</summary>
        public string MonthlyOptionKey { get; set; } = "day";
        /// <summary>月の日付オプション表示名</summary>
        public string MonthlyOptionLabel { get; set; } = "";
        /// <summary>繰り返し終了種別 none/date</summary>
        public string EndType { get; set; } = "none";
        /// <summary>
        /// Used only when EndType is exactly "date"; with "none", a date adds no suffix.
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// カスタム繰り返し設定から繰り返しの説明文字列を生成
        /// </summary>
        public string GetDescription()
        {
            var core = Frequency switch
            {
                RepeatFrequency.Daily => Interval == 1 ? "毎日" : $"{Interval}日ごと",
                RepeatFrequency.Weekly => BuildWeeklyDescription(),
                RepeatFrequency.Monthly => BuildMonthlyDescription(),
                RepeatFrequency.Yearly => Interval == 1 ? "毎年" : $"{Interval}年ごと",
                _ => ""
            };
            // core is empty only for a Frequency outside the four cases. The weekly helper never
            // returns empty, even with no days selected.
            if (string.IsNullOrEmpty(core)) return "";
            // With EndType "date", 毎日 gains （yyyy/MM/ddまで） holding the formatted date; a null
            // EndDate drops the suffix.
            var suffix = EndType == "date" && EndDate != null ? $"（{EndDate.Value:yyyy/MM/dd}まで）" : "";
            return core + suffix;
        }

        private string BuildWeeklyDescription()
        {
            var dayNames = new[] { (Value: 0, Label: "日"), (Value: 1, Label: "月"), (Value: 2, Label: "火"), (Value: 3, Label: "水"), (Value: 4, Label: "木"), (Value: 5, Label: "金"), (Value: 6, Label: "土") };
            // The length check keeps a shorter array from throwing; names come out Sunday-first.
            var selectedNames = dayNames.Where(x => x.Value < SelectedDays.Length && SelectedDays[x.Value]).Select(x => x.Label + "曜").ToList();
            var daysPart = selectedNames.Count > 0 ? string.Join("・", selectedNames) : "";
            // Monday and Wednesday with Interval 1 give 毎週 月曜・水曜, and with Interval 2 give 2週ごと
            // 月曜・水曜; no days leaves a trailing space.
            return Interval == 1 ? "毎週 " + daysPart : $"{Interval}週ごと {daysPart}";
        }

        private string BuildMonthlyDescription()
        {
            if (!string.IsNullOrEmpty(MonthlyOptionLabel))
            {
                // For the label 毎月 15日 and Interval 2, the result is 2か月ごと 15日; Interval 1 returns
                // the label untouched.
                var trimmed = MonthlyOptionLabel.StartsWith("毎月 ") ? MonthlyOptionLabel["毎月 ".Length..] : MonthlyOptionLabel;
                return Interval == 1 ? MonthlyOptionLabel : $"{Interval}か月ごと {trimmed}";
            }
            return Interval == 1 ? "毎月" : $"{Interval}か月ごと";
        }
    }
}
