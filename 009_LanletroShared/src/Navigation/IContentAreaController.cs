using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// メインエリアの表示切替（ドメイン切替とドメイン内遷移）。
/// </summary>
public interface IContentAreaController
{
    /// <summary>メインウィンドウの NavigationManager を設定する。設定前の遷移要求は何もしない。</summary>
    void Initialize(NavigationManager navigationManager);

    /// <summary>ドメインを切り替えてページへ遷移する。</summary>
    Task SwitchDomainAsync(string domainId, string pageKey);

    /// <summary>現在のドメイン内でページへ遷移する。</summary>
    Task NavigateWithinDomainAsync(string pageKey);
}
