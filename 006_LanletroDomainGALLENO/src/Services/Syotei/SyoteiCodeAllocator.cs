/*
 * Returns the smallest code from 1 to 99 that is not taken, as two digits. For example, {"01",
 * "1", "x", "03"} parses to {1, 3}, "x" is skipped, and "02" is returned; when all 99 are taken,
 * the result is "".
 */
namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>所定労働コードの「次番号サジェスト」を純粋関数で表す。</summary>
public static class SyoteiCodeAllocator
{
    /// <summary>所定労働コードは 1〜99。</summary>
    public const int MaxCount = 99;

    /// <summary>
    /// 01〜99 の連番のうち <paramref name="usedCodes"/> に含まれない最小番号（ゼロ埋め 2 桁文字列）を返す。
    /// 数値に変換できないコードは無視する。全て使用中なら空文字を返す。
    /// </summary>
    public static string SuggestNextCode(IEnumerable<string> usedCodes)
    {
        var used = new HashSet<int>();
        foreach (var code in usedCodes)
        {
            if (int.TryParse(code, out var n))
            {
                used.Add(n);
            }
        }
        for (var n = 1; n <= MaxCount; n++)
        {
            if (!used.Contains(n))
            {
                return n.ToString("00");
            }
        }
        return "";
    }
}
