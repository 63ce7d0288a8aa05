/*
 * Wraps the CustomerDb authority endpoints that link UserId values to GallenoSeq values. Three GET
 * queries list grants by user, for the current caller and by Galleno, and return an empty list
 * when the body is JSON null. Three POSTs change grants and throw HttpRequestException on a
 * non-success status. The two all-offices calls share PostBulkUsersAsync and report the count the
 * server returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Galleno;

/// <summary>
/// 事業所とユーザーの権限を扱う HTTP クライアント実装。
/// </summary>
public sealed class GallenoAuthorityClient : IGallenoAuthorityClient
{
    private readonly HttpClient _http;

    /// <summary>
    /// 事業所→ユーザー群の内部 HTTP クライアント（`IGallenoAuthorityClient`の実装として使用）。
    /// </summary>
    /// <param name="http">HttpClient（CustomerDb API のベースアドレスが設定済みであること）。</param>
    public GallenoAuthorityClient(HttpClient http)
    {
        _http = http;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<GallenoSeq>> GetGrantedGallenoSeqsByUserAsync(UserId userId, CancellationToken ct = default)
    {
        // The id is escaped as a path segment, so a '/' or '?' in it cannot change the route.
        var result = await _http.GetFromJsonAsync<List<GallenoSeq>>(
            $"api/customerdb/galleno/authority/by-user/{Uri.EscapeDataString(userId.RequiredValue(nameof(userId)))}", ct);
        return result ?? new List<GallenoSeq>();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<GallenoSeq>> GetMyGrantedGallenoSeqsAsync(CancellationToken ct = default)
    {
        // No user id is sent, so the result depends only on the identity the HttpClient's handlers
        // attach to the request.
        var result = await _http.GetFromJsonAsync<List<GallenoSeq>>("api/customerdb/galleno/authority/mine", ct);
        return result ?? new List<GallenoSeq>();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<UserId>> GetGrantedUserIdsByGallenoAsync(GallenoSeq gallenoSeq, CancellationToken ct = default)
    {
        var result = await _http.GetFromJsonAsync<List<UserId>>(
            $"api/customerdb/galleno/authority/by-galleno/{gallenoSeq}", ct);
        return result ?? new List<UserId>();
    }

    /// <inheritdoc />
    public async Task ApplyAsync(
        IReadOnlyList<GallenoAuthorityKey> adds,
        IReadOnlyList<GallenoAuthorityKey> removes,
        CancellationToken ct = default)
    {
        // Adds and removes travel in one request body, and an empty list is sent as an empty JSON
        // array.
        var request = new ApplyRequest
        {
            Adds    = adds.Select(k => new KeyDto { UserId = k.UserId, GallenoSeq = k.GallenoSeq }).ToList(),
            Removes = removes.Select(k => new KeyDto { UserId = k.UserId, GallenoSeq = k.GallenoSeq }).ToList(),
        };
        var response = await _http.PostAsJsonAsync("api/customerdb/galleno/authority/apply", request, ct);
        // Only the status is checked and the response body is ignored, so success means a 2xx
        // status and nothing more.
        response.EnsureSuccessStatusCode();
    }

    /// <inheritdoc />
    public Task<int> GrantAllOfficesAsync(IReadOnlyList<UserId> userIds, CancellationToken ct = default)
        => PostBulkUsersAsync("api/customerdb/galleno/authority/grant-all-offices", userIds, ct);

    /// <inheritdoc />
    public Task<int> RevokeAllOfficesAsync(IReadOnlyList<UserId> userIds, CancellationToken ct = default)
        => PostBulkUsersAsync("api/customerdb/galleno/authority/revoke-all-offices", userIds, ct);

    /// <summary>
    /// Copies the ids into a list, posts them, throws on a non-2xx status, then reads the applied
    /// count. For example, a body {"applied":5} returns 5, and a body of null returns 0.
    /// </summary>
    private async Task<int> PostBulkUsersAsync(string uri, IReadOnlyList<UserId> userIds, CancellationToken ct)
    {
        var request = new BulkUsersRequest { UserIds = userIds.ToList() };
        var response = await _http.PostAsJsonAsync(uri, request, ct);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<AppliedResult>(ct);
        return result?.Applied ?? 0;
    }

    /// <summary>
    /// PostAsJsonAsync uses web serializer defaults, so these properties go out as camelCase names
    /// such as "adds" and "gallenoSeq".
    /// </summary>
    private sealed class ApplyRequest
    {
        public List<KeyDto> Adds { get; set; } = new();
        public List<KeyDto> Removes { get; set; } = new();
    }

    private sealed class KeyDto
    {
        public UserId UserId { get; set; }
        public GallenoSeq GallenoSeq { get; set; }
    }

    private sealed class BulkUsersRequest
    {
        public List<UserId> UserIds { get; set; } = new();
    }

    private sealed class AppliedResult
    {
        /// <summary>
        /// A response without an "applied" property leaves this at 0.
        /// </summary>
        public int Applied { get; set; }
    }
}
