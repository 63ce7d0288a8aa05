using Lanletro.Domain.AdminUser.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Abstractions;

/// <summary>
/// アカウントの削除（1人削除 / 複数人削除）を行うサービス。
/// </summary>
public interface IUserDeleteService
{
    /// <summary>
    /// 選択したユーザーを削除できるかを事前判定する。
    /// </summary>
    Task<bool> CanRemoveUsersSafelyAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);

    /// <summary>
    /// 削除リクエストをサーバーへ登録する。
    /// </summary>
    /// <returns>登録済みの削除リクエスト情報。</returns>
    Task<DeleteRequestItem> QueueDeleteAsync(IEnumerable<UserId> userIds, string operatorUserId, CancellationToken ct = default);

    /// <summary>
    /// 進行中・直近の削除リクエスト状態を取得する。
    /// </summary>
    Task<IReadOnlyList<DeleteRequestItem>> GetActiveDeleteRequestsAsync(CancellationToken ct = default);
}
