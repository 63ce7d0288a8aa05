/*
 * Declares the page history: Push adds a position and drops everything ahead of it, ReplaceCurrent
 * overwrites the current one, and GoBack and GoForward return the new position or null when they
 * cannot move. HistoryChanged is raised when the history changes.
 */
namespace Lanletro.Shared.Navigation;

/// <summary>
/// ページ遷移の履歴（戻る／進む）。
/// </summary>
public interface INavigationHistory
{
    /// <summary>現在位置。履歴が空なら null。</summary>
    NavigationLocation? Current { get; }

    bool CanGoBack { get; }

    bool CanGoForward { get; }

    /// <summary>履歴の全体（古い順）。</summary>
    IReadOnlyList<NavigationLocation> History { get; }

    /// <summary>履歴の変化時に発火。</summary>
    event Action? HistoryChanged;

    /// <summary>新しい位置を積む。進む側の履歴は捨てる。</summary>
    void Push(NavigationLocation location);

    /// <summary>現在位置を置き換える。</summary>
    void ReplaceCurrent(NavigationLocation location);

    /// <summary>1 つ戻り、その位置を返す。戻れなければ null。</summary>
    NavigationLocation? GoBack();

    /// <summary>1 つ進み、その位置を返す。進めなければ null。</summary>
    NavigationLocation? GoForward();

    /// <summary>保持中の到着予定を確定する。</summary>
    void CommitPending();

    void Clear();
}
