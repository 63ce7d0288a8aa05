/*
 * Builds the repeat dropdown for a base date and maps a custom setting back to an equal built-in
 * choice.
 */
namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// 基準日から繰返し設定の選択肢を作る。定型のラベルは <see cref="MemoCustomRepeatSetting.GetDescription"/>
/// やサーバーの繰返し説明と同じ書式（例: 「毎週 月曜」）なので、保存済みの説明と突き合わせられる。
/// </summary>
public static class RepeatOptionFactory
{
    private const string WeekdayNames = "日月火水木金土";

    /// <summary>先頭は「繰り返さない」（新規メモの既定値）、末尾はカスタム設定。</summary>
    public static IReadOnlyList<RepeatOption> Create(DateTime baseDate) =>
    [
        new("none", "繰り返さない"),
        new("daily", "毎日"),
        new("weekly", $"毎週 {WeekdayNames[(int)baseDate.DayOfWeek]}曜"),
        new("monthly", $"毎月 {baseDate.Day}日"),
        new("yearly", "毎年"),
        new("custom", "カスタム"),
    ];

    /// <summary>
    /// カスタム設定と同じ繰返しルールになる定型の選択肢。基準日で両方のルールを組み立てて比べる。無ければ null。
    /// </summary>
    public static RepeatOption? FindMatchingTemplate(IEnumerable<RepeatOption> options, MemoCustomRepeatSetting setting, DateTime baseDate)
    {
        var custom = RepeatRuleBuilder.Build(new RepeatOption("custom", ""), setting, baseDate);
        // Options are tried in list order. "none" builds a null rule and AreSame rejects nulls, so
        // it never matches. A weekly custom setting with interval 1, no end date and only the base
        // date's weekday ticked matches "weekly".
        return options.FirstOrDefault(o => o.Key is not ("custom" or "custom_result")
            && RepeatRuleBuilder.AreSame(RepeatRuleBuilder.Build(o, null, baseDate), custom));
    }
}
