/*
 * One repeat condition, held as an option type name with an integer value.
 */
namespace Lanletro.Shared.Models;

/// <summary>繰り返し条件の 1 項目（例: Weekday=1、Day=15）。</summary>
public class MemoRepeatOptionData
{
    public string OptionType { get; set; } = "";
    public int OptionValue { get; set; }
}
