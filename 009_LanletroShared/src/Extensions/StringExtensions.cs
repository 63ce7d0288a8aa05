/*
 * Japanese-aware string helpers. They convert between hiragana and katakana by a fixed code-point
 * offset, map full-width ASCII forms to half width and back, normalize text for fuzzy kana search,
 * and zero-pad or unpad numeric business codes. NormalizeFuzzy builds on ToKatakana, and both code
 * helpers trim and run ToHalfWidth before checking for digits. ToKatakana and ToHiragana read
 * input.Length without a null check, so they throw on null, while ToHalfWidth and ToFullWidth
 * return an empty string.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// かな検索用：ひらがな・カタカナ・長音記号・スペースを統一して、カタカナ表記に変換する
        /// </summary>
        public static string NormalizeFuzzy(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return "";
            }

            // ① 全角・半角の統一、② ひらがな→カタカナ、
            // ③ ハイフン(長音の誤入力含む)を統一、④ スペース除去
            string normalized = input.Normalize(NormalizationForm.FormKC);
            // NFKC also turns half-width katakana into full-width. For example, "きょう－ＡＢＣ" becomes
            // "きょう-ABC" after NFKC, "キョウ-ABC" here, "キョウーABC" after the dash rule and "キョウーabc"
            // after lowercasing.
            string katakana = normalized.ToKatakana();
            string fixedDash = Regex.Replace(katakana, "[ー－-]", "ー");
            string noSpace = Regex.Replace(fixedDash, @"\s+", "");

            return noSpace.ToLowerInvariant();
        }

        /// <summary>
        /// 文字列をカタカナに変換する
        /// </summary>
        /// <param name="input">カタカナに変換する文字列</param>
        /// <returns>カタカナに変換された文字列</returns>
        public static string ToKatakana(this string input)
        {
            var result = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                // ひらがな(U+3041 ～ U+3096) -> カタカナ(U+30A1 ～ U+30F6)
                if (c >= 0x3041 && c <= 0x3096)
                {
                    // The two blocks are 0x60 apart, so あ U+3042 becomes ア U+30A2; chars outside
                    // the range, including ー, are copied unchanged.
                    result.Append((char)(c + 0x60));
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 文字列をひらがなに変換する
        /// </summary>
        /// <param name="input">ひらがなに変換する文字列</param>
        /// <returns>ひらがなに変換された文字列</returns>
        public static string ToHiragana(this string input)
        {
            var result = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                // カタカナ(U+30A1 ～ U+30F6) -> ひらがな(U+3041 ～ U+3096)
                if (c >= 0x30A1 && c <= 0x30F6)
                {
                    // This is the inverse of ToKatakana; katakana beyond U+30F6, such as ヷ, and
                    // the mark ー have no counterpart here and stay as they are.
                    result.Append((char)(c - 0x60));
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 全角数字・アルファベットを半角に変換する（日本語文字は影響なし）
        /// </summary>
        /// <param name="input">変換する文字列</param>
        /// <returns>半角に変換した文字列（nullは空文字）</returns>
        public static string ToHalfWidth(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input ?? "";
            }
            var result = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (c >= 0xFF01 && c <= 0xFF5E)
                {
                    // Full-width forms U+FF01–FF5E sit 0xFEE0 above ASCII 0x21–0x7E, so Ａ U+FF21
                    // becomes A U+0041; full-width and half-width katakana are untouched.
                    result.Append((char)(c - 0xFEE0));
                }
                else if (c == (char)0x3000)
                {
                    result.Append(' ');
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 業務コードを指定桁数でゼロ詰めする。
        /// 全角で入力された数字もトリム→半角化のうえゼロ詰めする。空文字は空文字を返す。
        /// 半角数字以外を含む場合は入力をそのまま返す
        /// </summary>
        /// <param name="input">入力値</param>
        /// <param name="width">桁数</param>
        /// <returns>幅埋めした文字列（半角数字でなければ入力のまま）</returns>
        public static string ZeroPadNumericCode(this string input, int width)
        {
            string s = (input ?? "").Trim().ToHalfWidth();
            if (s.Length > 0 && s.All(c => c >= '0' && c <= '9'))
            {
                // PadLeft only widens: "１２" with width 4 gives "0012", while a value already
                // longer than width is returned as is and never truncated.
                return s.PadLeft(width, '0');
            }
            // A non-digit or empty value is returned trimmed and half-width, not as the raw input.
            return s;
        }

        /// <summary>
        /// 業務コードの数値化による先頭ゼロ除去。全角数字も半角化して解釈する
        /// </summary>
        /// <param name="input">入力値</param>
        /// <returns>先頭ゼロ除去後の文字列（数値でなければ入力のまま）</returns>
        public static string UnpaddedNumericCode(this string input)
        {
            string s = (input ?? "").Trim().ToHalfWidth();
            // int.TryParse drops leading zeros and keeps a sign, so "007" gives "7" and "0000"
            // gives "0"; a number too large for int fails and the string comes back unchanged.
            return int.TryParse(s, out int n) ? n.ToString() : s;
        }

        /// <summary>
        /// 半角数字・アルファベットを全角に変換する（日本語文字は影響なし）
        /// </summary>
        /// <param name="input">変換する文字列</param>
        /// <returns>全角に変換した文字列（nullは空文字）</returns>
        public static string ToFullWidth(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input ?? "";
            }
            var result = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (c >= '!' && c <= '~')
                {
                    // Mirror of ToHalfWidth for printable ASCII '!'–'~', so the two methods
                    // round-trip these chars and the space.
                    result.Append((char)(c + 0xFEE0));
                }
                else if (c == ' ')
                {
                    result.Append((char)0x3000);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
