// Stand-in for the SystemDb API server: session, PC registration, login activity, contract, notices, maintenance, app version, help
// and the system-wide masters.
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class SystemDbApi
{
    /// <summary>The read-only masters under api/system-db/{name}, seeded (no client writes them). Row key: first field.</summary>
    private static readonly string[] Masters =
    [
        "code-masters", "prefecture-masters", "postal-code-masters", "financial-institution-masters",
        "financial-institution-branch-masters", "pension-office-masters", "labor-standards-office-masters",
        "hello-work-office-masters", "tax-office-masters", "workers-comp-business-type-masters",
        "local-government-masters", "salary-item-bases", "salary-item-sets", "salary-item-set-details",
    ];

    public static void Map(WebApplication app, Store s)
    {
        app.MapPost("/api/auth/session", (HttpContext c, JsonObject b) => s.Do(() =>
        {
            // Billing stand-in: refused as unpaid until a test's own call sets Store.ContractValid.
            if (!s.ContractValid) return J.Ok(new { error = "contract_invalid" }, 403);
            var me = c.Me();
            var user = User(s, me);
            var keys = (b["pcKeys"] as JsonArray ?? []).Select(J.S).ToList();
            var status = keys.Count == 0 ? "missing_pc_keys"
                : J.S(user["pcKey"]) is { } own ? (keys.Contains(own) ? "verified" : "account_bound_to_other_machine")
                : s.T("users").Any(u => keys.Contains(J.S(u["pcKey"]))) ? "machine_bound_to_other_account"
                : "registration_required";
            var exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            return J.Ok(new
            {
                accessToken = StubServer.Token(me, exp), expiresAt = exp, customerId = s.CustomerId, dbName = "stub",
                planType = "standard", contractExpiry = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"), pcLinkStatus = status,
            });
        }));

        app.MapPost("/api/user-machine/register", (HttpContext c, JsonObject b) => s.Do(() =>
        {
            var user = User(s, c.Me());
            var key = J.S(b["pcKey"]);
            if (J.S(user["pcKey"]) is { } own && own != key) return J.Ok(new { error = "account_bound_to_other_machine" }, 409);
            if (s.T("users").Any(u => u != user && J.S(u["pcKey"]) == key)) return J.Ok(new { error = "machine_bound_to_other_account" }, 409);
            return Bind(user, b);
        }));
        app.MapPost("/api/user-machine/force-rebind", (HttpContext c, JsonObject b) => s.Do(() =>
        {
            foreach (var u in s.T("users").Where(u => J.S(u["pcKey"]) == J.S(b["pcKey"]))) u["pcKey"] = u["machineName"] = null;
            return Bind(User(s, c.Me()), b);
        }));

        app.MapPost("/api/login-activity", (HttpContext c) => s.Do(() =>
        {
            s.T("login-activity").Add(J.Node(new { userId = c.Me(), at = DateTime.UtcNow }));
            return Results.NoContent();
        }));

        // Contract stand-in: the base product (HOME) alone until a test's own call adds to Store.ContractedDomains.
        app.MapGet("/api/contract/domains", () => s.Do(() => J.Ok(s.ContractedDomains.Order())));
        app.MapGet("/api/notices", () => s.Do(() => J.Ok(s.T("notices").OrderByDescending(n => J.D(n["releaseDate"])))));
        app.MapGet("/api/maintenance/status", () => s.Do(() =>
        {
            var now = DateTime.Now;
            var schedules = s.T("maintenance").Where(m => J.D(m["endTime"]) > now).OrderBy(m => J.D(m["startTime"])).ToList();
            return J.Ok(new { isOngoing = schedules.Any(m => J.D(m["startTime"]) <= now), schedule = schedules.FirstOrDefault() });
        }));
        app.MapGet("/api/app-version", () => s.Do(() => J.Ok(new
        {
            latestVersion = s.T("app-versions").Select(v => J.S(v["version"])).MaxBy(v => Version.TryParse(v, out var x) ? x : null) ?? "",
        })));

        MapHelp(app, s);

        var sys = app.MapGroup("/api/system-db");
        sys.MapGet("/{name}", (string name) => s.Do(() => Rows(s, name) is { } rows ? J.Ok(rows) : Results.NotFound()));
        sys.MapGet("/{name}/kubun-options", (string name) => s.Do(() => Rows(s, name) is { } rows
            ? J.Ok(rows.Select(r => new { code = J.S(r.First().Value), name = J.S(r.ElementAt(1).Value) }))
            : Results.NotFound()));
        sys.MapGet("/{name}/search", (string name, string? keyword, string? mode, int? take, string? zenginCode) => s.Do(() =>
        {
            if (Rows(s, name) is not { } rows) return Results.NotFound();
            var words = (keyword ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return J.Ok(rows
                .Where(r => zenginCode == null || J.S(r["全銀コード"]) == zenginCode)
                .Where(r =>
                {
                    var text = string.Join(" ", r.Select(p => J.S(p.Value)));
                    return words.Length == 0 || (mode == "all" ? words.All(text.Contains) : words.Any(text.Contains));
                })
                .Take(take ?? 1000));
        }));
        sys.MapGet("/{name}/{code}", (string name, string code) => s.Do(() =>
            Rows(s, name)?.FirstOrDefault(r => J.S(r.First().Value) == code) is { } row ? J.Ok(row) : Results.NotFound()));
        sys.MapGet("/{name}/{code}/{sub}", (string name, string code, string sub) => s.Do(() =>
            Rows(s, name)?.FirstOrDefault(r => J.S(r.First().Value) == code && J.S(r.ElementAt(1).Value) == sub) is { } row
                ? J.Ok(row) : Results.NotFound()));
        sys.MapPost("/{name}/by-codes", (string name, JsonArray codes) => s.Do(() =>
        {
            if (Rows(s, name) is not { } rows) return Results.NotFound();
            // Plain codes, or {zCode, bCode} pairs for branches.
            var keys = codes.Select(c => c is JsonObject o ? $"{J.S(o["zCode"])}/{J.S(o["bCode"])}" : J.S(c)).ToHashSet();
            return J.Ok(rows.Where(r => keys.Contains(J.S(r.First().Value))
                || keys.Contains($"{J.S(r.First().Value)}/{J.S(r.ElementAt(1).Value)}")));
        }));
    }

    private static void MapHelp(WebApplication app, Store s)
    {
        var help = s.T("help");
        app.MapGet("/api/help/{page}", (string page) => s.Do(() =>
        {
            var now = DateTime.Now;
            return J.Ok(help
                .Where(h => J.S(h["pageId"]) == page && J.S(h["deleteFlag"]) != "1" && J.S(h["activeFlag"]) != "0"
                    && !(J.D(h["publishAt"]) > now) && !(J.D(h["endAt"]) <= now))
                .GroupBy(h => J.S(h["helpKey"]))
                .Select(g => g.MaxBy(h => J.I(h["seq"])))
                .OrderBy(h => J.I(h!["sortOrder"])));
        }));
        app.MapGet("/api/debug/help/versions/{page}/{key}", (string page, string key) => s.Do(() =>
            J.Ok(help.Where(h => J.S(h["pageId"]) == page && J.S(h["helpKey"]) == key).OrderByDescending(h => J.I(h["seq"])))));
        app.MapPost("/api/debug/help/upsert", (JsonObject b) => s.Do(() =>
        {
            var row = b["seq"] == null ? null : help.FirstOrDefault(h => J.I(h["seq"]) == J.I(b["seq"]));
            if (row == null)
            {
                help.Add(row = J.Node(new { seq = s.Next(), deleteFlag = "0", createdAt = DateTime.Now, createdBy = J.S(b["operatorId"]) }));
            }
            J.Set(row, b, "seq", "operatorId");
            row["updatedAt"] = DateTime.Now;
            row["updatedBy"] = J.S(b["operatorId"]);
            return J.Ok(new { pageId = J.S(row["pageId"]), helpKey = J.S(row["helpKey"]), seq = J.I(row["seq"]) });
        }));
        foreach (var (route, flag) in new[] { ("delete", "1"), ("restore", "0") })
        {
            app.MapPost($"/api/debug/help/{route}", (JsonObject b) => s.Do(() =>
            {
                var rows = help.Where(h => J.I(h["seq"]) == J.I(b["seq"]) && J.S(h["pageId"]) == J.S(b["pageId"])).ToList();
                foreach (var h in rows)
                {
                    h["deleteFlag"] = flag;
                    h["deletedAt"] = flag == "1" ? DateTime.Now : null;
                    h["deletedBy"] = flag == "1" ? J.S(b["operatorId"]) : null;
                }
                return J.Ok(new { affected = rows.Count });
            }));
        }
    }

    private static List<JsonObject>? Rows(Store s, string name) => Masters.Contains(name) ? s.T(name) : null;

    private static IResult Bind(JsonObject user, JsonObject b)
    {
        user["pcKey"] = J.S(b["pcKey"]);
        user["machineName"] = J.S(b["machineName"]);
        return J.Ok(new { success = true });
    }

    /// <summary>The directory row of a user; one who signs in and is not listed yet is added (Azure AD knows them).</summary>
    internal static JsonObject User(Store s, string userId)
    {
        var user = J.Find(s.T("users"), "userId", userId);
        if (user == null)
        {
            s.T("users").Add(user = J.Node(new
            {
                userId, displayName = userId, mail = "", userPrincipalName = "", customerId = s.CustomerId, accountEnabled = true, isAdmin = false,
            }));
        }
        return user;
    }
}
