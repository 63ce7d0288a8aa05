// Stand-in for the CustomerDb API server: the CMN masters 健保組合, 厚生年金基金団体 and 労働保険事務組合 with their rates.
using System.Text.Json.Nodes;

namespace Lanletro.ApiStub;

internal static class CmnApi
{
    /// <summary>A master keyed by code; Wire renames the English names some bodies use to the DTO names.</summary>
    private sealed record Master(string Table, string Seq, string Code, string? RateSeq, Dictionary<string, string>? Wire = null);

    private static readonly string[] SubLists = ["rates", "rateChanges", "rateDraft", "rohoNumbers", "bankAccounts", "changedFields"];

    private static readonly Master Kenpo = new("kenpo-union", "健保組合SEQ", "健保組合コード", "健保組合料率SEQ", Names(
        "kenpoUnionCode=健保組合コード kenpoUnionName=健保組合名称 insuranceNumber=保険者番号 prefectureCode=都道府県コード postalCode=郵便番号 "
        + "address1=住所1 address2=住所2 tel=電話番号 fax=FAX番号 kousaiNursingRateA=健組介護保険料調整方法 kousaiKaisokiChoseiKeisan=健組調整保険料調整方法 note=メモ"));

    private static readonly Master Kikin = new("kikin-org", "基金団体SEQ", "基金団体コード", "基金団体料率SEQ", Names(
        "team=基金団体コード dantaiName=基金団体名称 fundNo=基金番号 kenNo=都道府県コード zip=郵便番号 address1=住所1 address2=住所2 "
        + "address3=住所3 tel=電話番号 fax=FAX番号 kyosaiKbn=共済区分"));

    private static readonly Master Jimu = new("jimu-union", "事務組合SEQ", "事務組合コード", null);

    public static void Map(WebApplication app, Store s)
    {
        foreach (var m in new[] { Kenpo, Kikin, Jimu })
        {
            var rows = s.T(m.Table);
            var g = app.MapGroup($"/api/customerdb/{m.Table}");
            g.MapGet("/list", () => s.Do(() => J.Ok(rows.OrderBy(r => J.S(r[m.Code])).Select(r => J.Without(r, SubLists)))));
            g.MapGet("/{code}", (string code) => s.Do(() => J.Find(rows, m.Code, code) is { } r ? J.Ok(J.Without(r, SubLists)) : Results.NotFound()));
            g.MapPost("/", (JsonObject body) => s.Do(() =>
            {
                var b = J.Rename(body, m.Wire);
                if (J.Find(rows, m.Code, J.S(b[m.Code])) != null) return J.Error(409, "コードが既に登録されています。");
                var doc = J.Without(b, SubLists);
                doc[m.Seq] = s.Next();
                var rates = J.Objs(b["rates"]).Concat(J.Objs(b["rateDraft"] is JsonObject d ? new JsonArray(d.DeepClone()) : null));
                if (m.RateSeq != null && SetRates(s, m, doc, rates) is { } conflict) return conflict;
                SetSubLists(s, doc, b);
                rows.Add(doc);
                return J.Ok(new { seq = J.I(doc[m.Seq]) });
            }));
            g.MapPut("/{code}", (string code, JsonObject body) => s.Do(() =>
            {
                if (J.Find(rows, m.Code, code) is not { } row) return Results.NotFound();
                var b = J.Rename(body, m.Wire);
                var doc = J.Copy(row);
                J.Apply(doc, b, SubLists);
                if (rows.Any(r => r != row && J.S(r[m.Code]) == J.S(doc[m.Code]))) return J.Error(409, "コードが既に登録されています。");
                var (inserted, deleted) = (0, 0);
                if (m.RateSeq != null && b["rates"] is JsonArray all)
                {
                    (inserted, deleted) = (all.Count, J.Objs(doc["rates"]).Count());
                    if (SetRates(s, m, doc, J.Objs(all)) is { } conflict) return conflict;
                }
                else if (m.RateSeq != null && b["rateChanges"] is JsonObject ch)
                {
                    var dels = (ch["deleteSeqs"] as JsonArray ?? []).Select(J.I).ToHashSet();
                    var kept = J.Objs(doc["rates"]).Where(r => !dels.Contains(J.I(r[m.RateSeq]))).Select(J.Copy)
                        .Select(r => J.Objs(ch["updates"]).FirstOrDefault(u => J.I(u[m.RateSeq]) == J.I(r[m.RateSeq])) ?? r);
                    (inserted, deleted) = (J.Objs(ch["adds"]).Count(), dels.Count);
                    if (SetRates(s, m, doc, kept.Concat(J.Objs(ch["adds"])).ToList()) is { } conflict) return conflict;
                }
                SetSubLists(s, doc, b);
                rows[rows.IndexOf(row)] = doc;
                return J.Ok(new { updated = 1, inserted, deleted, skipped = 0 });
            }));
            g.MapDelete("/{code}", (string code) => s.Do(() => rows.RemoveAll(r => J.S(r[m.Code]) == code) > 0 ? Results.NoContent() : Results.NotFound()));
            g.MapPost("/import", (JsonObject b) => s.Do(() =>
            {
                var (inserted, updated) = (0, 0);
                foreach (var row in J.Objs(b["rows"]).Select(r => J.Rename(r, m.Wire)))
                {
                    var doc = J.Find(rows, m.Code, J.S(row[m.Code]));
                    if (doc == null)
                    {
                        rows.Add(doc = J.New());
                        doc[m.Seq] = s.Next();
                        inserted++;
                    }
                    else updated++;
                    J.Set(doc, row);
                }
                return J.ImportResult(inserted, updated);
            }));
            if (m.RateSeq != null) MapRates(g, s, m, rows);
        }

        var jimu = s.T(Jimu.Table);
        app.MapGet("/api/customerdb/jimu-union/{code}/roho-numbers", (string code) => s.Do(() =>
            J.Find(jimu, Jimu.Code, code) is { } r ? J.Ok(r["rohoNumbers"] ?? new JsonArray()) : Results.NotFound()));
        app.MapGet("/api/customerdb/jimu-union/{code}/bank-accounts", (string code) => s.Do(() =>
            J.Find(jimu, Jimu.Code, code) is { } r ? J.Ok(r["bankAccounts"] ?? new JsonArray()) : Results.NotFound()));
        app.MapGet("/api/customerdb/kikin-org/konen-rate", (string asOfDate) => s.Do(() =>
        {
            var rates = s.T("konen-rates").Where(r => J.D(r["適用開始日"]) <= J.D(asOfDate)).ToList();
            var start = rates.Max(r => J.D(r["適用開始日"]));
            return J.Ok(rates.Where(r => J.D(r["適用開始日"]) == start));
        }));
    }

    private static void MapRates(RouteGroupBuilder g, Store s, Master m, List<JsonObject> rows)
    {
        IEnumerable<JsonObject> Rates(JsonObject doc) => J.Objs(doc["rates"]).OrderBy(r => J.D(r["適用開始日"]));
        g.MapGet("/{code}/rates", (string code) => s.Do(() => J.Find(rows, m.Code, code) is { } r ? J.Ok(Rates(r)) : Results.NotFound()));
        g.MapPut("/{code}/with-rates", (string code, JsonObject body) => s.Do(() =>
        {
            if (J.Find(rows, m.Code, code) is not { } row) return Results.NotFound();
            var b = J.Rename(body, m.Wire);
            var doc = J.Set(J.Copy(row), b, SubLists);
            if (rows.Any(r => r != row && J.S(r[m.Code]) == J.S(doc[m.Code]))) return J.Error(409, "コードが既に登録されています。");
            if (SetRates(s, m, doc, J.Objs(b["rates"])) is { } conflict) return conflict;
            rows[rows.IndexOf(row)] = doc;
            return Results.NoContent();
        }));
        if (m != Kenpo) return;
        g.MapGet("/{code}/rate", (string code, string? startDate) => s.Do(() =>
        {
            if (J.Find(rows, m.Code, code) is not { } r) return Results.NotFound();
            var rates = Rates(r).ToList();
            return J.Ok(startDate != null ? rates.FirstOrDefault(x => J.D(x["適用開始日"]) == J.D(startDate))
                : rates.LastOrDefault(x => J.D(x["適用開始日"]) <= DateTime.Today) ?? rates.FirstOrDefault());
        }));
        g.MapGet("/{code}/rate/periods", (string code) => s.Do(() => J.Find(rows, m.Code, code) is { } r
            ? J.Ok(Rates(r).Reverse().Select(x => new { 適用開始日 = J.S(x["適用開始日"]) })) : Results.NotFound()));
        g.MapPost("/{code}/rate", (string code, JsonObject b) => s.Do(() =>
        {
            if (J.Find(rows, m.Code, code) is not { } row) return Results.NotFound();
            var rates = J.Objs(row["rates"]).Select(J.Copy).ToList();
            var isNew = J.S(b["isNewPeriod"]) == "true";
            var same = rates.FindIndex(r => !isNew && (J.I(r[m.RateSeq!]) == J.I(b[m.RateSeq!]) || J.S(r["適用開始日"]) == J.S(b["適用開始日"])));
            if (same < 0) rates.Add(b);
            else rates[same] = J.Set(J.Copy(rates[same]), b, m.RateSeq!);
            return SetRates(s, m, row, rates) ?? Results.NoContent();
        }));
    }

    /// <summary>Replaces doc's rates, giving new ones a SEQ; two rates with one start month are refused (400 duplicates).</summary>
    private static IResult? SetRates(Store s, Master m, JsonObject doc, IEnumerable<JsonObject> rates)
    {
        var list = rates.Select(r => J.Without(r, "isNewPeriod")).ToList();
        var duplicates = list.GroupBy(r => J.S(r["適用開始日"])).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (duplicates.Count > 0) return J.Ok(new { message = "適用開始月が重複しています。", duplicates }, 400);
        foreach (var r in list.Where(r => J.I(r[m.RateSeq!]) <= 0)) r[m.RateSeq!] = s.Next();
        doc["rates"] = J.Arr(list);
        return null;
    }

    /// <summary>The 事務組合 lists: replaced whole when the body carries them; new bank accounts get a SEQ.</summary>
    private static void SetSubLists(Store s, JsonObject doc, JsonObject b)
    {
        if (b["rohoNumbers"] is JsonArray roho) doc["rohoNumbers"] = roho.DeepClone();
        if (b["bankAccounts"] is not JsonArray banks) return;
        var list = J.Objs(banks).Select(J.Copy).ToList();
        foreach (var a in list.Where(a => J.I(a["事務組合口座SEQ"]) <= 0)) a["事務組合口座SEQ"] = s.Next();
        doc["bankAccounts"] = J.Arr(list);
    }

    private static Dictionary<string, string> Names(string pairs) => pairs.Split(' ')
        .Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
}
