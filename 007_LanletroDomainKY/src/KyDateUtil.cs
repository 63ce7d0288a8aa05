/*
 * Derives a pay period's cutoff date, its start date and its payment date from a "yyyyMM" pay
 * month. GetStartDateFromPayYm reuses the cutoff of the prior month, and GetPayDate builds on a
 * cutoff date, so the cutoff is computed first. Bad input turns into 0 or 1800-01-01 rather than
 * throwing.
 */
namespace Lanletro.Domain.KY;

using System;
using System.Globalization;
using System.Text;

/// <summary>
/// 依支給年月計算截止日、起算日及支付日
/// </summary>
public static class KyDateUtil
{
    /// <summary>無法剖析之日期以 1800-01-01 代替</summary>
    private static readonly DateTime UnparsableDate = new DateTime(1800, 1, 1);

    public static DateTime GetCutoffDateFromPayYm(string payYm, string closeDay, string payMmDispId)
    {
        var srcDate = ToDateTime(ToStr(payYm) + "01");
        // Codes "2" and "3" both move one month ahead and "4" moves two; any other code, null
        // included, keeps the pay month.
        var tmp = payMmDispId switch
        {
            "1" => srcDate,
            "2" => srcDate.AddMonths(1),
            "3" => srcDate.AddMonths(1),
            "4" => srcDate.AddMonths(2),
            _ => srcDate
        };

        DateTime cutoff;
        // "99" means month end: the first of the next month minus one day.
        if (ToStr(closeDay) == "99")
        {
            tmp = tmp.AddMonths(1);
            cutoff = tmp.AddDays(-1);
        }
        else
        {
            // Day N is the first of the month plus N-1 days. For 2024-02 with closeDay "31" this
            // lands on March 2, the day check fails, and the result becomes February 29. A
            // closeDay of 0, a negative one or an unparsable one also fails the check and gives
            // month end.
            cutoff = tmp.AddDays(ToInt(closeDay) - 1);
            // 超出當月日數時校正至月底
            if (cutoff.Day != ToInt(closeDay))
            {
                tmp = tmp.AddMonths(1);
                cutoff = tmp.AddDays(-1);
            }
        }

        return cutoff;
    }

    public static DateTime GetStartDateFromPayYm(string payYm, string closeDay, string payMmDispId)
    {
        var prev = ToDateTime(ToStr(payYm) + "01").AddMonths(-1).ToString("yyyyMM", CultureInfo.InvariantCulture);
        // With payYm "202403", closeDay "20" and code "1", the prior cutoff is 2024-02-20, so the
        // start is 2024-02-21.
        return GetCutoffDateFromPayYm(prev, closeDay, payMmDispId).AddDays(1);
    }

    public static DateTime GetPayDate(string payDate, string payMonthId, DateTime cutoffDate, string payHolidayId = "0")
    {
        var tmp = new DateTime(cutoffDate.Year, cutoffDate.Month, 1);

        // The base is the first of the cutoff's month, so the cutoff's own day never matters. "4"
        // moves one month earlier.
        tmp = ToStr(payMonthId) switch
        {
            "2" => tmp.AddMonths(1),
            "3" => tmp.AddMonths(2),
            "4" => tmp.AddMonths(-1),
            _ => tmp
        };

        DateTime targetDate;
        if (ToStr(payDate) == "99")
        {
            tmp = tmp.AddMonths(1);
            targetDate = tmp.AddDays(-1);
        }
        else
        {
            targetDate = tmp.AddDays(ToInt(payDate) - 1);
            if (targetDate.Day != ToInt(payDate))
            {
                tmp = tmp.AddMonths(1);
                targetDate = tmp.AddDays(-1);
            }
        }

        // Only weekends shift, and no holiday calendar is used. "1" pulls Saturday or Sunday back
        // to Friday, and "2" pushes it on to Monday.
        var diffDay = payHolidayId switch
        {
            "1" => targetDate.DayOfWeek == DayOfWeek.Saturday ? -1
                : targetDate.DayOfWeek == DayOfWeek.Sunday ? -2 : 0,
            "2" => targetDate.DayOfWeek == DayOfWeek.Saturday ? 2
                : targetDate.DayOfWeek == DayOfWeek.Sunday ? 1 : 0,
            _ => 0
        };

        return targetDate.AddDays(diffDay);
    }

    private static string ToStr(string? value) => value ?? "";

    /// <summary>全形轉半形後轉 int，小數捨去，無法剖析回 0。</summary>
    private static int ToInt(string? value)
    {
        var s = Narrow(value).Trim();
        if (s.Length == 0) return 0;
        // Narrowing first lets full-width "１５" parse as 15, and "15.7" reaches the decimal path
        // and truncates to 15.
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
        if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d))
        {
            // Values outside the int range give 0, as unparsable ones do.
            var t = decimal.Truncate(d);
            return t >= int.MinValue && t <= int.MaxValue ? (int)t : 0;
        }
        return 0;
    }

    /// <summary>可剖析之日期回日期，否則回 1800-01-01。</summary>
    private static DateTime ToDateTime(string? value)
    {
        var s = (value ?? "").Trim();
        if (s.Length == 0) return UnparsableDate;
        if (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            return dt;
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : UnparsableDate;
    }

    private static string Narrow(string? value)
    {
        var s = value ?? "";
        if (s.Length == 0) return s;
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            // Full-width ASCII sits 65248 (0xFEE0) above its half-width form, so '５' becomes '5'.
            // U+3000 is the ideographic space.
            if (c >= 0xFF01 && c <= 0xFF5E) sb.Append((char)(c - 65248));
            else if (c == 0x3000) sb.Append(' ');
            else sb.Append(c);
        }
        return sb.ToString();
    }
}
