namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 都道府県コード（JIS X 0401、01～47 の数字 2 桁）。
/// </summary>
public static class PrefectureCode
{
    /// <summary>トリム・半角化後が 01～47 の数字 2 桁か（空は不可）。</summary>
    public static bool IsValid(string? value)
        => ValueObjectRules.IsDigitsOf(value, 2) && int.Parse(ValueObjectRules.Narrow(value)) is >= 1 and <= 47;
}
