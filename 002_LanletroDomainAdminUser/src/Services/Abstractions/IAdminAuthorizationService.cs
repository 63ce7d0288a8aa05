/*
 * Contract for checking, granting and revoking administrator rights, one user or many at a time.
 */
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Abstractions;

/// <summary>
/// 管理者権限の判定・付与・解除を行うサービス。
/// </summary>
public interface IAdminAuthorizationService
{
    /// <summary>
    /// With no UserId this overload checks the current caller, while the next one checks the given
    /// user.
    /// </summary>
    Task<bool> IsAdminAsync(CancellationToken ct = default);
    Task<bool> IsAdminAsync(UserId userId, CancellationToken ct = default);
    /// <summary>
    /// Returns the admin flag of each requested user, keyed by UserId.
    /// </summary>
    Task<IReadOnlyDictionary<UserId, bool>> GetAdminInquiryAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);
    Task<AdminActionResult> GrantAdminAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);
    Task<AdminActionResult> RevokeAdminAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);
    Task<int> CountActiveAdminsAsync(CancellationToken ct = default);
}
