/*
 * Frames a domain page with a header (active menu title, icon, help link and selected-office
 * badge), a collapsible side menu of the domain's menu items, and a main area that holds
 * ChildContent. On initialization it logs a page view and publishes a page-change event.
 * OnParametersSet then reloads the domain module, menu layout and active item that the render
 * methods read. Collapse state lives in the injected side-menu service, and each change on the
 * selected Galleno service triggers a re-render until Dispose unsubscribes. With Embedded set,
 * only ChildContent is rendered, inside the same menu-click cascade.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Menu;
using Lanletro.Shared.Context;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.DomainMenu;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace Lanletro.Shared.Components.Display
{
    public class DomainFrameShell:ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute on every element this class renders itself, so the
        /// shell's scoped style rules can match them; components it opens do not receive it.
        /// </summary>
        private const string ScopeId = "b-fuoobilvrh";

        [Inject] private IDomainMenuService MenuService { get; set; } = default!;

        [Inject] private IDomainRegistry DomainRegistry { get; set; } = default!;
        [Inject] private ISideMenuStateService SideMenuState { get; set; } = default!;

        [Inject] private Context.ISelectedGallenoSeqService SelectedGalleno { get; set; } = default!;
        [Inject] private Services.EventBus.IAppEventBus EventBus { get; set; } = default!;
        [Inject] private Diagnostics.IUsageLog UsageLog { get; set; } = default!;
        [Parameter, EditorRequired] public string DomainId { get; set; } = "";
        [Parameter] public string? ActiveMenuId { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>true のとき自身のヘッダー・サイドメニューを描かず、中身だけ表示する</summary>
        [Parameter] public bool Embedded { get; set; }

        /// <summary>true のときは自身のサイドメニューを非表示にする</summary>
        [Parameter] public bool HideSideMenu { get; set; }

        /// <summary>
        /// Read from the shared service on each access, so every render shows the current collapse
        /// state rather than a copy held here.
        /// </summary>
        private bool _isSideCollapsed => SideMenuState.IsCollapsed;


        private IDomainModule? _module;
        private IEnumerable<MenuItem>? _menuItems;
        private MenuItem? _activeMenuItem;

        private string DomainDisplayName => _module?.DisplayName ?? DomainId;
        private IconKey HeaderIcon => _module?.IconKey ?? IconKey.None;
        /// <summary>
        /// Prefers the active menu item's name with line feeds removed, so Sales\nList becomes
        /// SalesList; otherwise the module display name, and DomainId when no module was found.
        /// </summary>
        private string HeaderTitle => _activeMenuItem != null ? _activeMenuItem.Name.Replace("\n", "") : DomainDisplayName;


        private string SelectedGallenoName => SelectedGalleno.SelectedGallenoName;
        /// <summary>
        /// Runs once per component instance, so the page view is logged and published for the first
        /// ActiveMenuId only; a blank ActiveMenuId is reported as DomainId plus _ENTRY, so domain
        /// ABC gives ABC_ENTRY.
        /// </summary>
        protected override void OnInitialized()
        {
            SelectedGalleno.PropertyChanged += OnSelectedGallenoChanged;
            var pageId = string.IsNullOrEmpty(ActiveMenuId) ? DomainId + "_ENTRY" : ActiveMenuId;
            UsageLog.PageView(DomainId, pageId);
            EventBus.Publish(new Services.EventBus.PageViewChangedEvent(DomainId, pageId));
        }

        private void OnSelectedGallenoChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The event may be raised outside the renderer's synchronization context, so the
            // re-render is dispatched through InvokeAsync; the returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Uses the same page-id rule as OnInitialized but is evaluated on each render, so it
        /// follows later ActiveMenuId changes.
        /// </summary>
        private string HelpPageId => Lanletro.Shared.Help.HelpService.StripDomain(string.IsNullOrEmpty(ActiveMenuId) ? DomainId + "_ENTRY" : ActiveMenuId);

        public void Dispose()
        {
            // Removing the handler stops the service from holding a reference to this component
            // and re-rendering it after disposal.
            SelectedGalleno.PropertyChanged -= OnSelectedGallenoChanged;

        }
        /// <summary>
        /// Runs on every parameter update, so a new DomainId or ActiveMenuId reloads the module,
        /// menu layout and active item before the next render.
        /// </summary>
        protected override void OnParametersSet()
        {
            _module = DomainRegistry.GetDomain(DomainId);
            _menuItems = MenuService.GetDomainMenuLayout(DomainId);
            // Null when ActiveMenuId is empty, when no layout came back, or when no item has that
            // MenuId; HeaderTitle then falls back to the domain name.
            _activeMenuItem = !string.IsNullOrEmpty(ActiveMenuId)
                ? _menuItems?.FirstOrDefault(mi => mi.MenuId == ActiveMenuId)
                : null;
            // Embedded shells do not sync the shared side-menu state to their domain.
            if (!Embedded) SideMenuState.SyncDomain(DomainId);
        }

        private void ToggleSide() => SideMenuState.Toggle();

        /// <summary>
        /// Wraps everything, the embedded case included, in a cascade of
        /// MenuClickSource.DomainPage; IsFixed tells Blazor the value never changes, so descendants
        /// are not re-notified.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<MenuClickSource>>(0);
            builder.AddComponentParameter(1, "Value", MenuClickSource.DomainPage);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildFrame);
            builder.CloseComponent();
        }

        private void BuildFrame(RenderTreeBuilder builder)
        {
            // Embedded mode skips the header, side menu and wrapper elements entirely.
            if (Embedded)
            {
                builder.AddContent(4, ChildContent);
                return;
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "domain-frame");
            builder.AddAttribute(7, ScopeId);

            builder.OpenComponent<NsPageHeader>(8);
            builder.AddComponentParameter(9, "Title", HeaderTitle);
            builder.AddComponentParameter(10, "Icon", HeaderIcon);
            builder.AddComponentParameter(11, "HelpKey", "画面ヘルプ");
            builder.AddComponentParameter(12, "HelpPage", HelpPageId);
            // The selected office goes into the header's right slot, which stays empty when no
            // name is set.
            builder.AddComponentParameter(13, "RightContent", (RenderFragment)BuildSelectedOffice);
            builder.CloseComponent();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "domain-frame-body");
            builder.AddAttribute(34, ScopeId);

            // When the side menu is hidden, the body holds only the main area.
            if (!HideSideMenu) BuildSideMenu(builder);

            builder.OpenElement(61, "main");
            builder.AddAttribute(62, "class", "domain-frame-content");
            builder.AddAttribute(63, ScopeId);
            builder.AddContent(64, ChildContent);
            builder.CloseElement();

            // Closes the body div, then the outer domain-frame div.
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildSelectedOffice(RenderTreeBuilder builder)
        {
            if (string.IsNullOrEmpty(SelectedGallenoName)) return;

            builder.OpenComponent<MudBlazor.MudTooltip>(14);
            builder.AddComponentParameter(15, "Text", SelectedGallenoName);
            builder.AddComponentParameter(16, "Placement", MudBlazor.Placement.Start);
            builder.AddComponentParameter(17, "Inline", false);
            builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "domain-frame-selected-office");
                content.AddAttribute(21, ScopeId);

                content.OpenComponent<NsIcon>(22);
                content.AddComponentParameter(23, "IconKey", IconKey.NextGen);
                content.AddComponentParameter(24, "Color", "#416DBF");
                content.AddComponentParameter(25, "Size", NsRem.FromPx(20));
                content.CloseComponent();

                content.OpenElement(27, "span");
                content.AddAttribute(28, "class", "domain-frame-selected-office-name");
                content.AddAttribute(29, ScopeId);
                content.AddContent(30, SelectedGallenoName);
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void BuildSideMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(35, "aside");
            // Gives "domain-frame-side collapsed", or "domain-frame-side " with a trailing space
            // when expanded.
            builder.AddAttribute(36, "class", "domain-frame-side " + (_isSideCollapsed ? "collapsed" : ""));
            builder.AddAttribute(37, ScopeId);

            builder.OpenComponent<MudBlazor.MudTooltip>(38);
            builder.AddComponentParameter(39, "Text", _isSideCollapsed ? "サイドメニューを開く" : "サイドメニューを閉じる");
            builder.AddComponentParameter(40, "Placement", MudBlazor.Placement.Right);
            builder.AddComponentParameter(41, "Inline", false);
            builder.AddComponentParameter(42, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(43, "div");
                content.AddAttribute(44, "class", "domain-frame-side-toggle-row");
                // Binding the callback to this component makes Blazor re-render it after
                // ToggleSide, and that render reads the toggled state back from the service.
                content.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSide));
                content.AddAttribute(46, ScopeId);

                content.OpenComponent<NsIcon>(47);
                content.AddComponentParameter(48, "IconKey", _isSideCollapsed ? IconKey.SIDEMENU_OPEN : IconKey.SIDEMENU_CLOSE);
                content.AddComponentParameter(49, "Color", "#416DBF");
                content.AddComponentParameter(50, "Size", NsRem.FromPx(16));
                content.CloseComponent();

                content.CloseElement();
            }));
            builder.CloseComponent();

            // With no menu layout, the aside shows only the toggle row.
            if (_menuItems != null)
            {
                if (_isSideCollapsed)
                {
                    // Collapsed mode hands the whole list to the dot rail instead of rendering
                    // named items.
                    builder.OpenComponent<NsMenuCategoryDotRail>(51);
                    builder.AddComponentParameter(52, "MenuItems", _menuItems);
                    builder.AddComponentParameter(53, "ActiveMenuId", ActiveMenuId);
                    builder.CloseComponent();
                }
                else
                {
                    // GroupBy keeps categories in order of first appearance and items in their
                    // original order, so non-adjacent items of one category are pulled together
                    // under its first heading.
                    foreach (var category in _menuItems.GroupBy(mi => mi.CategoryId))
                    {
                        builder.OpenElement(54, "div");
                        builder.AddAttribute(55, "class", "domain-frame-side-category");
                        builder.AddAttribute(56, ScopeId);
                        // The heading text comes from the menu service for each CategoryId.
                        builder.AddContent(57, MenuService.GetMenuCategory(category.Key));
                        builder.CloseElement();

                        foreach (var item in category)
                        {
                            builder.OpenComponent<NsMenuItem>(58);
                            builder.AddComponentParameter(59, "Item", item);
                            // The active flag is a plain MenuId comparison against ActiveMenuId,
                            // independent of _activeMenuItem.
                            builder.AddComponentParameter(60, "IsActive", item.MenuId == ActiveMenuId);
                            builder.CloseComponent();
                        }
                    }
                }
            }

            builder.CloseElement();
        }
    }
}
