/*
 * Migrates memo entries from legacy INI files into memos created through the memo API, and reports
 * problems as text instead of stopping. GetIniFilesAsync finds candidate files in the legacy help
 * directory. ConvertMemoDataAsync then runs the DayCount, DayOption, YearCount and MonthCount
 * converters on each file in turn. Each converter reads a Max key and numbered keys, validates
 * dates with LegacyConvert, takes the title and body from a companion section and posts one
 * request per valid entry. Each invalid entry or failed post adds one newline-terminated line from
 * CreateErrorMessage, and the joined lines are the result; a cancelled token ends the run with an
 * exception.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.NsMemoConverter.Extensions;
using Lanletro.Domain.NsMemoConverter.Models;
using Lanletro.Domain.NsMemoConverter.Services.Abstractions;
using Lanletro.Domain.NsMemoConverter.Services.Api.Dtos;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.NsMemoConverter.Services;

/// <summary>
/// Lenient conversions for legacy text values: empty or unparsable text yields 0 or
/// DateTime.MinValue instead of an exception, and IsDateSh turns that date value into a validation
/// failure that the converters report.
/// </summary>
internal static class LegacyConvert
{
    /// <summary>
    /// VB6 の CInt() 相当（null/空/解釈不能は 0）
    /// </summary>
    public static int ToInt(object? value)
    {
        // Null, blank and unparsable input all give 0, so a missing Max key makes a converter loop
        // run zero times.
        if (value is null) return 0;
        var s = value.ToString();
        if (string.IsNullOrWhiteSpace(s)) return 0;
        if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
            return n;
        // Reached for non-integer text; the decimal parse truncates toward zero, so "12.9" gives
        // 12 and "-3.7" gives -3, and NumberStyles.Any also accepts group separators such as
        // "1,234".
        if (decimal.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
            return (int)d;
        return 0;
    }

    /// <summary>
    /// VB6 の CDate() 相当。レガシー CSV は yyyyMMdd 形式で保存されている前提。
    /// 解釈不能は <c>DateTime.MinValue</c>。
    /// </summary>
    public static DateTime ToDateTime(object? value)
    {
        if (value is DateTime dt)
        {
            return dt;
        }

        if (value is null)
        {
            return DateTime.MinValue;
        }

        // The text is trimmed before both parse attempts, so " 20000305 " reads as 5 March 2000.
        var s = value.ToString()?.Trim();
        if (string.IsNullOrEmpty(s))
        {
            return DateTime.MinValue;
        }

        // yyyyMMdd（レガシー CSV の標準形式）を優先
        if (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
        {
            // Only real calendar dates parse here: 20000229 succeeds, while 20010229 fails and
            // moves on to the general parse. The converters rely on this to probe whether a month
            // and day exist in a given year or month.
            return exact;
        }

        // フォールバック: システムの InvariantCulture で解釈できる形式
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
        {
            // Reached for text in another invariant layout, such as 2000-03-05, which the exact
            // eight-digit pattern rejects.
            return parsed;
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// VB3 の IsDateSh() 相当: 1900-01-01 から 2099-12-31 の範囲内か
    /// </summary>
    public static bool IsDateSh(DateTime date)
    {
        // MinValue is the value ToDateTime returns on failure, so parse failures are rejected here
        // before the range test.
        if (date == DateTime.MinValue)
        {
            return false;
        }
        // 2099年12月31日をレガシー終了日とする
        var min = new DateTime(1900, 1, 1);
        var max = new DateTime(2099, 12, 31);
        // Both bounds are midnight and inclusive, so 31 December 2099 itself passes but any later
        // time that day does not; dates from the yyyyMMdd parse carry no time.
        return date >= min && date <= max;
    }
}

/// <summary>
/// Keeps no state between calls beyond the injected services; each call converts the files it is
/// given.
/// </summary>
internal sealed class MemoConverterService : IMemoConverterService
{
    /// <summary>
    /// Matches the whole file name, so ShMemo.000012 qualifies while ShMemo.12 or ShMemo.000012.bak
    /// do not; the six digits later become the galleno code.
    /// </summary>
    private static readonly Regex IniNameRegex = new(@"^ShMemo\.\d{6}$", RegexOptions.Compiled);

    private readonly IMemoApiClient _api;
    private readonly ILegacySystemService _legacy;
    private readonly IAppSettingsService _appSettings;
    private readonly ILogger<MemoConverterService> _logger;

    public MemoConverterService(IMemoApiClient api, ILegacySystemService legacy, IAppSettingsService appSettings, ILogger<MemoConverterService> logger)
    {
        _api = api;
        _legacy = legacy;
        _appSettings = appSettings;
        _logger = logger;
    }

    /// <summary>
    /// Completes synchronously and does not use the token. When the help directory is unset or
    /// absent, the result carries only ErrorMessage; otherwise only IniFiles is set.
    /// </summary>
    public Task<IniFilesResult> GetIniFilesAsync(CancellationToken ct = default)
    {
        var helpDir = _legacy.HelpDirectory;
        if (string.IsNullOrEmpty(helpDir))
        {
            _logger.LogWarning("メモ移行: システムパス(HelpDir)が取得できません");
            return Task.FromResult(new IniFilesResult
            {
                ErrorMessage = "システムパスが取得できませんでした。（HelpDir）"
            });
        }

        if (!Directory.Exists(helpDir))
        {
            _logger.LogWarning("メモ移行: システムフォルダ(HelpDir)が存在しません: {HelpDir}", helpDir);
            return Task.FromResult(new IniFilesResult
            {
                ErrorMessage = "システムフォルダが存在しません。（HelpDir）"
            });
        }

        // ShMemo.{codeMenu6} 形式の INI ファイルパスを返す
        var iniFiles = Directory.EnumerateFiles(helpDir)
            .Where(f => IniNameRegex.IsMatch(Path.GetFileName(f)))
            .ToList();

        // Only the top level of the help directory is searched. Each entry is a full path that
        // later goes unchanged to GetIniValue, and the list is not sorted.
        _logger.LogInformation("メモ移行: 移行可能な ini ファイルを {Count} 件検出", iniFiles.Count);

        return Task.FromResult(new IniFilesResult { IniFiles = iniFiles });
    }

    // GALLENO_CODE 単位で日時件数 / 期日指定 / 年次繰返 / 月次繰返情報を移行し、エラー内容を返す
    public async Task<string> ConvertMemoDataAsync(IReadOnlyList<string> iniFiles, CancellationToken ct = default)
    {
        // Collects the error text of every converter; it stays empty when every entry in every
        // file converted.
        var sb = new StringBuilder();
        // A missing user ID becomes an empty string, which is still passed both to the API call
        // and inside each request.
        var userId = _appSettings.UserId.Value ?? string.Empty;

        _logger.LogInformation(
            "メモ移行開始: 対象ファイル数={Count}",
            iniFiles.Count);
        _logger.LogDebug(
            "メモ移行開始: 対象ファイル数={Count} UserId={UserId}",
            iniFiles.Count, userId);

        foreach (var iniFile in iniFiles)
        {
            // Checked before each file and again before each entry in the converters; a
            // cancellation throws, and the error text gathered so far is lost.
            ct.ThrowIfCancellationRequested();

            // The extension without its dot is the six-digit code, so ShMemo.000012 gives 000012;
            // the code is used in error lines and turned into GallenoSeq below.
            var gallenoCode = Path.GetExtension(iniFile).Replace(".", string.Empty); // codeMenu6
            // The code 000000 maps to no GallenoSeq; any other six-digit code becomes its integer
            // value, so 000012 becomes 12.
            int? gallenoSeq = gallenoCode == "000000"
                ? null
                : LegacyConvert.ToInt(gallenoCode);

            _logger.LogDebug(
                "メモ移行: ini 処理開始 galleno={GallenoCode} File={IniFile}",
                gallenoCode, iniFile);

            // The four sections are converted one after another and independently, so errors in
            // one section never stop the next; their error texts are appended in this order.
            sb.Append(await ConvertDayCountAsync(iniFile, gallenoCode, gallenoSeq, userId, ct));
            sb.Append(await ConvertDayOptionAsync(iniFile, gallenoCode, gallenoSeq, userId, ct));
            sb.Append(await ConvertYearCountAsync(iniFile, gallenoCode, gallenoSeq, userId, ct));
            sb.Append(await ConvertMonthCountAsync(iniFile, gallenoCode, gallenoSeq, userId, ct));
        }

        // Counts the non-empty lines. Because every error message ends with a newline, this equals
        // the number of errors unless a detail text, such as an exception message, itself contains
        // a line break.
        var errCount = string.IsNullOrEmpty(sb.ToString())
            ? 0
            : sb.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length;
        _logger.LogInformation(
            "メモ移行完了: 入力ファイル={IniCount} エラー件数={ErrCount}",
            iniFiles.Count, errCount);

        return sb.ToString();
    }

    /// <summary>
    /// Creates one single-day memo per DayCount entry; each entry is a yyyyMMdd date, and its text
    /// comes from the Day section under the same numeric key.
    /// </summary>
    private async Task<string> ConvertDayCountAsync(string iniFile, string gallenoCode, int? gallenoSeq, string userId, CancellationToken ct)
    {
        var sb = new StringBuilder();
        // The loop runs over keys 1 to Max, so entries numbered above Max are never read.
        var maxCount = LegacyConvert.ToInt(_legacy.GetIniValue(iniFile, "DayCount", "Max"));

        for (var idx = 1; idx <= maxCount; idx++)
        {
            ct.ThrowIfCancellationRequested();

            var entry = _legacy.GetIniValue(iniFile, "DayCount", idx.ToString());
            // Blank entries are skipped without an error line, so gaps in the numbering are
            // allowed.
            if (entry.Trim() == "")
            {
                continue;
            }

            // 日付     （yyyyMMdd）
            var dt1 = LegacyConvert.ToDateTime(entry);

            // 日付チェック
            if (!LegacyConvert.IsDateSh(dt1))
            {
                // A date that fails to parse or lies outside 1900 to 2099 yields an error line and
                // no memo.
                sb.Append(CreateErrorMessage(gallenoCode, "DayCount", idx.ToString(), "日付不正（" + entry + "）"));
                continue;
            }

            var duration = 1;

            // Key idx pairs the date in DayCount with its text in the Day section.
            var context = BuildMemoContext(iniFile, "Day", idx.ToString());

            // 登録
            var req = new CreateMemoRequest
            {
                GroupId = null,
                GallenoSeq = gallenoSeq,
                UserId = userId,
                IsShared = false,
                StartDate = dt1,
                Duration = duration,
                Title = context.Title,
                Body = context.Body,
                RepeatRule = null
            };

            // Error text from a failed post is added to this section's result; a successful post
            // adds nothing.
            sb.Append(await PostMemoAsync(req, userId, gallenoCode, "DayCount", idx.ToString(), ct));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Creates a memo for every comma-separated period of a DayOption entry. A period is either an
    /// eight-digit date or sixteen digits holding start and end, such as 2000030120000305, and all
    /// periods of one key share the DayOptionMsg text for that key.
    /// </summary>
    private async Task<string> ConvertDayOptionAsync(string iniFile, string gallenoCode, int? gallenoSeq, string userId, CancellationToken ct)
    {
        var sb = new StringBuilder();
        var maxCount = LegacyConvert.ToInt(_legacy.GetIniValue(iniFile, "DayOption", "Max"));

        for (var idx = 1; idx <= maxCount; idx++)
        {
            ct.ThrowIfCancellationRequested();

            var value = _legacy.GetIniValue(iniFile, "DayOption", idx.ToString());
            if (value.Trim() == "")
            {
                continue;
            }

            // 期日指定（開始期日[終了期日],開始期日[終了期日],･･･）
            var workArray = value.Split(",");
            // Each item is handled and reported separately, so one bad period does not stop the
            // others in the same entry, though its error line repeats the whole value.
            for (var idxOp = 0; idxOp < workArray.Length; idxOp++)
            {
                string dt1, dt2;
                // Length alone selects the case, and items are not trimmed, so "20000301,
                // 20000305" leaves the second item at nine characters and reports an error for it.
                var dtCheck = workArray[idxOp].Length;
                switch (dtCheck)
                {
                    case 8:
                        if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(workArray[idxOp].Substring(0, 8))))
                        {
                            sb.Append(CreateErrorMessage(gallenoCode, "DayOption", idx.ToString(), "日付不正（" + value + "）"));
                            // This continue targets the inner for loop, so it skips only the
                            // current period.
                            continue;
                        }
                        dt1 = workArray[idxOp].Substring(0, 8);
                        dt2 = "";
                        break;
                    case 16:
                        // 終了日が20991231の場合は、20991230として 終了表示非表示にする
                        if (LegacyConvert.ToInt(workArray[idxOp].Substring(8, 8)) >= 20991231)
                        {
                            // The test compares numbers, so any end at or above 20991231, even a
                            // non-date such as 21001301, takes this branch, and only the start is
                            // validated.
                            if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(workArray[idxOp].Substring(0, 8))))
                            {
                                sb.Append(CreateErrorMessage(gallenoCode, "DayOption", idx.ToString(), "日付不正（" + value + "）"));
                                continue;
                            }
                            dt1 = workArray[idxOp].Substring(0, 8); // 開始日
                            dt2 = "20991230";                       // 終了日
                        }
                        else
                        {
                            // A bounded period needs both halves to parse as dates within the 1900
                            // to 2099 range.
                            if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(workArray[idxOp].Substring(0, 8))) ||
                                !LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(workArray[idxOp].Substring(8, 8))))
                            {
                                sb.Append(CreateErrorMessage(gallenoCode, "DayOption", idx.ToString(), "日付不正（" + value + "）"));
                                continue;
                            }
                            dt1 = workArray[idxOp].Substring(0, 8); // 開始日
                            dt2 = workArray[idxOp].Substring(8, 8);
                        }
                        break;
                    default:
                        // Lengths other than 8 or 16, including the empty item left by a trailing
                        // comma, give an error line for that item.
                        sb.Append(CreateErrorMessage(gallenoCode, "DayOption", idx.ToString(), "日付不正（" + value + "）"));
                        continue;
                }

                var dt1Dt = LegacyConvert.ToDateTime(dt1);
                int duration;
                // A single date leaves dt2 empty, which parses to MinValue and fails the check, so
                // the memo lasts one day; otherwise the duration counts both ends, so 20000301 to
                // 20000305 gives 1 + 4 = 5.
                if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(dt2)))
                {
                    duration = 1;
                }
                else
                {
                    duration = 1 + (LegacyConvert.ToDateTime(dt2) - dt1Dt).Days;
                }

                // The text is read once per item, so every period of the key gets the same title
                // and body.
                var context = BuildMemoContext(iniFile, "DayOptionMsg", idx.ToString());

                var req = new CreateMemoRequest
                {
                    GroupId = null,
                    GallenoSeq = gallenoSeq,
                    UserId = userId,
                    IsShared = false,
                    StartDate = dt1Dt,
                    Duration = duration,
                    Title = context.Title,
                    Body = context.Body,
                    RepeatRule = null
                };

                sb.Append(await PostMemoAsync(req, userId, gallenoCode, "DayOption", idx.ToString(), ct));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Creates one yearly repeating memo per YearCount entry. Its value is a month-day MMdd, or a
    /// pair MMdd,MMdd marking the first and last day of a yearly span.
    /// </summary>
    private async Task<string> ConvertYearCountAsync(string iniFile, string gallenoCode, int? gallenoSeq, string userId, CancellationToken ct)
    {
        var sb = new StringBuilder();
        var maxCount = LegacyConvert.ToInt(_legacy.GetIniValue(iniFile, "YearCount", "Max"));

        for (var idx = 1; idx <= maxCount; idx++)
        {
            ct.ThrowIfCancellationRequested();

            var value = _legacy.GetIniValue(iniFile, "YearCount", idx.ToString());
            if (value.Trim() == "")
            {
                continue;
            }

            // 繰返対象日（開始日,終了日）
            string dtFrom, dtTo;
            var workArray = value.Split(",");
            switch (workArray.Length)
            {
                case 1:
                    // The value is normalized through ToInt and zero-padded, so 315 becomes 0315,
                    // and then checked against the year 2000. Because 2000 is a leap year, 0229 is
                    // accepted, while 0230, 1301 and non-numeric text (which becomes 0000) are
                    // rejected.
                    if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime("2000" + LegacyConvert.ToInt(workArray[0]).ToString("0000"))))
                    {
                        sb.Append(CreateErrorMessage(gallenoCode, "YearCount", idx.ToString(), "繰返判定不可（" + value + "）"));
                        continue;
                    }
                    // A single day is a one-day span, so start and end are the same MMdd.
                    dtFrom = LegacyConvert.ToInt(workArray[0]).ToString("0000");
                    dtTo = LegacyConvert.ToInt(workArray[0]).ToString("0000");
                    break;
                case 2:
                    if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime("2000" + LegacyConvert.ToInt(workArray[0]).ToString("0000"))) ||
                        !LegacyConvert.IsDateSh(LegacyConvert.ToDateTime("2000" + LegacyConvert.ToInt(workArray[1]).ToString("0000"))))
                    {
                        sb.Append(CreateErrorMessage(gallenoCode, "YearCount", idx.ToString(), "繰返判定不可（" + value + "）"));
                        continue;
                    }
                    // Unlike MonthCount, a pair whose start is after its end is allowed, because
                    // it spans the year boundary.
                    dtFrom = LegacyConvert.ToInt(workArray[0]).ToString("0000");
                    dtTo = LegacyConvert.ToInt(workArray[1]).ToString("0000");
                    break;
                default:
                    sb.Append(CreateErrorMessage(gallenoCode, "YearCount", idx.ToString(), "繰返判定不可（" + value + "）"));
                    continue;
            }

            // 起算日 = 現在年の1月1日
            var dt0 = LegacyConvert.ToDateTime(DateTime.Now.ToString("yyyy0101"));

            // 最初の繰返日 = 起算日から遡って、初めて日付として有効になる日
            while (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(dt0.ToString("yyyy") + dtFrom)))
            {
                // Only 0229 can fail the probe, since every other MMdd valid in 2000 exists in
                // every year; from a non-leap year the loop steps back at most three years to the
                // nearest leap year.
                dt0 = dt0.AddYears(-1);
            }

            // The start date is the span's first day in the year found, which is the current year
            // or an earlier one.
            dt0 = LegacyConvert.ToDateTime(dt0.ToString("yyyy") + dtFrom);

            // The rule repeats every year on that month and day, and the same dictionary is
            // flattened into the request options below.
            var repeat = new MemoRepeatSetting
            {
                Frequency = MemoFrequencyType.Yearly,
                Interval = 1,
                Options = new Dictionary<MemoRepeatRuleOptionType, List<int>>
                {
                    [MemoRepeatRuleOptionType.Month] = new() { dt0.Month },
                    [MemoRepeatRuleOptionType.Day] = new() { dt0.Day }
                }
            };

            // 繰返ルール上の最初の発生日に補正する
            dt0 = MemoRepeatHelper.FindFirstOccurrence(dt0, repeat) ?? dt0;

            // 1年繰返日用の表示日数計算
            int duration;
            // MMdd values are compared as numbers: 1220 above 0110 means the span crosses New
            // Year, so the end falls in the following year.
            if (LegacyConvert.ToInt(dtFrom) > LegacyConvert.ToInt(dtTo))
            {
                // For 1220,0110 with a start of 20 December, the end is 10 January of the next
                // year, giving 1 + 21 = 22 days; dtTo / 100 and dtTo % 100 split 0110 into month 1
                // and day 10.
                duration = 1 + (ClampedDate(dt0.AddYears(1).Year, LegacyConvert.ToInt(dtTo) / 100, LegacyConvert.ToInt(dtTo) % 100) - dt0).Days;
            }
            else
            {
                // ClampedDate turns a 0229 end into 28 February in a non-leap year; 0301,0305
                // gives 1 + 4 = 5 days.
                duration = 1 + (ClampedDate(dt0.Year, LegacyConvert.ToInt(dtTo) / 100, LegacyConvert.ToInt(dtTo) % 100) - dt0).Days;
            }

            // The text comes from the Year section under the same key.
            var context = BuildMemoContext(iniFile, "Year", idx.ToString());

            var req = new CreateMemoRequest
            {
                GroupId = null,
                GallenoSeq = gallenoSeq,
                UserId = userId,
                IsShared = false,
                StartDate = dt0,
                Duration = duration,
                Title = context.Title,
                Body = context.Body,
                RepeatRule = new CreateRepeatRuleRequest
                {
                    Frequency = repeat.Frequency.GetDescription(),
                    Interval = repeat.Interval,
                    UntilDate = repeat.UntilDate,
                    StartDate = dt0,
                    ActiveContextId = null,
                    Options = FlattenOptions(repeat.Options!)
                }
            };

            sb.Append(await PostMemoAsync(req, userId, gallenoCode, "YearCount", idx.ToString(), ct));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Creates one monthly repeating memo per MonthCount entry. Its value is a day of the month dd,
    /// or an ascending pair dd,dd.
    /// </summary>
    private async Task<string> ConvertMonthCountAsync(string iniFile, string gallenoCode, int? gallenoSeq, string userId, CancellationToken ct)
    {
        var sb = new StringBuilder();
        var maxCount = LegacyConvert.ToInt(_legacy.GetIniValue(iniFile, "MonthCount", "Max"));

        for (var idx = 1; idx <= maxCount; idx++)
        {
            ct.ThrowIfCancellationRequested();

            var value = _legacy.GetIniValue(iniFile, "MonthCount", idx.ToString());
            if (value.Trim() == "")
            {
                continue;
            }

            // 繰返対象日（開始日,終了日）
            string dtFrom, dtTo;
            var workArray = value.Split(",");
            switch (workArray.Length)
            {
                case 1:
                    // The day is tested as a January 2000 date, so 1 to 31 pass, while 0, 32 and
                    // non-numeric text fail.
                    if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime("200001" + LegacyConvert.ToInt(workArray[0]).ToString("00"))))
                    {
                        sb.Append(CreateErrorMessage(gallenoCode, "MonthCount", idx.ToString(), "繰返判定不可（" + value + "）"));
                        continue;
                    }
                    dtFrom = LegacyConvert.ToInt(workArray[0]).ToString("00");
                    dtTo = LegacyConvert.ToInt(workArray[0]).ToString("00");
                    break;
                case 2:
                    if (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime("200001" + LegacyConvert.ToInt(workArray[0]).ToString("00"))) ||
                        !LegacyConvert.IsDateSh(LegacyConvert.ToDateTime("200001" + LegacyConvert.ToInt(workArray[1]).ToString("00"))))
                    {
                        sb.Append(CreateErrorMessage(gallenoCode, "MonthCount", idx.ToString(), "繰返判定不可（" + value + "）"));
                        continue;
                    }
                    // A reversed pair such as 25,05 is reported as an error instead of wrapping
                    // into the next month.
                    if (LegacyConvert.ToInt(workArray[0]) > LegacyConvert.ToInt(workArray[1]))
                    {
                        sb.Append(CreateErrorMessage(gallenoCode, "MonthCount", idx.ToString(), "大小不正（" + value + "）"));
                        continue;
                    }
                    dtFrom = LegacyConvert.ToInt(workArray[0]).ToString("00");
                    dtTo = LegacyConvert.ToInt(workArray[1]).ToString("00");
                    break;
                default:
                    sb.Append(CreateErrorMessage(gallenoCode, "MonthCount", idx.ToString(), "繰返判定不可（" + value + "）"));
                    continue;
            }

            // 起算日 = 現在月の1日
            var dt0 = LegacyConvert.ToDateTime(DateTime.Now.ToString("yyyyMM01"));

            // 最初の繰返日 = 起算日から翌月以降へ進めて、初めて日付として有効になる日（yyyyMMdd）
            // 終了日も同じ月で有効でなければならない（31 日までの期間は 31 日のある月から始まる）
            while (!LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(dt0.ToString("yyyyMM") + dtFrom)) ||
                   !LegacyConvert.IsDateSh(LegacyConvert.ToDateTime(dt0.ToString("yyyyMM") + dtTo)))
            {
                // Every month shorter than 31 days is followed by a 31-day month, so this advances
                // at most once; for example, a 30,30 entry evaluated in February moves to March.
                dt0 = dt0.AddMonths(1);
            }

            // The start is day dtFrom of the month found, and the duration below counts both ends
            // within that month, so 10,15 gives 1 + 5 = 6 days.
            dt0 = LegacyConvert.ToDateTime(dt0.ToString("yyyyMM") + dtFrom);

            // Only the start day is stored in the rule; the length of the span travels as
            // Duration.
            var repeat = new MemoRepeatSetting
            {
                Frequency = MemoFrequencyType.Monthly,
                Interval = 1,
                Options = new Dictionary<MemoRepeatRuleOptionType, List<int>>
                {
                    [MemoRepeatRuleOptionType.Day] = new() { LegacyConvert.ToInt(dtFrom) }
                }
            };

            // 繰返ルール上の最初の発生日に補正する
            dt0 = MemoRepeatHelper.FindFirstOccurrence(dt0, repeat) ?? dt0;

            // 1ヶ月繰返日用の表示日数計算
            var duration = 1 + (LegacyConvert.ToDateTime(dt0.ToString("yyyyMM") + dtTo) - dt0).Days;

            // The text comes from the Month section under the same key.
            var context = BuildMemoContext(iniFile, "Month", idx.ToString());

            var req = new CreateMemoRequest
            {
                GroupId = null,
                GallenoSeq = gallenoSeq,
                UserId = userId,
                IsShared = false,
                StartDate = dt0,
                Duration = duration,
                Title = context.Title,
                Body = context.Body,
                RepeatRule = new CreateRepeatRuleRequest
                {
                    Frequency = repeat.Frequency.GetDescription(),
                    Interval = repeat.Interval,
                    UntilDate = repeat.UntilDate,
                    StartDate = dt0,
                    ActiveContextId = null,
                    Options = FlattenOptions(repeat.Options!)
                }
            };

            sb.Append(await PostMemoAsync(req, userId, gallenoCode, "MonthCount", idx.ToString(), ct));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Turns any exception from the API call into an error line so the converters keep going;
    /// success returns an empty string, which adds nothing to the collected text.
    /// </summary>
    private async Task<string> PostMemoAsync(CreateMemoRequest request, string userId, string gallenoCode, string section, string key, CancellationToken ct)
    {
        try
        {
            await _api.CreateMemoAsync(userId, request, ct);
            _logger.LogDebug(
                "メモ作成成功: galleno={GallenoCode} section={Section} key={Key}",
                gallenoCode, section, key);
            return string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "メモ移行 API 呼び出し失敗: galleno={GallenoCode} section={Section} key={Key}",
                gallenoCode, section, key);
            return CreateErrorMessage(gallenoCode, section, key, "API エラー（" + ex.Message + "）");
        }
    }

    /// <summary>
    /// Dictionary&lt;Type, List&lt;int&gt;&gt; を API 伝送用の Items 配列へ変換する。
    /// </summary>
    internal static List<RepeatRuleOptionItem> FlattenOptions(Dictionary<MemoRepeatRuleOptionType, List<int>> options)
    {
        // A null map gives an empty list rather than an exception.
        if (options is null)
        {
            return new List<RepeatRuleOptionItem>();
        }
        // Each value becomes its own item tagged with its key's description, so Month [3] and Day
        // [15] produce two items, in the order the dictionary enumerates them.
        return options.SelectMany(kv => kv.Value.Select(v =>
            new RepeatRuleOptionItem(kv.Key.GetDescription(), v))).ToList();
    }

    /// <summary>
    /// 指定セクションのキー複数行取得を行う(||を改行文字に置き換え、最初の行の50文字以上を「…」に置き換える)
    /// </summary>
    internal MemoContextModel BuildMemoContext(string iniFile, string section, string key)
    {
        // "||" is the legacy line-break marker; the body keeps every line, joined with \n.
        var body = _legacy.GetIniValue(iniFile, section, key).Replace("||", "\n");
        var title = body;
        if (title != "")
        {
            // "\r\n" is listed first so a CRLF break ends the first line without leaving a stray
            // \r; an empty body skips the split and gives an empty title.
            var titleWork = title.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            title = titleWork[0];
        }

        // A first line longer than 49 characters is cut to 49 plus an ellipsis, so a 60-character
        // line becomes a 50-character title.
        if (title.Length > 49)
        {
            title = title.Substring(0, 49) + "…";
        }

        return new MemoContextModel
        {
            Title = title,
            Body = body
        };
    }

    /// <summary>
    /// Produces one line such as 000012:[DayCount,3] followed by the detail and
    /// Environment.NewLine; ConvertMemoDataAsync counts errors by that trailing newline.
    /// </summary>
    internal static string CreateErrorMessage(string gallenoCode, string section, string key, string detail)
        => $"{gallenoCode}:[{section},{key}]{detail}{Environment.NewLine}";

    /// <summary>
    /// Shortens the day to the length of the month, so month 2 with day 29 in a non-leap year gives
    /// the 28th; the month must be 1 to 12, which the YearCount validation ensures.
    /// </summary>
    private static DateTime ClampedDate(int year, int month, int day)
        => new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
}
