// Stand-in for the CustomerDb API server: the per-office GALLENO masters (部門, 住居, 役職, 資格, 体系グループ, 事業場, 取引銀行, 所定労働, 事業所団体).
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class OfficeMastersApi
{
    /// <summary>A per-office master: rows carry 事業所SEQ; Batch ones save through save-batch, the others one by one.</summary>
    internal sealed record Def(string Table, string? Seq, string Code, string Label, bool Batch);

    internal static readonly Def[] Defs =
    [
        new("department", "部門SEQ", "部門コード", "部門", true),
        new("housing", "住居SEQ", "住居コード", "住居", true),
        new("jobpost", "役職SEQ", "役職コード", "役職", true),
        new("qualification", "資格SEQ", "資格コード", "資格", true),
        new("payrollsystemgroup", "体系グループSEQ", "体系グループコード", "体系グループ", true),
        new("location", "事業場SEQ", "事業場コード", "事業場", false),
        new("transbank", "取引銀行SEQ", "取引銀行コード", "取引銀行", false),
        new("syotei", "所定労働SEQ", "所定労働コード", "所定労働", false),
        new("localgovorg", null, "団体コード", "事業所団体", false),
    ];

    public static void Map(WebApplication app, Store s)
    {
        var c = app.MapGroup("/api/customerdb");
        foreach (var d in Defs)
        {
            var table = s.T(d.Table);
            var key = d.Seq ?? d.Code;
            c.MapGet($"/{d.Table}", (int gallenoSeq) => s.Do(() => J.Ok(Rows(table, gallenoSeq).OrderBy(r => J.S(r[d.Code])).Select(r =>
                d.Table != "localgovorg" ? r : J.Set(J.Copy(r), J.Node(new { 団体名 = J.S(J.Find(s.T("local-government-masters"), "団体コード", J.S(r["団体コード"]))?["団体名"]) }))))));
            c.MapPost($"/{d.Table}/import", (JsonObject b) => s.Do(() => Import(s, d, b)));
            if (d.Batch)
            {
                c.MapPut(d.Table == "department" ? "/department/save-changes" : $"/{d.Table}/save-batch",
                    (int gallenoSeq, JsonObject b) => s.Do(() => SaveBatch(s, d, gallenoSeq, b)));
                continue;
            }
            c.MapPost($"/{d.Table}", (int gallenoSeq, JsonObject b) => s.Do(() => Create(s, d, gallenoSeq, b, out _)));
            c.MapPut($"/{d.Table}/bulk", (int gallenoSeq, JsonObject b) => s.Do(() =>
            {
                var items = J.Objs(b["items"]).ToList();
                var updated = 0;
                foreach (var item in items)
                {
                    if (J.Find(Rows(table, gallenoSeq), key, J.S(item[key])) is not { } row) continue;
                    J.Set(row, item);
                    updated++;
                }
                return J.Ok(new { requested = items.Count, updated, skipped = items.Count - updated });
            }));
            c.MapPut($"/{d.Table}/{{key}}", (string key, int gallenoSeq, JsonObject b) => s.Do(() => Update(s, d, gallenoSeq, key, b)));
            c.MapDelete($"/{d.Table}/{{key}}", (string key, int gallenoSeq) => s.Do(() =>
                table.RemoveAll(r => J.I(r["事業所SEQ"]) == gallenoSeq && J.S(r[d.Seq ?? d.Code]) == key) > 0 ? Results.NoContent() : Results.NotFound()));
        }

        c.MapGet("/department/kubun-options", (int gallenoSeq) => s.Do(() => J.Ok(Rows(s.T("department"), gallenoSeq)
            .Select(r => new { code = J.S(r["部門コード"]), name = J.S(r["部門名称"]) }))));
        c.MapGet("/payrollsystemgroup/closingdays", () => s.Do(() => J.Ok(s.T("payrollsystemgroup")
            .Select(r => (seq: J.I(r["事業所SEQ"]), day: J.S(r["締日"]))).Distinct().Select(x => new { 事業所SEQ = x.seq, 締日 = x.day }))));
        MapSyotei(c, s);
    }

    private static void MapSyotei(RouteGroupBuilder c, Store s)
    {
        var syotei = Defs.First(d => d.Table == "syotei");
        var work = s.T("syotei-work");
        c.MapPost("/syotei/with-years", (int gallenoSeq, JsonObject b) => s.Do(() =>
        {
            var result = Create(s, syotei, gallenoSeq, J.Without(b, "age_info"), out var seq);
            foreach (var y in J.Objs(b["age_info"])) work.Add(Work(gallenoSeq, seq, y));
            return result;
        }));
        c.MapPut("/syotei/{seq:int}/with-years", (int seq, int gallenoSeq, JsonObject b) => s.Do(() =>
        {
            var result = Update(s, syotei, gallenoSeq, seq.ToString(), J.Without(b, "age_info"));
            if (result is not IStatusCodeHttpResult { StatusCode: < 300 }) return result;
            work.RemoveAll(w => J.I(w["所定労働SEQ"]) == seq);
            foreach (var y in J.Objs(b["age_info"])) work.Add(Work(gallenoSeq, seq, y));
            return result;
        }));
        c.MapGet("/syotei/{seq:int}/work", (int seq) => s.Do(() =>
            J.Ok(work.Where(w => J.I(w["所定労働SEQ"]) == seq).OrderBy(w => J.S(w["year"]?["所定労働年度"])))));
        c.MapPut("/syotei/{seq:int}/work/{year}", (int seq, string year, int gallenoSeq, JsonObject b) => s.Do(() =>
        {
            var same = (JsonObject w) => J.I(w["所定労働SEQ"]) == seq && J.S(w["year"]?["所定労働年度"]) == year;
            if (J.S(b["新規年度"]) == "true" && work.Any(same)) return J.Error(409, $"{year}年度は既に登録されています。");
            work.RemoveAll(w => same(w));
            work.Add(Work(gallenoSeq, seq, b));
            return Results.NoContent();
        }));
        c.MapDelete("/syotei/{seq:int}/work/{year}", (int seq, string year) => s.Do(() =>
            work.RemoveAll(w => J.I(w["所定労働SEQ"]) == seq && J.S(w["year"]?["所定労働年度"]) == year) > 0 ? Results.NoContent() : Results.NotFound()));
    }

    /// <summary>One year of 所定労働 as read back: {Year, Months} from the flat save request.</summary>
    private static JsonObject Work(int office, int seq, JsonObject req)
        => J.Node(new { 事業所SEQ = office, 所定労働SEQ = seq, year = J.Without(req, "months", "新規年度"), months = req["months"]?.DeepClone() });

    internal static IEnumerable<JsonObject> Rows(List<JsonObject> table, int office) => table.Where(r => J.I(r["事業所SEQ"]) == office);

    private static IResult Create(Store s, Def d, int office, JsonObject b, out int seq)
    {
        seq = 0;
        var table = s.T(d.Table);
        if (J.Find(Rows(table, office), d.Code, J.S(b[d.Code])) != null) return J.Error(409, "コードが既に登録されています。");
        var row = J.Copy(b);
        row["事業所SEQ"] = office;
        if (d.Seq != null) row[d.Seq] = seq = s.Next();
        table.Add(row);
        return d.Seq == null ? Results.NoContent() : J.Ok(new Dictionary<string, int> { [d.Seq] = seq });
    }

    private static IResult Update(Store s, Def d, int office, string key, JsonObject b)
    {
        var rows = Rows(s.T(d.Table), office).ToList();
        if (J.Find(rows, d.Seq ?? d.Code, key) is not { } row) return Results.NotFound();
        var next = J.Copy(row);
        J.Apply(next, b);
        if (rows.Any(r => r != row && J.S(r[d.Code]) == J.S(next[d.Code]))) return J.Error(409, "コードが既に登録されています。");
        J.Set(row, next);
        return Results.NoContent();
    }

    /// <summary>adds / updates / deleteSeqs in one go; nothing is kept when two rows end up with one code (400).</summary>
    private static IResult SaveBatch(Store s, Def d, int office, JsonObject b)
    {
        var table = s.T(d.Table);
        var seq = d.Seq!;
        var rows = Rows(table, office).Select(J.Copy).ToList();
        var dels = (b["deleteSeqs"] as JsonArray ?? []).Select(J.I).ToHashSet();
        var deleted = rows.RemoveAll(r => dels.Contains(J.I(r[seq])));
        var existing = rows.Select(r => J.I(r[seq])).ToHashSet();
        var updated = 0;
        foreach (var u in J.Objs(b["updates"]))
        {
            if (rows.Find(r => J.I(r[seq]) == J.I(u[seq])) is not { } row) continue;
            J.Set(row, u);
            updated++;
        }
        var (temp, created) = (new Dictionary<int, int>(), 0);
        foreach (var a in J.Objs(b["adds"]))
        {
            var row = J.Copy(a);
            row[seq] = temp[J.I(a[seq])] = s.Next();
            row["事業所SEQ"] = office;
            rows.Add(row);
            created++;
        }
        if (d.Table == "department")
        {
            // New rows may name another new row (by its temporary SEQ) as parent; a parent chain may not loop.
            foreach (var r in rows)
                if (J.I(r["親部門SEQ"]) is not 0 and var old && !existing.Contains(old) && temp.TryGetValue(old, out var p)) r["親部門SEQ"] = p;
            var parent = rows.ToDictionary(r => J.I(r[seq]), r => J.I(r["親部門SEQ"]));
            if (parent.Keys.Any(k => Enumerable.Range(0, parent.Count).Aggregate(parent[k], (p, _) => p == k || p == 0 ? p : parent.GetValueOrDefault(p)) == k))
                return J.Error(422, "部門の親子関係が循環しています。");
        }
        var codes = rows.GroupBy(r => J.S(r[d.Code])).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (codes.Count > 0) return J.Ok(new { message = "コードが重複しています。", duplicates = new[] { new { list = d.Table, codes } } }, 400);
        table.RemoveAll(r => J.I(r["事業所SEQ"]) == office);
        table.AddRange(rows);
        return J.Ok(new { created, updated, deleted, skipped = 0, restored = Array.Empty<object>() });
    }

    /// <summary>Import rows are upserted by code within the office the body names.</summary>
    private static IResult Import(Store s, Def d, JsonObject b)
    {
        var office = J.I(b["gallenoSeq"] ?? b["jgyseq"] ?? b["事業所SEQ"]);
        var table = s.T(d.Table);
        var (inserted, updated) = (0, 0);
        foreach (var row in J.Objs(b["rows"]).Select(r => J.Rename(r, null)))
        {
            var doc = J.Find(Rows(table, office), d.Code, J.S(row[d.Code]));
            if (doc == null)
            {
                table.Add(doc = J.Node(new { 事業所SEQ = office }));
                if (d.Seq != null) doc[d.Seq] = s.Next();
                inserted++;
            }
            else updated++;
            J.Set(doc, row);
        }
        if (d.Table == "department")
        {
            var rows = Rows(table, office).ToList();
            foreach (var r in rows.Where(r => r["親部門コード"] != null))
                r["親部門SEQ"] = J.SeqOf(rows, "部門コード", J.S(r["親部門コード"]), "部門SEQ");
        }
        return J.ImportResult(inserted, updated);
    }
}
