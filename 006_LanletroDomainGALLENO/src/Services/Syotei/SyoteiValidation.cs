/*
 * Holds the validation rules for 所定労働 values entered on screen and read from import rows. Each
 * validator returns null when the value passes, or else one message string. ValidateAllDetailed
 * walks DisplayOrder, asks ValidateField about each field and keeps only the fields that have
 * messages. FirstErrorFieldInDisplayOrder then picks the first such field in that same order. For
 * the start date, the month comes from 起算月度 moved by the BaseMonthOffset through AnchorMonth, and
 * the day is checked against a leap year. ValidateImportField sends each import column to the
 * text-based validators.
 */
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働の各入力項目・取込項目の検証規則
/// </summary>
public static class SyoteiValidation
{
    /// <summary>
    /// The limit is in bytes as measured by ByteLength, and it applies only when ValidateCode is
    /// not enforcing the two-digit range.
    /// </summary>
    public const int CodeMaxByteLength = 2;
    public const int NameMaxByteLength = 20;
    /// <summary>一日所定時間：0 時間 0 分 〜 24 時間 0 分</summary>
    public const int MaxWorkHours = 24;
    public const int MinYear = 1900;
    public const int MaxYear = 2099;
    private const int CodeMinValue = 1;
    public static readonly string CodeDuplicateMessage = MsgText.AlreadyExists("所定労働コード");

    /// <summary>
    /// Returned both by ValidateStartDateExists on the form path and by ValidateStartDateText on
    /// the import path.
    /// </summary>
    public const string StartDateNotExistMessage = "月度の基準月から決まる月に存在しない日付です。";

    /// <summary>
    /// <see cref="TryDeriveBaseMonthOffset"/> が月差を月度の基準月で表せないときの理由
    /// </summary>
    public const string BaseMonthOffsetOutOfRangeReason = "起算月度と起算日付の差が月度の基準月で表せません";

    /// <summary>
    /// 日付の存在判定に使ううるう年（2 月 29 日を許容する）
    /// </summary>
    private const int LeapYearForMaxDay = 2024;

    /// <summary>
    /// 起算日付は常に MM(2桁)+DD(2桁) の 4 文字
    /// </summary>
    private const int StartDateTextLength = 4;

    /// <summary>
    /// 一日所定時間の取込文言不正時のメッセージ
    /// </summary>
    public const string WorkTimeFormatMessage = "一日所定時間は「8時間」「7時間45分」のように単位を付けて入力してください。(単位の無い数値は分として扱います)";

    /// <summary>
    /// Rebuilt on each access. The range 1 to 99 matches CodeMinValue and the literal 99 used in
    /// ValidateCode.
    /// </summary>
    private static string CodeRangeMessage =>
        MsgText.NumberRange("所定労働コード", 1, 99);

    /// <summary>
    /// コードを正規化して返す（正規化できない場合は空文字）
    /// </summary>
    public static string CanonicalizeCode(string code) => SyoteiCode.FromInput(code).Value ?? "";

    /// <summary>
    /// A blank code yields the required message; anything else is trimmed first. With
    /// enforceTwoDigitRange, the characters must pass SyoteiCode.HasValidChars and the number must
    /// parse within 1 to 99, so "07" passes as 7 while "0" and "100" fail.
    /// </summary>
    public static string? ValidateCode(string code, bool enforceTwoDigitRange = false)
    {
        if (string.IsNullOrWhiteSpace(code)) return NsValidationMessages.Required;
        var normalized = code.Trim();
        if (enforceTwoDigitRange)
        {
            if (!SyoteiCode.HasValidChars(normalized))
                return CodeRangeMessage;
            return int.TryParse(normalized, out var n) && n is >= CodeMinValue and <= 99
                ? null
                : CodeRangeMessage;
        }

        // Without the range check, only the byte length of the trimmed code is limited and its
        // content is not checked.
        return CodeMaxByteLength < ByteLength(normalized)
            ? MsgText.ByteLen("所定労働コード", CodeMaxByteLength, TextLengthCharKind.Hankaku)
            : null;
    }

    public static string? ValidateName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return NsValidationMessages.Required;
        // The name is trimmed before its bytes are counted, so surrounding spaces don't use up the
        // 20-byte limit.
        return NameMaxByteLength < ByteLength(name.Trim())
            ? MsgText.ByteLen("所定労働名称", NameMaxByteLength)
            : null;
    }

    public static string? ValidateStartMonth(string mm)
    {
        if (string.IsNullOrWhiteSpace(mm)) return NsValidationMessages.SelectionRequired;
        // A blank value gets the selection-required message; a non-number or a month outside 1 to
        // 12, such as "13", gets the invalid message.
        return !int.TryParse(mm, out var m) || m is < 1 or > 12
            ? MsgText.Invalid("起算月度")
            : null;
    }

    public static string? ValidateBaseMonth(string offset)
    {
        // Only presence is checked here. The value is read later by ParseBaseMonthOffset, which
        // falls back to 当月.
        return string.IsNullOrWhiteSpace(offset) ? NsValidationMessages.SelectionRequired : null;
    }

    /// <summary>「月 + 日」を個別検証する</summary>
    public static string? ValidateStartDate(int month, int day)
    {
        // Checks ranges only; whether the day exists in its month is left to
        // ValidateStartDateExists and DayExistsInMonth.
        if (month is < 1 or > 12) return MsgText.Invalid("起算日付の月");
        if (day is < 1 or > 31) return MsgText.Invalid("起算日付");
        return null;
    }

    /// <summary>
    /// 起算月度と日付の月から月度の基準月を導く（前月・当月・翌月・翌々月で表せない月差は false）
    /// </summary>
    public static bool TryDeriveBaseMonthOffset(int startMonth, int dateMonth, out BaseMonthOffset offset)
    {
        // Assigned before the range check so that the out parameter has a value on every false
        // return.
        offset = BaseMonthOffset.当月;
        if (startMonth is < 1 or > 12 || dateMonth is < 1 or > 12) return false;
        // The double modulo keeps diff in 0 to 11 even when dateMonth is smaller. For example,
        // start 4 and date 3 give (-1 % 12 + 12) % 12 = 11, which is 前月, and start 12 and date 2
        // give 2, which is 翌々月.
        var diff = ((dateMonth - startMonth) % 12 + 12) % 12;
        switch (diff)
        {
            case 0:
                offset = BaseMonthOffset.当月;
                return true;
            case 1:
                offset = BaseMonthOffset.翌月;
                return true;
            case 2:
                offset = BaseMonthOffset.翌々月;
                return true;
            case 11:
                offset = BaseMonthOffset.前月;
                return true;
            // A difference of 3 to 10 months has no BaseMonthOffset value, so derivation fails.
            default:
                return false;
        }
    }

    /// <summary>
    /// 起算月度と月度の基準月から決まる月に起算日付が存在するか検証する（月・日が範囲外なら検証しない）
    /// </summary>
    public static string? ValidateStartDateExists(int startMonth, BaseMonthOffset offset, int day)
    {
        // Out-of-range month or day returns null here because ValidateStartDate already reports
        // those cases.
        if (startMonth is < 1 or > 12) return null;
        if (day is < 1 or > 31) return null;
        return DayExistsInMonth(AnchorMonth(startMonth, offset), day) ? null : StartDateNotExistMessage;
    }

    /// <summary>起算月度を月度の基準月で移した月（起算月度が範囲外なら 0）</summary>
    public static int AnchorMonth(int startMonth, BaseMonthOffset offset)
    {
        if (startMonth is < 1 or > 12) return 0;
        // The offset's integer value is added as a month shift and wrapped into 1 to 12. An offset
        // whose value is 1 moves month 12 to (11 + 1) % 12 + 1 = 1, and a value of -1 moves month
        // 1 to 12.
        return ((startMonth - 1 + (int)offset) % 12 + 12) % 12 + 1;
    }

    /// <summary>
    /// Formats the anchor month and day through SyoteiFormat.ToMmdd, so the stored MMDD text uses
    /// the shifted month, not 起算月度 itself.
    /// </summary>
    public static string BuildStartDate(int startMonth, BaseMonthOffset offset, int day) =>
        SyoteiFormat.ToMmdd(AnchorMonth(startMonth, offset), day);

    /// <summary>月度の基準月の文字列を解釈する（未定義値は当月）</summary>
    public static BaseMonthOffset ParseBaseMonthOffset(string value)
    {
        // Both a non-numeric string and a number that isn't a defined BaseMonthOffset fall back to
        // 当月.
        if (!int.TryParse(value, out var n) || !Enum.IsDefined(typeof(BaseMonthOffset), n))
            return BaseMonthOffset.当月;
        return (BaseMonthOffset)n;
    }

    public static string? ValidateYear(int year)
    {
        // Both bounds are inclusive, so 1900 and 2099 are accepted.
        return year is < MinYear or > MaxYear
            ? $"年度は {MinYear}～{MaxYear} の範囲で入力してください。"
            : null;
    }

    public static string? ValidateHolidayCount(int count)
    {
        if (count < 0) return MsgText.NumberMin("年間休日数", 0);
        // 366 is the largest count accepted.
        if (count > 366) return MsgText.Invalid("年間休日数");
        return null;
    }

    /// <summary>一日所定時間（上限 24 時間 0 分、分は 0～59）</summary>
    public static string? ValidateWorkTime(int hours, int minutes)
    {
        if (hours < 0 || minutes < 0) return MsgText.NumberMin("一日所定時間", 0);
        if (minutes > 59) return MsgText.NumberRange("一日所定時間の分", 0, 59);
        // The total-minutes test catches 24 hours plus minutes: 24:00 is 1440 minutes and passes,
        // while 24:30 is 1470 minutes and is rejected.
        if (hours > MaxWorkHours || hours * 60 + minutes > MaxWorkHours * 60)
            return MsgText.HourRange("一日所定時間", 0, MaxWorkHours);
        return null;
    }

    public static IReadOnlyList<SyoteiField> DisplayOrder => _displayOrder;

    /// <summary>
    /// This order drives both ValidateAllDetailed and FirstErrorFieldInDisplayOrder, so changing it
    /// changes which field gets focus first.
    /// </summary>
    private static readonly IReadOnlyList<SyoteiField> _displayOrder =
    [
        SyoteiField.Code,
        SyoteiField.Name,
        SyoteiField.StartMonth,
        SyoteiField.StartDay,
        SyoteiField.BaseMonth,
        SyoteiField.WorkHour,
        SyoteiField.WorkMinute,
    ];

    /// <summary>
    /// 全フィールドを表示順に検証し、エラーのあるフィールドだけを返す
    /// </summary>
    public static IReadOnlyDictionary<SyoteiField, IReadOnlyList<string>> ValidateAllDetailed(
        string code, bool enforceTwoDigitRange, string name, string startMonth, string baseMonthOffset,
        int startDay, int workHours, int workMinutes)
    {
        // Holds only the fields that have messages, so an empty result means every field passed.
        var errors = new Dictionary<SyoteiField, IReadOnlyList<string>>();
        foreach (var field in DisplayOrder)
        {
            var messages = ValidateField(
                field, code, enforceTwoDigitRange, name, startMonth, baseMonthOffset, startDay, workHours, workMinutes);
            if (messages.Count > 0) errors[field] = messages;
        }
        return errors;
    }

    /// <summary>
    /// 単一フィールドの検証。一日所定時間は時と分をまとめて時の欄で検証し、分の欄は常に空
    /// </summary>
    public static IReadOnlyList<string> ValidateField(
        SyoteiField field,
        string code,
        bool enforceTwoDigitRange,
        string name,
        string startMonth,
        string baseMonthOffset,
        int startDay,
        int workHours,
        int workMinutes)
    {
        // Each field yields at most one message. WorkMinute returns an empty list because
        // ValidateWorkTime reports time errors under WorkHour. An unknown field throws rather than
        // passing silently.
        return field switch
        {
            SyoteiField.Code => Single(ValidateCode(code, enforceTwoDigitRange)),
            SyoteiField.Name => Single(ValidateName(name)),
            SyoteiField.StartMonth => Single(ValidateStartMonth(startMonth)),
            SyoteiField.StartDay => Single(ValidateStartDayAndAnchor(startMonth, baseMonthOffset, startDay)),
            SyoteiField.BaseMonth => Single(ValidateBaseMonth(baseMonthOffset)),
            SyoteiField.WorkHour => Single(ValidateWorkTime(workHours, workMinutes)),
            SyoteiField.WorkMinute => [],
            _ => throw new ArgumentOutOfRangeException(nameof(field), field, "検証規則が未定義のフィールドです。"),
        };
    }

    private static string? ValidateStartDayAndAnchor(string startMonth, string baseMonthOffset,
        int startDay)
    {
        // An unparsable 起算月度 becomes 0, so a blank month is reported under StartDay as an invalid
        // month as well as under StartMonth.
        var mm = int.TryParse(startMonth, out var m) ? m : 0;
        // The existence check runs only when the range check returned null, so at most one message
        // comes back.
        return ValidateStartDate(mm, startDay) ?? ValidateStartDateExists(mm, ParseBaseMonthOffset(baseMonthOffset), startDay);
    }

    private static IReadOnlyList<string> Single(string? message) => message is null ? [] : [message];

    /// <summary>
    /// Uses errors.ContainsKey as the test and returns the first field in _displayOrder that has an
    /// entry.
    /// </summary>
    public static SyoteiField? FirstErrorFieldInDisplayOrder(IReadOnlyDictionary<SyoteiField, IReadOnlyList<string>> errors) =>
        FirstErrorFocus.FirstInDisplayOrder(_displayOrder, errors.ContainsKey);

    public static int ByteLength(string s) => s.ByteLen();

    /// <summary>
    /// 所定労働の取込項目ごとの検証
    /// </summary>
    public static IReadOnlyList<string> ValidateImportField(string fieldId, string value)
    {
        // Column ids are matched as exact strings. Import codes always enforce the 1 to 99 range,
        // the two weekday columns accept any value, and an unknown id throws.
        return fieldId switch
        {
            "所定労働コード" => Single(ValidateCode(value, enforceTwoDigitRange: true)),
            "所定労働名称" => Single(ValidateName(value)),
            "所定労働起算月度" => Single(ValidateStartMonth(value)),
            "所定労働起算日付" => Single(ValidateStartDateText(value)),
            "一日所定時間" => Single(ValidateWorkMinutesText(value)),
            "法定休日曜日" => [],
            "所定休日曜日" => [],
            _ => throw new ArgumentOutOfRangeException(nameof(fieldId), fieldId, "取込項目の規則が未定義です。"),
        };
    }

    /// <summary>取込行の起算日付（MMDD の 4 文字）</summary>
    public static string? ValidateStartDateText(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return NsValidationMessages.Required;
        var normalized = value.Trim();
        // After trimming, the text must be exactly four ASCII digits, such as "0431".
        if (normalized.Length != StartDateTextLength || !normalized.All(char.IsAsciiDigit))
            return MsgText.Invalid("起算日付");
        // This parse cannot fail because all four characters were checked as ASCII digits.
        var month = int.Parse(normalized[..2]);
        var day = int.Parse(normalized[2..]);
        if (ValidateStartDate(month, day) is { } formatError) return formatError;
        // Unlike the form path, the month here is the literal MM with no offset applied, so "0229"
        // passes and "0431" is rejected.
        return DayExistsInMonth(month, day) ? null : StartDateNotExistMessage;
    }

    private static bool DayExistsInMonth(int month, int day)
    {
        // The days are counted in leap year 2024, so February allows 29.
        return month is >= 1 and <= 12 && day <= DateTime.DaysInMonth(LeapYearForMaxDay, month);
    }

    /// <summary>
    /// 取込行の一日所定時間（単位の無い数値は分、それ以外は時間・分の表記として受ける）
    /// </summary>
    public static string? ValidateWorkMinutesText(string value)
    {
        // A blank work time is accepted on import rather than treated as required.
        if (string.IsNullOrWhiteSpace(value)) return null;
        var normalized = value.Trim();
        // A value made only of digits is read as minutes: "480" becomes 8 hours 0 minutes and
        // passes, while "1500" becomes 25 hours and fails.
        if (int.TryParse(normalized, out var minutes) && normalized.All(char.IsAsciiDigit))
            return ValidateWorkTime(minutes / 60, minutes % 60);
        // A minute above 59 yields the format message here, not the range message from
        // ValidateWorkTime.
        return ImportValueNormalizer.TryParseHourMinute(normalized, out var hour, out var minute) && minute <= 59
            ? ValidateWorkTime(hour, minute)
            : WorkTimeFormatMessage;
    }
}
