// Stand-in for the CustomerDb API server: legacy data migration (TSV chunk uploads, import with hub progress, verification).
using System.Text;

namespace Lanletro.ApiStub;

internal static class MigrationApi
{
    /// <summary>A migration or verification job: the uploaded TSV chunks per logical table, and its progress.</summary>
    private sealed class Job
    {
        public readonly Guid Id = Guid.NewGuid();
        public readonly Dictionary<string, SortedDictionary<int, string>> Chunks = new();
        public readonly DateTime StartedAt = DateTime.Now;
        public string Status = "uploading";
        public int TotalTables, CompletedTables;
        public string? CurrentTable, Error;
        public DateTime? CompletedAt;
    }

    public static void Map(WebApplication app, Store s)
    {
        Job? job = null, verify = null;
        // The imported tables: header columns and data rows, as the legacy side sent them.
        var migrated = new Dictionary<string, (string[] Header, List<string> Rows)>();
        var g = app.MapGroup("/api/customerdb/migration");
        g.MapPost("/start", () => s.Do(() =>
        {
            // An upload left behind (the client was closed or its cancel failed) is replaced by the new job.
            if (job is { Status: "importing" }) return J.Error(409, "ほかの移行処理が進行中です。");
            job = new Job();
            _ = s.Hubs.ToCustomer("MigrationStarted", new { jobId = job.Id });
            return J.Ok(new { jobId = job.Id });
        }));
        g.MapPost("/upload", async (HttpRequest r, Guid jobId, string logicalTable, int chunkNo) =>
        {
            var tsv = await new StreamReader(r.Body, Encoding.UTF8).ReadToEndAsync();
            return s.Do(() => Upload(job, jobId, logicalTable, chunkNo, tsv));
        });
        g.MapPost("/cancel", (Guid jobId) => s.Do(() =>
        {
            if (job?.Id != jobId || job.Status != "uploading") return J.Error(409, "取り消せる移行処理がありません。");
            (job.Status, job.CompletedAt) = ("cancelled", DateTime.Now);
            _ = s.Hubs.ToCustomer("MigrationCancelled", new { jobId });
            return Results.NoContent();
        }));
        g.MapPost("/import", (Guid jobId) => s.Do(() =>
        {
            if (job?.Id != jobId || job.Status != "uploading") return J.Error(409, "取り込める移行処理がありません。");
            var current = job;
            (current.Status, current.TotalTables) = ("importing", current.Chunks.Count);
            _ = Task.Run(() => ImportAsync(s, current, migrated));
            return J.Ok(new { totalTables = current.TotalTables });
        }));
        g.MapGet("/status", () => s.Do(() => J.Ok(job == null ? null : new
        {
            jobId = job.Id, status = job.Status, job.TotalTables, job.CompletedTables, job.CurrentTable, job.StartedAt, job.CompletedAt, job.Error,
        })));

        g.MapPost("/verify/begin", () => s.Do(() => J.Ok(new { verifyJobId = (verify = new Job()).Id })));
        g.MapPost("/verify/upload", async (HttpRequest r, Guid verifyJobId, string logicalTable, int chunkNo) =>
        {
            var tsv = await new StreamReader(r.Body, Encoding.UTF8).ReadToEndAsync();
            return s.Do(() => Upload(verify, verifyJobId, logicalTable, chunkNo, tsv));
        });
        g.MapPost("/verify/run", (Guid verifyJobId) => s.Do(() =>
        {
            if (verify?.Id != verifyJobId) return J.Error(409, "検証処理がありません。");
            return J.Ok(verify.Chunks.Select(kv =>
            {
                var expected = Parse(kv.Value);
                var handled = migrated.TryGetValue(kv.Key, out var actual);
                var (missing, extra) = (Missing(expected.Rows, actual.Rows ?? []), Missing(actual.Rows ?? [], expected.Rows));
                return new
                {
                    handled, logicalTable = kv.Key, physicalTable = kv.Key, expectedRows = expected.Rows.Count, actualRows = actual.Rows?.Count ?? 0,
                    missing, extra, comparedColumns = expected.Header.Length, note = handled ? "" : "移行されていないテーブルです。",
                    ok = handled && missing == 0 && extra == 0,
                };
            }));
        }));
    }

    private static IResult Upload(Job? job, Guid id, string table, int chunkNo, string tsv)
    {
        if (job?.Id != id || job.Status != "uploading") return J.Error(409, "受け付けていない移行処理です。");
        (job.Chunks.TryGetValue(table, out var chunks) ? chunks : job.Chunks[table] = new())[chunkNo] = tsv;
        return Results.NoContent();
    }

    /// <summary>Imports table by table, telling the hub after each; completion (or the error) comes last.</summary>
    private static async Task ImportAsync(Store s, Job job, Dictionary<string, (string[] Header, List<string> Rows)> migrated)
    {
        try
        {
            foreach (var table in job.Chunks.Keys.ToList())
            {
                int done;
                lock (s)
                {
                    migrated[table] = Parse(job.Chunks[table]);
                    (job.CurrentTable, done) = (table, ++job.CompletedTables);
                }
                await s.Hubs.ToCustomer("MigrationProgress", new { jobId = job.Id, completedTables = done, totalTables = job.TotalTables, currentTable = table });
            }
        }
        catch (Exception e)
        {
            job.Error = e.Message;
        }
        lock (s) (job.Status, job.CompletedAt) = (job.Error == null ? "completed" : "failed", DateTime.Now);
        await s.Hubs.ToCustomer("MigrationCompleted", new { jobId = job.Id, success = job.Error == null, error = job.Error });
    }

    /// <summary>A table's chunks in order; the first line (of chunk 0) is the header.</summary>
    private static (string[] Header, List<string> Rows) Parse(SortedDictionary<int, string> chunks)
    {
        var lines = chunks.Values.SelectMany(c => c.Split('\n')).Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
        return lines.Count == 0 ? ([], []) : (lines[0].Split('\t'), lines.Skip(1).ToList());
    }

    /// <summary>How many rows of rows have no counterpart in other (as multisets).</summary>
    private static int Missing(List<string> rows, List<string> other)
    {
        var pool = other.GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
        var missing = 0;
        foreach (var r in rows)
        {
            if (pool.GetValueOrDefault(r) is > 0 and var n) pool[r] = n - 1;
            else missing++;
        }
        return missing;
    }
}
