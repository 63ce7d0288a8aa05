namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// FB（総合振込）会社コードの文字種規則。桁数の上限は呼び出し側が検査する。
/// </summary>
public static class FbCompanyCode
{
    /// <summary>空欄（任意項目）か、トリム・半角化後が数字だけか。</summary>
    public static bool IsValid(string? input) => string.IsNullOrWhiteSpace(input) || ValueObjectRules.IsDigits(input);
}
