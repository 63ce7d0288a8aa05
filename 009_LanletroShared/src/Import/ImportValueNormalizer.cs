/*
 * Rewrites import values in place before validation, according to each field's normalization
 * setting. Apply visits fields whose setting is not None and replaces the string property on every
 * row with the output of Normalize. Normalize handles postal codes, month-day text and hour-minute
 * text, and returns its input unchanged when it cannot read it. For example, time text "7:45"
 * becomes "465", but "7:75" is left as it is because minutes must be 59 or less.
 */
using System.Text.RegularExpressions;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Import;

/// <summary>取込値を、項目定義の <see cref="ImportMasterField.Normalization"/> に従って検証前に整える。</summary>
public static partial class ImportValueNormalizer
{
    /// <summary>行型の文字列プロパティのうち、正規化が指定された項目の値を置き換える。</summary>
    public static void Apply<T>(IReadOnlyList<ImportMasterField> fields, IReadOnlyList<T> rows)
    {
        var properties = ImportRowProperties.Resolve(typeof(T));
        foreach (var field in fields.Where(f => f.Normalization != ImportValueNormalization.None))
        {
            // Fields missing from the row type, or backed by a non-string property, are skipped.
            // Only non-null string values are rewritten, and nulls stay null.
            if (!properties.TryGetValue(field.Id, out var property) || property.PropertyType != typeof(string)) continue;
            foreach (var row in rows)
            {
                if (property.GetValue(row) is string value)
                    property.SetValue(row, Normalize(field.Normalization, value));
            }
        }
    }

    /// <summary>整えられない値はそのまま返す（形式エラーは検証で報告する）。</summary>
    public static string Normalize(ImportValueNormalization normalization, string value) => normalization switch
    {
        // 郵便番号は "1234567" / "123-4567"（全角可）を数字 7 桁にそろえる。
        ImportValueNormalization.PostalCode or ImportValueNormalization.StripPostalSeparator
            or ImportValueNormalization.ZipAutoHyphen or ImportValueNormalization.DisplayPostalCode
            => PostalCode.IsCompleteFormat(value) ? PostalCode.DigitsOnly(value) : value,
        ImportValueNormalization.FourDigitsToMonthDay => ToMonthDay(value),
        ImportValueNormalization.TimeTextToMinutesString
            => TryParseHourMinute(value, out var hour, out var minute) && minute <= 59
                ? (hour * 60 + minute).ToString()
                : value,
        _ => value,
    };

    /// <summary>
    /// 時間・分の表記（"7:45"、"7時間45分"、"8時間"、"45分"、全角可）を読む。分の上限は呼出側で確かめる。
    /// 単位の無い数値は受けない。
    /// </summary>
    public static bool TryParseHourMinute(string? text, out int hour, out int minute)
    {
        // Both outputs are reset first, so they read 0 on a failed match.
        hour = minute = 0;
        // Input is trimmed and passed through ToHalfWidth before matching; a null text is treated
        // as empty and fails the match.
        var match = HourMinuteText().Match((text ?? "").Trim().ToHalfWidth());
        if (!match.Success) return false;
        // A group that did not take part leaves its value at 0: "8時間" gives 8 and 0, and "45分"
        // gives 0 and 45. The regex limits hours to 3 digits and minutes to 4, which keeps both
        // within int range.
        if (match.Groups["h"].Success) hour = int.Parse(match.Groups["h"].Value);
        if (match.Groups["m"].Success) minute = int.Parse(match.Groups["m"].Value);
        return true;
    }

    /// <summary>月日を MMDD の 4 桁に。先頭の 0 が落ちた 3 桁（"401"）と "4/1"・"4月1日" を受ける。</summary>
    private static string ToMonthDay(string value)
    {
        var text = value.Trim().ToHalfWidth();
        // A value of exactly three ASCII digits is taken as MMDD with its leading zero lost: "401"
        // becomes "0401". This check runs before the regex, so three digits are never split as
        // month and day.
        if (text.Length == 3 && text.All(char.IsAsciiDigit)) return "0" + text;
        // Month and day may be separated by /, - or 月, with an optional trailing 日, and each is
        // zero-padded: "4/1" and "4月1日" both become "0401". Month and day ranges are not checked
        // here.
        var match = MonthDayText().Match(text);
        // On no match, the original untrimmed value is returned, not the half-width text.
        return match.Success
            ? $"{int.Parse(match.Groups[1].Value):D2}{int.Parse(match.Groups[2].Value):D2}"
            : value;
    }

    /// <summary>
    /// The hour form accepts both 時間 and 時, so "7時45分" also reads as 7 and 45. The colon form needs
    /// both an hour and a minute part.
    /// </summary>
    [GeneratedRegex(@"^(?:(?<h>\d{1,3})(?:時間|時)(?:(?<m>\d{1,4})分)?|(?<h>\d{1,3}):(?<m>\d{1,4})|(?<m>\d{1,4})分)$")]
    private static partial Regex HourMinuteText();

    [GeneratedRegex(@"^(\d{1,2})(?:/|-|月)(\d{1,2})日?$")]
    private static partial Regex MonthDayText();
}
