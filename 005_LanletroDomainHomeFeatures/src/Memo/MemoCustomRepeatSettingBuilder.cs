/*
 * Converts a MemoEditModel's stored repeat fields into a MemoCustomRepeatSetting. The frequency
 * string is mapped to the enum, the interval and end date are copied with defaults, and
 * RepeatOptions are read only for weekly and monthly rules. MonthlyOptionLabel stays empty, so a
 * monthly description reads only 毎月 or Nか月ごと.
 */
using Lanletro.Shared.Models;
using System.Linq;

namespace Lanletro.Domain.Home.Features.Memo
{
    /// <summary>
    /// MemoEditModel から MemoCustomRepeatSetting を組み立てるビルダー
    /// </summary>
    public static class MemoCustomRepeatSettingBuilder
    {
        /// <summary>
        /// MemoEditModel から MemoCustomRepeatSetting を組み立てる
        /// </summary>
        /// <param name="model">メモ編集モデル</param>
        /// <returns>繰り返し設定</returns>
        public static MemoCustomRepeatSetting Build(MemoEditModel model)
        {
            // Exact, case-sensitive matching; null, "Weekly" or any unrecognised string becomes
            // Weekly.
            var freq = model.RepeatFrequency switch
            {
                "Daily" => RepeatFrequency.Daily,
                "Monthly" => RepeatFrequency.Monthly,
                "Yearly" => RepeatFrequency.Yearly,
                _ => RepeatFrequency.Weekly
            };
            // Intervals of zero or below become 1, and EndType is "date" only when RepeatUntilDate
            // is present.
            var setting = new MemoCustomRepeatSetting
            {
                Frequency = freq,
                Interval = model.RepeatInterval > 0 ? model.RepeatInterval : 1,
                EndType = model.RepeatUntilDate != null ? "date" : "none",
                EndDate = model.RepeatUntilDate
            };
            // Options are ignored for Daily and Yearly rules.
            if (freq == RepeatFrequency.Weekly && model.RepeatOptions != null)
            {
                foreach (var opt in model.RepeatOptions.Where(o => o.OptionType == "Weekday"))
                {
                    // Values outside 0–6 are skipped rather than throwing; duplicates set the same
                    // day again.
                    if (opt.OptionValue is >= 0 and < 7)
                        setting.SelectedDays[opt.OptionValue] = true;
                }
            }
            else if (freq == RepeatFrequency.Monthly && model.RepeatOptions != null)
            {
                var weekOfMonth = model.RepeatOptions.FirstOrDefault(o => o.OptionType == "WeekOfMonth");
                var dayOption = model.RepeatOptions.FirstOrDefault(o => o.OptionType == "Day");
                // A WeekOfMonth option wins over a Day option: -2 maps to last2, any other value
                // to nth. With neither option, the default key day stays.
                if (weekOfMonth != null)
                {
                    setting.MonthlyOptionKey = weekOfMonth.OptionValue == -2 ? "last2" : "nth";
                }
                else if (dayOption != null)
                {
                    setting.MonthlyOptionKey = "day";
                }
            }
            return setting;
        }
    }
}
