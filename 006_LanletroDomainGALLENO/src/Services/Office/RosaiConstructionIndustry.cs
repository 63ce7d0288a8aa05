/*
 * Decides whether a work-accident industry code lies in the construction range 31–38. The text is
 * trimmed, must contain ASCII digits only, and is then parsed, so "031" or " 35 " pass while
 * "+35", blank or null fail.
 */
using System.Linq;

namespace Lanletro.Domain.GALLENO.Services.Office;

/// <summary>
/// 労災の建設事業の業種コード範囲 (31〜38)。
/// </summary>
public static class RosaiConstructionIndustry
{
    public const int FirstCode = 31;
    public const int LastCode = 38;

    public static string CodeRangeText => $"{FirstCode}〜{LastCode}";

    /// <summary>空値または非整数はレンジ外扱い。</summary>
    public static bool IsConstruction(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return false;

        var normalized = code.Trim();
        if (!normalized.All(c => c >= '0' && c <= '9'))
            return false;

        if (!int.TryParse(normalized, out var value))
            return false;

        return value >= FirstCode && value <= LastCode;
    }
}
