/*
 * Renders a titled block of menu items and sizes every item to the widest one. The title comes
 * from the domain menu service. After a render that has items, a JS helper reports the largest
 * item width inside the captured block element. That value is stored in maxItemWidth, which feeds
 * both the block's min-width style and each child NsMenuItem's Width, and StateHasChanged applies
 * it in a second render.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.DomainMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Menu;

/// <summary>
/// カテゴリブロック（タイトル付きの小項目群）コンポーネント
/// </summary>
public class NsMenuCategoryBlock : ComponentBase
{
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IDomainMenuService DomainMenuService { get; set; } = default!;

    /// <summary>
    /// カテゴリ ID
    /// </summary>
    [Parameter]
    public string Category { get; set; } = "";

    /// <summary>
    /// このカテゴリに属するメニュー項目一覧
    /// </summary>
    [Parameter]
    public IEnumerable<MenuItem>? MenuItems { get; set; }

    private ElementReference blockRef;
    private double? maxItemWidth;
    private bool hasMeasured = false;

    /// <summary>
    /// Stays empty until a positive width is measured, so the first render leaves the block
    /// unsized.
    /// </summary>
    private string BlockMinWidthStyle
    {
        get
        {
            if (!maxItemWidth.HasValue)
            {
                return "";
            }

            return $"min-width: {maxItemWidth.Value}px;";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-menu-category-block");
        builder.AddAttribute(2, "style", BlockMinWidthStyle);
        builder.AddElementReferenceCapture(3, value => blockRef = value);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ns-category-title");
        builder.AddContent(6, GetCategoryName(Category));
        builder.CloseElement();

        if (MenuItems != null)
        {
            foreach (var item in MenuItems)
            {
                builder.OpenComponent<NsMenuItem>(7);
                builder.AddComponentParameter(8, "Item", item);
                // Null until measurement finishes, which lets each item size itself on the first
                // render.
                builder.AddComponentParameter(9, "Width", maxItemWidth);
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // 初回のみ幅測定を実行
        if (!hasMeasured && MenuItems != null && MenuItems.Any())
        {
            // Set before the await so later renders, including the one StateHasChanged triggers,
            // never measure again; it also stays true when the helper returns zero, so no retry
            // happens.
            hasMeasured = true;

            // JS interop で最大幅を計測
            var width = await JS.InvokeAsync<double>("menuLayoutHelper.getMaxMenuItemWidth", blockRef);
            // A zero or negative result leaves maxItemWidth null and skips the extra render.
            if (width > 0)
            {
                maxItemWidth = width;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// カテゴリ ID をカテゴリ名に変換
    /// </summary>
    private string GetCategoryName(string categoryId)
    {
        return DomainMenuService.GetMenuCategory(categoryId);
    }
}
