/*
 * Serves memo data from memory to IMemoService callers. Its only state is a list of dated label
 * groups, seeded by BuildInitialWeeklyMemos, which creates, updates and deletes change and which
 * GetWeeklyMemosAsync hands out as a read-only view. Detail, filter, calendar and palette queries
 * return fixed data built on each call and do not read that list. Memo ids come from a counter
 * that starts at 2001. ResetState refills the list in place and rewinds the counter, so every run
 * that begins with a reset sees the same seed and the same id sequence. A title holding
 * FailureSentinel makes creation throw, so callers can exercise the failure path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo.E2E;

public class E2EMemoService : IMemoService, IE2EStateResetter
{
    private readonly IMemoChangeNotifier _memoChangeNotifier;
    /// <summary>
    /// The single mutable store: at seed time each label holds one item, and each created memo is
    /// appended as a new one-item label.
    /// </summary>
    private readonly List<MemoListLabel> _weeklyMemos;
    /// <summary>
    /// Seeded ids are 1001–1003 and 9001–9006, so ids generated from here stay clear of them until
    /// the counter reaches 9001.
    /// </summary>
    private const int InitialMemoId = 2001;
    private int _nextMemoId = InitialMemoId;

    /// <summary>
    /// Matched anywhere in a create request's title with ordinal, case-sensitive comparison.
    /// </summary>
    public const string FailureSentinel = "__E2E_FAIL__";

    public E2EMemoService(IMemoChangeNotifier memoChangeNotifier)
    {
        _memoChangeNotifier = memoChangeNotifier;
        _weeklyMemos = BuildInitialWeeklyMemos();
    }

    public Task<MemoId> CreateMemoAsync(CreateMemoRequest request)
    {
        // Checked before the counter moves, so a rejected request neither uses up an id nor adds a
        // label; a null title skips the check and is later stored as an empty string.
        if (request.Title is not null && request.Title.Contains(FailureSentinel, System.StringComparison.Ordinal))
            throw new System.InvalidOperationException("E2E 失敗注入: タイトルに失敗センチネルが含まれています。");

        // Post-increment: the first create after construction or reset returns 2001 and leaves the
        // counter at 2002.
        var id = MemoId.Existing(_nextMemoId++);
        // .Date drops the time of day, so a request for 2026-05-10 14:30 is stored as midnight on
        // that day.
        var startDate = request.StartDate.Date;
        // Duration counts days including the start day: Duration 3 from 5/10 gives an end of 5/12,
        // and Duration 1, 0 or any negative value gives an end equal to the start.
        var endDate = startDate.AddDays(System.Math.Max(0, request.Duration - 1));
        var isJigyosho = request.GallenoSeq.HasValue;
        // With a GallenoSeq the memo goes under "J|" plus that number, not "J|self". Without one it
        // falls under the current user's key.
        var filterKey = isJigyosho ? $"J|{request.GallenoSeq}" : "U|self";
        // For example, GallenoSeq 16 gives the key J|16 with category 事業所メモ, the same key the
        // seeded J|16 memos and filter entry use.
        var category = isJigyosho ? "事業所メモ" : "個人メモ";

        var newItem = new MemoItem
        {
            MemoId = (int)id,
            FilterKey = filterKey,
            StartDate = startDate,
            EndDate = endDate,
            Category = category,
            Title = request.Title ?? "",
            IsRepeat = request.RepeatRule is not null
        };

        // Each create adds its own label instead of joining one with the same date, and appends it
        // at the end, so the list is not kept in date order; the "/" in the label format is the
        // culture's date separator.
        _weeklyMemos.Add(new MemoListLabel
        {
            Label = $"{startDate:yyyy/MM/dd}（新規）",
            IsOverdue = false,
            Items = new List<MemoItem> { newItem }
        });

        return Task.FromResult(id);
    }

    public Task UpdateMemoAsync(MemoId memoId, UpdateMemoRequest request)
    {
        foreach (var label in _weeklyMemos)
        {
            foreach (var item in label.Items)
            {
                // Only the first matching item is changed, and then the method returns.
                if (item.MemoId == memoId.Value)
                {
                    var newStart = request.StartDate.Date;
                    // Only the title and dates change; FilterKey, Category, IsRepeat and the label
                    // text, which still shows the old date, stay as they were.
                    item.Title = request.Title;
                    item.StartDate = newStart;
                    // Uses the same end-date rule as CreateMemoAsync.
                    item.EndDate = newStart.AddDays(System.Math.Max(0, request.Duration - 1));
                    return Task.CompletedTask;
                }
            }
        }
        // An id that matches no item is ignored without error.
        return Task.CompletedTask;
    }

    public Task DeleteMemoAsync(MemoId memoId)
    {
        foreach (var label in _weeklyMemos)
            label.Items.RemoveAll(item => item.MemoId == memoId.Value);

        // Drops the labels that were left empty, so deleting a seeded memo also removes its
        // one-item label.
        _weeklyMemos.RemoveAll(label => label.Items.Count == 0);
        return Task.CompletedTask;
    }

    public Task CancelMemoOccurrenceAsync(MemoId memoId, DateTime targetDate)
    {
        throw new System.NotImplementedException("E2EMemoService.CancelMemoOccurrenceAsync は未配線です（後続サイクルで state-bearing 化予定）。");
    }

    public Task TerminateMemoFromDateAsync(MemoId memoId, DateTime fromDate)
    {
        throw new System.NotImplementedException("E2EMemoService.TerminateMemoFromDateAsync は未配線です（後続サイクルで state-bearing 化予定）。");
    }

    public Task UpdateRepeatRuleAsync(MemoId memoId, CreateRepeatRuleRequest request)
    {
        throw new System.NotImplementedException("E2EMemoService.UpdateRepeatRuleAsync は未配線です（後続サイクルで state-bearing 化予定）。");
    }

    public Task RemoveRepeatRuleAsync(MemoId memoId)
    {
        throw new System.NotImplementedException("E2EMemoService.RemoveRepeatRuleAsync は未配線です（後続サイクルで state-bearing 化予定）。");
    }

    public Task<IReadOnlyList<MemoListLabel>> GetWeeklyMemosAsync()
        => Task.FromResult<IReadOnlyList<MemoListLabel>>(_weeklyMemos.AsReadOnly());

    public void ResetState()
    {
        // Clear followed by AddRange keeps the same list instance, so views already handed out by
        // GetWeeklyMemosAsync see the reset data; the fresh seed objects also discard edits made
        // to the old items.
        _weeklyMemos.Clear();
        _weeklyMemos.AddRange(BuildInitialWeeklyMemos());
        // Rewinding the counter makes the next create return 2001 again.
        _nextMemoId = InitialMemoId;
    }

    public Task<MemoEditModel> GetMemoDetailAsync(MemoId memoId)
        => Task.FromResult(new MemoEditModel
        {
            MemoId = memoId,
            Category = "個人メモ",
            Title = $"メモ #{memoId} のタイトル",
            Body = $"メモ #{memoId} の本文です。\nここに詳細な内容が入ります。",
            StartDate = System.DateTime.Today,
            EndDate = System.DateTime.Today,
            IsRepeat = false,
            RepeatDescription = ""
        });

    public Task<IReadOnlyList<MemoFilterItem>> GetMemoFilterItemsAsync()
        => Task.FromResult<IReadOnlyList<MemoFilterItem>>(new List<MemoFilterItem>
        {
            new() { FilterKey = "U|self",                               Name = "自ユーザー個人メモ",     Visible = true, Color = "#039BE5" },
            new() { FilterKey = "J|self",                               Name = "自事業所",               Visible = true, Color = "#43A047" },
            new() { FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Name = "他ユーザー個人メモ",     Visible = true, Color = "#E53935" },
            new() { FilterKey = "J|16",                                 Name = "他ユーザー事業所",       Visible = true, Color = "#8E24AA" },
        }.AsReadOnly());

    public Task<IReadOnlyList<MemoCalendarItem>> GetMemoCalendarItemsAsync(DateTime rangeStart, DateTime rangeEnd)
        => Task.FromResult<IReadOnlyList<MemoCalendarItem>>(new List<MemoCalendarItem>
        {
            // FilterKey: U|self — 自ユーザー個人メモ
            new() { MemoId = 1001, FilterKey = "U|self", Category = "個人メモ", Title = "自ユーザー個人メモ 5/3", Start = new DateTime(2026,5,3), End = new DateTime(2026,5,4), Color = "#039BE5" },
            new() { MemoId = 1002, FilterKey = "U|self", Category = "個人メモ", Title = "自ユーザー個人メモ 5/5", Start = new DateTime(2026,5,5), End = new DateTime(2026,5,6), Color = "#039BE5" },
            // FilterKey: J|self — 自事業所
            new() { MemoId = 1003, FilterKey = "J|self", Category = "事業所メモ", Title = "自事業所メモ 5/6",        Start = new DateTime(2026,5,6), End = new DateTime(2026,5,7), Color = "#43A047" },
            // FilterKey: U|<guid> — 他ユーザー個人メモ（検証用の別ユーザー UserId の固定GUID）
            new() { MemoId = 9001, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Category = "個人メモ", Title = "他ユーザー個人メモ 5/2", Start = new DateTime(2026,5,2), End = new DateTime(2026,5,3), Color = "#E53935" },
            new() { MemoId = 9002, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Category = "個人メモ", Title = "他ユーザー個人メモ 5/8", Start = new DateTime(2026,5,8), End = new DateTime(2026,5,9), Color = "#E53935" },
            new() { MemoId = 9003, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Category = "個人メモ", Title = "他ユーザー個人メモ 5/9", Start = new DateTime(2026,5,9), End = new DateTime(2026,5,10), Color = "#E53935" },
            // FilterKey: J|<id> — 他ユーザー事業所（検証用の別事業所ID 16 を使用）
            new() { MemoId = 9004, FilterKey = "J|16", Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/2", Start = new DateTime(2026,5,2), End = new DateTime(2026,5,3), Color = "#8E24AA" },
            new() { MemoId = 9005, FilterKey = "J|16", Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/8", Start = new DateTime(2026,5,8), End = new DateTime(2026,5,9), Color = "#8E24AA" },
            new() { MemoId = 9006, FilterKey = "J|16", Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/9", Start = new DateTime(2026,5,9), End = new DateTime(2026,5,10), Color = "#8E24AA" },
        }.Where(i => i.Start <= rangeEnd && i.End >= rangeStart).ToList().AsReadOnly());

    public Task<IReadOnlyList<string>> GetColorPaletteAsync()
        => Task.FromResult<IReadOnlyList<string>>(new List<string>
        {
            "#B71C1C", "#E65100", "#1B5E20", "#0D47A1", "#4A148C",
            "#D55E00", "#E69F00", "#009E73", "#0072B2", "#7B1FA2",
            "#D32F2F", "#F57C00", "#388E3C", "#1976D2", "#AB47BC",
            "#E53935", "#FFA726", "#33B679", "#039BE5", "#7986CB",
            "#E67C73", "#F6BF26", "#66BB6A", "#42A5F5", "#CC79A7",
        });

    public Task UpdateFilterColorAsync(string filterKey, string color)
        => Task.CompletedTask;

    public Task UpdateFilterVisibilityAsync(string filterKey, bool isVisible)
        => Task.CompletedTask;

    /// <summary>
    /// Static and building new objects on each call, so construction and ResetState each get their
    /// own copies. The nine labels use the same ids, keys and titles as the calendar items, but
    /// here StartDate equals EndDate, while each calendar item ends a day later.
    /// </summary>
    private static List<MemoListLabel> BuildInitialWeeklyMemos() =>
    [
        new()
        {
            Label = "2026/05/03（自ユーザー個人）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 1001, FilterKey = "U|self", StartDate = new System.DateTime(2026, 5, 3), EndDate = new System.DateTime(2026, 5, 3), Category = "個人メモ", Title = "自ユーザー個人メモ 5/3", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/05（自ユーザー個人）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 1002, FilterKey = "U|self", StartDate = new System.DateTime(2026, 5, 5), EndDate = new System.DateTime(2026, 5, 5), Category = "個人メモ", Title = "自ユーザー個人メモ 5/5", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/06（自事業所）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 1003, FilterKey = "J|self", StartDate = new System.DateTime(2026, 5, 6), EndDate = new System.DateTime(2026, 5, 6), Category = "事業所メモ", Title = "自事業所メモ 5/6", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/02（他ユーザー個人）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 9001, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", StartDate = new System.DateTime(2026, 5, 2), EndDate = new System.DateTime(2026, 5, 2), Category = "個人メモ", Title = "他ユーザー個人メモ 5/2", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/08（他ユーザー個人）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 9002, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", StartDate = new System.DateTime(2026, 5, 8), EndDate = new System.DateTime(2026, 5, 8), Category = "個人メモ", Title = "他ユーザー個人メモ 5/8", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/09（他ユーザー個人）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 9003, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", StartDate = new System.DateTime(2026, 5, 9), EndDate = new System.DateTime(2026, 5, 9), Category = "個人メモ", Title = "他ユーザー個人メモ 5/9", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/02（他ユーザー事業所）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 9004, FilterKey = "J|16", StartDate = new System.DateTime(2026, 5, 2), EndDate = new System.DateTime(2026, 5, 2), Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/2", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/08（他ユーザー事業所）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 9005, FilterKey = "J|16", StartDate = new System.DateTime(2026, 5, 8), EndDate = new System.DateTime(2026, 5, 8), Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/8", IsRepeat = false },
            ]
        },
        new()
        {
            Label = "2026/05/09（他ユーザー事業所）",
            IsOverdue = false,
            Items =
            [
                new MemoItem { MemoId = 9006, FilterKey = "J|16", StartDate = new System.DateTime(2026, 5, 9), EndDate = new System.DateTime(2026, 5, 9), Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/9", IsRepeat = false },
            ]
        }
    ];
}
