namespace Lanletro.Domain.Home.Features.Menu;

/// <summary>
/// HOMEドメインメニューを提供するサービスのインターフェース
/// </summary>
public interface IHomeMenuService
{
    /// <summary>
    /// 全ドメインメニューを取得する
    /// </summary>
    Task<IReadOnlyList<HomeMenuDomain>> GetMenuDomainsAsync();

    /// <summary>
    /// 全ドメイン定義を返す
    /// </summary>
    IReadOnlyList<HomeMenuDomain> GetAllDomainDefinitions();

    /// <summary>
    /// 表示対象ドメインIDを返す。
    /// </summary>
    Task<IReadOnlySet<string>> GetVisibleDomainIdsAsync();
}
