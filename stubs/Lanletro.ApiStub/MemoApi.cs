// Stand-in for the CustomerDb API server: memos, their repeat rules and occurrences, and the memo filter settings.
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class MemoApi
{
    public static void Map(WebApplication app, Store s)
    {
        var memos = s.T("memos");
        JsonObject? Memo(int id) => J.Find(memos, "memoId", id);
        IResult With(int id, Action<JsonObject> act) => s.Do(() =>
        {
            if (Memo(id) is not { } memo) return Results.NotFound();
            act(memo);
            return Results.NoContent();
        });

        var m = app.MapGroup("/api/customerdb/memos");
        m.MapPost("/", (string userId, JsonObject b) => s.Do(() =>
        {
            var memo = J.Set(J.Node(new { memoId = s.Next(), createdBy = userId, createdAt = DateTime.Now, exceptions = Array.Empty<DateTime>() }), b, "repeatRule");
            SetRule(s, memo, b["repeatRule"] as JsonObject);
            memos.Add(memo);
            return J.Ok(new { memoId = J.I(memo["memoId"]) });
        }));
        m.MapPut("/{id:int}", (int id, JsonObject b) => With(id, memo => J.Set(memo, b, "memoId")));
        m.MapDelete("/{id:int}", (int id) => s.Do(() => memos.RemoveAll(x => J.I(x["memoId"]) == id) > 0 ? Results.NoContent() : Results.NotFound()));
        m.MapPost("/{id:int}/repeat-exceptions/cancel", (int id, JsonObject b) =>
            With(id, memo => ((JsonArray)memo["exceptions"]!).Add(J.D(b["targetDate"])?.Date)));
        m.MapPut("/{id:int}/repeat-rule", (int id, JsonObject b) => With(id, memo => SetRule(s, memo, b)));
        m.MapDelete("/{id:int}/repeat-rule", (int id) => With(id, memo => SetRule(s, memo, null)));
        m.MapPost("/{id:int}/repeat-rule/until-date", (int id, JsonObject b) => With(id, memo =>
        {
            if (memo["repeatRule"] is JsonObject rule) rule["untilDate"] = J.D(b["fromDate"])?.Date.AddDays(-1);
        }));
        m.MapGet("/{id:int}", (int id) => s.Do(() =>
        {
            if (Memo(id) is not { } memo) return Results.NotFound();
            var rule = memo["repeatRule"] as JsonObject;
            return J.Ok(new
            {
                memoId = id, title = J.S(memo["title"]), body = J.S(memo["body"]), startDate = J.D(memo["startDate"]), duration = J.I(memo["duration"]),
                groupId = N(memo["groupId"]), gallenoSeq = N(memo["gallenoSeq"]), userId = J.S(memo["userId"]), isShared = J.S(memo["isShared"]) == "true",
                isRepeat = rule != null, repeatDescription = Describe(rule), repeatRule = rule, repeatFrequency = J.S(rule?["frequency"]),
                repeatInterval = N(rule?["interval"]), repeatUntilDate = J.D(rule?["untilDate"]), repeatOptions = rule?["options"],
            });
        }));

        m.MapPost("/occurrences/range/v2", (JsonObject b) => s.Do(() =>
        {
            var (from, to, userId) = (J.D(b["rangeStart"]) ?? DateTime.Today, J.D(b["rangeEnd"]) ?? DateTime.Today, J.S(b["userId"]));
            // An office memo's gallenoSeq is the office code, as the client sends it and asks with gallenoCodes.
            var codes = (b["gallenoCodes"] as JsonArray ?? []).Select(J.I).ToHashSet();
            return J.Ok(memos
                .Where(memo => J.S(memo["isShared"]) == "true" || (N(memo["gallenoSeq"]) is { } c ? codes.Contains(c) : J.S(memo["userId"]) == userId))
                .SelectMany(memo => Starts(memo, from.Date, to.Date).Select(start => ToOccurrence(memo, start)))
                .OrderBy(o => o.startDate));
        }));

        m.MapPost("/filter-settings/sync", (JsonObject b) => s.Do(() =>
        {
            var userId = J.S(b["userId"]);
            var keys = (b["gallenoCodes"] as JsonArray ?? []).Select(c => $"J|{J.I(c)}").Prepend($"U|{userId}");
            return J.Ok(keys.Select(k => Filter(s, userId, k)));
        }));
        m.MapGet("/color-palette", () => s.Do(() => J.Ok(s.T("memo-palette").Select(p => J.S(p["color"])))));
        foreach (var (route, field) in new[] { ("color", "color"), ("visibility", "isVisible") })
        {
            m.MapPut($"/filter-settings/{{key}}/{route}", (string key, JsonObject b) => s.Do(() =>
            {
                Filter(s, J.S(b["userId"]), key)[field] = b[field]?.DeepClone();
                return Results.NoContent();
            }));
        }
    }

    private static int? N(JsonNode? n) => n == null ? null : J.I(n);

    /// <summary>The filter row of a user and key, made with the next palette colour on first use.</summary>
    private static JsonObject Filter(Store s, string? userId, string key)
    {
        var filters = s.T("memo-filters");
        var row = filters.FirstOrDefault(f => J.S(f["userId"]) == userId && J.S(f["filterKey"]) == key);
        if (row != null) return row;
        var palette = s.T("memo-palette");
        filters.Add(row = J.Node(new { userId, filterKey = key, color = J.S(palette[filters.Count % palette.Count]["color"]), isVisible = true }));
        return row;
    }

    /// <summary>A rule as the client sent it (frequency, interval, untilDate, options), kept with new ids.</summary>
    private static void SetRule(Store s, JsonObject memo, JsonObject? rule)
    {
        var id = s.Next();
        memo["repeatRule"] = rule == null ? null : J.Node(new
        {
            repeatRuleId = id, memoId = J.I(memo["memoId"]), frequency = J.S(rule["frequency"]), interval = Math.Max(1, J.I(rule["interval"])),
            untilDate = J.D(rule["untilDate"]), startDate = J.D(rule["startDate"]) ?? J.D(memo["startDate"]), activeContextId = N(rule["activeContextId"]),
            options = J.Objs(rule["options"]).Select(o => new { optionId = s.Next(), repeatRuleId = id, optionType = J.S(o["optionType"]), optionValue = J.I(o["optionValue"]) }),
        });
    }

    /// <summary>The start days of the memo's occurrences whose span meets [from, to).</summary>
    private static IEnumerable<DateTime> Starts(JsonObject memo, DateTime from, DateTime to)
    {
        var start = J.D(memo["startDate"])?.Date ?? DateTime.MinValue.Date;
        var first = from.AddDays(1 - Math.Max(1, J.I(memo["duration"])));
        if (memo["repeatRule"] is not JsonObject rule)
            return start >= first && start < to ? [start] : [];
        var until = J.D(rule["untilDate"]);
        var cancelled = (memo["exceptions"] as JsonArray ?? []).Select(J.D).ToHashSet();
        var days = Math.Max(0, (to - (start > first ? start : first)).Days);
        return Enumerable.Range(0, days).Select(i => (start > first ? start : first).AddDays(i))
            .Where(d => !(d > until) && !cancelled.Contains(d) && Matches(rule, start, d));
    }

    private static bool Matches(JsonObject rule, DateTime start, DateTime d)
    {
        var n = Math.Max(1, J.I(rule["interval"]));
        var options = J.Objs(rule["options"]).ToList();
        int? Option(string type) => options.Where(o => J.S(o["optionType"]) == type).Select(o => (int?)J.I(o["optionValue"])).FirstOrDefault();
        var weekdays = options.Where(o => J.S(o["optionType"]) == "Weekday").Select(o => J.I(o["optionValue"])).DefaultIfEmpty((int)start.DayOfWeek).ToList();
        var lastDay = DateTime.DaysInMonth(d.Year, d.Month);
        return J.S(rule["frequency"]) switch
        {
            "Daily" => (d - start).Days % n == 0,
            "Weekly" => (d - start.AddDays(-(int)start.DayOfWeek)).Days / 7 % n == 0 && weekdays.Contains((int)d.DayOfWeek),
            "Monthly" => (d.Year * 12 + d.Month - start.Year * 12 - start.Month) % n == 0 && (Option("WeekOfMonth") is { } w
                ? (int)d.DayOfWeek == weekdays[0] && (w > 0 ? (d.Day - 1) / 7 + 1 == w : (lastDay - d.Day) / 7 + 1 == -w)
                : d.Day == Math.Min(Option("Day") ?? start.Day, lastDay)),
            "Yearly" => (d.Year - start.Year) % n == 0 && d.Month == (Option("Month") ?? start.Month) && d.Day == (Option("Day") ?? start.Day),
            _ => d == start,
        };
    }

    /// <summary>
    /// The repeat as the client words it (RepeatOptionFactory's templates, MemoCustomRepeatSetting.GetDescription with
    /// MonthlyDialogOptionFactory's labels), so that a reopened memo finds its template by label.
    /// </summary>
    private static string Describe(JsonObject? rule)
    {
        if (rule == null) return "";
        var n = Math.Max(1, J.I(rule["interval"]));
        var options = J.Objs(rule["options"]).ToList();
        int? Option(string type) => options.Where(o => J.S(o["optionType"]) == type).Select(o => (int?)J.I(o["optionValue"])).FirstOrDefault();
        string Day(int weekday) => "日月火水木金土"[weekday % 7].ToString();
        var weekdays = options.Where(o => J.S(o["optionType"]) == "Weekday").Select(o => J.I(o["optionValue"])).Distinct().Order().ToList();
        var monthly = Option("WeekOfMonth") is { } w
            ? (w == -2 ? $"最後から2番目の{Day(weekdays.FirstOrDefault())}曜日" : $"第{w}{Day(weekdays.FirstOrDefault())}曜日")
            : $"{Option("Day") ?? J.D(rule["startDate"])?.Day}日";
        var core = J.S(rule["frequency"]) switch
        {
            "Daily" => n == 1 ? "毎日" : $"{n}日ごと",
            "Weekly" => (n == 1 ? "毎週 " : $"{n}週ごと ") + string.Join("・", weekdays.Select(d => Day(d) + "曜")),
            "Monthly" => n == 1 ? $"毎月 {monthly}" : $"{n}か月ごと {monthly}",
            "Yearly" => n == 1 ? "毎年" : $"{n}年ごと",
            _ => "",
        };
        return J.D(rule["untilDate"]) is { } until && core != "" ? $"{core}（{until:yyyy/MM/dd}まで）" : core;
    }

    private static Occurrence ToOccurrence(JsonObject memo, DateTime start)
    {
        var (id, duration, rule) = (J.I(memo["memoId"]), Math.Max(1, J.I(memo["duration"])), memo["repeatRule"] as JsonObject);
        var (code, userId, shared) = (N(memo["gallenoSeq"]), J.S(memo["userId"]), J.S(memo["isShared"]) == "true");
        return new(id, id, J.I(rule?["repeatRuleId"]), 0, start, start.AddDays(duration), duration, J.S(memo["title"]) ?? "", J.S(memo["body"]),
            Describe(rule), N(memo["groupId"]), code, userId, shared, code is { } c ? $"J|{c}" : shared ? "S|shared" : $"U|{userId}");
    }

    /// <summary>One occurrence as the client reads it; endDate is the day after the last day.</summary>
    private sealed record Occurrence(int memoId, int contextId, int repeatRuleId, int exceptionId, DateTime startDate, DateTime endDate, int duration,
        string title, string? body, string repeatDescription, int? groupId, int? gallenoSeq, string? userId, bool isShared, string filterKey);
}
