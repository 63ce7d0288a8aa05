/*
 * Holds notices and their read flags in a NoticesState and runs loading, marking read and listing
 * over it. Loading calls FetchAsync and then publishes the result with one change event. Marking
 * read calls SaveReadAsync and sets the flag only after that call completes. The two protected
 * virtual methods are the points a subclass replaces; the base versions serve sample notices and
 * keep reads in a set owned by the instance.
 */
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Notices;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>
/// お知らせサービス（SkipLogin / E2E のスタブ）。お知らせはメモリ上の見本、既読もメモリに持つ。
/// 読込・既読化・一覧の規則はここにあり、API 版 <see cref="ApiNoticesService"/> は取得と既読保存だけを差し替える。
/// </summary>
public class NoticesService : INoticesService
{
    /// <summary>
    /// Read records are keyed by user, source and id, so one user's reads do not mark notices for
    /// another user.
    /// </summary>
    private readonly HashSet<(UserId, NoticeSourceType, int)> _reads = new();

    protected NoticesState State { get; }

    public NoticesService() : this(new NoticesState())
    {
    }

    protected NoticesService(NoticesState state)
    {
        State = state;
    }

    public IReadOnlyList<NoticeItem> Items => State.Items;
    public int UnreadCount => State.Items.Count(i => !i.IsRead);
    public bool IsLoaded => State.IsLoaded;
    public bool IsReadStatusAvailable => State.IsReadStatusAvailable;

    public event Action? OnStateChanged
    {
        add => State.OnStateChanged += value;
        remove => State.OnStateChanged -= value;
    }

    public async Task LoadAsync(UserId userId, bool forceRefresh = false)
    {
        // Loading is skipped only when the state is already loaded for the same user and no
        // refresh is forced, so a different user always reloads.
        if (State.IsLoaded && !forceRefresh && State.LoadedUserId == userId)
        {
            return;
        }
        var (items, readStatusAvailable) = await FetchAsync(userId);
        State.Items = items;
        State.IsReadStatusAvailable = readStatusAvailable;
        State.LoadedUserId = userId;
        // IsLoaded is set after the items and flags, and the event fires last, so listeners see a
        // complete state.
        State.IsLoaded = true;
        State.NotifyStateChanged();
    }

    /// <summary>お知らせは (SourceType, NoticeId) の組で探す。NoticeId だけでは出どころをまたいで重なる。</summary>
    public async Task MarkAsReadAsync(UserId userId, int noticeId, NoticeSourceType sourceType)
    {
        var item = State.Items.FirstOrDefault(i => i.NoticeId == noticeId && i.SourceType == sourceType);
        // An unknown notice, or one already read, changes nothing and saves nothing.
        if (item is null || item.IsRead)
        {
            return;
        }
        // If saving throws, the item stays unread and no event fires.
        await SaveReadAsync(userId, item);
        item.IsRead = true;
        State.NotifyStateChanged();
    }

    /// <summary>
    /// Returns notices newest first by release date; a count of zero or less returns an empty list.
    /// </summary>
    public Task<IReadOnlyList<NoticeItem>> GetRecentNoticesAsync(int count = 5)
        => Task.FromResult<IReadOnlyList<NoticeItem>>(State.Items.OrderByDescending(i => i.ReleaseDate).Take(count).ToList());

    public Task<IReadOnlyList<NoticeItem>> GetAllNoticesAsync()
        => Task.FromResult<IReadOnlyList<NoticeItem>>(State.Items.OrderByDescending(i => i.ReleaseDate).ToList());

    /// <summary>お知らせと、既読状態が取れたか。</summary>
    protected virtual Task<(IReadOnlyList<NoticeItem> Items, bool ReadStatusAvailable)> FetchAsync(UserId userId)
    {
        var today = DateTime.Today;
        // Two sources number their notices independently, so id 1 stands in both.
        var items = new List<NoticeItem>
        {
            Sample(1, 1, NoticeCategory.Important, today.AddDays(-1), "年末年始のサポート窓口について", "<p>12月29日から1月3日までサポート窓口を休業します。</p>"),
            Sample(1, 2, NoticeCategory.Update, today.AddDays(-3), "バージョンアップのお知らせ", "<p>メモの繰り返し設定にカスタム設定を追加しました。</p>"),
            Sample(2, 1, NoticeCategory.Maintenance, today.AddDays(-10), "定期メンテナンスのお知らせ", "<p>毎月第2日曜日の深夜にメンテナンスを行います。</p>"),
            Sample(3, 2, NoticeCategory.BugFixed, today.AddDays(-20), "印刷時の不具合を解消しました", "<p>一部の帳票で余白がずれる不具合を解消しました。</p>"),
        };
        // Read flags come from the set, so they survive a forced reload within this instance.
        foreach (var item in items)
        {
            item.IsRead = _reads.Contains((userId, item.SourceType, item.NoticeId));
        }
        return Task.FromResult<(IReadOnlyList<NoticeItem>, bool)>((items, true));
    }

    /// <summary>既読を保存する。</summary>
    protected virtual Task SaveReadAsync(UserId userId, NoticeItem item)
    {
        _reads.Add((userId, item.SourceType, item.NoticeId));
        return Task.CompletedTask;
    }

    private static NoticeItem Sample(int id, byte source, NoticeCategory category, DateTime date, string title, string body) => new()
    {
        NoticeId = id, SourceType = (NoticeSourceType)source, Category = category, ReleaseDate = date, Title = title, Body = body,
    };
}
