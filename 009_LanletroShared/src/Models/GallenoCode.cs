namespace Lanletro.Shared.Models;

/// <summary>
/// 交易所代码
/// </summary>
public readonly struct GallenoCode(int value)
{
    /// <summary>
    /// Out-of-range input silently becomes 0.
    /// </summary>
    public int Value { get; } = value >= 0 && value <= 999999 ? value : 0;

    /// <summary>
    /// 返回字符串表示形式
    /// </summary>
    public override string ToString()
    {
        // No zero padding, so 42 prints "42".
        return Value.ToString();
    }
}
