/*
 * Fetches one page's help entries with GET api/help/{pageId}, escaping the id as a single path
 * segment, and returns an empty list when GetAsync yields null.
 */
using Lanletro.Shared.ApiClient;

namespace Lanletro.Shared.Help;

/// <summary>
/// ヘルプデータ API クライアント (F-02/F-05)。
/// </summary>
public class HelpDataClient(HttpClient httpClient) : ApiClientBase(httpClient), IHelpDataClient
{
    public async Task<IReadOnlyList<HelpEntry>> GetForPageAsync(string pageId)
    {
        var entries = await GetAsync<List<HelpEntry>>($"api/help/{Uri.EscapeDataString(pageId)}");
        return entries ?? [];
    }
}
