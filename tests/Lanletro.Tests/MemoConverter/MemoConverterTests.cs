/*
 * AddConverter builds the plugin's services with RecordingMemoServer as the memo HTTP client's
 * only handler. IniFolderLegacySystem points at a fresh temporary help folder. Each test writes
 * ShMemo.* INI files in Shift_JIS and sets the signed-in user through IAppSettingsInitializer. It
 * then converts through the page or through IMemoConverterService. Each recorded body is decoded
 * as a CreateMemoRequest to check its dates, durations and repeat rules. Dispose deletes the
 * folder.
 */
using System.Text.Json;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Lanletro.Domain.NsMemoConverter.Extensions;
using Lanletro.Domain.NsMemoConverter.Pages;
using Lanletro.Domain.NsMemoConverter.Services.Abstractions;
using Lanletro.Domain.NsMemoConverter.Services.Api.Dtos;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.MemoConverter;

public sealed class MemoConverterTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and its own
    /// server.
    /// </summary>
    private readonly string _helpDir = Directory.CreateTempSubdirectory("ShMemo").FullName;
    private readonly RecordingMemoServer _server = new();

    public void Dispose() => Directory.Delete(_helpDir, recursive: true);

    /// <summary>The converter's services as AddNsMemoConverterPlugin registers them, the memo API being the recording handler.</summary>
    private void AddConverter(IServiceCollection services, string helpDir)
    {
        // The base address only has to be present: requests end at _server whatever the host.
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiEndpoints:CustomerDbApi"] = "http://localhost:5000/" })
            .Build();
        services.AddLogging();
        services.AddSharedServices();
        services.AddNsMemoConverterPlugin(config);
        // the sign-in handler is built but taken out of the chain: no session here
        services.AddTransient(_ => new CustomerDbBearerAuthHandler(null!, null!, null!));
        // Clearing the additional handlers removes the bearer handler from the chain, so only
        // _server sees the requests.
        services.AddHttpClient(nameof(IMemoApiClient))
            .ConfigureAdditionalHttpMessageHandlers((handlers, _) => handlers.Clear())
            .ConfigurePrimaryHttpMessageHandler(() => _server);
        // The last registration wins, so this help folder is the one the converter reads.
        services.AddSingleton<ILegacySystemService>(new IniFolderLegacySystem(helpDir));
    }

    /// <summary>The signed-in user, as the start sets it.</summary>
    private static T SignedIn<T>(T provider) where T : IServiceProvider
    {
        // user-1 becomes the userId query parameter on every memo request.
        provider.GetRequiredService<IAppSettingsInitializer>().SetUserInfo(CustomerId.FromRaw("C001"), UserId.FromRaw("user-1"), "");
        return provider;
    }

    private void WriteIni(string name, string text) => File.WriteAllText(Path.Combine(_helpDir, name), text, IniFolderLegacySystem.ShiftJis);

    /// <summary>
    /// Web options read the camelCase JSON that the client sends.
    /// </summary>
    private CreateMemoRequest Sent(int index)
        => JsonSerializer.Deserialize<CreateMemoRequest>(_server.Requests[index].Body, JsonSerializerOptions.Web)!;

    [Fact]
    public async Task Page_converts_personal_and_office_files_into_memos_and_tells_the_home_widgets()
    {
        // Personal file: one dated day entry, and the span "2024020120240203", which is Feb 1 to
        // Feb 3 inclusive, so 3 days.
        WriteIni("ShMemo.000000", "[DayCount]\r\nMax=1\r\n1=20240110\r\n[Day]\r\n1=社内会議||資料を準備\r\n"
            + "[DayOption]\r\nMax=1\r\n1=2024020120240203\r\n[DayOptionMsg]\r\n1=算定基礎届\r\n");
        // Office file 000012: "1230,105" runs from Dec 30 to Jan 5, that is 2 + 5 = 7 days. "1,31"
        // repeats monthly from the 1st to the 31st.
        WriteIni("ShMemo.000012", "[YearCount]\r\nMax=2\r\n1=1230,105\r\n2=201,229\r\n[Year]\r\n1=年末調整\r\n"
            + "[MonthCount]\r\nMax=1\r\n1=1,31\r\n[Month]\r\n1=月次締め\r\n");
        // A non-numeric suffix is not listed: only two rows are expected.
        WriteIni("ShMemo.txt", "[DayCount]\r\nMax=1\r\n1=20240110\r\n");

        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddMudServices();
        AddConverter(ctx.Services, _helpDir);
        var changed = 0;
        SignedIn(ctx.Services).GetRequiredService<IAppEventBus>().Subscribe<MemoChangedEvent>(_ => changed++);

        var cut = ctx.Render<MemoConverterPage>();
        // Wait until the files are listed before converting.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.memo-file").Count));
        await cut.Find("button.memo-convert-button").ClickAsync(new());

        cut.WaitForAssertion(() => Assert.Equal(1, changed));
        var rows = cut.FindAll("tr.memo-file");
        Assert.Equal(["ShMemo.000000", "ShMemo.000012"], rows.Select(r => r.GetAttribute("data-file")));
        Assert.All(rows, r => Assert.Contains("完了", r.TextContent));
        Assert.Contains("個人メモ", rows[0].TextContent);
        Assert.True(cut.Find("button.memo-convert-button").HasAttribute("disabled"));

        // Five requests: 1 day + 1 span + 2 yearly + 1 monthly.
        Assert.Equal(5, _server.Requests.Count);
        Assert.All(_server.Requests, r => Assert.Equal("/api/customerdb/memos?userId=user-1", r.PathAndQuery));

        // personal: a one-day memo, its first line the title; then a dated span
        var day = Sent(0);
        // The first part of the value becomes the title, and the parts are joined with \n in the
        // body. The seq field is null for the personal file.
        Assert.Equal((null, "user-1", new DateTime(2024, 1, 10), 1, "社内会議", "社内会議\n資料を準備"),
            (day.GallenoSeq, day.UserId, day.StartDate, day.Duration, day.Title, day.Body));
        Assert.Null(day.RepeatRule);
        var span = Sent(1);
        Assert.Equal((new DateTime(2024, 2, 1), 3, "算定基礎届"), (span.StartDate, span.Duration, span.Title));

        // office 000012: yearly from 12/30 over the new year to 1/5, monthly from the 1st to the 31st
        var yearly = Sent(2);
        // Office repeats carry no year, so the expected dates use the current year.
        var dec30 = new DateTime(DateTime.Now.Year, 12, 30);
        Assert.Equal((12, dec30, 7, "年末調整"), (yearly.GallenoSeq, yearly.StartDate, yearly.Duration, yearly.Title));
        Assert.Equal(("Yearly", 1, dec30), (yearly.RepeatRule!.Frequency, yearly.RepeatRule.Interval, yearly.RepeatRule.StartDate));
        Assert.Equal([new("Month", 12), new("Day", 30)], yearly.RepeatRule.Options);
        // from 2/1 to 2/29, which ends on the last day of February in a common year
        var february = Sent(3);
        // The duration is the February length of the current year: 29 in a leap year, 28
        // otherwise.
        Assert.Equal((new DateTime(DateTime.Now.Year, 2, 1), DateTime.DaysInMonth(DateTime.Now.Year, 2)), (february.StartDate, february.Duration));

        var monthly = Sent(4);
        var first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        while (DateTime.DaysInMonth(first.Year, first.Month) < 31) first = first.AddMonths(1);
        Assert.Equal((12, first, 31), (monthly.GallenoSeq, monthly.StartDate, monthly.Duration));
        Assert.Equal("Monthly", monthly.RepeatRule!.Frequency);
        Assert.Equal([new RepeatRuleOptionItem("Day", 1)], monthly.RepeatRule.Options);
    }

    [Fact]
    public async Task Lines_that_cannot_be_taken_are_reported_by_section_and_key_and_the_rest_still_converted()
    {
        // Entries: month 13, an empty value, an odd span, three parts in a yearly entry, a monthly
        // start after its end, and a monthly entry that the server will refuse.
        WriteIni("ShMemo.000034", "[DayCount]\r\nMax=3\r\n1=20241301\r\n2=\r\n3=20240105\r\n[Day]\r\n3=期日\r\n"
            + "[DayOption]\r\nMax=1\r\n1=20240301,202403\r\n"
            + "[YearCount]\r\nMax=1\r\n1=101,201,301\r\n"
            + "[MonthCount]\r\nMax=2\r\n1=20,10\r\n2=5\r\n[Month]\r\n2=NG from the server\r\n");
        // The server returns 500 only for the body holding that text, so that entry is sent but
        // reported.
        _server.Fails = body => body.Contains("NG from the server");
        var services = new ServiceCollection();
        AddConverter(services, _helpDir);
        using var provider = SignedIn(services.BuildServiceProvider());
        var converter = provider.GetRequiredService<IMemoConverterService>();

        var files = await converter.GetIniFilesAsync();
        // Errors come back as one newline-separated string, and empty entries are dropped.
        var errors = (await converter.ConvertMemoDataAsync(files.IniFiles)).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        // The empty DayCount 2 is skipped without an error, leaving five reports.
        Assert.Equal(5, errors.Length);
        Assert.Equal(["000034:[DayCount,1]日付不正（20241301）", "000034:[DayOption,1]日付不正（20240301,202403）",
            "000034:[YearCount,1]繰返判定不可（101,201,301）", "000034:[MonthCount,1]大小不正（20,10）"], errors[..4]);
        // Only the prefix is fixed, since the rest carries the failure details.
        Assert.StartsWith("000034:[MonthCount,2]API エラー（", errors[4]);
        // DayCount 3, the good DayOption item and MonthCount 2 (which the server refused) were sent
        Assert.Equal([new DateTime(2024, 1, 5), new DateTime(2024, 3, 1)], new[] { Sent(0).StartDate, Sent(1).StartDate });
        Assert.Equal(3, _server.Requests.Count);
        // The third request is the refused monthly entry, tagged with file number 34.
        Assert.Equal(34, Sent(2).GallenoSeq);

        var missing = new ServiceCollection();
        AddConverter(missing, Path.Combine(_helpDir, "none"));
        using var missingProvider = SignedIn(missing.BuildServiceProvider());
        // A missing help folder comes back as an ErrorMessage from GetIniFilesAsync rather than as
        // an exception.
        Assert.Equal("システムフォルダが存在しません。（HelpDir）",
            (await missingProvider.GetRequiredService<IMemoConverterService>().GetIniFilesAsync()).ErrorMessage);
    }
}
