/*
 * Converts arbitrary object values into strings, numbers, booleans and DateTimes through Try-style
 * extension methods that report success and leave a fixed default on failure. Numeric conversions
 * go through the value's ToString and an invariant-culture parse. Date conversion accepts DateTime
 * values, general date text and compact digit strings, and only accepts results strictly inside
 * the window between the two date bounds. The obsolete ToSafe* wrappers call the matching Try
 * method and discard its success flag, so callers get the default value instead of a failure
 * signal.
 */
using System;
using System.Globalization;

namespace Lanletro.Shared.Extensions
{
    public static class ConversionExtensions
    {
        /// <summary>
        /// Exclusive lower bound of the accepted date window and the failure default for type "D";
        /// IsInDbDateRange rejects this exact instant.
        /// </summary>
        private static readonly DateTime MinDbDate = new DateTime(1800, 1, 1);
        /// <summary>
        /// Exclusive upper bound and the failure default for any other type; because midnight
        /// itself is excluded, no time on this last day is accepted.
        /// </summary>
        private static readonly DateTime MaxDbDate = new DateTime(2099, 12, 31);

        #region TryXxx系メソッド（安全な変換処理）

        public static bool TryToString(this object? value, out string result)
        {
            if (value == null)
            {
                result = "";
                return false;
            }

            // Non-null values are trimmed, so " 12 " becomes "12", and success is reported even
            // when the text ends up empty.
            result = value.ToString()?.Trim() ?? "";
            return true;
        }

        public static bool TryToShort(this object? value, out short result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            // NumberStyles.Number with the invariant culture accepts surrounding spaces, a sign,
            // thousands commas and a decimal point, so "1,234" gives 1234; text outside the short
            // range fails and leaves 0.
            return short.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryToInt(this object? value, out int result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            // Because a decimal point is allowed, "12.0" parses to 12 when the fraction is zero,
            // while "12.5" fails and result stays 0.
            return int.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryToLong(this object? value, out long result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            return long.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryToDecimal(this object? value, out decimal result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            return decimal.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryToDouble(this object? value, out double result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            // NumberStyles.Number has no exponent flag, so "1e3" fails here even though it is a
            // valid double literal.
            return double.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryToFloat(this object? value, out float result)
        {
            result = 0;
            if (value == null)
            {
                return false;
            }

            return float.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryToBool(this object? value, out bool result)
        {
            result = false;
            if (value == null)
            {
                return false;
            }

            // bool.TryParse only accepts true/false text in any letter case, so "1" or "yes" fail
            // with result false.
            return bool.TryParse(value.ToString()?.Trim(), out result);
        }

        public static bool TryToDateTime(this object? value, out DateTime result, string type = "D")
        {
            // The failure default depends on type: "D" yields MinDbDate and any other string
            // yields MaxDbDate; a null or out-of-window input returns false with this default in
            // place.
            result = type != "D" ? MaxDbDate : MinDbDate;
            if (value == null)
            {
                return false;
            }

            // A DateTime is range-checked directly instead of being round-tripped through text.
            if (value is DateTime dateValue)
            {
                if (IsInDbDateRange(dateValue))
                {
                    result = dateValue;
                    return true;
                }
                return false;
            }

            // General text is parsed with the current culture first; a parseable but out-of-window
            // date fails here without trying the digit forms.
            if (DateTime.TryParse(value.ToString(), out DateTime parsed))
            {
                if (IsInDbDateRange(parsed))
                {
                    result = parsed;
                    return true;
                }
                return false;
            }

            // Reached only when the general parse fails, so the trimmed text is treated as compact
            // digits.
            string strValue = value.ToString()?.Trim() ?? "";

            // The length picks a layout that is sliced into yyyy-MM-dd[ HH:mm[:ss[.fff]]] text: 6
            // chars (yyyyMM) get day 01, 8 is yyyyMMdd, 12 adds HHmm with seconds 00, 14 adds ss
            // and 17 adds milliseconds; any other length fails. The chars are not checked to be
            // digits, so a bad slice simply fails to parse.
            return strValue.Length switch
            {
                6 => TryParseDigitDate(strValue[..4] + "-" + strValue[4..6] + "-01", out result),
                8 => TryParseDigitDate($"{strValue[..4]}-{strValue[4..6]}-{strValue[6..8]}", out result),
                12 => TryParseDigitDate($"{strValue[..4]}-{strValue[4..6]}-{strValue[6..8]} {strValue[8..10]}:{strValue[10..12]}:00", out result),
                14 => TryParseDigitDate($"{strValue[..4]}-{strValue[4..6]}-{strValue[6..8]} {strValue[8..10]}:{strValue[10..12]}:{strValue[12..14]}", out result),
                17 => TryParseDigitDate($"{strValue[..4]}-{strValue[4..6]}-{strValue[6..8]} {strValue[8..10]}:{strValue[10..12]}:{strValue[12..14]}.{strValue[14..17]}", out result),
                _ => false,
            };
        }

        private static bool TryParseDigitDate(string formatted, out DateTime result)
        {
            if (DateTime.TryParse(formatted, CultureInfo.InvariantCulture, out result) && IsInDbDateRange(result))
            {
                return true;
            }

            // A failed or out-of-window digit date leaves result as default(DateTime), not the
            // Min/Max default set by the caller, so the out value after false depends on the path
            // taken.
            result = default;
            return false;
        }

        private static bool IsInDbDateRange(DateTime date)
        {
            return date > MinDbDate && date < MaxDbDate;
        }

        #endregion

        #region Obsolete: 後方互換用

        /// <summary>
        /// Each ToSafe* wrapper ignores the Try result and returns the out value, so null or
        /// unparseable input yields "" for strings, 0 for numbers and false for bool.
        /// </summary>
        [Obsolete("TryToString を使用してください")]
        public static string ToSafeString(this object? value)
        {
            value.TryToString(out string result);
            return result;
        }

        [Obsolete("TryToShort を使用してください")]
        public static short ToSafeShort(this object? value)
        {
            value.TryToShort(out short result);
            return result;
        }

        [Obsolete("TryToInt を使用してください")]
        public static int ToSafeInt(this object? value)
        {
            value.TryToInt(out int result);
            return result;
        }

        [Obsolete("TryToLong を使用してください")]
        public static long ToSafeLong(this object? value)
        {
            value.TryToLong(out long result);
            return result;
        }

        [Obsolete("TryToDecimal を使用してください")]
        public static decimal ToSafeDecimal(this object? value)
        {
            value.TryToDecimal(out decimal result);
            return result;
        }

        [Obsolete("TryToDouble を使用してください")]
        public static double ToSafeDouble(this object? value)
        {
            value.TryToDouble(out double result);
            return result;
        }

        [Obsolete("TryToFloat を使用してください")]
        public static float ToSafeFloat(this object? value)
        {
            value.TryToFloat(out float result);
            return result;
        }

        [Obsolete("TryToBool を使用してください")]
        public static bool ToSafeBool(this object? value)
        {
            value.TryToBool(out bool result);
            return result;
        }

        [Obsolete("TryToDateTime を使用してください")]
        public static DateTime ToSafeDateTime(this object? value, string type = "D")
        {
            if (value.TryToDateTime(out DateTime result, type))
            {
                return result;
            }
            // Needed because TryToDateTime can fail with default(DateTime) on the digit path; this
            // restores the Min/Max default for every failure.
            return type != "D" ? MaxDbDate : MinDbDate;
        }

        #endregion
    }
}
