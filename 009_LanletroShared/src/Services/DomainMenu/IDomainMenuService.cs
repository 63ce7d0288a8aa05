using Lanletro.Shared.Models;

namespace Lanletro.Shared.Services.DomainMenu;

/// <summary>
/// ドメイン別メニューサービス
/// ドメイン単位で固定のメニュー配置への統一アクセスを提供
/// </summary>
public interface IDomainMenuService
{
    /// <summary>
    /// ドメイン別メニューレイアウトの取得
    /// </summary>
    /// <param name="domainId">ドメインID</param>
    /// <returns>配置済みのメニュー項目リスト</returns>
    IEnumerable<MenuItem> GetDomainMenuLayout(string domainId);

    /// <summary>
    /// メニューカテゴリの名称を取得
    /// </summary>
    /// <param name="categoryId">カテゴリID</param>
    /// <returns>カテゴリ名称（見つからない場合は null）</returns>
    string? GetMenuCategory(string categoryId);
}
