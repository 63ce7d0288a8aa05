/*
 * Keeps stub users' linked machine names in a static dictionary shared across instances, where
 * removing a registration deletes that user's entry.
 */
using System.Collections.Concurrent;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.InMemory;

/// <summary>
/// IPcRegistrationService のインメモリ実装（Stub/デモモード用）。
/// </summary>
internal sealed class InMemoryPcRegistrationService : IPcRegistrationService
{
    // stub-user-01/02/04 が PC 登録済み、stub-user-03 は未登録
    private static readonly ConcurrentDictionary<string, string> _map = new()
    {
        ["stub-user-01"] = "MY-PC",
        ["stub-user-02"] = "PC-TARO",
        ["stub-user-04"] = "PC-JIRO"
    };

    public Task<AdminActionResult> RemovePcRegistrationAsync(IEnumerable<UserId> userIds, CancellationToken ct = default)
    {
        var ids = userIds.ToArray();
        // Only ids that are actually removed are counted, so unknown or repeated ids add nothing;
        // removing stub-user-01 twice yields 1.
        var removed = 0;
        foreach (var id in ids)
        {
            if (_map.TryRemove(id.RequiredValue(nameof(id)), out _))
                removed++;
        }
        return Task.FromResult(AdminActionResult.Ok(removed));
    }

    /// <summary>
    /// Returns a copy, so later removals do not change a map the caller already holds.
    /// </summary>
    public Task<IReadOnlyDictionary<string, string>> GetLinkedMachinesAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyDictionary<string, string>>(
            _map.ToDictionary(kv => kv.Key, kv => kv.Value));
}
