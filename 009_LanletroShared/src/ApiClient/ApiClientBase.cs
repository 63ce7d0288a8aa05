/*
 * Shared GET and POST helpers that send JSON, check the status, then read the body as the
 * requested type.
 */
using System.Net.Http.Json;

namespace Lanletro.Shared.ApiClient;

/// <summary>
/// JSON の Web API クライアントの基底。失敗ステータスは <see cref="HttpRequestException"/> になる。
/// </summary>
public abstract class ApiClientBase
{
    protected readonly HttpClient _httpClient;

    protected ApiClientBase(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>GET して本文を T として読む。本文が空なら既定値。</summary>
    protected async Task<T?> GetAsync<T>(string url, CancellationToken ct = default)
    {
        // The using disposes the response once the body has been read.
        using var response = await _httpClient.GetAsync(url, ct);
        return await ReadAsync<T>(response, ct);
    }

    /// <summary>本文を JSON で POST し、応答を TResp として読む。本文が空なら既定値。</summary>
    protected async Task<TResp?> PostAsync<TReq, TResp>(string url, TReq body, CancellationToken ct = default)
    {
        using var response = await _httpClient.PostAsJsonAsync(url, body, ct);
        return await ReadAsync<TResp>(response, ct);
    }

    private static async Task<T?> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        // Runs before any read, so a failure body is never parsed.
        response.EnsureSuccessStatusCode();
        // Only an explicit zero length returns default. An unknown length, such as a chunked
        // reply, still goes to the JSON reader.
        if (response.Content.Headers.ContentLength == 0)
        {
            return default;
        }
        return await response.Content.ReadFromJsonAsync<T>(ct);
    }
}
