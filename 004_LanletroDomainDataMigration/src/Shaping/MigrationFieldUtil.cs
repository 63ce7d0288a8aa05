/*
 * Turns raw migration values into fixed text forms: half-width strings, codes, integers, decimals,
 * yyyyMMdd dates, prefecture codes and address parts measured in Shift_JIS bytes. Many entry
 * points accept any object and turn null or DBNull into an empty string through ToStr. They strip
 * TAB/CR/LF with RemoveSpChar and map full-width ASCII with ConvertNarrow before applying their
 * own rule. Byte-limited cutting runs ByteLenSplit → ByteLeft/ByteRight → ByteSubstr → ByteLen,
 * all counting with one shared Shift_JIS encoding. Static fields initialize top to bottom, so the
 * prefecture array must stay above the two maps built from it, and the full-name map above the
 * short-name map.
 */
using System.Linq;
using System.Text;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 移行データの値型別整形ヘルパ。
/// 固定長欄の切り詰めは Unicode 文字列長 (.Length) ではなく Shift_JIS のバイト長 (ByteLen/ByteRight/ByteLeft) で行う。
/// </summary>
public static class MigrationFieldUtil
{
    /// <summary>
    /// The code-pages provider is registered inside this initializer, so Shift_JIS exists before
    /// ByteLen first runs; every byte-cut method goes through ByteLen and therefore this field.
    /// </summary>
    private static readonly System.Text.Encoding ShiftJis = CreateShiftJisEncoding();

    /// <summary>
    /// Culture for the first, free-form parse attempt in ToDateTimeOrNull.
    /// </summary>
    private static readonly System.Globalization.CultureInfo JaJp = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");

    /// <summary>
    /// Array order fixes the codes: index i maps to code i+1 as two digits, so 北海道 is 01 and 沖縄県 is
    /// 47. Reordering the entries changes every derived code and the order in which
    /// GetPrefectureFromAddr tries them.
    /// </summary>
    private static readonly string[] PrefectureNames = new[] { "北海道", "青森県", "岩手県", "宮城県", "秋田県", "山形県", "福島県", "茨城県", "栃木県", "群馬県", "埼玉県", "千葉県", "東京都", "神奈川県", "新潟県", "富山県", "石川県", "福井県", "山梨県", "長野県", "岐阜県", "静岡県", "愛知県", "三重県", "滋賀県", "京都府", "大阪府", "兵庫県", "奈良県", "和歌山県", "鳥取県", "島根県", "岡山県", "広島県", "山口県", "徳島県", "香川県", "愛媛県", "高知県", "福岡県", "佐賀県", "長崎県", "熊本県", "大分県", "宮崎県", "鹿児島県", "沖縄県" };

    /// <summary>
    /// Declared after PrefectureNames because static initializers run top to bottom and
    /// BuildPrefectureMap reads that array.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> PrefectureToCode = BuildPrefectureMap();

    /// <summary>末尾の「府」「県」「道」「都」を除いた短縮形 → コード。</summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> PrefectureShortToCode = BuildPrefectureShortMap();

    /// <summary>
    /// 全角半角含む空白削除。 全角英数を半角にしたうえで空白を除去する。
    /// </summary>
    public static string CodeWithoutSpaces(object? value)
    {
        var s = ConvertNarrow(value);
        // When no whitespace is present, the narrowed string is returned without building a copy.
        if (!s.Any(char.IsWhiteSpace))
        {
            return s;
        }

        return new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
    }

    /// <summary>
    /// 半角英字・数字のみ許可。 それ以外の文字は除去する (例: 41001 → "41001"、 41001? → "41001")。
    /// </summary>
    public static string ConvertNarrowAlnum(object? value)
    {
        // Example: "４１００１－" narrows to "41001-" and the hyphen is dropped, giving "41001". Kana,
        // kanji and any other non-ASCII letter or digit are removed too.
        var s = ConvertNarrow(value);
        if (s.All(IsHankakuAlnum))
        {
            return s;
        }

        return new string(s.Where(IsHankakuAlnum).ToArray());
    }

    /// <summary>
    /// Explicit ASCII ranges are used because char.IsLetterOrDigit would also accept full-width and
    /// non-Latin characters.
    /// </summary>
    private static bool IsHankakuAlnum(char c) => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9');

    /// <summary>
    /// "0" のみから成る値を空文字に置換する code (検索コード/敬称コード/ファイル区分)。
    /// </summary>
    public static string SearchCode(object? value)
    {
        var s = ConvertNarrow(value);
        // Only the zero test uses the trimmed copy: " 000 " gives "", while "010" or " 12 " come
        // back untrimmed. An empty or all-space value fails the length check and returns as it
        // was.
        var t = s.Trim();
        if (t.Length > 0 && t.All(c => c == '0'))
        {
            return "";
        }

        return s;
    }

    /// <summary>CP932用エンコーディングを構築</summary>
    private static System.Text.Encoding CreateShiftJisEncoding()
    {
        // On .NET Core and later, GetEncoding cannot supply Shift_JIS until the code-pages
        // provider is registered.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        return System.Text.Encoding.GetEncoding("shift-jis");
    }

    /// <summary>
    /// 特定の半角制御文字 (TAB / LF / CR) を除去する。 それ以外はすべてそのまま残す。
    /// </summary>
    public static string RemoveSpChar(object? value)
    {
        var src = ToStr(value);
        if (src.Length == 0)
        {
            return src;
        }

        var sb = new System.Text.StringBuilder(src.Length);
        foreach (var c in src)
        {
            // Only TAB, LF and CR are dropped; other control characters and all spaces stay.
            switch (c)
            {
                case '\t':
                case '\n':
                case '\r':
                    continue;
                default:
                    sb.Append(c);
                    break;
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 全角英数記号 (U+FF01–FF5E) を半角に、 全角スペース (U+3000) を半角スペースへ変換する。 それ以外の文字はそのまま。
    /// </summary>
    public static string ConvertNarrow(object? value)
    {
        // Control characters are stripped first, so every caller of ConvertNarrow also gets
        // RemoveSpChar's behavior.
        var s = RemoveSpChar(value);
        if (s.Length == 0)
        {
            return s;
        }

        var sb = new System.Text.StringBuilder(s.Length);
        foreach (var c in s)
        {
            // The block U+FF01–FF5E lines up one-to-one with ASCII 0x21–0x7E, so subtracting
            // 0xFF01 and adding 0x21 maps 'Ａ' (U+FF21) to 'A' (0x41). Half-width katakana and all
            // other characters pass through unchanged.
            if (c is >= (char)0xFF01 and <= (char)0xFF5E)
            {
                sb.Append((char)(c - 0xFF01 + 0x21));
            }
            else if (c == (char)0x3000)
            {
                sb.Append(' ');
            }
            else
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 電話番号の制御文字を除去し、 ハイフン類を半角ハイフンに統一する。 空白削除は行わない。
    /// </summary>
    public static string ConvertTelNo(object? value)
    {
        // Only the four listed characters become '-', including the katakana long vowel mark.
        // Full-width digits are not narrowed here.
        return RemoveSpChar(value)
            .Replace('\u2010', '-')  // ‐ U+2010 HYPHEN
            .Replace('\u30A0', '-')  // ゠ U+30A0 KATAKANA-HIRAGANA DOUBLE HYPHEN
            .Replace('\uFF0D', '-')  // － U+FF0D 全角ハイフンマイナス
            .Replace('\u30FC', '-'); // ー U+30FC 長音符
    }

    /// <summary>
    /// 値を区切り文字で分割し、 各要素がバイト数上限内に収まればそのまま返す。 収まらない場合は先頭からバイト数で順に切り出す。
    /// </summary>
    public static string[] ByteLenSplit(string? value, int[] lengths, string splitChar = "")
    {
        // Every slot starts as an empty string, so unused slots and a null value yield "" rather
        // than null.
        var result = new string[lengths.Length];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = "";
        }

        if (value == null)
        {
            return result;
        }

        if (splitChar.Length > 0)
        {
            // When the separator is a half-width space, full-width spaces are first turned into
            // half-width ones so that both kinds separate.
            var splitValue =
                (splitChar == " " || splitChar == "　")
                    ? value.Replace("　", " ").Split(splitChar)
                    : value.Split(splitChar);
            // The split parts are kept only when there are no more parts than slots and each part
            // fits its slot's byte limit. Example: "甲乙 丙丁" with {4,4} gives ["甲乙","丙丁"].
            if (splitValue.Length <= lengths.Length)
            {
                var byteFlg = false;
                for (var i = 0; i < splitValue.Length; i++)
                {
                    if (ByteLen(splitValue[i]) > lengths[i])
                    {
                        byteFlg = true;
                        break;
                    }

                    result[i] = splitValue[i];
                }

                if (!byteFlg)
                {
                    return result;
                }

                // A part over its limit clears the partial result, so the whole value is cut by
                // bytes below instead.
                for (var i = 0; i < result.Length; i++)
                {
                    result[i] = "";
                }
            }
        }

        // Fallback on the original value, spaces included: each slot takes up to lengths[i] bytes
        // from the front without splitting a character, and the rest moves on. "ABCDEFG" with
        // {3,3} gives "ABC", "DEF" and drops "G". "あいう" (2 bytes each) with {3,3} gives "あ" then
        // "い", because ByteRight keeps "いう".
        var para = value;
        for (var i = 0; i < lengths.Length; i++)
        {
            result[i] = ByteLeft(para, lengths[i]);
            para = ByteRight(para, ByteLen(para) - lengths[i]);
        }

        return result;
    }

    /// <summary>バイト数を取得</summary>
    public static int ByteLen(string? value)
    {
        // Shift_JIS counts ASCII and half-width katakana as 1 byte and most full-width characters
        // as 2, so "Aあ" is 3.
        return value == null ? 0 : ShiftJis.GetByteCount(value);
    }

    /// <summary>バイト数指定で文字列を切り出し</summary>
    private static string ByteSubstr(string? value, int start, int len)
    {
        // Returns "" for null, a negative start, a non-positive length, or a start at or past the
        // last byte.
        if (value == null || start < 0 || len <= 0 || ByteLen(value) <= start)
        {
            return "";
        }
        var startIdx = 0;
        // startIdx stops at the first character whose bytes end after offset start, so a
        // double-byte character straddling that offset is included.
        while (startIdx < value.Length && ByteLen(value[..(startIdx + 1)]) <= start)
        {
            startIdx++;
        }
        var outLen = 0;
        // Characters are added while the slice still fits len bytes, so a double-byte character
        // that would cross the limit is left out. Each step re-encodes the slice.
        while (startIdx + outLen < value.Length && ByteLen(value.Substring(startIdx, outLen + 1)) <= len)
        {
            outLen++;
        }
        return value.Substring(startIdx, outLen);
    }

    /// <summary>文字列を右から指定したバイト数分取得</summary>
    public static string ByteRight(string? value, int maxBytes)
    {
        if (value == null || maxBytes <= 0)
        {
            return "";
        }
        if (ByteLen(value) <= maxBytes)
        {
            return value;
        }
        // chunk begins at the character holding byte offset total − maxBytes and takes what fits
        // in maxBytes.
        var chunk = ByteSubstr(value, ByteLen(value) - maxBytes, maxBytes);
        // If the left part up to that offset and chunk together cover fewer bytes than the whole,
        // the last character is appended. For "あいう" with maxBytes 3 this turns "い" into "いう".
        if (ByteLen(ByteLeft(value, ByteLen(value) - maxBytes)) + ByteLen(chunk) < ByteLen(value))
        {
            chunk += Right(value, 1);
        }
        return chunk;
    }

    /// <summary>文字列を右から指定した字数分取得</summary>
    public static string Right(string value, int n)
    {
        if (string.IsNullOrEmpty(value) || n <= 0)
        {
            return "";
        }
        // Counts UTF-16 characters, not bytes; a shorter value is returned whole.
        return value.Length > n
            ? value.Substring(value.Length - n, n)
            : value;
    }

    /// <summary>
    /// 住所 (全角・漢字可) の先頭から都道府県を切り出す。 47都道府県のいずれにも前方一致しなければ空文字を返す。
    /// </summary>
    public static string GetPrefectureFromAddr(object? address)
    {
        // Narrowing leaves kanji intact; it only removes TAB/CR/LF and converts full-width ASCII
        // before matching.
        var addr = ConvertNarrow(address);
        if (addr.Length == 0)
        {
            return "";
        }
        // Names are tried in array order and the first ordinal prefix match wins. "東京都甲" returns
        // "東京都", while a value written without the suffix, such as "東京甲", returns "".
        foreach (var pref in PrefectureNames)
        {
            if (addr.StartsWith(pref, System.StringComparison.Ordinal))
            {
                return pref;
            }
        }
        return "";
    }

    /// <summary>
    /// 都道府県名 → 01–47 コードに変換する (JIS二桁、 愛知=23・沖縄=47)。 該当しなければ空文字。
    /// </summary>
    public static string PrefectureCode(object? prefectureName)
    {
        // Unlike GetPrefectureFromAddr, the name is only stripped of TAB/CR/LF and trimmed, not
        // narrowed.
        var pref = RemoveSpChar(prefectureName).Trim();
        if (pref.Length == 0)
        {
            return "";
        }
        // Three tries in order: exact full name ("愛知県" → "23"), short form without the suffix
        // ("愛知" → "23"), then any full name the value starts with ("愛知県名古屋市" → "23").
        if (PrefectureToCode.TryGetValue(pref, out var code))
        {
            return code;
        }
        if (PrefectureShortToCode.TryGetValue(pref, out var shortCode))
        {
            return shortCode;
        }
        // The prefix scan matches only full names, so a short form followed by more text, such as
        // "愛知名古屋", gives "".
        foreach (var kvp in PrefectureToCode)
        {
            if (pref.StartsWith(kvp.Key, System.StringComparison.Ordinal))
            {
                return kvp.Value;
            }
        }
        return "";
    }

    /// <summary>
    /// 整数文字列に変換 (空・変換不可は0、 小数は切り捨て)。
    /// </summary>
    public static string ToIntString(object? value)
    {
        var s = ConvertNarrow(value);
        if (s.Length == 0)
        {
            return "0";
        }
        // NumberStyles.Integer accepts surrounding whitespace and a leading sign, so " -12 " gives
        // "-12".
        if (long.TryParse(
                s,
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture,
                out var l))
        {
            return l.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        // Values with a decimal point or thousands separators fall back to decimal and are
        // truncated toward zero: "1,234.9" → "1234", "-2.7" → "-2". Integers beyond the long range
        // also pass through decimal. Unparseable text gives "0".
        return decimal.TryParse(
                s,
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture,
                out var d)
            ? decimal.Truncate(d).ToString("0", System.Globalization.CultureInfo.InvariantCulture)
            : "0";
    }

    /// <summary>
    /// 整数変換 + 書式指定 (空・変換不可は0、 小数は切り捨て)。
    /// </summary>
    public static string ToIntFormat(object? value, string format)
    {
        var s = ConvertNarrow(value);
        // l stays 0 for empty input, and a failed long.TryParse also resets it to 0, so text that
        // neither parse accepts formats as zero.
        long l = 0;
        if (s.Length > 0
            && !long.TryParse(s, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out l)
            && decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d))
        {
            // Values outside the long range leave l as 0.
            var t = decimal.Truncate(d);
            l = t >= long.MinValue && t <= long.MaxValue ? (long)t : 0;
        }

        // Example: "12.9" with format "00000" truncates to 12 and gives "00012".
        return l.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>住所2分割処理 (50バイト × 2 上限) <c>kana=true</c> 指定時は住所先頭の県名を削除しない。</summary>
    public static string[] SplitAddressBody(object? address, bool kana = false)
    {
        // Control characters are removed, but full-width characters stay as typed.
        var body = RemoveSpChar(address);
        if (!kana)
        {
            // The prefecture is found on the original address and cut only when the body literally
            // starts with it. With kana set, the body is kept whole.
            var pref = GetPrefectureFromAddr(address);
            if (pref.Length > 0 && body.StartsWith(pref, System.StringComparison.Ordinal))
            {
                body = body[pref.Length..];
            }
        }
        // Two 50-byte slots split at spaces: "東京都甲 乙" becomes "甲" and "乙". A body with more than
        // one space, or with a part over 50 bytes, is cut by bytes instead.
        return ByteLenSplit(body, new[] { 50, 50 }, " ");
    }

    /// <summary>数値変換 (空・変換不可は0)</summary>
    public static string ToDecimalString(object? value)
    {
        var s = MigrationFieldUtil.ConvertNarrow(value);
        if (s.Length == 0)
        {
            return "0";
        }
        // The parsed decimal keeps its scale and nothing is rounded: "1.50" comes back as "1.50",
        // and "１，０００" as "1000".
        return !decimal.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var rounded)
            ? "0"
            : rounded.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>文字列を左から指定した字数分取る (null/空は空文字)。</summary>
    public static string Left(string? s, int n)
    {
        if (string.IsNullOrEmpty(s) || n <= 0)
        {
            return "";
        }
        return s.Length > n
            ? s.Substring(0, n)
            : s;
    }

    /// <summary>文字列を左から指定したバイト数分切った結果を返す。</summary>
    public static string ByteLeft(string? s, int maxBytes)
    {
        // Cuts up to maxBytes from the front without splitting a character: "あいう" with 3 gives
        // "あ".
        return ByteSubstr(s, 0, maxBytes);
    }

    /// <summary>
    /// 値を <c>yyyyMMdd</c> に正規化する。 未入力・日付として解釈できない値・範囲外の値は空文字を返す。
    /// </summary>
    public static string ToDateString(object? value)
    {
        var dt = ToDateTimeOrNull(value);
        return dt == null
            ? ""
            : dt.Value.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary><see cref="ToDateString"/> の入口となる、 値を DateTime に正規化する層。 解釈できなければ null。</summary>
    public static System.DateTime? ToDateTimeOrNull(object? value)
    {
        if (value == null || value is System.DBNull)
        {
            return null;
        }
        // DateTime values skip parsing but still pass through the range check.
        if (value is System.DateTime dt0)
        {
            return IsDbDateRange(dt0) ? dt0 : null;
        }
        // Only half-width spaces are trimmed, and the string is not narrowed before parsing.
        var s = ToStr(value).Trim(' ');
        if (s.Length == 0)
        {
            return null;
        }
        // The ja-JP parse runs first; a digit run it cannot read falls through to FromDigitRun.
        if (System.DateTime.TryParse(s, JaJp, System.Globalization.DateTimeStyles.None, out var dt))
        {
            return IsDbDateRange(dt) ? dt : null;
        }
        var digit = FromDigitRun(s);
        return digit != null && IsDbDateRange(digit.Value)
            ? digit.Value
            : null;
    }

    /// <summary>1800/01/01 より後かつ 2099/12/31 より前を有効範囲とする。 逸脱は値無し扱い。</summary>
    private static bool IsDbDateRange(System.DateTime value)
    {
        // Both bounds are exclusive: midnight on the lower bound day fails but later that day
        // passes, and any time on the upper bound day fails.
        return value > new System.DateTime(1800, 1, 1) && value < new System.DateTime(2099, 12, 31);
    }

    /// <summary>桁列 (yyyyMM / yyyyMMdd / yyyyMMddHHmm / yyyyMMddHHmmss / yyyyMMddHHmmssfff) を日時として解析する。 解析できなければ null。</summary>
    private static System.DateTime? FromDigitRun(string s)
    {
        // The length alone picks the layout, and a 6-digit yyyyMM run gets day 01. Characters are
        // not checked to be digits, so an impossible month, day or a non-digit simply fails
        // TryParse and yields null.
        string? iso = s.Length switch
        {
            6 => s[..4] + "-" + s.Substring(4, 2) + "-01",
            8 => s[..4] + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2),
            12 => s[..4] + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2) + " " + s.Substring(8, 2) + ":" + s.Substring(10, 2) + ":00",
            14 => s[..4] + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2) + " " + s.Substring(8, 2) + ":" + s.Substring(10, 2) + ":" + s.Substring(12, 2),
            17 => s[..4] + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2) + " " + s.Substring(8, 2) + ":" + s.Substring(10, 2)
                  + ":" + s.Substring(12, 2) + "." + s.Substring(14, 3),
            _ => null
        };
        return iso == null
            || !System.DateTime.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dt)
            ? null
            : dt;
    }
    /// <summary>
    /// 日付を <c>yyyyMMdd</c> で返す。 値が無い場合、 <c>blank</c> なら空文字、 <c>endDate</c> なら 99999999、 それ以外は 18000101。
    /// </summary>
    public static string GetDateString(object? value, bool endDate = false, bool blank = false)
    {
        var s = ToDateString(value);
        if (s.Length > 0)
        {
            return s;
        }
        // blank is checked before endDate, so blank=true always gives "" whatever endDate is.
        return blank
            ? ""
            : endDate
                ? "99999999"
                : "18000101";
    }


    private static string ToStr(object? value)
    {
        // Non-string values use their own ToString(), which for numbers follows the current
        // culture before the invariant parses in this class.
        return value == null || value is System.DBNull ? "" : value.ToString() ?? "";
    }

    private static System.Collections.Generic.Dictionary<string, string> BuildPrefectureMap()
    {
        var map = new System.Collections.Generic.Dictionary<string, string>(
            PrefectureNames.Length,
            System.StringComparer.Ordinal);
        for (var i = 0; i < PrefectureNames.Length; i++)
        {
            // Codes are the 1-based index padded to two digits: index 0 → "01", index 22 (愛知県) →
            // "23".
            map[PrefectureNames[i]] = (i + 1).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        }

        return map;
    }

    /// <summary>短縮形 (府県道都の Suffix を除いた形) → コード</summary>
    private static System.Collections.Generic.Dictionary<string, string> BuildPrefectureShortMap()
    {
        var map = new System.Collections.Generic.Dictionary<string, string>(PrefectureNames.Length, System.StringComparer.Ordinal);
        for (var i = 0; i < PrefectureNames.Length; i++)
        {
            var name = PrefectureNames[i];
            // Every name ends in one of these suffixes, so each gets a short form: "北海道" → "北海",
            // "京都府" → "京都".
            if (name[^1] is '都' or '道' or '府' or '県')
            {
                var shortName = name[..^1];
                // 正式名と同じ形になる短縮形は登録しない
                if (shortName.Length > 0 && !PrefectureToCode.ContainsKey(shortName))
                {
                    map[shortName] = (i + 1).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        return map;
    }
}
