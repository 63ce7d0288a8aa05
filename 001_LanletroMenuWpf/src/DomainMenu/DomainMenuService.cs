/*
 * Builds each domain's menu list and the category display names for the WPF menu from MenuLayout,
 * MenuItems and MenuCategories. GetDomainMenuLayout filters a domain's layout ids and numbers the
 * items that remain. GetMenuCategory maps a category id to its display name, with one override for
 * ASP environments.
 */
using Lanletro.Menu.Wpf.Definitions;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Settings;

namespace Lanletro.Menu.Wpf.DomainMenu;

/// <summary>
/// Lunoma（WPF）側のメニュー定義から、ドメイン別のレイアウトと表示名を提供する実装。
/// <see cref="IDomainMenuService"/> 本体から、Lunoma 固有の定義クラス
/// （<see cref="MenuLayout"/>／<see cref="MenuItems"/>／<see cref="MenuCategories"/>）への
/// 静的参照を切り離すアダプターです。
/// </summary>
public class DomainMenuService : IDomainMenuService
{
    private readonly ILegacySystemService _legacySystem;

    public DomainMenuService(ILegacySystemService legacySystem)
    {
        _legacySystem = legacySystem;
    }

    public IEnumerable<Lanletro.Shared.Models.MenuItem> GetDomainMenuLayout(string domainId)
    {
        List<Lanletro.Shared.Models.MenuItem> items = new();
        int sequence = 1;

        foreach (var menuId in MenuLayout.GetLayouts(domainId))
        {
            if (AspOnlyMenuIds.Contains(menuId))
            {
                // ASP専用の項目は Wpf では掲載しない
                continue;
            }
            if (UnimplementedMenuPolicy.IsHidden(menuId))
            {
                // 未実装として非表示指定された機能は掲載しない
                continue;
            }
            // Layout ids with no matching MenuItems entry are dropped without error.
            var item = MenuItems.Items.FirstOrDefault(i => i.MenuId == menuId);
            if (item != null)
            {
                // Only kept items are numbered, so the numbers stay contiguous: layout [A,
                // HOSHU_PrinterList, B] gives A=1 and B=2. The with-expression sets SequenceNumber
                // on a new record and leaves the shared MenuItems entry unchanged.
                items.Add(item with { SequenceNumber = sequence++ });
            }
        }

        return items;
    }

    public string GetMenuCategory(string categoryId)
    {
        // ASP環境では HOSHU の「ASP限定」カテゴリを「その他」として表示する。
        if (_legacySystem.IsAsp && categoryId == "HOSHU_Sub005")
            return "その他";

        var category = MenuCategories.Items.FirstOrDefault(i => i.CategoryId == categoryId);
        // An unknown id returns an empty string, not null.
        return category?.DisplayName ?? "";
    }

    /// <summary>
    /// 旧ASPアブリケーションには存在するが、Wpf ではメニューに掲載しない項目。
    /// </summary>
    private static readonly HashSet<string> AspOnlyMenuIds = new()
    {
        "HOSHU_Sub005", // ASP限定
        "HOSHU_PrinterList", // プリンタリストチェック
    };
}
