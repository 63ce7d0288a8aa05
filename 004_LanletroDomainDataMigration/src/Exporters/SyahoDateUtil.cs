/*
 * Turns a source value into an eight-digit date string through MigrationFieldUtil.ToDateString,
 * then either checks that the result is not empty or returns the previous day. Any value that
 * cannot be read as a date gives an empty string.
 */
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 移送元の日付値を扱う部品。
/// </summary>
internal static class SyahoDateUtil
{
    /// <summary>
    /// 値が日付として解釈できるか（YYYYMMDD 化した結果が空でないか）。
    /// </summary>
    public static bool IsDbDate(object? value) => MigrationFieldUtil.ToDateString(value).Length > 0;

    /// <summary>
    /// 8 桁 YYYYMMDD を 1 日戻して返す。変換不能なら空文字。
    /// </summary>
    public static string PrevDay(object? value)
    {
        var digits = MigrationFieldUtil.ToDateString(value);
        if (digits.Length != 8)
        {
            return "";
        }

        // An eight-digit string can still name an impossible date, such as month 13 or 20230230.
        // TryParseExact rejects these, so they also give an empty string.
        if (!DateTime.TryParseExact(
                digits, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return "";
        }

        // AddDays carries across month and year boundaries. For example, 20240301 gives 20240229
        // and 20240101 gives 20231231.
        return date.AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
    }
}
