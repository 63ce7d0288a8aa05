/*
 * Contract for a user's notice feed. It exposes the loaded items, the unread count and a loaded
 * flag, loads by UserId, and raises OnStateChanged without arguments when listeners should re-read
 * state.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Notices;

public interface INoticesService
{
    IReadOnlyList<NoticeItem> Items { get; }
    int UnreadCount { get; }
    bool IsLoaded { get; }

    /// <summary>
    /// /api/auth/unread-counts から既読エポック差分が取れているか。
    /// ASP未起動時などは false（バッジを非表示にするために使用）。
    /// </summary>
    bool IsReadStatusAvailable { get; }

    event Action? OnStateChanged;

    /// <summary>
    /// forceRefresh defaults to false, so callers pass true to ask for a reload.
    /// </summary>
    Task LoadAsync(UserId userId, bool forceRefresh = false);
    /// <summary>
    /// A notice is named by both its id and its source type, so the id alone is not enough.
    /// </summary>
    Task MarkAsReadAsync(UserId userId, int noticeId, NoticeSourceType sourceType);

    /// <summary>
    /// ベルハンバーガーメニュー用の最新N件（既読に関わらず全件日付降順）。
    /// </summary>
    Task<IReadOnlyList<NoticeItem>> GetRecentNoticesAsync(int count = 5);

    /// <summary>
    /// 全件表示パネル用（既読に関わらず全件日付降順）。
    /// </summary>
    Task<IReadOnlyList<NoticeItem>> GetAllNoticesAsync();
}
