/*
 * Builds a route from a domain's BaseRoute and a page key, and asks the Blazor NavigationManager
 * to go there. It records the active domain and page, so in-domain moves later need only a page
 * key. Initialize must run first; until then, the NavigateTo calls are skipped while the domain
 * and page are still recorded. Each LocationChanged arrival commits the history's pending entry.
 * When the target path already matches the current one, SwitchDomainAsync commits it directly.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// コンテンツエリアコントローラ実装
/// </summary>
public class ContentAreaController : IContentAreaController, IDisposable
{
    private readonly IDomainRegistry _domainRegistry;
    private readonly INavigationHistory _history;
    private readonly ILogger<ContentAreaController> _logger;

    /// <summary>
    /// This is null until Initialize runs. While it is null, route changes are skipped without any
    /// error.
    /// </summary>
    private NavigationManager? _navigationManager;
    /// <summary>
    /// SwitchDomainAsync sets this. NavigateWithinDomainAsync throws while it is still null.
    /// </summary>
    private string? _currentDomainId;
    private string? _currentPageKey;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ContentAreaController(
        IDomainRegistry domainRegistry,
        INavigationHistory history,
        ILogger<ContentAreaController> logger)
    {
        _domainRegistry = domainRegistry;
        _history = history;
        _logger = logger;
    }

    /// <inheritdoc />
    public void Initialize(NavigationManager navigationManager)
    {
        // Unsubscribing the old manager first means calling Initialize again cannot leave two
        // handlers that each commit history.
        if (_navigationManager != null)
        {
            _navigationManager.LocationChanged -= OnLocationChanged;
        }

        _navigationManager = navigationManager;
        _navigationManager.LocationChanged += OnLocationChanged;

        _logger.LogDebug("NavigationManager を設定 BaseUri={BaseUri}", navigationManager.BaseUri);
    }

    /// <summary>
    /// 履歴に保持中の到着予定を確定する。
    ///
    /// 到着確定は「遷移実行後に実際に届いた URL」だけを根拠にする。保持中が無ければ
    /// CommitPending は何もしない。
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        => _history.CommitPending();

    /// <inheritdoc />
    public void Dispose()
    {
        if (_navigationManager != null)
        {
            _navigationManager.LocationChanged -= OnLocationChanged;
        }

        _navigationManager = null;
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public Task SwitchDomainAsync(string domainId, string pageKey)
    {
        _logger.LogInformation("ドメイン切替を開始");
        _logger.LogDebug("DomainId={DomainId} PageKey={PageKey}", domainId, pageKey);

        var domain = _domainRegistry.GetDomain(domainId);
        if (domain == null)
        {
            throw new InvalidOperationException($"Domain not found: {domainId}");
        }

        // Example: BaseRoute "/sales" with page "list" gives "/sales/list", and an empty page key
        // gives "/sales".
        var route = string.IsNullOrEmpty(pageKey)
            ? domain.BaseRoute
            : $"{domain.BaseRoute}/{pageKey}";

        _logger.LogDebug("Route={Route}", route);

        // 現在の URL のパスが遷移先と同じなら、遷移を実行せず、到着が確定済みとして保持中を確定する。
        // LocationChanged は到着した URL が現状と同じなら発火しないため、ここで確定しておく。
        if (_navigationManager != null
            && string.Equals(new Uri(_navigationManager.Uri).AbsolutePath, route, StringComparison.OrdinalIgnoreCase))
        {
            // Only the path is compared, and case is ignored. A URL that differs only in query,
            // fragment or letter case counts as already reached.
            _history.CommitPending();
            _currentDomainId = domainId;
            _currentPageKey = pageKey;
            return Task.CompletedTask;
        }

        // With no manager set, nothing navigates, but the domain and page below are still recorded
        // as current.
        _navigationManager?.NavigateTo(route);

        _currentDomainId = domainId;
        _currentPageKey = pageKey;

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task NavigateWithinDomainAsync(string pageKey)
    {
        _logger.LogInformation("ドメイン内遷移を開始");
        _logger.LogDebug("CurrentDomainId={CurrentDomainId} PageKey={PageKey}", _currentDomainId, pageKey);

        if (_currentDomainId == null)
        {
            throw new InvalidOperationException("No domain is currently active");
        }

        // This assumes the active ID, stored only after a successful lookup in SwitchDomainAsync,
        // is still registered.
        var domain = _domainRegistry.GetDomain(_currentDomainId)!;
        // The leading slash is trimmed, so the route resolves against the base URI. Example:
        // "/sales" and "list" give "sales/list", and an empty key gives "sales/".
        var route = $"{domain.BaseRoute}/{pageKey}".TrimStart('/');

        _logger.LogDebug("Route={Route}", route);

        _navigationManager?.NavigateTo(route);

        // Only the page changes here; the active domain stays as SwitchDomainAsync left it.
        _currentPageKey = pageKey;

        return Task.CompletedTask;
    }
}
