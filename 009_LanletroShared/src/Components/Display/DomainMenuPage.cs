/*
 * Renders a domain's menu page: a page header showing the module's display name and icon, then a
 * wrapper div holding a column-laid-out menu view. The menu items come from the injected menu
 * service, keyed by the module's domain id, and are fetched again on every render.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.DomainMenu;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// 領域主選單頁面。顯示領域標題，並列出該領域的選單項目。
/// </summary>
public class DomainMenuPage : ComponentBase
{
    /// <summary>
    /// Must be set by the parent; every render reads its DisplayName, IconKey and DomainId.
    /// </summary>
    [Parameter]
    public required IDomainModule Module { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0–7 are fixed literals so the renderer can match frames between
        // renders; keep them constant and unique when adding content.
        builder.OpenComponent<NsPageHeader>(0);
        builder.AddComponentParameter(1, "Title", Module.DisplayName);
        builder.AddComponentParameter(2, "Icon", Module.IconKey);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "menu-view-wrapper");
        builder.OpenComponent<DomainMenuView>(5);
        // The service is called here during rendering, so each re-render queries it again rather
        // than reusing a cached list.
        builder.AddComponentParameter(6, "MenuItems", GetDomainMenuLayout());
        builder.AddComponentParameter(7, "LayoutPattern", MenuLayoutPattern.Columns);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// 依領域代碼向 <see cref="IDomainMenuService"/> 取得該領域的選單項目。
    /// </summary>
    private IEnumerable<MenuItem> GetDomainMenuLayout()
        => GetDomainMenuLayoutService.GetDomainMenuLayout(Module.DomainId);

    /// <summary>
    /// Filled by dependency injection before the first render; the null! only silences the nullable
    /// warning until then.
    /// </summary>
    [Inject]
    private IDomainMenuService GetDomainMenuLayoutService { get; set; } = null!;
}
