/*
 * Keeps two-factor flags for stub users in a static dictionary shared by all instances for the
 * life of the process. Enabling stores true, disabling removes the key, and reads treat a missing
 * key as disabled.
 */
using System.Collections.Concurrent;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.InMemory;

/// <summary>
/// IMfaSettingService のインメモリ実装（Stub/デモモード用）。
/// </summary>
internal sealed class InMemoryMfaSettingService : IMfaSettingService
{
    // stub-user-01, 03, 04 は初期状態で MFA 有効、stub-user-02 は無効
    private static readonly ConcurrentDictionary<string, bool> _state = new()
    {
        ["stub-user-01"] = true,
        ["stub-user-03"] = true,
        ["stub-user-04"] = true
    };

    public Task<AdminActionResult> EnableMfaAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        var ids = userIds.ToArray();
        foreach (var id in ids)
            _state[id.RequiredValue(nameof(id))] = true;
        // The count covers every id passed, including duplicates and users who were already
        // enabled.
        return Task.FromResult(AdminActionResult.Ok(ids.Length));
    }

    public Task<AdminActionResult> DisableMfaAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        var ids = userIds.ToArray();
        // Ids that were never enabled are ignored here, yet they still add to the returned count.
        foreach (var id in ids)
            _state.TryRemove(id.RequiredValue(nameof(id)), out _);
        return Task.FromResult(AdminActionResult.Ok(ids.Length));
    }

    public Task<bool> IsMfaEnabledAsync(UserId userId, CancellationToken ct = default)
        => Task.FromResult(_state.TryGetValue(userId.RequiredValue(nameof(userId)), out var enabled) && enabled);

    /// <summary>
    /// The list is a snapshot taken at the time of the call.
    /// </summary>
    public Task<IReadOnlyList<string>> GetMfaEnabledUserIdsAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<string>>(
            _state.Where(kv => kv.Value).Select(kv => kv.Key).ToList());
}
