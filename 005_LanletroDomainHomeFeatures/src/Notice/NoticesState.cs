/*
 * Shared storage for the loaded notices, the user they were loaded for, and whether read status
 * was available. NotifyStateChanged raises OnStateChanged for every subscriber.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>
/// 読み込んだお知らせと既読状態。API 版の <see cref="ApiNoticesService"/> はスコープごとに作られるため、
/// 状態はこのシングルトンに置いてメイン画面と子画面で共有する（スタブ版は自分専用の 1 つを持つ）。
/// </summary>
public class NoticesState
{
    public IReadOnlyList<NoticeItem> Items { get; set; } = Array.Empty<NoticeItem>();
    public UserId? LoadedUserId { get; set; }
    public bool IsLoaded { get; set; }
    public bool IsReadStatusAvailable { get; set; }

    public event Action? OnStateChanged;

    public void NotifyStateChanged() => OnStateChanged?.Invoke();
}
