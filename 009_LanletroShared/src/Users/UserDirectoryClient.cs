/*
 * Fetches the user directory as JSON over HTTP and returns an empty list instead of null when the
 * body deserializes to null.
 */
using System.Net.Http.Json;

namespace Lanletro.Shared.Users;

/// <summary>
/// IUserDirectoryClient の実装。HttpClient.GetFromJsonAsync で
/// api/adminuser/users を GET し、応答が null なら空のリストを返す。
/// </summary>
public sealed class UserDirectoryClient : IUserDirectoryClient
{
    private readonly HttpClient _http;

    public UserDirectoryClient(HttpClient http)
    {
        _http = http;
    }

    public async Task<IReadOnlyList<DirectoryUserDto>> GetUsersAsync(CancellationToken ct = default)
    {
        // The relative path resolves against the HttpClient's BaseAddress, and an error status
        // throws rather than yielding an empty list.
        return await _http.GetFromJsonAsync<List<DirectoryUserDto>>("api/adminuser/users", ct)
            ?? new List<DirectoryUserDto>();
    }
}
