/*
 * Fetches the directory user list and can be cancelled through an optional token.
 */
namespace Lanletro.Shared.Users;

public interface IUserDirectoryClient
{
    Task<IReadOnlyList<DirectoryUserDto>> GetUsersAsync(CancellationToken ct = default);
}
