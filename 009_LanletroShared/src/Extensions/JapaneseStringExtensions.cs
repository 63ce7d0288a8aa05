/*
 * Validates Japanese text by character class: half-width, half-width katakana, full-width
 * katakana, wide, hiragana and ASCII digits. The width checks compare a string's Shift_JIS byte
 * count with its length: one byte per char means half width and two means wide. The full-width
 * katakana check also inspects each char's two Shift_JIS bytes, while the half-width kana and
 * hiragana checks use Unicode-range regexes. Most checks return true for missing input when
 * allowNull is set and false for null or empty otherwise; IsHalfWidthDigits has no such switch.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Extensions
{
    /// <summary>
    /// 日本語文字列処理用拡張メソッド
    /// </summary>
    public static class JapaneseStringExtensions
    {
        /// <summary>
        /// Shift_JIS is not among the built-in .NET Core encodings; registering the code-pages
        /// provider once here lets ShiftJis resolve it.
        /// </summary>
        static JapaneseStringExtensions()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static Encoding ShiftJis => Encoding.GetEncoding("Shift_JIS");

        /// <summary>
        /// 半角文字かどうかを判定します（null・空文字はデフォルトで許容）
        /// </summary>
        public static bool IsHalfWidth(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // 全角文字を含まないことを確認
            return ShiftJis.GetByteCount(value) == value.Length;
        }

        /// <summary>
        /// 半角カタカナかどうかを判定します
        /// </summary>
        public static bool IsHalfWidthKana(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Matches only the half-width katakana range from ｡ through ﾟ, so any space, digit or
            // full-width char fails.
            return Regex.IsMatch(value, @"^[｡-ﾟ]+$");
        }

        /// <summary>
        /// 全角カナ（全角カタカナ＋全角スペース＋「ー」「－」）かどうかを判定します（null・空文字はデフォルトで許容）
        /// </summary>
        public static bool IsFullWidthKana(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Rejects any single-byte char before the per-char byte inspection.
            if (!value.IsWide(allowNull: false))
            {
                return false;
            }

            foreach (char c in value)
            {
                // Each char is encoded on its own so its Shift_JIS lead and trail bytes can be
                // read.
                var bytes = ShiftJis.GetBytes(c.ToString());
                if (bytes.Length != 2)
                {
                    return false;
                }

                byte b1 = bytes[0];
                byte b2 = bytes[1];

                // 0x8340-0x8396（全角カタカナ）
                if (b1 == 0x83 && b2 >= 0x40 && b2 <= 0x96)
                {
                    continue;
                }

                // 全角スペース（0x8140）・「ー」（0x815B）・「－」（0x817C）は許容する
                if (b1 == 0x81 && (b2 == 0x40 || b2 == 0x5B || b2 == 0x7C))
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// 全角（日本語文字）かどうかを判定します（null・空文字はデフォルトで許容）
        /// </summary>
        public static bool IsWide(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // For example, "アイ" encodes to 4 bytes for 2 chars and passes, while "aア" gives 3
            // bytes for 2 chars and fails, as does half-width katakana.
            return ShiftJis.GetByteCount(value) == value.Length * 2;
        }

        /// <summary>
        /// ひらがなかどうかを判定します（null・空文字はデフォルトで許容）
        /// </summary>
        public static bool IsHiragana(this string? value, bool allowNull = true)
        {
            if (allowNull && !value.HasInput())
            {
                return true;
            }

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // The range is the Hiragana block; the long-vowel mark ー lies outside it, so "らーめん"
            // fails.
            return Regex.IsMatch(value, @"^[\u3040-\u309F]+$");
        }

        /// <summary>
        /// 半角数字（0-9）のみかを判定します
        /// </summary>
        public static bool IsHalfWidthDigits(this string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (var c in value)
            {
                // Only ASCII digits pass; full-width digits such as "１" fail.
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
