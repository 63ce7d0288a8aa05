/*
 * Fetches contracted domain ids as a case-insensitive set, so "home" and "HOME" count as one; a
 * null response becomes an empty set.
 */
using Lanletro.Shared.ApiClient;

namespace Lanletro.Domain.Home.Services.Api;

/// <summary>契約しているドメイン ID をシステム DB の API（GET api/contract/domains）から取る。</summary>
public class ApiContractService : ApiClientBase, IContractService
{
    public ApiContractService(HttpClient httpClient) : base(httpClient) { }

    public async Task<IReadOnlySet<string>> GetActivatedDomainIdsAsync()
        => (await GetAsync<List<string>>("api/contract/domains") ?? new()).ToHashSet(StringComparer.OrdinalIgnoreCase);
}
