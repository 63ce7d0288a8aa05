using Lanletro.Domain.AdminUser.Models;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.AdminUser.Services.Abstractions;

/// <summary>
/// 管理者関連の変更をサーバーから受信するサービス。
///
/// 含まれる通知:
///   1) 管理者権限の変更通知（<see cref="AdminStatusChanged"/> / <see cref="AdminRevoked"/>）
///   2) ユーザ一覧変更通知（<see cref="UserListChanged"/>）
///   3) 削除の進捗通知（<see cref="BulkDeleteProgress"/>）
///
/// ライフサイクル方針:
///   - <see cref="StartAsync"/> で接続確立、<see cref="StopAsync"/> / Dispose で停止する。
///   - コンポーネント側は各 event を購読・解除する。
/// </summary>
public interface IAdminRevocationNotifier : IAsyncDisposable
{
    /// <summary>管理者フラグが変更された通知。</summary>
    event EventHandler<AdminStatusChangedEvent>? AdminStatusChanged;

    /// <summary>Admin 権限が剥奪された通知。</summary>
    event EventHandler<AdminRevocationEvent>? AdminRevoked;

    /// <summary>ユーザ一覧が変更された通知。</summary>
    event EventHandler<UserListChangedEvent>? UserListChanged;

    /// <summary>
    /// ユーザ削除の進捗通知。
    /// </summary>
    event EventHandler<BulkDeleteProgressEvent>? BulkDeleteProgress;

    /// <summary>
    /// ユーザ一覧変更通知を送信し、他クライアントに配信させる。
    /// </summary>
    Task BroadcastUserListChangedAsync(UserListChangedEvent evt, CancellationToken ct = default);

    /// <summary>SignalR 接続開始。</summary>
    Task StartAsync(CancellationToken ct = default);

    /// <summary>SignalR 接続停止。</summary>
    Task StopAsync(CancellationToken ct = default);

    /// <summary>接続中かどうか。</summary>
    bool IsRunning { get; }
}
