/*
 * Lists memo repeat-rule options, each carrying a Description attribute text.
 */
using System.ComponentModel;

namespace Lanletro.Domain.NsMemoConverter.Models
{
    public enum MemoRepeatRuleOptionType
    {
        /// <summary>
        /// None's description is empty; the others repeat their own names.
        /// </summary>
        [Description("")]
        None,
        [Description("Day")]
        Day,
        [Description("Month")]
        Month,
        [Description("Weekday")]
        Weekday,
        [Description("WeekOfMonth")]
        WeekOfMonth
    }
}
