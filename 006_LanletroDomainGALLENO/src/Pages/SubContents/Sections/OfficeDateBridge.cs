/*
 * Converts between eight-digit yyyyMMdd strings and nullable dates, mapping empty or unparseable
 * text and null dates to null, so a valid date passes through both methods unchanged.
 */
using System;
using System.Globalization;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.Sections
{
    /// <summary>yyyyMMdd 形式の文字列と日付の相互変換。</summary>
    internal static class OfficeDateBridge
    {
        /// <summary>yyyyMMdd を日付にする。空・不正は null。</summary>
        internal static DateTime? Parse8(string? s)
        {
            // The parse requires the exact eight-digit pattern under the invariant culture, so
            // separators, missing zero padding or a day that does not exist all give null.
            if (string.IsNullOrEmpty(s)
                || !DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
            {
                return null;
            }
            return d;
        }

        /// <summary>日付を yyyyMMdd にする。null は null。</summary>
        internal static string? Format8(DateTime? d)
        {
            if (!d.HasValue)
            {
                return null;
            }
            return d.GetValueOrDefault().ToString("yyyyMMdd");
        }
    }
}
