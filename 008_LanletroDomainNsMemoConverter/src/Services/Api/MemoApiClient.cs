/*
 * Posts a create-memo request as JSON with the user id escaped into the query. A failure status
 * throws HttpRequestException; otherwise the new memo id is returned.
 */
using System.Net.Http.Json;
using Lanletro.Domain.NsMemoConverter.Services.Abstractions;
using Lanletro.Domain.NsMemoConverter.Services.Api.Dtos;

namespace Lanletro.Domain.NsMemoConverter.Services.Api;

/// <summary>
/// 顧客 DB のメモ API（POST api/customerdb/memos?userId=）のクライアント。
/// </summary>
internal sealed class MemoApiClient : IMemoApiClient
{
    private readonly HttpClient _http;

    public MemoApiClient(HttpClient http)
    {
        _http = http;
    }

    public async Task<int> CreateMemoAsync(string userId, CreateMemoRequest request, CancellationToken ct = default)
    {
        using var response = await _http.PostAsJsonAsync(
            $"api/customerdb/memos?userId={Uri.EscapeDataString(userId)}", request, ct);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<CreateMemoResponse>(ct);
        // A JSON null body gives 0 instead of throwing.
        return result?.MemoId ?? 0;
    }

    /// <summary>
    /// Only MemoId is read from the response.
    /// </summary>
    private sealed record CreateMemoResponse(int MemoId);
}
