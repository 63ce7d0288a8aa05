using System.ComponentModel;

namespace Lanletro.Domain.NsMemoConverter.Models;

/// <summary>
/// 繰り返し頻度。Description はメモ API の Frequency の値。
/// </summary>
public enum MemoFrequencyType
{
    [Description("Monthly")]
    Monthly,
    [Description("Yearly")]
    Yearly
}
