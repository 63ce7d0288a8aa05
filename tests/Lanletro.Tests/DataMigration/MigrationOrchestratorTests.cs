using System.Data;
using System.Text;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Shaping;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.DataMigration;

public class MigrationOrchestratorTests
{
    internal static string Q(string query, string key)
        => query.TrimStart('?').Split('&').Select(p => p.Split('=', 2)).First(p => p[0] == key)[1];

    [Fact]
    public async Task Every_registered_exporter_builds_its_tsv_and_goes_up_in_order_before_the_import()
    {
        var api = new MigrationApiHandler();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        var exporters = sp.GetServices<ITableExporter>().OrderBy(e => e.Order).ToList();
        using var scope = sp.CreateScope();

        var result = await scope.ServiceProvider.GetRequiredService<IMigrationOrchestrator>().RunAsync();

        Assert.Equal(new MigrationStartResult(MigrationApiHandler.JobId, 3), result);
        var uploads = api.To("/upload").ToList();
        Assert.Equal(exporters.Select(e => e.LogicalTable), uploads.Select(u => Q(u.Query, "logicalTable")));
        Assert.All(uploads, u => Assert.Equal(MigrationApiHandler.JobId.ToString(), Q(u.Query, "jobId")));
        Assert.EndsWith("/import", api.Calls.Last().Path);
        // The salary-item export joined the system-DB master, and columns this Access lacks were audited.
        Assert.Equal(3, api.To("").Count(c => c.Path.StartsWith("/api/system-db/")));
        Assert.True(sp.GetRequiredService<IMigrationColumnAuditLog>().LastRun!.HasFindings);
    }

    [Fact]
    public async Task A_table_over_4MB_goes_as_several_chunks_with_the_header_only_in_the_first()
    {
        var housing = new DataTable("住居テーブル");
        housing.Columns.Add("事業所コード");
        housing.Columns.Add("名称");
        var name = new string('住', 300);
        for (var i = 0; i < 6000; i++)
        {
            housing.Rows.Add("000001", name);
        }
        var reader = new AccessShapedReader();
        reader.Tables["住居テーブル"] = housing;
        var api = new MigrationApiHandler();
        using var sp = MigrationTestHost.Build(reader, api);
        using var scope = sp.CreateScope();

        await scope.ServiceProvider.GetRequiredService<IMigrationOrchestrator>().RunAsync();

        var chunks = api.To("/upload").Where(u => Q(u.Query, "logicalTable") == "住居マスタ").ToList();
        Assert.Equal(["0", "1"], chunks.Select(c => Q(c.Query, "chunkNo")));
        Assert.All(chunks, c => Assert.InRange(Encoding.UTF8.GetByteCount(c.Body), 1, TsvChunker.DefaultMaxChunkBytes));
        Assert.StartsWith("事業所コード\t住居コード\t住居名称\t住居手当\n000001", chunks[0].Body);
        Assert.StartsWith("000001", chunks[1].Body);
        Assert.Equal(6000, chunks.Sum(c => c.Body.Count(ch => ch == '\n')) - 1);
    }

    [Fact]
    public async Task Verification_sends_every_table_and_returns_the_server_comparison_without_an_import()
    {
        var api = new MigrationApiHandler();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        var tables = sp.GetServices<ITableExporter>().OrderBy(e => e.Order).Select(e => e.LogicalTable).ToList();
        using var scope = sp.CreateScope();

        var results = await scope.ServiceProvider.GetRequiredService<IMigrationVerifier>().VerifyAllAsync();

        Assert.Equal(tables, api.To("/verify/upload").Select(u => Q(u.Query, "logicalTable")));
        Assert.False(Assert.Single(results).Ok);
        Assert.Empty(api.To("/import"));
    }
}
