// Stand-in for the SystemDb and CustomerDb API servers: account management (admins, PCs, two-factor, deletes).
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class AdminUserApi
{
    public static void Map(WebApplication app, Store s)
    {
        var users = s.T("users");
        var a = app.MapGroup("/api/adminuser");
        a.MapGet("/users", () => s.Do(() => J.Ok(users.Select(u => J.Without(u, "pcKey")))));
        a.MapGet("/account-limit", () => J.Ok(s.AccountLimit));
        a.MapGet("/admin/me", (HttpContext c) => s.Do(() => J.Ok(new { isAdmin = IsAdmin(s, c.Me()) })));
        a.MapGet("/admin/count", () => s.Do(() => J.Ok(users.Count(u => J.S(u["isAdmin"]) == "true"))));
        a.MapGet("/admin/{id}", (string id) => s.Do(() => J.Ok(new { isAdmin = IsAdmin(s, id) })));
        a.MapPost("/admin/inquiry", (JsonObject b) => s.Do(() => J.Ok(Ids(b).Distinct().ToDictionary(id => id, id => IsAdmin(s, id)))));
        foreach (var (route, admin, kind) in new[] { ("grant", true, "AdminGranted"), ("revoke", false, "AdminRevoked") })
        {
            a.MapPost($"/admin/{route}", (JsonObject b) => s.Do(() => Act(b, id =>
            {
                if (J.Find(users, "userId", id) is not { } u || IsAdmin(s, id) == admin) return false;
                u["isAdmin"] = admin;
                _ = s.Hubs.ToUser(id, "AdminStatusChanged", new { userId = id, changedAt = DateTime.UtcNow, isAdmin = admin, reason = route });
                ListChanged(s, kind, id);
                return true;
            })));
        }

        a.MapGet("/pc", () => s.Do(() => J.Ok(users.Where(u => J.S(u["machineName"]) != null)
            .ToDictionary(u => J.S(u["userId"])!, u => J.S(u["machineName"])))));
        a.MapPost("/pc/remove", (JsonObject b) => s.Do(() => Act(b, id =>
        {
            if (J.Find(users, "userId", id) is not { } u || J.S(u["pcKey"]) == null && J.S(u["machineName"]) == null) return false;
            u["pcKey"] = u["machineName"] = null;
            _ = s.Hubs.ToUser(id, "PcUnlinked", new { customerId = s.CustomerId, unlinkedAt = DateTime.UtcNow });
            ListChanged(s, "PcUnlinked", id);
            return true;
        })));

        // Deletes run preflight → execute (directory side) → customerdb users/delete → finalize.
        var queue = s.T("delete-requests");
        a.MapPost("/delete/preflight", (JsonObject b) => s.Do(() =>
        {
            var ids = Ids(b).ToHashSet();
            var adminsLeft = users.Count(u => J.S(u["isAdmin"]) == "true" && !ids.Contains(J.S(u["userId"])!));
            return J.Ok(new { safe = adminsLeft > 0, reason = adminsLeft > 0 ? null : "管理者が残りません。" });
        }));
        a.MapPost("/delete/execute", (HttpContext c, JsonObject b) => s.Do(() =>
        {
            var ids = Ids(b).Distinct().ToList();
            var requestQueueId = s.Next();
            var results = new List<object>();
            foreach (var (id, index) in ids.Select((id, i) => (id, i)))
            {
                var u = J.Find(users, "userId", id);
                if (u != null) users.Remove(u);
                var (name, mail) = (J.S(u?["displayName"]) ?? "", J.S(u?["mail"]) ?? "");
                results.Add(new { userId = id, userName = name, mailAddress = mail, statusCode = u != null ? 200 : 404, succeeded = u != null, error = u != null ? null : "not found" });
                _ = s.Hubs.ToAdminUsers("BulkDeleteProgress", new
                {
                    requestQueueId, targetUserId = id, displayName = name, mail, index = index + 1, total = ids.Count, succeeded = u != null, at = DateTime.UtcNow,
                });
                if (u != null) _ = s.Hubs.ToUser(id, "AccountDeleted", new { userId = id });
                if (u != null) ListChanged(s, "AccountDeleted", id);
            }
            var me = J.Find(users, "userId", c.Me());
            var item = J.Node(new
            {
                requestQueueId, requestedByUserId = J.S(b["operatorUserId"]) ?? c.Me(), requestedByMail = J.S(me?["mail"]) ?? "",
                requestedAt = DateTime.UtcNow, targetUserIds = ids, results, finalized = false,
            });
            queue.Add(item);
            return J.Ok(item);
        }));
        a.MapPost("/delete/finalize", (JsonObject b) => s.Do(() =>
        {
            if (J.Find(queue, "requestQueueId", J.I(b["requestQueueId"])) is not { } item) return Results.NotFound();
            item["finalized"] = true;
            return Results.NoContent();
        }));
        a.MapGet("/delete/pending", () => s.Do(() => J.Ok(queue.Where(q => J.S(q["finalized"]) != "true"))));

        var cdb = app.MapGroup("/api/customerdb");
        cdb.MapGet("/two-factor/statuses", (string? userIds) => s.Do(() => J.Ok((userIds ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct().ToDictionary(id => id, id => J.S(s.Prefs(id)["isRequired"]) == "true"))));
        cdb.MapGet("/users/{id}/two-factor", (string id) => s.Do(() => J.Ok(new { isRequired = J.S(s.Prefs(id)["isRequired"]) == "true" })));
        cdb.MapGet("/admin/two-factor/enabled", () => s.Do(() =>
            J.Ok(s.T("prefs").Where(p => J.S(p["isRequired"]) == "true").Select(p => J.S(p["userId"])))));
        foreach (var (route, on) in new[] { ("enable", true), ("disable", false) })
        {
            cdb.MapPost($"/admin/two-factor/{route}", (JsonObject b) => s.Do(() => Act(b, id =>
            {
                var p = s.Prefs(id);
                if ((J.S(p["isRequired"]) == "true") == on) return false;
                p["isRequired"] = on;
                return true;
            })));
        }
        cdb.MapPost("/admin/users/delete", (JsonObject b) => s.Do(() => Act(b, id =>
        {
            var gone = s.T("prefs").RemoveAll(p => J.S(p["userId"]) == id) + s.T("authority").RemoveAll(p => J.S(p["userId"]) == id)
                + s.T("memo-filters").RemoveAll(p => J.S(p["userId"]) == id) + s.T("notice-reads").RemoveAll(p => J.S(p["userId"]) == id);
            return gone > 0;
        })));
    }

    /// <summary>The directory-side changes reach every open account management screen (the two-factor ones the clients fan out).</summary>
    private static void ListChanged(Store s, string changeKind, string id)
        => _ = s.Hubs.ToAdminUsers("UserListChanged", new { customerId = s.CustomerId, changedAt = DateTime.UtcNow, changeKind, affectedUserIds = new[] { id } });

    private static bool IsAdmin(Store s, string id) => J.S(J.Find(s.T("users"), "userId", id)?["isAdmin"]) == "true";

    private static IEnumerable<string> Ids(JsonObject b) => (b["userIds"] as JsonArray ?? []).Select(J.S).OfType<string>();

    /// <summary>Runs act per user id; the ones it leaves unchanged come back as skipped.</summary>
    private static IResult Act(JsonObject b, Func<string, bool> act)
    {
        var ids = Ids(b).Distinct().ToList();
        var skipped = ids.Where(id => !act(id)).ToList();
        return J.Ok(new { success = true, affectedCount = ids.Count - skipped.Count, skippedUserIds = skipped, errorMessage = (string?)null });
    }
}
