using System.Globalization;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.ValueObjects;

/// <summary>
/// 日付文字列（"D" = yyyyMMdd）を読み、西暦または和暦で表示する。読めない日付は空表示。
/// </summary>
public readonly partial record struct JapaneseDate(DateTime? Date)
{
    /// <summary>
    /// <paramref name="kind"/> "D" は yyyyMMdd、それ以外は書式文字列として読む。読めなければ日付なし。
    /// </summary>
    public static JapaneseDate Parse(string? value, string kind)
        => DateTime.TryParseExact(value, kind == "D" ? "yyyyMMdd" : kind, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? new JapaneseDate(d)
            : default;

    /// <summary>
    /// <paramref name="format"/> で表示する。<paramref name="wareki"/> なら和暦（gg = 元号）で、元年を
    /// <paramref name="gannen"/> なら「元」、そうでなければ数字（yy なら "01"）で書く。
    /// 日付なし・和暦の範囲外は空文字。
    /// </summary>
    public string ToDisplayString(string format, bool wareki, bool gannen)
    {
        if (Date is not { } d) return "";
        var culture = new CultureInfo("ja-JP");
        try
        {
            if (wareki)
            {
                var calendar = new JapaneseCalendar();
                culture.DateTimeFormat.Calendar = calendar;
                // .NET writes year 1 of an era as 元 before 年, so without gannen the year goes in as a literal.
                if (!gannen)
                {
                    var year = calendar.GetYear(d).ToString(CultureInfo.InvariantCulture);
                    format = YearToken().Replace(format, m => "'" + year.PadLeft(m.Length, '0') + "'");
                }
            }
            return d.ToString(format, culture);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Dates before the first supported era cannot be shown in the Japanese calendar.
            return "";
        }
    }

    [GeneratedRegex("y+")]
    private static partial Regex YearToken();
}
