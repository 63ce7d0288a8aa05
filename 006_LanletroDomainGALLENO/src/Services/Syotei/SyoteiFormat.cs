/*
 * Turns stored codes and numbers into display text and back. "MM" and "MMdd" strings become month
 * and day labels or integers, minutes become hours-and-minutes text, and day counts become
 * decimals. Rounding codes become labels, and period slots become space-padded ranges. Input that
 * cannot be parsed gives an empty string or 0 instead of an exception.
 */
namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働の画面表示用の整形。日数は小数で、所定労働時間は「時間・分」で表示する。
/// </summary>
public static class SyoteiFormat
{
    /// <summary>月コンボ候補（値は所定労働年月の "MM"、表示は "n月"）。</summary>
    public static readonly IReadOnlyList<(string Value, string Text)> Months =
        Enumerable.Range(1, 12).Select(i => (i.ToString("00"), $"{i}月")).ToList();

    /// <summary>所定労働年月 "MM" → 「n月」。</summary>
    public static string MonthLabel(string mm)
        => int.TryParse(mm, out var m) && m is >= 1 and <= 12 ? $"{m}月" : "";

    /// <summary>所定労働起算月日 "MMdd" → 「MM月dd日」。未設定は空。</summary>
    public static string MmddLabel(string mmdd)
    {
        if (string.IsNullOrEmpty(mmdd) || mmdd.Length < 4) return "";
        // Example: "0415" gives "04月15日". The day is checked only against 1–31, so "0231" is
        // accepted.
        return int.TryParse(mmdd[..2], out var m) && int.TryParse(mmdd[2..4], out var d) && m is >= 1 and <= 12 && d is >= 1 and <= 31
            ? $"{m:00}月{d:00}日"
            : "";
    }

    /// <summary>分 → 「n時間m分」。0 以下は空。</summary>
    public static string MinutesLabel(int minutes)
    {
        if (minutes <= 0) return "";
        // Example: 125 gives "2時間5分", and 60 gives "1時間".
        var h = minutes / 60;
        var m = minutes % 60;
        var sb = new System.Text.StringBuilder();
        if (h > 0) sb.Append($"{h}時間");
        if (m > 0) sb.Append($"{m}分");
        return sb.Length > 0 ? sb.ToString() : "0分";
    }

    /// <summary>月・日 → MMdd（DB 形式）。</summary>
    public static string ToMmdd(int month, int day) => $"{month:00}{day:00}";

    /// <summary>MMdd → 月。解釈できなければ 0。</summary>
    public static int MonthOf(string mmdd)
        => !string.IsNullOrEmpty(mmdd) && mmdd.Length >= 2 && int.TryParse(mmdd[..2], out var m) ? m : 0;

    /// <summary>MMdd → 日。解釈できなければ 0。</summary>
    public static int DayOf(string mmdd)
        => !string.IsNullOrEmpty(mmdd) && mmdd.Length >= 4 && int.TryParse(mmdd[2..4], out var d) ? d : 0;

    /// <summary>日数 → 小数第2位まで（「0.##」）。</summary>
    public static string FmtDays(decimal days) => days.ToString("0.##");

    /// <summary>日数 → 指定桁数まで（負数は 0 扱い、桁数 0 は整数表示）。</summary>
    public static string FmtDays(decimal days, int decLen)
    {
        // The clamp applies to decLen only. Example: decLen 2 turns 7.5 into "7.50", and decLen -1
        // behaves like 0.
        decLen = System.Math.Max(decLen, 0);
        return decLen == 0 ? days.ToString("0") : days.ToString("0." + new string('0', decLen));
    }

    /// <summary>分 → 「n時間m分」（0 以下は「0分」）。</summary>
    public static string FmtMinutes(int minutes)
    {
        if (minutes <= 0) return "0分";
        var (h, m) = SyoteiWorkCalc.SplitMinutes(minutes);
        // The minutes part is omitted when it is zero and hours are shown. "0分" appears only when
        // both parts are zero.
        return (h > 0 ? $"{h}時間" : "") + (m > 0 ? $"{m}分" : h > 0 ? "" : "0分");
    }

    /// <summary>小数の分を四捨五入して「n時間m分」で表示。</summary>
    public static string FmtMinutesDec(decimal minutes) => FmtMinutes((int)System.Math.Round(minutes, System.MidpointRounding.AwayFromZero));

    /// <summary>端数処理区分コード → 表示ラベル。</summary>
    public static string RoundLabel(string code) => code switch
    {
        "1" => "切上",
        "2" => "四捨五入",
        "3" => "切捨",
        _ => code
    };

    /// <summary>対象期間の表示用文字列（月/日、1 桁は空白埋め）。</summary>
    public static string PeriodText(SyoteiMonthSlot s)
    {
        // A single-digit value gets a leading space so that rows line up. Example: April 1 prints
        // as " 4/ 1".
        string P(int n) => (n < 10 ? " " + n : n.ToString());
        return $"{P(s.期間開始.Month)}/{P(s.期間開始.Day)}～{P(s.期間終了.Month)}/{P(s.期間終了.Day)}";
    }
}
