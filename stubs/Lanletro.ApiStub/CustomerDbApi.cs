// Stand-in for the CustomerDb API server: per-user settings, import presets, spread-item presets, notice reads and office authority.
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class CustomerDbApi
{
    public static void Map(WebApplication app, Store s)
    {
        var c = app.MapGroup("/api/customerdb");
        c.MapGet("/favorites", (string userId) => s.Do(() => J.Ok(J.Objs(s.Prefs(userId)["favorites"])
            .OrderBy(f => J.I(f["displayOrder"]))
            .Select(f => new { userId, displayOrder = J.I(f["displayOrder"]), jumpTarget = J.S(f["jumpTarget"]) }))));
        c.MapPut("/favorites", (string userId, JsonArray b) => s.Do(() =>
        {
            s.Prefs(userId)["favorites"] = b.DeepClone();
            return Results.NoContent();
        }));
        c.MapGet("/layout-settings", (string userId) => s.Do(() => s.Prefs(userId)["layout"] is { } v
            ? J.Ok(new { userId, レイアウトサイズ設定 = J.I(v) }) : J.Ok(null)));
        c.MapPut("/layout-settings", (string userId, JsonObject b) => s.Do(() =>
        {
            s.Prefs(userId)["layout"] = J.I(b["value"]);
            return Results.NoContent();
        }));

        var presets = s.T("import-presets");
        c.MapGet("/import-presets", (string masterName, string userId) => s.Do(() => J.Ok(new
        {
            presets = presets.Where(p => J.S(p["masterName"]) == masterName && (J.S(p["creatorUserId"]) == userId || J.S(p["isShared"]) == "true")),
        })));
        c.MapPost("/import-presets", (string masterName, string userId, JsonObject b) => s.Do(() =>
        {
            var name = J.S(b["presetName"])?.Trim();
            var row = presets.FirstOrDefault(p => J.S(p["masterName"]) == masterName && J.S(p["creatorUserId"]) == userId && J.S(p["presetName"]) == name);
            if (row == null) presets.Add(row = J.Node(new { masterName, creatorUserId = userId, seq = s.Next() }));
            J.Set(row, b)["presetName"] = name;
            return J.Ok(new { seq = J.I(row["seq"]) });
        }));
        c.MapDelete("/import-presets/{seq:int}", (int seq, string userId) => s.Do(() =>
            presets.RemoveAll(p => J.I(p["seq"]) == seq && J.S(p["creatorUserId"]) == userId) > 0 ? Results.NoContent() : Results.NotFound()));

        // Spread-item (display column) presets per screen and user.
        var spread = s.T("spread-item-settings");
        Func<JsonObject, bool> Screen(string programId, string listId, string userId) => p =>
            J.S(p["programId"]) == programId && J.S(p["listId"]) == listId && J.S(p["userId"]) == userId;
        c.MapGet("/spread-item-settings", (string programId, string listId, string userId) => s.Do(() =>
            J.Ok(new { presets = spread.Where(Screen(programId, listId, userId)).OrderBy(p => J.I(p["seq"])) })));
        c.MapPost("/spread-item-settings", (string programId, string listId, string userId, JsonObject b) => s.Do(() =>
        {
            var mine = Screen(programId, listId, userId);
            var deleted = (b["deletedSeqs"] as JsonArray ?? []).Select(J.I).ToHashSet();
            spread.RemoveAll(p => mine(p) && deleted.Contains(J.I(p["seq"])));
            foreach (var p in spread.Where(mine)) p["isApplied"] = false;
            foreach (var saved in J.Objs(b["presets"]))
            {
                var row = J.I(saved["seq"]) > 0 ? spread.Where(mine).FirstOrDefault(p => J.I(p["seq"]) == J.I(saved["seq"])) : null;
                if (row == null) spread.Add(row = J.Node(new { programId, listId, userId, seq = s.Next(), isDefault = false }));
                J.Set(row, saved, "seq");
            }
            return Results.NoContent();
        }));
        c.MapPut("/spread-item-settings/applied", (string programId, string listId, string userId, JsonObject b) => s.Do(() =>
        {
            foreach (var p in spread.Where(Screen(programId, listId, userId))) p["isApplied"] = J.I(p["seq"]) == J.I(b["seq"]);
            return Results.NoContent();
        }));
        c.MapDelete("/spread-item-settings/{seq:int}", (int seq, string programId, string listId, string userId) => s.Do(() =>
        {
            var mine = Screen(programId, listId, userId);
            return spread.RemoveAll(p => mine(p) && J.I(p["seq"]) == seq) > 0 ? Results.NoContent() : Results.NotFound();
        }));
        c.MapPut("/spread-item-settings/{seq:int}/name", (int seq, string programId, string listId, string userId, JsonObject b) => s.Do(() =>
        {
            if (spread.Where(Screen(programId, listId, userId)).FirstOrDefault(p => J.I(p["seq"]) == seq) is not { } row) return Results.NotFound();
            row["name"] = J.S(b["name"]);
            return Results.NoContent();
        }));

        var reads = s.T("notice-reads");
        c.MapGet("/notice-reads", (string userId) => s.Do(() => J.Ok(reads.Where(r => J.S(r["userId"]) == userId))));
        c.MapPost("/notice-reads", (string userId, JsonObject b) => s.Do(() =>
        {
            if (!reads.Any(r => J.S(r["userId"]) == userId && J.I(r["sourceType"]) == J.I(b["sourceType"]) && J.I(r["noticeId"]) == J.I(b["noticeId"])))
                reads.Add(J.Node(new { userId, sourceType = J.I(b["sourceType"]), noticeId = J.I(b["noticeId"]), readAt = DateTime.Now }));
            return Results.NoContent();
        }));

        var authority = s.T("authority");
        var offices = s.T("office");
        c.MapGet("/galleno/permitted", (string userId) => s.Do(() => J.Ok(offices
            .Where(o => authority.Any(a => J.S(a["userId"]) == userId && J.I(a["gallenoSeq"]) == J.I(o["事業所SEQ"])))
            .Select(o => OfficeApi.Flat(s, o)))));
        c.MapGet("/galleno/selectlist", () => s.Do(() => J.Ok(offices.Select(o => OfficeApi.Flat(s, o)))));
        c.MapGet("/galleno/authority/by-user/{id}", (string id) => s.Do(() => J.Ok(SeqsOf(authority, id))));
        c.MapGet("/galleno/authority/mine", (HttpContext h) => s.Do(() => J.Ok(SeqsOf(authority, h.Me()))));
        c.MapGet("/galleno/authority/by-galleno/{seq:int}", (int seq) => s.Do(() =>
            J.Ok(authority.Where(a => J.I(a["gallenoSeq"]) == seq).Select(a => J.S(a["userId"])))));
        c.MapPost("/galleno/authority/apply", (JsonObject b) => s.Do(() =>
        {
            var changed = new HashSet<string>();
            foreach (var k in J.Objs(b["removes"]))
                if (authority.RemoveAll(a => Same(a, k)) > 0) changed.Add(J.S(k["userId"])!);
            foreach (var k in J.Objs(b["adds"]).Where(k => !authority.Any(a => Same(a, k))))
            {
                authority.Add(J.Node(new { userId = J.S(k["userId"]), gallenoSeq = J.I(k["gallenoSeq"]) }));
                changed.Add(J.S(k["userId"])!);
            }
            Notify(s, changed, "apply");
            return Results.NoContent();
        }));
        c.MapPost("/galleno/authority/grant-all-offices", (JsonObject b) => s.Do(() =>
        {
            var applied = 0;
            foreach (var id in UserIds(b))
            {
                foreach (var seq in offices.Select(o => J.I(o["事業所SEQ"])).Where(seq => !authority.Any(a => J.S(a["userId"]) == id && J.I(a["gallenoSeq"]) == seq)))
                {
                    authority.Add(J.Node(new { userId = id, gallenoSeq = seq }));
                    applied++;
                }
            }
            Notify(s, UserIds(b), "grant-all-offices");
            return J.Ok(new { applied });
        }));
        c.MapPost("/galleno/authority/revoke-all-offices", (JsonObject b) => s.Do(() =>
        {
            var ids = UserIds(b).ToHashSet();
            var applied = authority.RemoveAll(a => ids.Contains(J.S(a["userId"])!));
            Notify(s, ids, "revoke-all-offices");
            return J.Ok(new { applied });
        }));
    }

    private static IEnumerable<int> SeqsOf(List<JsonObject> authority, string userId)
        => authority.Where(a => J.S(a["userId"]) == userId).Select(a => J.I(a["gallenoSeq"]));

    private static bool Same(JsonObject a, JsonObject k) => J.S(a["userId"]) == J.S(k["userId"]) && J.I(a["gallenoSeq"]) == J.I(k["gallenoSeq"]);

    private static IEnumerable<string> UserIds(JsonObject b) => (b["userIds"] as JsonArray ?? []).Select(J.S).OfType<string>().Distinct();

    private static void Notify(Store s, IEnumerable<string> userIds, string changeKind)
    {
        foreach (var userId in userIds)
            _ = s.Hubs.ToCustomerUser(userId, "OfficeAuthorityChanged", new { userId, changedAt = DateTime.UtcNow, changeKind });
    }
}
