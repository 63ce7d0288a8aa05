/*
 * Renders one dot button per menu category, grouping `MenuItems` by `CategoryId`. Hovering a dot's
 * wrapper stores that category in `_hoveredCategoryId`, and the re-render that follows adds a
 * popover under that wrapper only. The popover lists the category's items as `NsMenuItem`
 * components. After each render with a popover open, a JS helper adjusts the popover's position.
 * Item clicks are routed to this component's `OnMenuItemClick`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.DomainMenu;

namespace Lanletro.Shared.Components.Menu;

/// <summary>
/// カテゴリ ドットナビゲーターコンポーネント
///
/// カテゴリ(<see cref="MenuItem.CategoryId"/>)ごとに 1 つの「ドット」を出し、ドットに hover
/// するとポップオーバーでメニュー名一覧を表示し、一覧の項目選択でメニューを切り替える。
/// 開く動作は呼び出し側に、アクティブ表示は <see cref="ActiveMenuId"/> に委ねる。
/// </summary>
public class NsMenuCategoryDotRail : ComponentBase
{
    /// <summary>
    /// Used only to turn a category id into the display name shown in `aria-label` and the popover
    /// title.
    /// </summary>
    [Inject] private IDomainMenuService MenuService { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// 表示する業務メニュー。既定は空（描画しない）。
    /// </summary>
    [Parameter] public IEnumerable<MenuItem> MenuItems { get; set; } = Enumerable.Empty<MenuItem>();

    /// <summary>現在開いているメニューの MenuId（アクティブ強調表示用）。</summary>
    [Parameter] public string? ActiveMenuId { get; set; }

    /// <summary>
    /// メニュー項目押下時のコールバック。
    /// </summary>
    [Parameter] public EventCallback<MenuItem> OnMenuItemClick { get; set; }

    /// <summary>マウスが乗っているカテゴリID。</summary>
    private string? _hoveredCategoryId;
    /// <summary>
    /// Captured during render while a popover exists, so `OnAfterRenderAsync` can pass the element
    /// to JS.
    /// </summary>
    private ElementReference _popover;

    /// <summary>カテゴリにマウスが乗ったときに呼ばれる。</summary>
    private void OnDotEnter(string categoryId)
    {
        // Handlers created through `EventCallback.Factory` with `this` as receiver re-render this
        // component after running, so setting the field is enough to show the popover.
        _hoveredCategoryId = categoryId;
    }

    /// <summary>カテゴリからマウスが離れたときに呼ばれる。</summary>
    private void OnDotLeave()
    {
        // The popover is a child of the wrapper, and `mouseleave` fires only when the pointer
        // leaves the wrapper and all its descendants. Moving from the dot into the popover
        // therefore keeps it open.
        _hoveredCategoryId = null;
    }

    /// <summary>そのメニュー項目が現在開いているメニュー／ウィンドウか。</summary>
    private bool IsActiveMenuItem(MenuItem item)
        => ActiveMenuId != null && ActiveMenuId == item.MenuId;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // `GroupBy` keeps categories in the order of their first item. Empty `MenuItems` renders
        // nothing.
        foreach (var group in MenuItems.GroupBy(mi => mi.CategoryId))
        {
            var categoryId = group.Key;
            var categoryName = MenuService.GetMenuCategory(categoryId);
            // True if any item in the category is the open menu. A null `ActiveMenuId` marks no
            // dot.
            var hasActive = group.Any(IsActiveMenuItem);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ns-menu-category-dot-wrapper");
            // `categoryId` is a per-iteration local, so each wrapper's lambda reports its own
            // category.
            builder.AddAttribute(2, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDotEnter(categoryId)));
            builder.AddAttribute(3, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnDotLeave));

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "ns-menu-category-dot " + (hasActive ? "active" : ""));
            builder.AddAttribute(7, "aria-label", categoryName);
            builder.CloseElement();

            // Only one category id is held at a time, so at most one popover is rendered per pass.
            if (_hoveredCategoryId == categoryId)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "ns-menu-category-popover");
                builder.AddElementReferenceCapture(10, value => _popover = value);

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "ns-menu-category-popover-title");
                builder.AddContent(13, categoryName);
                builder.CloseElement();

                foreach (var item in group)
                {
                    builder.OpenComponent<NsMenuItem>(14);
                    builder.AddComponentParameter(15, "Item", item);
                    builder.AddComponentParameter(16, "IsActive", IsActiveMenuItem(item));
                    // Wraps the caller's callback so a click on any listed item reaches the rail's
                    // parent.
                    builder.AddComponentParameter(17, "OnClickOverride", EventCallback.Factory.Create<MenuItem>(this, OnMenuItemClick));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }

    /// <summary>
    /// ポップオーバー表示中は、描画の直後に画面内に収める補正を行う。
    /// </summary>
    protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
    {
        // With no popover there is nothing to fit; `firstRender` itself is not consulted.
        if (_hoveredCategoryId == null)
        {
            return;
        }

        try
        {
            // Runs after every render while a popover is open, not only the render that opened it.
            await JS.InvokeVoidAsync("menuLayoutHelper.fitPopover", _popover);
        }
        catch
        {
            // ポップオーバー消失直後のレースや IJSRuntime 欠如で処理が中止しないよう無視する。
        }
    }
}
