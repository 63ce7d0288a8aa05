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
    /// <paramref name="format"/> で表示する。<paramref name="wareki"/> なら和暦（gg = 元号）、
    /// <paramref name="zeroSuppress"/> なら 2 桁指定（yy・MM・dd）を 1 桁指定にして先頭ゼロを付けない。
    /// 日付なし・和暦の範囲外は空文字。
    /// </summary>
    public string ToDisplayString(string format, bool wareki, bool zeroSuppress)
    {
        if (Date is not { } d) return "";
        if (zeroSuppress) format = TwoDigitToken().Replace(format, m => m.Value[..1]);
        var culture = new CultureInfo("ja-JP");
        if (wareki) culture.DateTimeFormat.Calendar = new JapaneseCalendar();
        try
        {
            return d.ToString(format, culture);
        }
        catch (ArgumentOutOfRangeException)
        {
            // Dates before the first supported era cannot be shown in the Japanese calendar.
            return "";
        }
    }

    [GeneratedRegex("(?<![yMd])(yy|MM|dd)(?![yMd])")]
    private static partial Regex TwoDigitToken();
}
