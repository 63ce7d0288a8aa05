/*
 * Implements IMemoService with no storage: every write method completes at once and discards its
 * arguments, and every read method builds its fixed sample data anew on each call. The weekly
 * list, the calendar items and the filter entries describe the same nine memos under four filter
 * keys. A memo's ID, key, category and title, and each key's color, must therefore be changed in
 * every place they appear to stay consistent. Nothing is kept between calls, so an update or
 * delete is never reflected by a later read. Only the calendar read filters by its arguments; the
 * detail read copies the ID into its result.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanletro.Domain.Home.Features.Memo
{
    /// <summary>
    /// インメモリ・スタブ実装。
    /// </summary>
    public class InMemoryMemoService : IMemoService
    {
        /// <summary>
        /// メモを新規登録
        /// </summary>
        public Task<MemoId> CreateMemoAsync(CreateMemoRequest request)
        {
            // Returns the same ID for every request without reading it, so creating several memos
            // yields identical IDs.
            return Task.FromResult(MemoId.Existing(99));
        }

        /// <summary>
        /// メモ本体を更新
        /// </summary>
        public Task UpdateMemoAsync(MemoId memoId, UpdateMemoRequest request)
        {
            // Nothing is read or stored, so a following GetMemoDetailAsync still returns its
            // generated content, not the update.
            return Task.CompletedTask;
        }

        /// <summary>
        /// メモを削除
        /// </summary>
        public Task DeleteMemoAsync(MemoId memoId)
        {
            // Nothing is removed: the deleted ID still appears in the weekly and calendar results.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 指定した単日発生をキャンセル
        /// </summary>
        public Task CancelMemoOccurrenceAsync(MemoId memoId, DateTime targetDate)
        {
            // targetDate is ignored, so the cancelled occurrence still appears in the calendar
            // results.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 指定日以降の発生を終了
        /// </summary>
        public Task TerminateMemoFromDateAsync(MemoId memoId, DateTime fromDate)
        {
            // fromDate is ignored, so later occurrences are still returned by the read methods.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 繰り返し設定を上書き
        /// </summary>
        public Task UpdateRepeatRuleAsync(MemoId memoId, CreateRepeatRuleRequest request)
        {
            // The rule is not stored; every returned item keeps IsRepeat false.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 繰り返し設定を解除
        /// </summary>
        public Task RemoveRepeatRuleAsync(MemoId memoId)
        {
            // Completes immediately; there is no stored rule to remove.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 週間一覧（スタブ）
        /// </summary>
        public Task<IReadOnlyList<Shared.Models.MemoListLabel>> GetWeeklyMemosAsync()
        {
            // Each label holds exactly one single-day item whose StartDate equals its EndDate, and
            // IsOverdue is false throughout. The labels are grouped by filter key rather than
            // ordered by date. IDs in the 1000s use the two self keys and IDs in the 9000s use the
            // other two keys, matching the calendar and filter data below.
            return Task.FromResult<IReadOnlyList<Shared.Models.MemoListLabel>>(new List<Shared.Models.MemoListLabel>
            {
                new() { Label = "2026/05/03（自ユーザー個人）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 1001, FilterKey = "U|self", StartDate = new DateTime(2026,5,3), EndDate = new DateTime(2026,5,3), Category = "個人メモ", Title = "自ユーザー個人メモ 5/3", IsRepeat = false } } },
                new() { Label = "2026/05/05（自ユーザー個人）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 1002, FilterKey = "U|self", StartDate = new DateTime(2026,5,5), EndDate = new DateTime(2026,5,5), Category = "個人メモ", Title = "自ユーザー個人メモ 5/5", IsRepeat = false } } },
                new() { Label = "2026/05/06（自事業所）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 1003, FilterKey = "J|self", StartDate = new DateTime(2026,5,6), EndDate = new DateTime(2026,5,6), Category = "事業所メモ", Title = "自事業所メモ 5/6", IsRepeat = false } } },
                new() { Label = "2026/05/02（他ユーザー個人）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 9001, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", StartDate = new DateTime(2026,5,2), EndDate = new DateTime(2026,5,2), Category = "個人メモ", Title = "他ユーザー個人メモ 5/2", IsRepeat = false } } },
                new() { Label = "2026/05/08（他ユーザー個人）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 9002, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", StartDate = new DateTime(2026,5,8), EndDate = new DateTime(2026,5,8), Category = "個人メモ", Title = "他ユーザー個人メモ 5/8", IsRepeat = false } } },
                new() { Label = "2026/05/09（他ユーザー個人）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 9003, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", StartDate = new DateTime(2026,5,9), EndDate = new DateTime(2026,5,9), Category = "個人メモ", Title = "他ユーザー個人メモ 5/9", IsRepeat = false } } },
                new() { Label = "2026/05/02（他ユーザー事業所）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 9004, FilterKey = "J|16", StartDate = new DateTime(2026,5,2), EndDate = new DateTime(2026,5,2), Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/2", IsRepeat = false } } },
                new() { Label = "2026/05/08（他ユーザー事業所）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 9005, FilterKey = "J|16", StartDate = new DateTime(2026,5,8), EndDate = new DateTime(2026,5,8), Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/8", IsRepeat = false } } },
                new() { Label = "2026/05/09（他ユーザー事業所）", IsOverdue = false, Items = new() { new Shared.Models.MemoItem { MemoId = 9006, FilterKey = "J|16", StartDate = new DateTime(2026,5,9), EndDate = new DateTime(2026,5,9), Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/9", IsRepeat = false } } }
            }.AsReadOnly());
        }

        /// <summary>
        /// メモ詳細（スタブ）
        /// </summary>
        public Task<Shared.Models.MemoEditModel> GetMemoDetailAsync(MemoId memoId)
        {
            // The ID is interpolated into Title and Body. Both dates are DateTime.Today, read from
            // the local clock at each call, so they differ from the fixed dates in the list
            // methods and change across midnight. RepeatDescription is empty to agree with
            // IsRepeat false.
            return Task.FromResult(new Shared.Models.MemoEditModel
            {
                MemoId = memoId,
                Category = "個人メモ",
                Title = $"メモ #{memoId} のタイトル",
                Body = $"メモ #{memoId} の本文です。\nここに詳細な内容が入ります。",
                StartDate = DateTime.Today,
                EndDate = DateTime.Today,
                IsRepeat = false,
                RepeatDescription = ""
            });
        }

        /// <summary>
        /// フィルターマスタ一覧（スタブ）
        /// </summary>
        public Task<IReadOnlyList<Shared.Models.MemoFilterItem>> GetMemoFilterItemsAsync()
        {
            // Four entries, one per filter key used by the list methods, all visible. Each Color
            // equals the Color on every calendar item with the same key, so a color change must be
            // made in both lists.
            return Task.FromResult<IReadOnlyList<Shared.Models.MemoFilterItem>>(new List<Shared.Models.MemoFilterItem>
            {
                new() { FilterKey = "U|self", Name = "自ユーザー個人メモ", Visible = true, Color = "#039BE5" },
                new() { FilterKey = "J|self", Name = "自事業所", Visible = true, Color = "#43A047" },
                new() { FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Name = "他ユーザー個人メモ", Visible = true, Color = "#E53935" },
                new() { FilterKey = "J|16", Name = "他ユーザー事業所", Visible = true, Color = "#8E24AA" }
            }.AsReadOnly());
        }

        /// <summary>
        /// カレンダー用アイテム（スタブ）
        /// </summary>
        public Task<IReadOnlyList<Shared.Models.MemoCalendarItem>> GetMemoCalendarItemsAsync(DateTime rangeStart, DateTime rangeEnd)
        {
            // Each item's End is the day after its Start, unlike the weekly items, whose EndDate
            // equals StartDate.
            var all = new List<Shared.Models.MemoCalendarItem>
            {
                new() { MemoId = 1001, FilterKey = "U|self", Category = "個人メモ", Title = "自ユーザー個人メモ 5/3", Start = new DateTime(2026,5,3), End = new DateTime(2026,5,4), Color = "#039BE5" },
                new() { MemoId = 1002, FilterKey = "U|self", Category = "個人メモ", Title = "自ユーザー個人メモ 5/5", Start = new DateTime(2026,5,5), End = new DateTime(2026,5,6), Color = "#039BE5" },
                new() { MemoId = 1003, FilterKey = "J|self", Category = "事業所メモ", Title = "自事業所メモ 5/6", Start = new DateTime(2026,5,6), End = new DateTime(2026,5,7), Color = "#43A047" },
                new() { MemoId = 9001, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Category = "個人メモ", Title = "他ユーザー個人メモ 5/2", Start = new DateTime(2026,5,2), End = new DateTime(2026,5,3), Color = "#E53935" },
                new() { MemoId = 9002, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Category = "個人メモ", Title = "他ユーザー個人メモ 5/8", Start = new DateTime(2026,5,8), End = new DateTime(2026,5,9), Color = "#E53935" },
                new() { MemoId = 9003, FilterKey = "U|163ef031-a00e-4185-83c2-0c2f3e277437", Category = "個人メモ", Title = "他ユーザー個人メモ 5/9", Start = new DateTime(2026,5,9), End = new DateTime(2026,5,10), Color = "#E53935" },
                new() { MemoId = 9004, FilterKey = "J|16", Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/2", Start = new DateTime(2026,5,2), End = new DateTime(2026,5,3), Color = "#8E24AA" },
                new() { MemoId = 9005, FilterKey = "J|16", Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/8", Start = new DateTime(2026,5,8), End = new DateTime(2026,5,9), Color = "#8E24AA" },
                new() { MemoId = 9006, FilterKey = "J|16", Category = "事業所メモ", Title = "他ユーザー事業所メモ 5/9", Start = new DateTime(2026,5,9), End = new DateTime(2026,5,10), Color = "#8E24AA" }
            };
            // Inclusive overlap test, including time of day: an item is kept when it starts on or
            // before rangeEnd and ends on or after rangeStart. An item from midnight of one day to
            // midnight of the next is returned both for a range ending exactly at its Start and
            // for a range starting exactly at its End, so two adjacent ranges can both include it.
            return Task.FromResult<IReadOnlyList<Shared.Models.MemoCalendarItem>>(
                all.Where(i => i.Start <= rangeEnd && i.End >= rangeStart).ToList().AsReadOnly());
        }

        /// <summary>
        /// 色パレット（スタブ・25 色）
        /// </summary>
        public Task<IReadOnlyList<string>> GetColorPaletteAsync()
        {
            // A new list of 25 hex color strings, ten per row with five in the last, is built on
            // each call; callers receive them in this order.
            return Task.FromResult<IReadOnlyList<string>>(new List<string>
            {
                "#B71C1C","#E65100","#1B5E20","#0D47A1","#4A148C","#D55E00","#E69F00","#009E73","#0072B2","#7B1FA2",
                "#D32F2F","#F57C00","#388E3C","#1976D2","#AB47BC","#E53935","#FFA726","#33B679","#039BE5","#7986CB",
                "#E67C73","#F6BF26","#66BB6A","#42A5F5","#CC79A7"
            });
        }

        /// <summary>
        /// フィルター色を更新
        /// </summary>
        public Task UpdateFilterColorAsync(string filterKey, string color)
        {
            // Neither argument is checked or stored, so GetMemoFilterItemsAsync keeps returning
            // the original Color.
            return Task.CompletedTask;
        }

        /// <summary>
        /// フィルター表示状態を更新
        /// </summary>
        public Task UpdateFilterVisibilityAsync(string filterKey, bool isVisible)
        {
            // Visibility is not stored; every filter entry still reports Visible true.
            return Task.CompletedTask;
        }
    }
}
