/*
 * Repeat rule for one memo; Options maps each rule item to its accepted values, and Interval
 * defaults to 1.
 */
namespace Lanletro.Domain.NsMemoConverter.Models;

/// <summary>
/// メモの繰り返し設定（項目ごとの値の一覧を持つ）。
/// </summary>
public sealed class MemoRepeatSetting
{
    public MemoFrequencyType Frequency { get; set; }
    public int Interval { get; set; } = 1;
    public DateTime? UntilDate { get; set; }
    public Dictionary<MemoRepeatRuleOptionType, List<int>>? Options { get; set; }
}
