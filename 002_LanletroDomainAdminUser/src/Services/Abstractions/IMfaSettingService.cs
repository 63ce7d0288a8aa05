/*
 * Contract for turning two-step authentication on or off for selected users and querying it.
 */
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Abstractions;

/// <summary>
/// 選択ユーザの2段階認証を設定・解除するサービス。
/// </summary>
public interface IMfaSettingService
{
    Task<AdminActionResult> EnableMfaAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);
    Task<AdminActionResult> DisableMfaAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);
    Task<bool> IsMfaEnabledAsync(UserId userId, CancellationToken ct = default);
    /// <summary>
    /// Returns the enabled users' ids as plain strings, not as UserId values.
    /// </summary>
    Task<IReadOnlyList<string>> GetMfaEnabledUserIdsAsync(CancellationToken ct = default);
}
