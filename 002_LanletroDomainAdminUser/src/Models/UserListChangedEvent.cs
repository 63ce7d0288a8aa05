using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// Payload of the <c>UserListChanged</c> SignalR hub event.
/// </summary>
public sealed record UserListChangedEvent
(
    CustomerId CustomerId,
    DateTime ChangedAt,
    string ChangeKind,
    IReadOnlyList<UserId> AffectedUserIds
);
