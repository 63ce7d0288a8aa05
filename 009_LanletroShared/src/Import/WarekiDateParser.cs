/*
 * Converts Japanese era dates such as "S48.1.1" or "令和8年12月24日" into Gregorian DateTime values.
 * Normalize first folds full-width digits, Latin letters, the full-width period, slash and hyphen,
 * and the ideographic space to ASCII. TryParse then matches the generated regex, maps the era to
 * its first Gregorian year, and checks month and day against the real calendar. Input that is not
 * an era date, such as "2024/1/1", returns false.
 */
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Import;

/// <summary>和暦（S48.1.1 / 令和8年12月24日 など）と全角英数を西暦へ変換する共通パーサ。</summary>
public static partial class WarekiDateParser
{
    /// <summary>
    /// Group 1 holds the era as a full name, a kanji initial or a Latin letter in either case.
    /// Group 2 holds the year or 元, and groups 3 and 4 hold the month and day. Separators may be
    /// mixed, so "H1/4-1" matches.
    /// </summary>
    [GeneratedRegex(@"^(明治|大正|昭和|平成|令和|[明大昭平令MTSHRmtshr])(元|\d{1,2})[.\-/年](\d{1,2})[.\-/月](\d{1,2})日?$")]
    private static partial Regex WarekiPattern();

    /// <summary>Excel から入力された全角の英数字・記号・空白を半角に直す。和暦の漢字そのものは触れない。</summary>
    public static string Normalize(string value)
    {
        var sb = new System.Text.StringBuilder(value.Length);
        foreach (var c in value)
        {
            char ch;
            if (c is >= '０' and <= '９')
            {
                // Both digit ranges are contiguous, so an offset works. For example, '７' minus '０'
                // is 7, and adding '0' gives '7'.
                ch = (char)(c - '０' + '0');
            }
            else if (c is >= 'Ａ' and <= 'Ｚ')
            {
                ch = (char)(c - 'Ａ' + 'A');
            }
            else if (c is >= 'ａ' and <= 'ｚ')
            {
                ch = (char)(c - 'ａ' + 'a');
            }
            else if (c is '．' or '／' or '－' or '　')
            {
                ch = c switch
                {
                    '．' => '.',
                    '／' => '/',
                    '－' => '-',
                    _ => ' ',
                };
            }
            else
            {
                ch = c;
            }

            sb.Append(ch);
        }

        // Trim runs after conversion, so an ideographic space at either end is also removed.
        return sb.ToString().Trim();
    }

    /// <summary>和暦（S48.1.1 / 令和8年12月24日 など、全角英数にも対応）を西暦へ変換する。和暦以外の形式は失敗を返す。</summary>
    public static bool TryParse(string value, out DateTime result)
    {
        result = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var normalized = Normalize(value);
        var match = WarekiPattern().Match(normalized);
        if (!match.Success)
        {
            return false;
        }

        // 漢字/英字いずれの略号（M/T/S/H/R/明/大/昭/平/令）も
        // その元号の先頭文字（明治=明/大正=大/昭和=昭/平成=平/令和=令）へ折りたたむ。
        var nengo = match.Groups[1].Value[0] switch
        {
            '明' or 'M' or 'm' => '明',
            '大' or 'T' or 't' => '大',
            '昭' or 'S' or 's' => '昭',
            '平' or 'H' or 'h' => '平',
            '令' or 'R' or 'r' => '令',
            _ => '\0',
        };
        // The base is the era's first year, which is year 1 of that era.
        var baseYear = nengo switch
        {
            '明' => 1868,
            '大' => 1912,
            '昭' => 1926,
            '平' => 1989,
            '令' => 2019,
            _ => 0,
        };
        if (baseYear == 0)
        {
            return false;
        }

        var raw = match.Groups[2].Value;
        // The regex allows only 元 or one or two digits here, so int.Parse cannot fail.
        var nen = raw == "元" ? 1 : int.Parse(raw);
        // The regex accepts "0" or "00", and neither is a valid era year.
        if (nen == 0)
        {
            return false;
        }

        // For example, S48 gives 1926 + 48 - 1 = 1973, and 令和8 gives 2019 + 8 - 1 = 2026.
        var year = baseYear + nen - 1;
        var month = int.Parse(match.Groups[3].Value);
        var day = int.Parse(match.Groups[4].Value);
        // Month is checked first so that DaysInMonth is never called with an invalid month. The
        // day check rejects dates such as H31.2.30.
        if (month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
        {
            return false;
        }

        result = new DateTime(year, month, day);
        return true;
    }
}
