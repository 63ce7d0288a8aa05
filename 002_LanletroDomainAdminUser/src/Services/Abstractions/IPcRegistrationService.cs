/*
 * Contract for clearing the PC links of selected users and listing the linked machines.
 */
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Services.Abstractions;

/// <summary>
/// PC紐付け解除（Machine情報の初期化）サービス。
/// </summary>
public interface IPcRegistrationService
{
    Task<AdminActionResult> RemovePcRegistrationAsync(IEnumerable<UserId> userIds, CancellationToken ct = default);
    Task<IReadOnlyDictionary<string, string>> GetLinkedMachinesAsync(CancellationToken ct = default);
}
