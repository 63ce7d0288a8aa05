/*
 * Asynchronous, cancellable check of whether the current user is an administrator.
 */
namespace Lanletro.Shared.Auth;

/// <summary>
/// 現在ユーザーが管理者かを返す
/// </summary>
public interface IAdminStatusProvider
{
    Task<bool> IsCurrentUserAdminAsync(CancellationToken ct = default);
}
