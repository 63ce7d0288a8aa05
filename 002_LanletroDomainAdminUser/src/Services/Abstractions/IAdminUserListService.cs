using Lanletro.Domain.AdminUser.Models;

namespace Lanletro.Domain.AdminUser.Services.Abstractions;

/// <summary>
/// ユーザー管理一覧の取得サービス。
/// </summary>
public interface IAdminUserListService
{
    /// <summary>一覧を取得する。</summary>
    Task<IReadOnlyList<AdminUserListItem>> GetUserListAsync(CancellationToken ct = default);

    /// <summary>アカウント数の上限を取得する。</summary>
    Task<int> GetAccountLimitAsync(CancellationToken ct = default);
}
