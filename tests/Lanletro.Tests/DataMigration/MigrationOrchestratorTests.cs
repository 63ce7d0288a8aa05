/*
 * Tests the export side of the migration. It covers the orchestrator's full run, where every
 * exporter's TSV is uploaded in Order and then imported, and the splitting of a large table into
 * chunks. It checks three exporters' row shaping on their BuildTsvAsync output, and checks the
 * verifier. Each test builds the plugin's provider with AccessShapedReader, which answers any
 * table not set in Tables with one row of just the office and person codes, and with
 * MigrationApiHandler, which records every call for api.To to filter by path ending.
 */
using System.Data;
using System.Text;
using Lanletro.Domain.DataMigration.Exporters;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Shaping;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanletro.Tests.DataMigration;

public class MigrationOrchestratorTests
{
    /// <summary>
    /// Returns one query parameter's value: for "?jobId=x&amp;chunkNo=1" and key "chunkNo" it gives
    /// "1". Split('=', 2) keeps any later '=' in the value, and First throws when the key is
    /// absent, failing the test.
    /// </summary>
    internal static string Q(string query, string key)
        => query.TrimStart('?').Split('&').Select(p => p.Split('=', 2)).First(p => p[0] == key)[1];

    [Fact]
    public async Task Every_registered_exporter_builds_its_tsv_and_goes_up_in_order_before_the_import()
    {
        var api = new MigrationApiHandler();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        // The expected upload order is the exporters' Order, taken from the same provider the
        // orchestrator runs in.
        var exporters = sp.GetServices<ITableExporter>().OrderBy(e => e.Order).ToList();
        using var scope = sp.CreateScope();

        var result = await scope.ServiceProvider.GetRequiredService<IMigrationOrchestrator>().RunAsync();

        // 3 is the totalTables of the handler's /import answer, paired with the JobId its /start
        // answer gave.
        Assert.Equal(new MigrationStartResult(MigrationApiHandler.JobId, 3), result);
        var uploads = api.To("/upload").ToList();
        Assert.Equal(exporters.Select(e => e.LogicalTable), uploads.Select(u => Q(u.Query, "logicalTable")));
        Assert.All(uploads, u => Assert.Equal(MigrationApiHandler.JobId.ToString(), Q(u.Query, "jobId")));
        // Calls is a queue in arrival order, so its last entry is the import made after all
        // uploads.
        Assert.EndsWith("/import", api.Calls.Last().Path);
        // The salary-item export joined the system-DB master, and columns this Access lacks were audited.
        Assert.Equal(3, api.To("").Count(c => c.Path.StartsWith("/api/system-db/")));
        // The default tables lack every column but the two codes, so the audit has findings to
        // report.
        Assert.True(sp.GetRequiredService<IMigrationColumnAuditLog>().LastRun!.HasFindings);
    }

    [Fact]
    public async Task A_table_over_4MB_goes_as_several_chunks_with_the_header_only_in_the_first()
    {
        var housing = new DataTable("住居テーブル");
        housing.Columns.Add("事業所コード");
        housing.Columns.Add("名称");
        // Each name is 300 three-byte characters, 900 UTF-8 bytes, so 6000 rows come to roughly
        // 5.4 MB, which must go up as exactly chunks 0 and 1.
        var name = new string('住', 300);
        for (var i = 0; i < 6000; i++)
        {
            housing.Rows.Add("000001", name);
        }
        var reader = new AccessShapedReader();
        // The Access table 住居テーブル is uploaded under the logical table 住居マスタ, which the filter
        // below selects.
        reader.Tables["住居テーブル"] = housing;
        var api = new MigrationApiHandler();
        using var sp = MigrationTestHost.Build(reader, api);
        using var scope = sp.CreateScope();

        await scope.ServiceProvider.GetRequiredService<IMigrationOrchestrator>().RunAsync();

        var chunks = api.To("/upload").Where(u => Q(u.Query, "logicalTable") == "住居マスタ").ToList();
        Assert.Equal(["0", "1"], chunks.Select(c => Q(c.Query, "chunkNo")));
        // Each chunk is non-empty and within the chunk limit, counted in UTF-8 bytes.
        Assert.All(chunks, c => Assert.InRange(Encoding.UTF8.GetByteCount(c.Body), 1, TsvChunker.DefaultMaxChunkBytes));
        // The header is the exporter's own column list, not the DataTable's two columns.
        Assert.StartsWith("事業所コード\t住居コード\t住居名称\t住居手当\n000001", chunks[0].Body);
        Assert.StartsWith("000001", chunks[1].Body);
        // The line breaks across both bodies count the header once plus each row once, so
        // subtracting one gives all 6000 rows, none lost or doubled at the cut.
        Assert.Equal(6000, chunks.Sum(c => c.Body.Count(ch => ch == '\n')) - 1);
    }

    [Fact]
    public async Task The_salary_item_export_joins_legacy_items_with_the_system_db_master()
    {
        var api = new MigrationApiHandler();
        // SystemDb bodies are keyed by the last path segment of the request.
        api.SystemDb["salary-item-bases"] = """
            [{"項目分類":"1","項目タイプ":"FA","項目セットID":"S1","項目基礎名称":"手当"},
             {"項目分類":"1","項目タイプ":"ZZ","項目セットID":"S1","項目基礎名称":"新専用"}]
            """;
        api.SystemDb["salary-item-sets"] = """[{"項目セットID":"S1","項目セット連番":3,"項目固定有無":"0"}]""";
        api.SystemDb["salary-item-set-details"] = """
            [{"項目セットID":"S1","項目分類":"1","項目タイプ":"FA"},{"項目セットID":"S1","項目分類":"1","項目タイプ":"ZZ"}]
            """;
        var items = new DataTable("給与項目");
        foreach (var c in new[] { "事業所コード", "給与体系コード", "項目分類", "項目タイプ", "項目番号", "項目名称1" })
        {
            items.Columns.Add(c);
        }
        items.Rows.Add("000001", "1", "1", "FC", "5", "皆勤手当");   // FC is the third member of the FA set
        items.Rows.Add("000001", "1", "1", "QQ", "6", "不明");       // no such type in the master: skipped
        var reader = new AccessShapedReader();
        reader.Tables["給与項目"] = items;
        using var sp = MigrationTestHost.Build(reader, api);

        // The exporter is called on its own, so no upload or import takes place. Single fails
        // unless exactly one KyItemExporter is registered.
        var tsv = await sp.GetServices<ITableExporter>().OfType<KyItemExporter>().Single().BuildTsvAsync(reader);

        var lines = tsv.TrimEnd('\n').Split('\n');
        var header = lines[0].Split('\t');
        // Each data row becomes a map from header name to field; Zip stops at the shorter side, so
        // a short row simply lacks keys.
        var rows = lines.Skip(1).Select(l => header.Zip(l.Split('\t')).ToDictionary(p => p.First, p => p.Second)).ToList();
        // The first row keeps the Access classification and number as key 1:5. The second is set
        // member ZZ, present in the master but absent from the Access rows, keyed from set ID S1,
        // 連番 3, classification 1 and type ZZ.
        Assert.Equal(["1:5", "#SET:S1:3:1:ZZ"], rows.Select(r => r["項目連結キー"]));
        Assert.Equal(("FA", "S1", "3", "皆勤手当", "01"),
            (rows[0]["項目タイプ"], rows[0]["項目セットID"], rows[0]["項目セット連番"], rows[0]["項目名称"], rows[0]["体系グループコード"]));
        Assert.Equal(("ZZ", "新専用"), (rows[1]["項目タイプ"], rows[1]["項目名称"]));
    }

    [Fact]
    public async Task A_fixed_item_already_written_as_a_name_row_is_not_added_again()
    {
        var api = new MigrationApiHandler();
        api.SystemDb["salary-item-bases"] = """
            [{"項目分類":"1","項目タイプ":"JA","項目セットID":"S2","項目基礎名称":"名称手当"},
             {"項目分類":"1","項目タイプ":"JA01","項目セットID":"S2","項目基礎名称":"名称1"}]
            """;
        // Unlike S1 in the previous test, this set has 項目固定有無 "1".
        api.SystemDb["salary-item-sets"] = """[{"項目セットID":"S2","項目セット連番":1,"項目固定有無":"1"}]""";
        api.SystemDb["salary-item-set-details"] = """
            [{"項目セットID":"S2","項目分類":"1","項目タイプ":"JA"},{"項目セットID":"S2","項目分類":"1","項目タイプ":"JA01"}]
            """;
        var items = new DataTable("給与項目");
        foreach (var c in new[] { "事業所コード", "給与体系コード", "項目分類", "項目タイプ", "項目番号", "項目名称1" })
        {
            items.Columns.Add(c);
        }
        items.Rows.Add("000001", "1", "1", "JA", "7", "諸手当");
        var reader = new AccessShapedReader();
        reader.Tables["給与項目"] = items;
        using var sp = MigrationTestHost.Build(reader, api);

        var tsv = await sp.GetServices<ITableExporter>().OfType<KyItemExporter>().Single().BuildTsvAsync(reader);

        // The JA row and its one name row JA01; the fixed JA01 is not injected a second time.
        Assert.Equal(["1:7", "1:7:1"], tsv.TrimEnd('\n').Split('\n').Skip(1).Select(l => l.Split('\t')[2]));
    }

    [Fact]
    public async Task The_resident_tax_fraction_lands_in_the_month_the_office_calendar_pays_it_even_in_January()
    {
        // Builds a table of string columns. Each string[] is passed as the whole params array of
        // Rows.Add, so its entries fill the columns in order.
        static DataTable Table(string name, string[] columns, params string[][] rows)
        {
            var table = new DataTable(name);
            foreach (var c in columns)
            {
                table.Columns.Add(c);
            }
            foreach (var r in rows)
            {
                table.Rows.Add(r);
            }
            return table;
        }
        var reader = new AccessShapedReader();
        reader.Tables["個人基本"] = Table("個人基本", ["事業所コード", "個人コード", "住民税端数控除額", "住民税通常控除額"],
            ["000001", "0001", "1500", "1000"], ["000002", "0001", "2500", "2000"]);
        // 000001 closes on the 25th and pays on the 25th of the next month, its calendar month 11 showing as
        // December: the fraction is paid in January. 000002 pays in the month it closes, calendar month 8.
        reader.Tables["事業所基本"] = Table("事業所基本", ["事業所コード", "給与締日", "給与月度表示", "給与支払日", "給与支払月区分"],
            ["000001", "25", "2", "25", "2"], ["000002", "25", "1", "25", "1"]);
        reader.Tables["事業所カレンダー"] = Table("事業所カレンダー", ["事業所コード", "年月", "労働時間15"],
            ["000001", "180001", "11"], ["000002", "180001", "8"]);
        using var sp = MigrationTestHost.Build(reader, new MigrationApiHandler());

        var tsv = await sp.GetServices<ITableExporter>().OfType<KjnResTaxDtlExporter>().Single().BuildTsvAsync(reader);

        var rows = tsv.TrimEnd('\n').Split('\n').Skip(1).Select(l => l.Split('\t')).ToList();
        // The exporter writes twelve monthly rows for each of the two offices.
        Assert.Equal(24, rows.Count);
        Assert.Equal(["000001\t202601\t1500", "000002\t202508\t2500"],
            rows.Where(r => r[4] is "1500" or "2500").Select(r => $"{r[0]}\t{r[3]}\t{r[4]}"));
        // The other 11 rows of each office carry its usual amount, 22 in all.
        Assert.Equal(22, rows.Count(r => r[4] == (r[0] == "000001" ? "1000" : "2000")));
    }

    [Fact]
    public async Task Dependent_tax_periods_from_the_reason_code_run_newest_first_each_ending_before_the_newer_one()
    {
        var fuyo = new DataTable("扶養マスター");
        foreach (var c in new[] { "事業所コード", "個人コード", "連番", "被扶養者番号", "事由" })
        {
            fuyo.Columns.Add(c);
        }
        fuyo.Rows.Add("000001", "0001", "1", "1", "10000100");   // two yearly groups: 2011 and 2012
        var reader = new AccessShapedReader();
        reader.Tables["扶養マスター"] = fuyo;
        using var sp = MigrationTestHost.Build(reader, new MigrationApiHandler());

        var tsv = await sp.GetServices<ITableExporter>().OfType<KjnFamilyInTaxInfoExporter>().Single().BuildTsvAsync(reader);

        var rows = tsv.TrimEnd('\n').Split('\n').Skip(1).Select(l => l.Split('\t')).ToList();
        // Three periods come out, newest first. The newest is open-ended with 99999999, and each
        // older one ends the day before the next newer one starts.
        Assert.Equal(["20120101-99999999", "20110101-20111231", "20100101-20101231"], rows.Select(r => $"{r[3]}-{r[4]}"));
    }

    [Fact]
    public async Task Verification_sends_every_table_and_returns_the_server_comparison_without_an_import()
    {
        var api = new MigrationApiHandler();
        using var sp = MigrationTestHost.Build(new AccessShapedReader(), api);
        var tables = sp.GetServices<ITableExporter>().OrderBy(e => e.Order).Select(e => e.LogicalTable).ToList();
        using var scope = sp.CreateScope();

        var results = await scope.ServiceProvider.GetRequiredService<IMigrationVerifier>().VerifyAllAsync();

        // Verification uploads go to /verify/upload in exporter Order.
        Assert.Equal(tables, api.To("/verify/upload").Select(u => Q(u.Query, "logicalTable")));
        // The single result is the handler's /verify/run answer for 事業所マスタ, with ok false.
        Assert.False(Assert.Single(results).Ok);
        Assert.Empty(api.To("/import"));
    }
}
