namespace Lanletro.Menu.Wpf.Definitions;

/// <summary>
/// ドメイン別のメニュー配置(メニュー ID の並び)。
/// 配置は <see cref="MenuItems"/> の掲載順とし、ドメインに属する項目をその順に並べる。
/// </summary>
public static class MenuLayout
{
    /// <summary>ドメイン ID に属するメニュー ID を掲載順に返す(該当なしは空)。</summary>
    public static IEnumerable<string> GetLayouts(string domainId)
        => MenuItems.Items.Where(i => i.DomainId == domainId).Select(i => i.MenuId);
}
