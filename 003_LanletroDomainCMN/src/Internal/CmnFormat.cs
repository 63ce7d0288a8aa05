/*
 * Formats CMN master values for display and normalizes imported ones. Prefecture codes map to the
 * 47 names by position. Postal, corporate and invoice registration numbers are punctuated only
 * when they consist of exactly the right count of ASCII digits. Prefecture and these number
 * formatters return the input unchanged when it does not fit the pattern, and an empty string for
 * null.
 */
using Lanletro.Shared.Extensions;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Internal;

/// <summary>CMN の一覧・出力・詳細で共通の表示整形と入力の正規化。</summary>
public static class CmnFormat
{
    /// <summary>
    /// The names are ordered by prefecture code, so code n sits at index n - 1. The array length
    /// also fixes the range that PrefectureCodes offers.
    /// </summary>
    private static readonly string[] PrefectureNames =
    [
        "北海道", "青森県", "岩手県", "宮城県", "秋田県", "山形県", "福島県", "茨城県", "栃木県", "群馬県",
        "埼玉県", "千葉県", "東京都", "神奈川県", "新潟県", "富山県", "石川県", "福井県", "山梨県", "長野県",
        "岐阜県", "静岡県", "愛知県", "三重県", "滋賀県", "京都府", "大阪府", "兵庫県", "奈良県", "和歌山県",
        "鳥取県", "島根県", "岡山県", "広島県", "山口県", "徳島県", "香川県", "愛媛県", "高知県", "福岡県",
        "佐賀県", "長崎県", "熊本県", "大分県", "宮崎県", "鹿児島県", "沖縄県",
    ];

    /// <summary>都道府県コード "01"～"47"。</summary>
    public static IEnumerable<string> PrefectureCodes => Enumerable.Range(1, PrefectureNames.Length).Select(i => i.ToString("00"));

    /// <summary>都道府県コード → 名称（"13" → "東京都"）。範囲外はそのまま、未設定は空。</summary>
    public static string Prefecture(string? code)
        => PrefectureCode.IsValid(code) ? PrefectureNames[int.Parse(Narrow(code)) - 1] : code ?? "";

    /// <summary>取込値の都道府県（コード・1 桁・名称）をコード 2 桁にそろえる。解釈できなければそのまま。</summary>
    public static string? NormalizePrefecture(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return value;
        var v = Narrow(value);
        // Numbers are normalized by value, so "7" and "07" both give "07". Numbers outside 1 to 47
        // fall through to the name lookup.
        if (int.TryParse(v, out var n) && n is >= 1 and <= 47) return n.ToString("00");
        // A name match gives its code; for example, "東京都" at index 12 becomes "13". An
        // unrecognized value comes back in its trimmed, narrowed form rather than as it was given.
        var i = Array.IndexOf(PrefectureNames, v);
        return i >= 0 ? (i + 1).ToString("00") : v;
    }

    /// <summary>郵便番号 7 桁 → "123-4567"。それ以外はそのまま。</summary>
    public static string PostalCode(string? s)
        => s is { Length: 7 } && s.All(char.IsAsciiDigit) ? s[..3] + "-" + s[3..] : s ?? "";

    /// <summary>法人番号 13 桁 → "1-2345-6789-0123"（入力欄の区切りと同じ）。それ以外はそのまま。</summary>
    public static string CorporateNumber(string? s)
        => s is { Length: 13 } && s.All(char.IsAsciiDigit) ? $"{s[..1]}-{s[1..5]}-{s[5..9]}-{s[9..]}" : s ?? "";

    /// <summary>適格請求書の登録番号（数字 13 桁）→ "T" を付けた表記。それ以外はそのまま。</summary>
    public static string RegistrationNumber(string? s)
        => s is { Length: 13 } && s.All(char.IsAsciiDigit) ? "T" + s : s ?? "";

    /// <summary>yyyyMMdd → 年月の表示（和暦なら「令和06年04月」、西暦なら「2024年04月」）。読めなければ空。</summary>
    public static string MonthLabel(string? yyyyMMdd, bool wareki)
        => JapaneseDate.Parse(yyyyMMdd, "D").ToDisplayString(wareki ? "ggyy年MM月" : "yyyy年MM月", wareki, false);

    /// <summary>
    /// Trims the value and applies ToHalfWidth; null becomes an empty string.
    /// </summary>
    private static string Narrow(string? value) => (value ?? "").Trim().ToHalfWidth();
}
