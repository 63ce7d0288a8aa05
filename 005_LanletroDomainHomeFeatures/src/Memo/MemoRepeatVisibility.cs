/*
 * Decides which custom-repeat fields apply for a frequency and end type. Before the setting is
 * written back, it resets the fields that do not apply, so hidden inputs carry no leftover values.
 */
namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>カスタム繰返し設定ダイアログの表示判定に使う値（単位と終了種別）。</summary>
public readonly record struct MemoRepeatVisibilitySource(RepeatFrequency Frequency, string EndType);

/// <summary>カスタム繰返し設定ダイアログで、どの入力欄を表示するか。</summary>
public static class MemoRepeatVisibility
{
    /// <summary>曜日選択（週ごと）。</summary>
    public static bool IsWeekly(MemoRepeatVisibilitySource source) => source.Frequency == RepeatFrequency.Weekly;

    /// <summary>月の繰り返し方法（か月ごと）。</summary>
    public static bool IsMonthly(MemoRepeatVisibilitySource source) => source.Frequency == RepeatFrequency.Monthly;

    /// <summary>終了日（終了種別が終了日指定）。</summary>
    public static bool HasEndDate(MemoRepeatVisibilitySource source) => source.EndType == "date";
}

/// <summary>表示されない入力欄の値を、書き戻し時点で既定値に揃える。</summary>
public static class MemoRepeatVisibilityNormalizer
{
    public static void NormalizeForWriteBack(MemoCustomRepeatSetting setting)
    {
        var source = new MemoRepeatVisibilitySource(setting.Frequency, setting.EndType);
        // Clears the weekday flags in place by setting each one to false, so the array keeps its
        // length.
        if (!MemoRepeatVisibility.IsWeekly(source)) Array.Clear(setting.SelectedDays);
        if (!MemoRepeatVisibility.IsMonthly(source))
        {
            // Resets the monthly choice to the day-of-month option, which RepeatRuleBuilder also
            // uses for any key it does not know.
            setting.MonthlyOptionKey = "day";
            setting.MonthlyOptionLabel = "";
        }
        if (!MemoRepeatVisibility.HasEndDate(source)) setting.EndDate = null;
    }
}
