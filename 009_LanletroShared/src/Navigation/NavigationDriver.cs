/*
 * Moves backward or forward through the navigation history, then drives the content area to the
 * new location. Both directions share NavigateAsync, which receives the history move as a
 * delegate. It returns false without touching the content area when the move yields nothing, and
 * true after the controller call finishes. Arrival is not committed here; the controller does that
 * when the location changes.
 */
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// 履歴駆動のナビゲーション駆動実装（ドメイン非依存の部品）
/// </summary>
public sealed class NavigationDriver : INavigationDriver
{
    private readonly INavigationHistory _history;
    private readonly IContentAreaController _contentArea;
    private readonly ILogger<NavigationDriver> _logger;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public NavigationDriver(
        INavigationHistory history,
        IContentAreaController contentArea,
        ILogger<NavigationDriver> logger)
    {
        _history = history;
        _contentArea = contentArea;
        _logger = logger;
    }

    /// <inheritdoc />
    public Task<bool> GoBackAsync()
    {
        return NavigateAsync(_history.GoBack);
    }

    /// <inheritdoc />
    public Task<bool> GoForwardAsync()
    {
        return NavigateAsync(_history.GoForward);
    }

    private async Task<bool> NavigateAsync(Func<NavigationLocation?> moveHistory)
    {
        // This is captured before the history moves, so the domain test compares the old location
        // against the target.
        var previous = _history.Current;
        // A null result counts as nothing in that direction, and the content area is left alone.
        var target = moveHistory();
        if (target == null)
        {
            return false;
        }

        _logger.LogInformation("履歴ナビゲーションを実行");
        _logger.LogDebug("From DomainId={FromDomain} PageKey={FromPage} → To DomainId={ToDomain} PageKey={ToPage}",
            previous?.DomainId, previous?.PageKey, target.DomainId, target.PageKey);

        // ドメイン切替の判定には、移動前の NavigationHistory.Current を用いる
        if (previous == null || previous.DomainId != target.DomainId)
        {
            // Example: going back from ("stock","list") to ("sales","detail") switches domain.
            // Staying within "sales" passes only the page key "detail".
            await _contentArea.SwitchDomainAsync(target.DomainId, target.PageKey);
        }
        else
        {
            await _contentArea.NavigateWithinDomainAsync(target.PageKey);
        }

        return true;
    }
}
