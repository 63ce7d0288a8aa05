using Lanletro.Shared.Inputs;
using System;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Extensions
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// 入力あり
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool HasInput(this string value)
        {
            // Null, empty and whitespace-only text all count as no input, so every allowNull check
            // below also accepts a string of spaces.
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        ///  日付検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <param name="requireSeparators">区切り文字（/ - .）を必須とする（例: 20240101 は不可）</param>
        /// <returns></returns>
        public static bool IsValidDate(this string value, bool allowNull = true, bool requireSeparators = false)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (requireSeparators && value?.IndexOfAny(['/', '-', '.']) is not >= 0)
            {
                return false;
            }
            // Accepted formats follow the current thread culture. Null reaches here only with
            // allowNull false, and then the parse fails.
            return DateTime.TryParse(value, out var _);
        }

        /// <summary>
        /// 数値検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsNumericValue(this string? value, bool allowNull = true)
        {
            // NULL
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }

            // Int or decimal
            if (long.TryParse(value, out var _))
            {
                return true;
            }
            // decimal.TryParse accepts a sign, surrounding spaces, a decimal point and group
            // separators of the current culture, so "1,234.5" passes under en-US.
            if (decimal.TryParse(value, out var _))
            {
                return true;
            }
           
            // Reached only when both parses fail, so a digit run too large for decimal, such as a
            // 1 followed by 30 zeros, is still accepted here.
            if( Regex.IsMatch(value, @"^[0-9]+$"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 整数検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsIntegerValue(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            // Accepts an optional sign and any number of digits, so "+007" passes, and a true
            // result does not mean the value fits in int or long.
            return Regex.IsMatch(value, @"^[-+]?[0-9]+$");
        }

        /// <summary>
        /// 小数値検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsDecimalValue(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            // Needs digits, optionally followed by a point and more digits: "5", "12" and "1.5" pass,
            // while ".5" and "1." fail. \d also matches non-ASCII Unicode digits.
            return Regex.IsMatch(value, @"^[-+]?\d+(\.\d+)?$");
        }
        /// <summary>
        /// 文字長検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minLength"></param>
        /// <param name="maxLength"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsWithinLength(this string? value, int minLength, int maxLength,bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            // Both bounds are inclusive. Length counts UTF-16 code units, so a character outside
            // the basic plane counts as two.
            return ((value.Length >= minLength) && (value.Length <= maxLength));
        }

        /// <summary>
        /// 最大長さ文字
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsMaxLength(this string? value, int maxLength, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            return (value.Length <= maxLength);
        }

        /// <summary>
        /// 最小長さ文字
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minLength"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsMinLength(this string? value, int minLength, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            return (value.Length >= minLength);
        }

        /// <summary>
        /// 英字検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsAlpha(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            return Regex.IsMatch(value, @"^[a-zA-Z]+$");
        }

        /// <summary>
        /// 英数検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsAlphaNumeric(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            return Regex.IsMatch(value, @"^[0-9a-zA-Z]+$");
        }

        /// <summary>
        /// 英数記号検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsAlphaNumericSymbol(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            // Printable ASCII from space to tilde, so tabs, line breaks and full-width characters
            // fail.
            return Regex.IsMatch(value,@"^[\x20-\x7E]+$");
        }

        /// <summary>
        /// Emailアドレス検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsMail(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            return Regex.IsMatch(value, @"^[A-Za-z0-9_]+[A-Za-z0-9_\.\/-]*@[A-Za-z0-9_\.-]+\.[A-Za-z0-9_]{2,}$");
        }

        /// <summary>
        /// URL検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsUrl(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            if (value == null)
            {
                return false;
            }
            return Regex.IsMatch(value, @"^(http|https):\/\/.+$");
        }


        /// <summary>
        /// 電話番号検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsTelNo(this string? value, bool allowNull = true)
        {
            // Unlike the other checks, empty input returns allowNull directly instead of going on
            // to the format check.
            if (!value.HasInput())
            {
                return allowNull;
            }
            return TelNumber.Validate(value, "電話番号") == null;
        }

        /// <summary>
        /// パスワード検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allowNull"></param>
        /// <returns></returns>
        public static bool IsPassword(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }
            // allowNull is passed as false so that null, which can reach here only when the caller
            // disallowed it, yields false.
            return value.IsAlphaNumericSymbol(allowNull: false);
        }

        /// <summary>
        /// 数値範囲検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static bool IsInRange(this int value, int minValue, int maxValue)
        {
            // Both ends are inclusive, so nothing passes if minValue exceeds maxValue.
            return value >= minValue && value <= maxValue;
        }

        /// <summary>
        /// 大きい検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static bool IsMaxValue(this int value, int maxValue)
        {
            return value <= maxValue;
        }

        /// <summary>
        /// 小さい検証
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minValue"></param>
        /// <returns></returns>
        public static bool IsMinValue(this int value, int minValue)
        {
            return value >= minValue;
        }
    }
}
