/*
 * Calls the debug help endpoints for one page and help key. It lists every stored version, upserts
 * a version and returns its sequence number, and deletes or restores a version by sequence number.
 * Response bodies are read into private shapes, and DeleteAsync and RestoreAsync discard the
 * affected count.
 */
using Lanletro.Shared.ApiClient;

namespace Lanletro.Shared.Help;

/// <summary>ページ単位のヘルプ履歴操作 API クライアント (Debug 画面用)。</summary>
public class HelpDebugClient(HttpClient httpClient) : ApiClientBase(httpClient), IHelpDebugClient
{
    private sealed class UpsertResponse
    {
        public string? PageId { get; set; }
        public string? HelpKey { get; set; }
        public int Seq { get; set; }
    }

    private sealed class MutateResponse
    {
        public int Affected { get; set; }
    }

    public async Task<IReadOnlyList<HelpVersion>> GetVersionsAsync(string pageId, string helpKey)
    {
        var entries = await GetAsync<List<HelpVersion>>($"api/debug/help/versions/{Uri.EscapeDataString(pageId)}/{Uri.EscapeDataString(helpKey)}");
        return entries ?? [];
    }

    public async Task<int> UpsertAsync(HelpUpsertRequest request)
    {
        var response = await PostAsync<HelpUpsertRequest, UpsertResponse>("api/debug/help/upsert", request);
        // Returns 0 when the response is null; otherwise returns the server's Seq.
        return response?.Seq ?? 0;
    }

    public async Task DeleteAsync(HelpMutateRequest request)
    {
        await PostAsync<HelpMutateRequest, MutateResponse>("api/debug/help/delete", request);
    }

    public async Task RestoreAsync(HelpMutateRequest request)
    {
        await PostAsync<HelpMutateRequest, MutateResponse>("api/debug/help/restore", request);
    }
}
