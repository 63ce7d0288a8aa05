/*
 * Checks the in-memory master services, registered the same way the host registers them, through
 * full create, edit, list and delete cycles. Each of these tests resolves its services from its
 * own provider built by Host(). The location, trans bank and syotei tests also try to save a code
 * another row already holds and expect the service's duplicate exception. The last theory builds a
 * separate provider against a stub API server, with an HTTP handler that fails one static master.
 * It then checks that a second EnsureWarmedAsync loads the master that failed the first time.
 */
using System.Net;
using Lanletro.ApiStub;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.Tests.CMN;
using Lanletro.Tests.Galleno.Pages;
using Lanletro.Tests.Shared.Services;
using Xunit;

namespace Lanletro.Tests.Galleno;

/// <summary>
/// Masters saved through the in-memory services, registered as the host does in skip-login mode; the static masters
/// the office screens read, loaded from the API stand-in.
/// </summary>
public class GallenoMasterSaveTests
{
    /// <summary>
    /// Existing office sequence 1; every service call in these tests is scoped to this office.
    /// </summary>
    private static readonly GallenoSeq Office = GallenoSeq.Existing(1);

    /// <summary>
    /// Builds a new provider on each call, so services resolved in different tests come from
    /// different containers.
    /// </summary>
    private static ServiceProvider Host() => GallenoPageContext.AddHostServices(new ServiceCollection()).BuildServiceProvider();

    [Fact]
    public async Task Location_is_created_edited_and_deleted_and_a_taken_code_is_refused()
    {
        var locations = Host().GetRequiredService<ILocationService>();
        var edit = new LocationEditWork { 事業場コード = LocationCode.FromInput("3"), 事業場名称 = "福岡営業所" };

        // The SEQ returned here is the key used for the later update, lookup and delete.
        var seq = await locations.CreateAsync(Office, CreateLocationRequest.FromInput(edit));
        edit.事業場名称 = "福岡支店";
        // The field-name list names 事業場名称 as the only changed field.
        await locations.UpdateAsync(Office, seq, UpdateLocationRequest.FromInput(edit, ["事業場名称"]));
        Assert.Equal("福岡支店", (await locations.GetListAsync(Office)).Single(r => r.事業場SEQ == seq).事業場名称);

        // The edit still carries code "3", which the row created above now holds, so a second
        // create must be refused.
        await Assert.ThrowsAsync<LocationCodeDuplicateException>(() => locations.CreateAsync(Office, CreateLocationRequest.FromInput(edit)));
        await locations.DeleteAsync(Office, seq);
        Assert.DoesNotContain(await locations.GetListAsync(Office), r => r.事業場SEQ == seq);
    }

    [Fact]
    public async Task Trans_bank_sends_only_changed_fields_and_refuses_a_taken_code()
    {
        var banks = Host().GetRequiredService<ITransBankService>();
        var edit = new TransBankEdit("03", "0009", "200", "1", "1111111", "口座", "ｺｳｻﾞ", "");

        var seq = await banks.CreateAsync(Office, CreateTransBankRequest.FromInput(edit));
        // Diffing an edit against itself yields null, meaning there is nothing to send.
        Assert.Null(UpdateTransBankRequest.Diff(edit, edit, migrateBaseline: false));
        // ChangedFields comes back as 取引銀行コード then 口座番号, the order asserted on the next line.
        var update = UpdateTransBankRequest.Diff(edit, edit with { 口座番号 = "2222222", 取引銀行コード = "1" }, migrateBaseline: false)!;
        Assert.Equal(["取引銀行コード", "口座番号"], update.ChangedFields);
        // The test expects code "1" to be held by another row of this office, so the two-field
        // update must be refused.
        await Assert.ThrowsAsync<TransBankCodeDuplicateException>(() => banks.UpdateAsync(Office, seq, update));
        // Only the account number differs here, so the code stays out of the request.
        await banks.UpdateAsync(Office, seq, UpdateTransBankRequest.Diff(edit, edit with { 口座番号 = "2222222" }, false)!);

        var saved = (await banks.GetListAsync(Office)).Single(r => r.取引銀行SEQ == seq);
        // The code is still "3" and the name is unchanged, which shows the refused update wrote
        // nothing.
        Assert.Equal(("3", "2222222", "口座"), (saved.取引銀行コード, saved.口座番号, saved.口座名義));
        await banks.DeleteAsync(Office, seq);
        Assert.DoesNotContain(await banks.GetListAsync(Office), r => r.取引銀行SEQ == seq);
    }

    [Fact]
    public async Task Syotei_is_created_with_a_work_year_edited_and_deleted_and_a_taken_code_is_refused()
    {
        var sp = Host();
        var syotei = sp.GetRequiredService<ISyoteiService>();
        var work = sp.GetRequiredService<ISyoteiWorkService>();
        // Code input "3" is listed as "03", as asserted below.
        var edit = new SyoteiEdit("3", "夜勤", "04", "0401", "0", "6", 420, BaseMonthOffset.当月);
        var year = new SaveSyoteiWorkRequest { 新規年度 = true, 所定労働年度 = "2026", 年平均所定労働日数 = 20m, 年平均所定労働時間 = 8400, 年間休日数 = 120 };

        var seq = await syotei.CreateWithYearsAsync(Office, CreateSyoteiRequest.FromInput(edit), [year]);
        // The update re-sends the same year with 125 holidays. Assert.Single below shows it
        // replaces the year rather than adding a second one, even though 新規年度 is still true in the
        // copy.
        await syotei.UpdateWithYearsAsync(Office, seq, CreateSyoteiRequest.FromInput(edit with { 所定労働名称 = "夜間勤務" }), [year with { 年間休日数 = 125 }]);

        var row = (await syotei.GetListAsync(Office)).Single(r => r.所定労働SEQ == seq);
        Assert.Equal(("03", "夜間勤務", "2026"), (row.所定労働コード, row.所定労働名称, Assert.Single(row.年度設定区分).所定労働年度));
        // GetLatestAsync returns the year as saved by the update, not the 120 from the create.
        Assert.Equal(125, (await work.GetLatestAsync(Office, seq))!.Year.年間休日数);
        // The test expects code "01" to belong to an existing row, so this create fails before the
        // empty year list matters.
        var dup = await Assert.ThrowsAsync<SyoteiCodeDuplicateException>(() => syotei.CreateWithYearsAsync(Office, CreateSyoteiRequest.FromInput(edit with { 所定労働コード = "01" }), []));
        Assert.Equal(SyoteiValidation.CodeDuplicateMessage, dup.Message);
        await syotei.DeleteAsync(Office, seq);
        Assert.DoesNotContain(await syotei.GetListAsync(Office), r => r.所定労働SEQ == seq);
    }

    [Fact]
    public async Task Syotei_rows_imported_as_new_each_get_a_seq_so_one_can_be_renamed_alone()
    {
        var syotei = Host().GetRequiredService<ISyoteiService>();
        SyoteiImportRowDto Row(string code) => new() { 所定労働コード = code, 所定労働名称 = "夜勤" + code, 所定労働起算月度 = "04", 所定労働起算日付 = "0401" };

        // Neither imported row carries a SEQ, so the import must give each its own for the code
        // lookup below to find two separate rows.
        await syotei.ImportAsync([Row("03"), Row("04")], 1);
        var seq = (await syotei.GetListAsync(Office)).Single(r => r.所定労働コード == "04").所定労働SEQ;
        // SaveBulkAsync returns 1, the number of rows it saved; only the name is set on the item.
        Assert.Equal(1, await syotei.SaveBulkAsync(Office, [new BulkSyoteiItem { 所定労働SEQ = seq, 所定労働名称 = "深夜勤務" }]));

        var names = (await syotei.GetListAsync(Office)).ToDictionary(r => r.所定労働コード, r => r.所定労働名称);
        // Row "03" keeps its imported name, which shows the bulk save touched only the row with
        // that SEQ.
        Assert.Equal(("夜勤03", "深夜勤務"), (names["03"], names["04"]));
    }

    [Theory]
    [InlineData("prefecture-masters")]
    [InlineData("code-masters")]
    public async Task A_static_master_the_server_failed_at_the_start_is_loaded_when_a_screen_next_needs_it(string master)
    {
        await using var api = await StubServer.StartAsync();
        // The handler lambda captures this local, so setting it to false ends the outage.
        var down = true;
        var services = new ServiceCollection().AddLogging().AddSharedServices();
        CmnTestHost.AddApiServices(services, api);
        SharedServicesHost.AddHostFakes(services, typeof(ILegacySystemService));
        // Every factory-made HttpClient gets an Outage handler that fails only the path ending in
        // this master's name while down is true.
        services.ConfigureHttpClientDefaults(b => b.AddHttpMessageHandler(() => new Outage(r => down && r.RequestUri!.AbsolutePath.EndsWith(master))));
        var cache = services.BuildServiceProvider().GetRequiredService<IStaticMasterCache>();

        // First warm-up: the chosen master gets a 503 and the other one loads.
        await cache.EnsureWarmedAsync();
        down = false;
        // As each office screen does before it reads the cache.
        await cache.EnsureWarmedAsync();

        // Both masters answer from the cache, which shows the one that failed was fetched again on
        // the second call.
        Assert.Equal(("東京都", "法人"), (cache.PrefName("13"), cache.CodeName("business_type_id", "1")));
    }

    /// <summary>The server answers 503 to the requests <paramref name="down"/> picks.</summary>
    private sealed class Outage(Func<HttpRequestMessage, bool> down) : DelegatingHandler
    {
        /// <summary>
        /// A picked request gets its 503 without reaching the inner handler; any other request goes
        /// on down the pipeline.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) => down(request)
            ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable))
            : base.SendAsync(request, ct);
    }
}
