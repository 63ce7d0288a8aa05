/*
 * Fetches and records which notices a user has read, through the notice-reads HTTP endpoint. Both
 * calls put the escaped user id in the query string. The GET returns the list, and the POST sends
 * the source type and notice id as JSON.
 */
using System.Net.Http.Json;
using Lanletro.Domain.Home.Features.Notice.Dtos;
using Lanletro.Shared.ApiClient;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Notice;

public class ApiNoticeReadService : ApiClientBase
{
    public ApiNoticeReadService(HttpClient httpClient) : base(httpClient) { }

    public async Task<IReadOnlyList<NoticeReadDto>> GetReadsAsync(UserId userId, CancellationToken ct = default)
    {
        var path = $"api/customerdb/notice-reads?userId={Uri.EscapeDataString(userId.RequiredValue())}";
        // A JSON null body yields an empty list, so callers never receive null.
        return await _httpClient.GetFromJsonAsync<List<NoticeReadDto>>(path, ct) ?? new List<NoticeReadDto>();
    }

    public async Task MarkReadAsync(UserId userId, byte sourceType, int noticeId, CancellationToken ct = default)
    {
        var query = $"api/customerdb/notice-reads?userId={Uri.EscapeDataString(userId.RequiredValue())}";
        var request = new MarkNoticeReadRequest { SourceType = sourceType, NoticeId = noticeId };
        var response = await _httpClient.PostAsJsonAsync(query, request, ct);
        // Any non-success status throws with the status code and the response body; on success
        // nothing is returned.
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync(ct);
            throw new HttpRequestException(
                $"POST {query} failed with {(int)response.StatusCode} {response.StatusCode}. Body={body}");
        }
    }
}
