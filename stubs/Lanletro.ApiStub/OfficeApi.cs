// Stand-in for the CustomerDb API server: GALLENO offices (detail, bulk, import, 労保 rows) and office copy jobs.
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class OfficeApi
{
    /// <summary>An office is stored as its detail (事業所SEQ + these sections + rouhoList + syoteiList); the list flattens them.</summary>
    private static readonly string[] Sections = ["basic", "setting", "syaho", "rouhoSet"];

    public static void Map(WebApplication app, Store s)
    {
        var offices = s.T("office");
        JsonObject? Office(int seq) => J.Find(offices, "事業所SEQ", seq);
        var g = app.MapGroup("/api/customerdb/galleno");
        g.MapGet("/list", () => s.Do(() => J.Ok(offices.Select(o => Flat(s, o)).OrderBy(o => J.S(o["事業所コード"])))));
        g.MapGet("/code-exists", (string code, int? excludeSeq) => s.Do(() =>
            J.Ok(new { exists = offices.Any(o => Code(o) == code && J.I(o["事業所SEQ"]) != excludeSeq) })));
        g.MapGet("/calcclassifications", () => s.Do(() => J.Ok(offices.SelectMany(o => J.Objs(o["rouhoList"]).Select(r => new
        {
            事業所SEQ = J.I(o["事業所SEQ"]), 労保関係計算区分 = J.S(r["労保関係計算区分"]) ?? "", 労保関係消滅年月日 = J.D(r["労保関係消滅年月日"]),
        })))));
        g.MapGet("/{seq:int}/detail", (int seq) => s.Do(() => Office(seq) is { } o ? J.Ok(o) : Results.NotFound()));
        g.MapGet("/{seq:int}/address", (int seq) => s.Do(() =>
            Office(seq) is { } o ? J.Ok(new { 都道府県コード = J.S(o["basic"]?["都道府県コード"]) }) : Results.NotFound()));
        foreach (var (route, table, seq, code, name) in new[]
        {
            ("kenpo-union", "kenpo-union", "健保組合SEQ", "健保組合コード", "健保組合名称"),
            ("kikin-org", "kikin-org", "基金団体SEQ", "基金団体コード", "基金団体名称"),
            ("jimu-union", "jimu-union", "事務組合SEQ", "事務組合コード", "事務組合名称"),
        })
        {
            g.MapGet($"/{route}-options", () => s.Do(() => J.Ok(s.T(table).OrderBy(r => J.S(r[code]))
                .Select(r => new { SEQ = J.I(r[seq]), コード = J.S(r[code]), 名称 = J.S(r[name]) }))));
        }
        g.MapPost("/detail", (HttpContext c, JsonObject b) => s.Do(() => Save(s, c.Me(), null, b)));
        g.MapPut("/{seq:int}/detail", (HttpContext c, int seq, JsonObject b) => s.Do(() => Save(s, c.Me(), seq, b)));
        g.MapPut("/bulk", (JsonObject b) => s.Do(() =>
        {
            var items = J.Objs(b["items"]).ToList();
            var failedSeqs = items.Select(i => J.I(i["事業所SEQ"])).Where(seq => Office(seq) == null).ToList();
            foreach (var item in items.Where(i => Office(J.I(i["事業所SEQ"])) != null))
                foreach (var (k, v) in item.Where(p => p.Key != "事業所SEQ")) Put(Office(J.I(item["事業所SEQ"]))!, k, v, "basic");
            return J.Ok(new { requested = items.Count, updated = items.Count - failedSeqs.Count, skipped = 0, failed = failedSeqs.Count, failedSeqs });
        }));
        g.MapDelete("/{seq:int}", (int seq) => s.Do(() =>
        {
            if (offices.RemoveAll(o => J.I(o["事業所SEQ"]) == seq) == 0) return J.Error(404, "事業所がありません。");
            foreach (var t in OfficeMastersApi.Defs.Select(d => d.Table).Append("syotei-work").Append("authority"))
                s.T(t).RemoveAll(r => J.I(r["事業所SEQ"] ?? r["gallenoSeq"]) == seq);
            return Results.NoContent();
        }));
        g.MapPost("/import", (HttpContext c, JsonObject b) => s.Do(() => Import(s, c.Me(), b)));

        var jobs = s.T("copy-jobs");
        g.MapPost("/{seq:int}/copy", (HttpContext c, int seq, string? userName, JsonObject b) => s.Do(() =>
        {
            if (Office(seq) is not { } src) return J.Error(404, "コピー元の事業所がありません。");
            if (offices.Any(o => Code(o) == J.S(b["事業所コード"]))) return J.Error(409, "事業所コードが既に使われています。");
            var job = J.Node(new
            {
                jobId = Guid.NewGuid(), 状態 = "実行中", 全ステップ数 = OfficeMastersApi.Defs.Length + 2, 完了ステップ数 = 0,
                sourceCode = Code(src), sourceName = J.S(src["basic"]?["事業所名称"]), targetCode = J.S(b["事業所コード"]), targetName = J.S(b["事業所名称"]),
            });
            jobs.Add(job);
            var me = c.Me();
            _ = Task.Run(() => CopyAsync(s, job, src, b, userName, me));
            return J.Ok(new { jobId = J.S(job["jobId"]) }, 202);
        }));
        g.MapGet("/copy-jobs/active", () => s.Do(() => J.Ok(jobs.Where(j => J.S(j["状態"]) == "実行中"))));
        g.MapGet("/copy-jobs/{jobId:guid}", (Guid jobId) => s.Do(() =>
            J.Find(jobs, "jobId", jobId) is { } j ? J.Ok(j) : J.Error(404, "コピー処理がありません。")));

        app.MapGet("/api/customerdb/jgydetailrouho/keys", () => s.Do(() => J.Ok(offices.SelectMany(o =>
            J.Objs(o["rouhoList"]).Select(r => new { 事業所コード = Code(o), 事業所労保コード = J.S(r["事業所労保コード"]) })))));
        app.MapPost("/api/customerdb/jgydetailrouho/import", (JsonObject b) => s.Do(() => ImportRouho(s, b)));
    }

    /// <summary>The list row of an office (OfficeDto, also read as the office-select records).</summary>
    internal static JsonObject Flat(Store s, JsonObject doc)
    {
        var o = J.Node(new { 事業所SEQ = J.I(doc["事業所SEQ"]) });
        foreach (var section in Sections.Select(x => doc[x]).OfType<JsonObject>()) J.Set(o, section);
        o["契約満期"] = J.D(o["契約終了日"]) < DateTime.Today;
        o["健保組合名称"] = J.S(J.Find(s.T("kenpo-union"), "健保組合SEQ", J.S(o["健保組合SEQ"]))?["健保組合名称"]);
        o["基金団体名称"] = J.S(J.Find(s.T("kikin-org"), "基金団体SEQ", J.S(o["基金_団体SEQ"]))?["基金団体名称"]);
        return o;
    }

    private static string? Code(JsonObject office) => J.S(office["basic"]?["事業所コード"]);

    private static JsonObject Section(JsonObject doc, string name) => doc[name] as JsonObject ?? (JsonObject)(doc[name] = J.New())!;

    /// <summary>Sets a flat field in the section that already holds it, else in fallback.</summary>
    private static void Put(JsonObject doc, string key, JsonNode? value, string fallback)
        => (Sections.Select(x => doc[x]).OfType<JsonObject>().FirstOrDefault(x => x.ContainsKey(key)) ?? Section(doc, fallback))[key] = value?.DeepClone();

    /// <summary>New office (POST, whole work) or changed sections (PUT); 労保 row changes; provisional and edited 事業場.</summary>
    private static IResult Save(Store s, string me, int? seq, JsonObject b)
    {
        var offices = s.T("office");
        var work = b["work"] as JsonObject ?? J.New();
        var old = seq == null ? null : J.Find(offices, "事業所SEQ", seq);
        if (seq != null && old == null) return J.Error(404, "事業所がありません。");
        var doc = old == null ? J.Copy(work) : J.Copy(old);
        if (old != null)
            foreach (var (k, v) in work.Where(p => p.Value != null && p.Key != "事業所SEQ")) doc[k] = v!.DeepClone();
        var office = seq ?? s.Next();
        doc["事業所SEQ"] = office;
        if (offices.Any(o => o != old && Code(o) == Code(doc)))
            return J.Ok(new { message = "事業所コードが既に使われています。", reason = "officeCodeDuplicate" }, 409);

        var rouho = J.Objs(doc["rouhoList"]).Select(J.Copy).ToList();
        var (inserted, updated, deleted) = (0, 0, 0);
        if (b["changes"] is JsonObject ch)
        {
            var dels = (ch["deleted"] as JsonArray ?? []).Select(J.I).ToHashSet();
            deleted = rouho.RemoveAll(r => dels.Contains(J.I(r["事業所労保SEQ"])));
            foreach (var u in J.Objs(ch["updated"]))
            {
                var i = rouho.FindIndex(r => J.I(r["事業所労保SEQ"]) == J.I(u["事業所労保SEQ"]));
                if (i >= 0) (rouho[i], updated) = (J.Copy(u), updated + 1);
            }
            rouho.AddRange(J.Objs(ch["inserted"]).Select(J.Copy));
            inserted = J.Objs(ch["inserted"]).Count();
        }
        var locations = s.T("location");
        var newSeqs = new Dictionary<int, int>();
        foreach (var l in J.Objs(b["provisionalLocations"]))
        {
            var row = J.Copy(l);
            row["事業場SEQ"] = newSeqs[J.I(l["事業場SEQ"])] = s.Next();
            row["事業所SEQ"] = office;
            locations.Add(row);
        }
        foreach (var l in J.Objs(b["existingLocationUpdates"]))
            if (J.Find(OfficeMastersApi.Rows(locations, office), "事業場SEQ", J.I(l["事業場SEQ"])) is { } row) J.Set(row, l);
        var gone = (b["existingLocationDeletes"] as JsonArray ?? []).Select(J.I).ToHashSet();
        locations.RemoveAll(l => J.I(l["事業所SEQ"]) == office && gone.Contains(J.I(l["事業場SEQ"])));
        foreach (var r in rouho)
        {
            if (J.I(r["事業所労保SEQ"]) <= 0) r["事業所労保SEQ"] = s.Next();
            if (J.I(r["事業場SEQ"]) is not 0 and var temp && newSeqs.TryGetValue(temp, out var l)) r["事業場SEQ"] = l;
        }
        doc["rouhoList"] = J.Arr(rouho);

        if (old != null) offices[offices.IndexOf(old)] = doc;
        else
        {
            offices.Add(doc);
            s.T("authority").Add(J.Node(new { userId = me, gallenoSeq = office }));
        }
        return J.Ok(new { 事業所SEQ = office, inserted, updated, deleted, skipped = 0, restored = Array.Empty<object>() });
    }

    /// <summary>Office import: row i of office / officeSetting / officeSyaho / officeRouhoSetting is one office, by 事業所コード.</summary>
    private static IResult Import(Store s, string me, JsonObject b)
    {
        var offices = s.T("office");
        var parts = new[] { ("office", "basic"), ("officeSetting", "setting"), ("officeSyaho", "syaho"), ("officeRouhoSetting", "rouhoSet") }
            .Select(p => (Rows: J.Objs(b[p.Item1]).ToList(), Section: p.Item2)).ToList();
        var (inserted, updated) = (0, 0);
        for (var i = 0; i < parts[0].Rows.Count; i++)
        {
            var code = J.S(parts[0].Rows[i]["事業所コード"]);
            var doc = offices.FirstOrDefault(o => Code(o) == code);
            if (doc == null)
            {
                offices.Add(doc = J.Node(new { 事業所SEQ = s.Next(), rouhoList = Array.Empty<object>(), syoteiList = Array.Empty<object>() }));
                s.T("authority").Add(J.Node(new { userId = me, gallenoSeq = J.I(doc["事業所SEQ"]) }));
                inserted++;
            }
            else updated++;
            foreach (var (rows, section) in parts.Where(p => i < p.Rows.Count))
                foreach (var (k, v) in J.Rename(rows[i], null)) Put(doc, k, v, section);
            var syaho = Section(doc, "syaho");
            if (syaho["健保組合コード"] != null) syaho["健保組合SEQ"] = J.SeqOf(s.T("kenpo-union"), "健保組合コード", J.S(syaho["健保組合コード"]), "健保組合SEQ");
            if (syaho["基金団体コード"] != null) syaho["基金_団体SEQ"] = J.SeqOf(s.T("kikin-org"), "基金団体コード", J.S(syaho["基金団体コード"]), "基金団体SEQ");
        }
        return J.ImportResult(inserted, updated);
    }

    /// <summary>労保 rows by 事業所コード + 事業所労保コード; the codes they name are resolved to SEQs.</summary>
    private static IResult ImportRouho(Store s, JsonObject b)
    {
        var (inserted, updated, failed) = (0, 0, new List<object>());
        foreach (var (raw, index) in J.Objs(b["rows"]).Select((r, i) => (r, i)))
        {
            var row = J.Rename(raw, null);
            if (s.T("office").FirstOrDefault(o => Code(o) == J.S(row["事業所コード"])) is not { } doc)
            {
                failed.Add(new { index, reason = "事業所がありません。" });
                continue;
            }
            var office = J.I(doc["事業所SEQ"]);
            var list = doc["rouhoList"] as JsonArray ?? (JsonArray)(doc["rouhoList"] = new JsonArray())!;
            var entry = J.Find(J.Objs(list), "事業所労保コード", J.S(row["事業所労保コード"]));
            if (entry == null)
            {
                list.Add(entry = J.Node(new { 事業所労保SEQ = s.Next() }));
                inserted++;
            }
            else updated++;
            J.Set(entry, row, "事業所コード");
            foreach (var date in new[] { "労保関係成立年月日", "労保関係消滅年月日" }) entry[date] = J.D(row[date]);
            var location = J.Find(OfficeMastersApi.Rows(s.T("location"), office), "事業場コード", J.S(row["事業場コード"]));
            entry["事業場SEQ"] = J.I(location?["事業場SEQ"]);
            entry["事業場名称"] = J.S(location?["事業場名称"]);
            var union = J.Find(s.T("jimu-union"), "事務組合コード", J.S(row["事務組合コード"]));
            entry["事務組合SEQ"] = J.I(union?["事務組合SEQ"]);
            entry["事務組合銀行SEQ"] = J.SeqOf(J.Objs(union?["bankAccounts"]), "事務組合口座コード", J.S(row["事務組合銀行コード"]), "事務組合口座SEQ");
            entry["取引銀行SEQ"] = J.SeqOf(OfficeMastersApi.Rows(s.T("transbank"), office), "取引銀行コード", J.S(row["取引銀行コード"]), "取引銀行SEQ");
        }
        return J.ImportResult(inserted, updated, failed);
    }

    /// <summary>Copies the office and, step by step, each of its masters to a new office, telling the hub as it goes.</summary>
    private static async Task CopyAsync(Store s, JsonObject job, JsonObject src, JsonObject req, string? userName, string me)
    {
        var jobId = J.S(job["jobId"]);
        var (from, total) = (J.I(src["事業所SEQ"]), J.I(job["全ステップ数"]));
        await s.Hubs.ToCustomer("GallenoCopyStarted", new
        {
            jobId, userName, sourceCode = J.S(job["sourceCode"]), sourceName = J.S(job["sourceName"]), targetCode = J.S(job["targetCode"]), targetName = J.S(job["targetName"]),
        });
        string? error = null;
        try
        {
            var steps = new List<(string Label, Action Run)>();
            var to = 0;
            var maps = new Dictionary<string, Dictionary<int, int>>();
            steps.Add(("事業所", () =>
            {
                var doc = J.Copy(src);
                doc["事業所SEQ"] = to = s.Next();
                J.Set(Section(doc, "basic"), req);
                s.T("office").Add(doc);
                s.T("authority").Add(J.Node(new { userId = me, gallenoSeq = to }));
            }));
            foreach (var d in OfficeMastersApi.Defs)
            {
                steps.Add((d.Label, () =>
                {
                    var map = maps[d.Table] = new Dictionary<int, int>();
                    foreach (var row in OfficeMastersApi.Rows(s.T(d.Table), from).ToList())
                    {
                        var copy = J.Copy(row);
                        copy["事業所SEQ"] = to;
                        if (d.Seq != null) copy[d.Seq] = map[J.I(row[d.Seq])] = s.Next();
                        s.T(d.Table).Add(copy);
                    }
                }));
            }
            steps.Add(("年度別所定労働・参照の付け替え", () =>
            {
                int Map(string table, JsonNode? seq) => maps[table].GetValueOrDefault(J.I(seq));
                foreach (var w in OfficeMastersApi.Rows(s.T("syotei-work"), from).ToList())
                    s.T("syotei-work").Add(J.Set(J.Copy(w), J.Node(new { 事業所SEQ = to, 所定労働SEQ = Map("syotei", w["所定労働SEQ"]) })));
                foreach (var dep in OfficeMastersApi.Rows(s.T("department"), to)) dep["親部門SEQ"] = Map("department", dep["親部門SEQ"]);
                foreach (var r in J.Objs(J.Find(s.T("office"), "事業所SEQ", to)?["rouhoList"]))
                {
                    r["事業所労保SEQ"] = s.Next();
                    r["事業場SEQ"] = Map("location", r["事業場SEQ"]);
                    r["取引銀行SEQ"] = Map("transbank", r["取引銀行SEQ"]);
                }
            }));
            foreach (var ((label, run), i) in steps.Select((step, i) => (step, i)))
            {
                lock (s)
                {
                    run();
                    job["完了ステップ数"] = i + 1;
                    job["進捗ステップ名"] = label;
                }
                await s.Hubs.ToCustomer("GallenoCopyProgress", new { jobId, completedSteps = i + 1, totalSteps = total, currentStep = label });
            }
            lock (s) J.Set(job, J.Node(new { 状態 = "成功", 新事業所SEQ = to }));
        }
        catch (Exception e)
        {
            error = e.Message;
            lock (s) J.Set(job, J.Node(new { 状態 = "失敗", エラーメッセージ = e.Message }));
        }
        await s.Hubs.ToCustomer("GallenoCopyCompleted", new { jobId, userName, success = error == null, error });
    }
}
