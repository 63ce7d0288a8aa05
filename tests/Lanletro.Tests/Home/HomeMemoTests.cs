/*
 * Exercises the HOME memo screens against an in-process API server. Most tests render
 * MemoDetailPage or MemoListPage in a HomeTest context and act on its components by raising their
 * callbacks directly. They then read back through IMemoService to check what the server stored.
 * SaveAsync is the shared path: it fills the title, optionally picks a repeat and presses save.
 * HeldFetch wraps the memo service so that one calendar fetch answers late, which forces two month
 * changes to finish out of order. The last test uses the non-API registrations and reads the
 * warning from the recording message box.
 */
using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Lanletro.ApiStub;
using Lanletro.Domain.Home.Extensions;
using Lanletro.Domain.Home.Features.Memo;
using Lanletro.Domain.Home.Features.Memo.Components;
using Lanletro.Shared.Models;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.Home;

/// <summary>The memo detail page saving through the memo API (its stand-in expands the repeat rules) and the SkipLogin services.</summary>
public sealed class HomeMemoTests
{
    /// <summary>
    /// Start date shared by the detail-page tests; the weekly checks count occurrences in 7-day
    /// steps from it.
    /// </summary>
    private static readonly DateTime Monday = new(2026, 6, 1);

    /// <summary>
    /// Fills and saves an open detail page as a user would, but raises component callbacks instead
    /// of DOM events.
    /// </summary>
    private static async Task SaveAsync(IRenderedComponent<MemoDetailPage> page, string title, string? repeatKey = null)
    {
        // The form's inputs appear only after the page has loaded, so nothing is touched until a
        // text box exists.
        page.WaitForState(() => page.FindComponents<NsTextBox>().Count > 0);
        var titleBox = page.FindComponent<NsTextBox>().Instance;
        await page.InvokeAsync(() => titleBox.ValueChanged.InvokeAsync(title));
        if (repeatKey != null)
        {
            var repeat = page.FindComponent<NsDropDown<RepeatOption>>().Instance;
            var option = repeat.Items.Single(o => o.Key == repeatKey);
            // ValueChanged and OnCommitted are both raised, as a user's pick sets the value and
            // then commits it.
            await page.InvokeAsync(() => repeat.ValueChanged.InvokeAsync(option));
            await page.InvokeAsync(() => repeat.OnCommitted.InvokeAsync(option));
        }
        // The save button is picked by its TestId because the page holds several NsButtons.
        var save = page.FindComponents<NsButton>().Single(b => b.Instance.TestId == "memo-save").Instance;
        await page.InvokeAsync(() => save.OnClick.InvokeAsync(new MouseEventArgs()));
    }

    [Fact]
    public async Task Weekly_memo_falls_on_its_weekday_and_editing_one_occurrence_leaves_the_others()
    {
        // Each test starts its own stub server, so memos stored by one test are not seen by
        // another; both base addresses given to AddHomeApiServices point at it.
        await using var api = await StubServer.StartAsync();
        api.Store.ContractValid = true;
        await using var ctx = HomeTest.Create(s => s.AddHomeApiServices(api.BaseAddress.ToString(), api.BaseAddress.ToString()));
        var memos = ctx.Services.GetRequiredService<IMemoService>();

        // A MemoId of 0 opens the page for a new memo starting on Monday, saved with the weekly
        // repeat.
        await SaveAsync(ctx.Render<MemoDetailPage>(p => p.Add(x => x.MemoId, 0).Add(x => x.StartDate, Monday)), "定例会議", "weekly");

        var month = await memos.GetMemoCalendarItemsAsync(Monday, Monday.AddDays(28));
        // Over the 28 days from Monday the weekly series yields days 0, 7, 14 and 21; day 28 is
        // not among them.
        Assert.Equal([Monday, Monday.AddDays(7), Monday.AddDays(14), Monday.AddDays(21)], month.Select(m => m.Start));
        Assert.All(month, m => Assert.Equal("定例会議", m.Title));

        // The third occurrence opened from the calendar, retitled, saved for "この予定のみ" (the default scope).
        var third = Monday.AddDays(14);
        // Opening with the series' MemoId and the third occurrence's date edits that one
        // occurrence. No repeat key is passed, so the repeat stays as loaded.
        await SaveAsync(ctx.Render<MemoDetailPage>(p => p.Add(x => x.MemoId, month[0].MemoId).Add(x => x.StartDate, third)), "定例会議（延長）");

        var after = await memos.GetMemoCalendarItemsAsync(Monday, Monday.AddDays(28));
        // Only day 14 carries the new title. The list is sorted by start first, so the check does
        // not depend on the order the calendar returns.
        Assert.Equal(
            [(Monday, "定例会議"), (Monday.AddDays(7), "定例会議"), (third, "定例会議（延長）"), (Monday.AddDays(21), "定例会議")],
            after.OrderBy(m => m.Start).Select(m => (m.Start, m.Title)));
    }

    [Fact]
    public async Task Office_memo_created_from_a_day_of_the_memo_list_is_listed_in_its_month()
    {
        await using var api = await StubServer.StartAsync();
        api.Store.ContractValid = true;
        var office = new GallenoDto(GallenoSeq.Existing(5), GallenoCode.FromRaw("31"), "新宿事業所");
        // The office list provider is replaced so that its single office, code 31, is what the
        // category drop-down offers.
        await using var ctx = HomeTest.Create(s => s.AddHomeApiServices(api.BaseAddress.ToString(), api.BaseAddress.ToString())
            .AddSingleton(Fake.Of<IGallenoListProvider>(Task.FromResult<IReadOnlyList<GallenoDto>>([office]))));
        var list = ctx.Render<MemoListPage>();
        var day = new DateTime(2026, 6, 14);

        // The clicked day reaches the list page as date text.
        await list.InvokeAsync(() => list.Instance.OnDateClicked("2026-06-14"));
        // The list does not render the detail page itself: it asks ISubWindowService to open a
        // window. The recorded call carries the component type as argument 0 and its parameters as
        // argument 2.
        var open = ctx.Recorder<ISubWindowService>().Calls.Single(c => c.Method == nameof(ISubWindowService.OpenWindow));
        // Rendering that type with those parameters through DynamicComponent gives the page the
        // window would show, with the clicked day passed in its parameters.
        var window = ctx.Render<DynamicComponent>(p => p.Add(x => x.Type, (Type)open.Args[0]!).Add(x => x.Parameters, (Dictionary<string, object>)open.Args[2]!));
        var page = window.FindComponent<MemoDetailPage>();
        page.WaitForState(() => page.FindComponents<NsDropDown<GallenoDto>>().Count > 0);
        var category = page.FindComponent<NsDropDown<GallenoDto>>().Instance;
        // Choosing the office as the category is what ties the memo to office code 31.
        await page.InvokeAsync(() => category.ValueChanged.InvokeAsync(category.Items.Single(g => g.Name == "新宿事業所")));
        await SaveAsync(page, "算定基礎届の提出");

        var month = await ctx.Services.GetRequiredService<IMemoService>().GetMemoCalendarItemsAsync(new DateTime(2026, 6, 1), new DateTime(2026, 7, 1));
        var memo = Assert.Single(month);
        // The filter key is J| followed by the office code, in the same form as the U| key of a
        // user in the filter test.
        Assert.Equal((day, "算定基礎届の提出", "J|31"), (memo.Start, memo.Title, memo.FilterKey));
    }

    [Fact]
    public async Task Monthly_memo_reopened_shows_its_template_as_the_repeat()
    {
        await using var api = await StubServer.StartAsync();
        api.Store.ContractValid = true;
        await using var ctx = HomeTest.Create(s => s.AddHomeApiServices(api.BaseAddress.ToString(), api.BaseAddress.ToString()));
        var day = new DateTime(2026, 6, 14);
        // Saved with the monthly repeat, so the one-day range afterwards holds just that memo.
        await SaveAsync(ctx.Render<MemoDetailPage>(p => p.Add(x => x.MemoId, 0).Add(x => x.StartDate, day)), "月次締め", "monthly");
        var saved = Assert.Single(await ctx.Services.GetRequiredService<IMemoService>().GetMemoCalendarItemsAsync(day, day.AddDays(1)));

        var reopened = ctx.Render<MemoDetailPage>(p => p.Add(x => x.MemoId, saved.MemoId).Add(x => x.StartDate, day));

        // On reopening, the stored rule is matched back to a template. The drop-down therefore
        // shows the monthly option labelled with the start's day of month, not a custom repeat.
        reopened.WaitForAssertion(() => Assert.Equal(new RepeatOption("monthly", "毎月 14日"), reopened.FindComponent<NsDropDown<RepeatOption>>().Instance.Value));
    }

    [Fact]
    public async Task Weekly_memo_shows_in_the_widget_on_its_day_of_the_coming_week_once_saved()
    {
        await using var api = await StubServer.StartAsync();
        api.Store.ContractValid = true;
        await using var ctx = HomeTest.Create(s => s.AddHomeApiServices(api.BaseAddress.ToString(), api.BaseAddress.ToString()));
        var widget = ctx.Render<MemoWidget>();
        // The loading marker going away shows the first, empty load is over before the memo is
        // created.
        widget.WaitForAssertion(() => Assert.Empty(widget.FindAll(".ns-loading"))); // the empty week loaded

        // Started 12 days ago: of its weekly occurrences only the one in two days falls in the widget's week.
        var start = DateTime.Today.AddDays(-12);
        // Weekly occurrences from day -12 fall on -5, +2 and +9, and only +2 lands in the widget's
        // week. The weekly option comes from the factory for that same start, so the built rule
        // matches the template.
        var weekly = RepeatOptionFactory.Create(start).Single(o => o.Key == "weekly");
        await ctx.Services.GetRequiredService<IMemoService>().CreateMemoAsync(new CreateMemoRequest
        {
            StartDate = start, Duration = 1, Title = "定例会議", RepeatRule = RepeatRuleBuilder.Build(weekly, null, start),
        });
        ctx.Services.GetRequiredService<IMemoChangeNotifier>().NotifyChanged(); // as the detail page does once saved

        widget.WaitForAssertion(() => Assert.Single(widget.FindAll(".memo-label-block")));
        // The label block shows the occurrence's date in yyyy/MM/dd form, and the item carries one
        // repeat marker because it belongs to a series.
        Assert.Equal(DateTime.Today.AddDays(2).ToString("yyyy/MM/dd"), widget.Find(".memo-label-title").TextContent);
        Assert.Equal("定例会議", widget.Find(".memo-item-title").TextContent);
        Assert.Single(widget.FindAll(".memo-item-repeat"));
    }

    [Fact]
    public async Task Memo_list_shows_the_users_own_filter_apart_and_hiding_it_is_saved_and_announced()
    {
        await using var api = await StubServer.StartAsync();
        api.Store.ContractValid = true;
        await using var ctx = HomeTest.Create(s => s.AddHomeApiServices(api.BaseAddress.ToString(), api.BaseAddress.ToString()));
        var changes = 0;
        // Subscribed before the page renders, so every announcement is counted.
        ctx.Services.GetRequiredService<IMemoFilterChangeNotifier>().OnChanged += () => changes++;

        var list = ctx.Render<MemoListPage>();
        // The signed-in user's own filter row, keyed U| plus the user id from HomeTest.
        var self = $".memo-filter-item[data-filter-key='U|{HomeTest.User}']";
        list.WaitForAssertion(() => Assert.Single(list.FindAll(self)));
        Assert.Empty(list.FindAll($".memo-filter-accordion {self}")); // not among the other users
        // Unticking the box hides that filter; the test expects it to be both announced once and
        // saved.
        list.Find($"{self} input").Change(false);

        list.WaitForAssertion(() => Assert.Equal(1, changes));
        // Read back from the server to show the hidden state was stored, not only changed on
        // screen.
        var saved = await ctx.Services.GetRequiredService<IMemoService>().GetMemoFilterItemsAsync();
        Assert.False(saved.Single(f => f.FilterKey == $"U|{HomeTest.User}").Visible);
    }

    [Fact]
    public async Task Memo_list_moved_on_twice_quickly_draws_the_second_months_memos_last()
    {
        await using var api = await StubServer.StartAsync();
        api.Store.ContractValid = true;
        // Registered after AddHomeApiServices, so IMemoService resolves to HeldFetch over the
        // concrete ApiMemoService and every fetch the list makes passes through the proxy.
        await using var ctx = HomeTest.Create(s => s.AddHomeApiServices(api.BaseAddress.ToString(), api.BaseAddress.ToString())
            .AddSingleton(sp => HeldFetch.Over(sp.GetRequiredService<ApiMemoService>())));
        var memos = ctx.Services.GetRequiredService<IMemoService>();
        var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        // One memo on day 20 of each of the next two months, so each month's draw can be told
        // apart by title.
        await memos.CreateMemoAsync(new CreateMemoRequest { StartDate = month.AddMonths(1).AddDays(19), Duration = 1, Title = "翌月の会議" });
        await memos.CreateMemoAsync(new CreateMemoRequest { StartDate = month.AddMonths(2).AddDays(19), Duration = 1, Title = "翌々月の会議" });
        var list = ctx.Render<MemoListPage>();
        // The first draw, for the current month, is over before the gate is armed, so the held
        // fetch is one caused by a click.
        list.WaitForAssertion(() => Assert.Single(ctx.JSInterop.Invocations["memoCalendar.setEvents"]));
        // The next-month button is found through the tooltip that wraps it.
        var next = list.FindComponents<MudBlazor.MudTooltip>().Single(t => t.Instance.Text == "翌月").FindComponent<NsButton>().Instance;

        // The first click's fetch answers only after the second click has had its turn.
        var gate = ((HeldFetch)(object)memos).Hold();
        var first = list.InvokeAsync(() => next.OnClick.InvokeAsync(new MouseEventArgs()));
        var second = list.InvokeAsync(() => next.OnClick.InvokeAsync(new MouseEventArgs()));
        // Waits up to two seconds for the second click to run, without failing if it does not. The
        // gate is then opened so the first fetch answers last.
        await Task.WhenAny(second, Task.Delay(2000));
        gate.SetResult();
        await Task.WhenAll(first, second);

        // The last setEvents call is what stays on the calendar. It must hold only the month two
        // ahead, so the late first answer did not overwrite it.
        var drawn = (IEnumerable<MemoCalendarItem>)ctx.JSInterop.Invocations["memoCalendar.setEvents"][^1].Arguments[0]!;
        Assert.Equal(["翌々月の会議"], drawn.Select(m => m.Title));
    }

    /// <summary>The memo service with the next calendar fetch held until the test lets it answer.</summary>
    public class HeldFetch : DispatchProxy
    {
        /// <summary>
        /// Set by Over right after the proxy is created, because DispatchProxy builds the instance
        /// itself and it cannot come in through a constructor.
        /// </summary>
        private IMemoService _inner = default!;
        /// <summary>
        /// Non-null only between Hold and the next calendar fetch.
        /// </summary>
        private TaskCompletionSource? _gate;

        public static IMemoService Over(IMemoService inner)
        {
            // Create makes a type that implements IMemoService on top of HeldFetch, so the result
            // can be cast back to reach the fields.
            var proxy = Create<IMemoService, HeldFetch>();
            ((HeldFetch)(object)proxy)._inner = inner;
            return proxy;
        }

        /// <summary>
        /// Arms the gate for the next calendar fetch only, and returns it so the test can release
        /// it with SetResult.
        /// </summary>
        public TaskCompletionSource Hold() => _gate = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // The real call is made at once, so the server request starts immediately; only its
            // answer is held.
            var result = method!.Invoke(_inner, args);
            if (method.Name != nameof(IMemoService.GetMemoCalendarItemsAsync) || _gate is not { } gate) return result;
            // Clearing the gate makes the hold one-shot: the second click's fetch passes straight
            // through.
            _gate = null;
            return Later(gate.Task, (Task<IReadOnlyList<MemoCalendarItem>>)result!);
        }

        private static async Task<IReadOnlyList<MemoCalendarItem>> Later(Task gate, Task<IReadOnlyList<MemoCalendarItem>> fetch)
        {
            // Answers only after the gate opens, then with the fetch's own result or exception.
            await gate;
            return await fetch;
        }
    }

    [Fact]
    public async Task Memo_without_title_is_refused_and_the_window_stays_open()
    {
        // No API server here: the save is refused before anything would be stored.
        await using var ctx = HomeTest.Create(s => s.AddHomeServices());

        // A title made of spaces counts as empty.
        await SaveAsync(ctx.Render<MemoDetailPage>(p => p.Add(x => x.MemoId, 0).Add(x => x.StartDate, Monday)), "  ");

        // The recording message box was called exactly once, with Warning as the method and the
        // message as its first argument.
        var warning = Assert.Single(ctx.Recorder<IMessageBoxService>().Calls);
        Assert.Equal(("Warning", "タイトルを入力してください。"), (warning.Method, warning.Args[0]));
        // The absence of a CloseWindow call shows the window was left open.
        Assert.DoesNotContain(ctx.Recorder<ISubWindowService>().Calls, c => c.Method == nameof(ISubWindowService.CloseWindow));
    }
}
