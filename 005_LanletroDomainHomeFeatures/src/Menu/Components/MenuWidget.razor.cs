/*
 * Drives the home menu. When the user is logged in, it loads each domain's availability from the
 * menu service; otherwise it shows every domain definition with menu interaction left disabled.
 * Login-state and favorites events are subscribed at initialization and removed in Dispose, and
 * they trigger reloads or re-renders. _menuDomains feeds the accordion, my-menu and external-link
 * queries, while _isEnabled becomes true only after a successful load. A click resolves a launch
 * target for the domain and hands it to the launch service, or shows a snackbar warning when no
 * target exists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.Home.Features.Menu.Components;

public partial class MenuWidget : IDisposable
{
    [Inject] private ILogger<MenuWidget> Logger { get; set; } = default!;
    [Inject] private ISnackbarService SnackBar { get; set; } = default!;
    [Inject] private ILegacySystemService LegacySystem { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;
    [Inject] private IFavoritesService FavoritesService { get; set; } = default!;
    [Inject] IHomeMenuService HomeMenuService { get; set; } = default!;

    private IReadOnlyList<HomeMenuDomain>? _menuDomains;
    /// <summary>
    /// Reset to false at the start of every load and on logout, and set to true only when a load
    /// completes without throwing.
    /// </summary>
    private bool _isEnabled;
    private bool _isLoading;

    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the first load, because Dispose can run while it is awaited; Dispose
        // removes both handlers.
        AppSettings.LoginStateChanged += OnLoginStateChanged;
        FavoritesService.OnStateChanged += OnFavoritesChanged;

        if (AppSettings.IsLoggedIn)
        {
            await LoadMenuDataAsync();
        }
        else
        {
            // 未認証時は API を呼ばずドメイン定義だけを参照し、全メニューを Disabled 状態で表示する。
            _menuDomains = HomeMenuService.GetAllDomainDefinitions();
            Logger.LogInformation("メニューウィジェット: 未認証のため全 {Count} ドメインを Disabled 状態で表示", _menuDomains.Count);
        }
    }

    /// <summary>
    /// The event delegate returns nothing, so the async work is handed to FireAndForget.Run
    /// together with the logger and two labels.
    /// </summary>
    private void OnLoginStateChanged()
        => FireAndForget.Run(HandleLoginStateChangedAsync, Logger, "Home.Menu.Widget", "LoginStateChanged");

    private async Task HandleLoginStateChangedAsync()
    {
        if (AppSettings.IsLoggedIn)
        {
            await LoadMenuDataAsync();
        }
        else
        {
            _isEnabled = false;
            // Clearing the list on logout leaves the widget empty, unlike startup without login,
            // which shows the disabled definitions.
            _menuDomains = null;
        }
        // The event can arrive outside the renderer's context, so the re-render is dispatched
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadMenuDataAsync()
    {
        _isLoading = true;
        _isEnabled = false;
        // Renders the loading state before the request is awaited, so it is visible while the
        // request runs.
        await InvokeAsync(StateHasChanged);

        try
        {
            Logger.LogInformation("メニュー利用可能状況の取得を開始します");
            _menuDomains = await HomeMenuService.GetMenuDomainsAsync();

            // 取得結果を全ドメイン定義と突き合わせてログに出力する。
            var allDomains = HomeMenuService.GetAllDomainDefinitions();
            // 大文字小文字の表記揺れによるマッチ漏れを抑止する。
            var apiMap = _menuDomains.ToDictionary(d => d.DomainId, StringComparer.OrdinalIgnoreCase);
            // If the result holds two DomainIds that differ only in case, ToDictionary throws; the
            // catch then logs an error and _isEnabled stays false, although _menuDomains already
            // holds the fetched list.
            var visibleCount = _menuDomains.Count(d => d.Visible);

            Logger.LogInformation("メニュー利用可能状況の取得完了: {VisibleCount}/{TotalCount} ドメインが利用可能",
                visibleCount, allDomains.Count);

            foreach (var def in allDomains)
            {
                // Each defined domain gets one of three labels: returned and Visible, returned but
                // not Visible, or not returned at all.
                var status = apiMap.TryGetValue(def.DomainId, out var api)
                    ? (api.Visible ? "有効" : "無効（契約外）")
                    : "除外（未実装/非対象）";
                Logger.LogDebug("  [{DomainId}] {Title} - {Status}", def.DomainId, def.Title, status);
            }

            _isEnabled = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "メニュー利用可能状況の取得に失敗しました");
        }
        finally
        {
            // No render happens here. Initialization renders when it completes, and the login
            // handler calls StateHasChanged itself.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Yields nothing before data is loaded or after logout.
    /// </summary>
    private IEnumerable<HomeMenuDomain> GetVisibleAccordions()
        => _menuDomains is null ? [] : _menuDomains.Where(d => d.DisplayType == HomeMenuDisplayType.Accordion && d.Visible);

    /// <summary>
    /// Matches case-insensitively and only when Visible; returns null when there is no list or no
    /// such domain.
    /// </summary>
    private HomeMenuDomain? GetMyMenu()
        => _menuDomains?.FirstOrDefault(d => string.Equals(d.DomainId, "MYMENU", StringComparison.OrdinalIgnoreCase) && d.Visible);

    /// <summary>
    /// 外部連携セクションに表示するタイル群 (ESIA / MYNUMBER)。
    /// </summary>
    private List<HomeMenuDomain> GetRenkeiTiles()
    {
        // Returns an empty list rather than null when nothing is loaded.
        return _menuDomains?
            .Where(d => d.DisplayType == HomeMenuDisplayType.Tile
                        && d.Visible
                        && (string.Equals(d.DomainId, "ESIA", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(d.DomainId, "MYNUMBER", StringComparison.OrdinalIgnoreCase)))
            .ToList() ?? [];
    }

    /// <summary>
    /// Compares ids exactly and case-sensitively, unlike the domain lookups above.
    /// </summary>
    private bool IsFavorite(string menuId) => FavoritesService.Items.Any(f => f.MenuId == menuId);

    private async Task HandleMenuClick(string domainId)
    {
        // ドメイン定義を取得してタイトルを解決
        var definition = _menuDomains?.FirstOrDefault(d => d.DomainId == domainId);
        // Clicks on ids not in the loaded list are ignored. This lookup is case-sensitive.
        if (definition is null) return;

        // 未対応 DomainId は null が返るため、Warning ログ + スナックバー案内で扱う。
        var target = ExternalDomainLaunchTargets.TryBuild(domainId, LegacySystem, AppSettings.CustomerId);
        if (target is null)
        {
            Logger.LogWarning("外部起動 Target を解決できませんでした: DomainId={DomainId}", domainId);
            // 原因の切り分け用に顧客IDを Debug で併記する。
            Logger.LogDebug("外部起動 Target 未解決の契約: CustomerId={CustomerId}", AppSettings.CustomerId);
            SnackBar.Warning($"「{definition.Title}」を起動できませんでした。");
            return;
        }

        await LaunchService.LaunchAsync(target);
    }

    private void HandleFavoriteToggle(string menuId)
    {
        // Chooses the action from the current favorites, so repeated clicks alternate between add
        // and remove.
        if (IsFavorite(menuId))
        {
            FavoritesService.Remove(menuId);
        }
        else
        {
            FavoritesService.Add(menuId);
        }
    }

    /// <summary>
    /// Favorites can change outside the render context, so the re-render goes through InvokeAsync.
    /// </summary>
    private void OnFavoritesChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        AppSettings.LoginStateChanged -= OnLoginStateChanged;
        FavoritesService.OnStateChanged -= OnFavoritesChanged;
    }
}
