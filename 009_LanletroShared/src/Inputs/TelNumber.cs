/*
 * Normalizes and validates phone-number input. Normalize folds full-width digits and dash-like
 * characters to ASCII, and Validate normalizes first, then checks for three hyphen-separated digit
 * groups or digits only, then the 13-byte limit. Blank input counts as valid, and each failure
 * returns a message string instead of throwing.
 */
using System.Text.RegularExpressions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Messages;

namespace Lanletro.Shared.Inputs;

/// <summary>
/// 電話番号の取り扱い規約（正規化・妥当性・フィルタ）。
///
/// 目的: 入力が複数の画面に散在する場面で、フィルタと妥当性を散らさず、ここへ集約する。
///
/// 規約: フィルタ <see cref="NsInputFilter.DigitsAndHyphen"/>・区切りはハイフンのみ・最大 13B。
/// ハイフン相当の文字（全角ハイフン/マイナス・各種ダッシュ・長音記号・Unicode マイナス記号）は
/// 半角ハイフンへ正規化して受理する。
/// </summary>
public static class TelNumber
{
    /// <summary>最大バイト数（規約）。</summary>
    public const int MaxByteLength = 13;

    /// <summary>正規化でハイフンに置換するダッシュ類の文字集合。
    /// 全角ハイフン/マイナス（－/U+FF0D）・Unicode マイナス記号（−/U+2212）・ハイフン（‐/U+2010）・
    /// 非改行ハイフン（‑/U+2011）・横棒（―/U+2015）・長音記号（ー/U+30FC）・
    /// 半角長音（ｰ/U+FF70）・EM ダッシュ（—/U+2014）・EN ダッシュ（–/U+2013）・
    /// 数字ダッシュ（‒/U+2012）・小さいハイフンマイナス（﹣/U+FE63）を半角ハイフン（-）へ置換する。</summary>
    internal const string HyphenLikeChars = "－−‐‑―ーｰ—–‒﹣";

    /// <summary>入力制御フィルタ。</summary>
    public static NsInputFilter Filter => NsInputFilter.DigitsAndHyphen;

    /// <summary>保存値への正規化:
    /// (1) 全角数字 ０-９ を半角 0-9 へ畳み、
    /// (2) ハイフン相当（<see cref="HyphenLikeChars"/>）を半角ハイフン（-）へ置換する。</summary>
    public static string Normalize(string? raw)
    {
        if (raw is null) return "";
        var chars = raw.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            var c = chars[i];
            // Full-width digits are contiguous, so c - '０' gives 0–9; '５' becomes '5'. Other
            // characters stay unchanged and are left for Validate to reject.
            if (c is >= '０' and <= '９')
                chars[i] = (char)(c - '０' + '0');
            else if (HyphenLikeChars.IndexOf(c) >= 0)
                chars[i] = '-';
        }
        return new string(chars);
    }

    /// <summary>正規化後の形式（<c>^([0-9]+-[0-9]+-[0-9]+|[0-9]+)$</c>）と最大バイト数（13B）の妥当性。
    /// 空（未入力）は妥当とする（null）。不正ならエラー文言を返す。
    /// 画面ごとの必須検査は別途それぞれの画面側で。</summary>
    public static string? Validate(string? raw, string label = "電話番号")
    {
        // Whitespace-only input counts as not entered.
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var normalized = Normalize(raw);
        // "０３－１２３４－５６７８" normalizes to "03-1234-5678" and matches, "0312345678" matches, and
        // "03-1234" fails.
        if (!Regex.IsMatch(normalized, @"^([0-9]+-[0-9]+-[0-9]+|[0-9]+)$"))
            return $"{label}を正しい形式で入力してください。";
        // The length check runs after the format check, so a value that is both malformed and too
        // long gets the format message, and the limit is measured on the normalized string.
        if (normalized.ByteLen() > MaxByteLength)
            return MsgText.ByteLen(label, MaxByteLength, TextLengthCharKind.Hankaku);
        return null;
    }
}
