/*
 * Answers whether the current user is an administrator by passing the call and its cancellation
 * token straight to the injected authorization service, with no caching or extra logic.
 */
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Auth;

namespace Lanletro.Domain.AdminUser.Services.Api;

/// <summary>
/// IAdminStatusProvider の実装。IAdminAuthorizationService へ管理者判定を委譲します。
/// </summary>
internal sealed class AdminStatusProvider : IAdminStatusProvider
{
    private readonly IAdminAuthorizationService _auth;

    public AdminStatusProvider(IAdminAuthorizationService auth)
    {
        _auth = auth;
    }

    public Task<bool> IsCurrentUserAdminAsync(CancellationToken ct = default)
        => _auth.IsAdminAsync(ct);
}
