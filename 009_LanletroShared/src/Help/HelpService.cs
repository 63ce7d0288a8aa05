/*
 * Caches help entries per page on the client, keyed by page ID and then by help key. A
 * PageViewChangedEvent sets CurrentPageId from the menu ID with its prefix stripped, raises
 * OnStateChanged, and starts a background load. LoadAsync fetches a page only when it is not
 * cached or force is set. It replaces the page's dictionary only on success and raises
 * OnStateChanged afterwards even when the fetch fails.
 */
using System.Collections.Concurrent;
using Lanletro.Shared.Services.EventBus;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Help;

/// <summary>ページ単位のヘルプデータのクライアント側キャッシュ。</summary>
public class HelpService : IHelpService
{
    private readonly ConcurrentDictionary<string, Dictionary<string, HelpEntry>> _cache = new();
    private readonly IServiceProvider _serviceProvider;
    private readonly IAppEventBus _eventBus;
    private readonly ILogger<HelpService> _logger;

    public HelpService(IServiceProvider serviceProvider, IAppEventBus eventBus, ILogger<HelpService> logger)
    {
        _serviceProvider = serviceProvider;
        _eventBus = eventBus;
        _logger = logger;

        _eventBus.Subscribe<PageViewChangedEvent>(OnPageViewChanged);
    }

    public string? CurrentPageId { get; private set; }
    public event Action? OnStateChanged;

    public bool IsLoaded(string pageId) => _cache.ContainsKey(pageId);

    public HelpEntry? TryGet(string pageId, string helpKey)
    {
        // Empty page ID or help key returns null; so does a page that is not loaded or a key that
        // is absent.
        if (string.IsNullOrEmpty(pageId) || string.IsNullOrEmpty(helpKey))
        {
            return null;
        }

        return _cache.TryGetValue(pageId, out var page) && page.TryGetValue(helpKey, out var entry)
            ? entry
            : null;
    }

    private void OnPageViewChanged(PageViewChangedEvent evt)
    {
        var pageId = StripDomain(evt.MenuId);
        CurrentPageId = pageId;
        OnStateChanged?.Invoke();
        // Not awaited; failures are logged inside LoadAsync. A null page ID returns early there.
        _ = LoadAsync(pageId!);
    }

    /// <summary>先頭の <c>_</c> までのドメインプレフィックスを外した pageId を返す。</summary>
    public static string? StripDomain(string? menuId)
    {
        if (string.IsNullOrEmpty(menuId))
        {
            return menuId;
        }

        var index = menuId.IndexOf('_');
        // Example: "ABC_PAGE01" gives "PAGE01". Text with no '_', or with '_' as its last
        // character, is returned unchanged.
        if (index < 0 || index + 1 >= menuId.Length)
        {
            return menuId; // ドメインプレフィックスなし
        }

        return menuId[(index + 1)..];
    }

    public async Task LoadAsync(string pageId, bool force = false)
    {
        if (string.IsNullOrEmpty(pageId))
        {
            return;
        }

        if (!force && _cache.ContainsKey(pageId))
        {
            return;
        }

        // The client is optional. When it is not registered, loading is skipped and no state
        // change is raised.
        var client = _serviceProvider.GetService<IHelpDataClient>();
        if (client is null)
        {
            _logger.LogDebug("HelpService: IHelpDataClient 未登録のためロードをスキップ (pageId={PageId})", pageId);
            return;
        }

        try
        {
            var entries = await client.GetForPageAsync(pageId);
            var page = new Dictionary<string, HelpEntry>();
            foreach (var entry in entries)
            {
                // Entries with an empty key are dropped; with a duplicate key, the later entry
                // wins.
                if (!string.IsNullOrEmpty(entry.HelpKey))
                {
                    page[entry.HelpKey] = entry;
                }
            }

            // On failure this is never reached, so an older cached page survives, or the page
            // stays unloaded and the next call retries.
            _cache[pageId] = page;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "HelpService: ヘルプ取得に失敗 (pageId={PageId})", pageId);
        }
        finally
        {
            OnStateChanged?.Invoke();
        }
    }
}
