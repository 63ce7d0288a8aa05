/*
 * Renders a collapsible side menu for an office detail window: an aside element with a toggle at
 * the top, optional section anchors, and menu items under category headings. The component keeps
 * no state of its own. The parent supplies Collapsed, ActiveSection, ActiveMenuId and
 * MenuItemsDisabled, and gets clicks back through OnToggle, OnSectionClick and OnMenuItemClick.
 * When open, anchors show full labels and items are grouped under category names from
 * IDomainMenuService. When collapsed, anchors shrink to glyph buttons with tooltips and the items
 * go to NsMenuCategoryDotRail. The menu's styles are emitted as a style block after the aside on
 * every render.
 */
namespace Lanletro.Domain.GALLENO.Pages.SubContents.CrossDomainFrame
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using Lanletro.Shared.Components.Icon;
    using Lanletro.Shared.Components.Menu;
    using Lanletro.Shared.Enums;
    using Lanletro.Shared.Helpers;
    using Lanletro.Shared.Models;
    using Lanletro.Shared.Services.DomainMenu;
    using MudBlazor;

    /// <summary>
    /// Each render reads only its parameters, so opening, closing or moving the highlight shows up
    /// only after the parent changes a parameter and re-renders this component.
    /// </summary>
    public class GallenoOfficeCrossDomainSideMenu : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Builds one aside with two branches chosen by Collapsed. Both branches show anchors only
        /// when ShowSectionAnchors is set, and both wrap the menu items in a div that carries the
        /// disabled class.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "aside");
            // When open the class is "jgycd-menu " with a trailing space; when collapsed it is
            // "jgycd-menu collapsed", which the style block narrows from a 13rem to a 2.75rem flex
            // basis.
            __builder.AddAttribute(1, "class", "jgycd-menu " + (Collapsed ? "collapsed" : ""));
            __builder.OpenComponent<MudBlazor.MudTooltip>(2);
            __builder.AddComponentParameter(3, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                Collapsed ? "メニューを開く" : "メニューを閉じる"));
            __builder.AddComponentParameter(4, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(
                Placement.Start));
            __builder.AddComponentParameter(5, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                false));
            __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "jgycd-menu-toggle");
                // The toggle only raises the parent's OnToggle and never flips Collapsed itself,
                // so the menu stays as it is unless the parent updates that parameter.
                __builder2.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                    OnToggle));
                __builder2.OpenComponent<Lanletro.Shared.Components.Icon.NsIcon>(10);
                // The chevron points right while collapsed and left while open, matching the
                // tooltip text chosen above.
                __builder2.AddComponentParameter(11, "IconKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Enums.IconKey>(
                    Collapsed ? IconKey.ChevronRight : IconKey.ChevronLeft));
                __builder2.AddComponentParameter(12, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                    "#416DBF"));
                __builder2.AddComponentParameter(13, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                    NsRem.FromPx(18)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            // Open layout: text anchors, a separator, then category headings with their items.
            if (!Collapsed)
            {
                if (ShowSectionAnchors)
                {
                    __builder.AddMarkupContent(14, "<div class=\"jgycd-cat\">事業所マスタ</div>");
                    // Anchors come from the static GallenoOfficeDetailForm.Sections collection and
                    // render in its order, so this menu and the form share one list of sections.
                    foreach (var sec in GallenoOfficeDetailForm.Sections)
                    {
                        __builder.OpenElement(15, "button");
                        __builder.AddAttribute(16, "type", "button");
                        // ActiveSection is nullable; when it is null the comparison is false for
                        // every section and no anchor is marked active.
                        __builder.AddAttribute(17, "class", "jgycd-anchor " + (
                            ActiveSection == sec.Section ? "active" : ""));
                        __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                            () => OnSectionClick.InvokeAsync(sec.Section)));
                        __builder.AddContent(19,
                            sec.FullLabel);
                        __builder.CloseElement();
                    }
                    // The separator is written only together with the anchors, so the item list
                    // starts directly under the toggle when anchors are off.
                    __builder.AddMarkupContent(20, "<hr class=\"jgycd-sep\">");
                }
                __builder.OpenElement(21, "div");
                // The anchors sit outside this div, so setting MenuItemsDisabled greys out and
                // blocks only the items and leaves the anchors usable; the style block switches
                // this div from display contents to block so opacity and pointer-events take
                // effect.
                __builder.AddAttribute(22, "class", "jgycd-menuitems " + (
                    MenuItemsDisabled ? "disabled" : ""));
                // GroupBy keeps each category in the order its first item appears and keeps item
                // order inside a group. For example, items with categories A, B, A render as A:
                // first and third item, then B: second item. An empty MenuItems renders only the
                // empty wrapper div.
                foreach (var grp in MenuItems.GroupBy(mi => mi.CategoryId))
                {
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "jgycd-cat");
                    __builder.AddContent(25,
                        MenuService.GetMenuCategory(grp.Key));
                    __builder.CloseElement();
                    foreach (var item in grp)
                    {
                        __builder.OpenComponent<Lanletro.Shared.Components.Menu.NsMenuItem>(26);
                        __builder.AddComponentParameter(27, "Item", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Lanletro.Shared.Models.MenuItem>(
                            item));
                        __builder.AddComponentParameter(28, "IsActive", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                            IsActiveMenuItem(item)));
                        __builder.AddComponentParameter(29, "OnClickOverride", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Lanletro.Shared.Models.MenuItem>>(
                            Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Lanletro.Shared.Models.MenuItem>(this, () => OnMenuItemClick.InvokeAsync(item))));
                        __builder.CloseComponent();
                    }
                }
                __builder.CloseElement();
            }
            else
            {
                // Collapsed layout: glyph-only anchors and the category dot rail replace the
                // labelled list.
                if (ShowSectionAnchors)
                {
                    foreach (var sec in GallenoOfficeDetailForm.Sections)
                    {
                        // Each mini button shows only sec.IconGlyph, so a tooltip on its right
                        // shows the full label.
                        __builder.OpenComponent<MudBlazor.MudTooltip>(30);
                        __builder.AddComponentParameter(31, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                            sec.FullLabel));
                        __builder.AddComponentParameter(32, "Placement", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Placement>(
                            Placement.Right));
                        __builder.AddComponentParameter(33, "Inline", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                            false));
                        __builder.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                            __builder2.OpenElement(35, "button");
                            __builder2.AddAttribute(36, "type", "button");
                            // Mini anchors carry both anchor classes; the mini rules in the style
                            // block remove the left rail border and restore a rounded box with a
                            // light blue active background.
                            __builder2.AddAttribute(37, "class", "jgycd-anchor jgycd-anchor-mini " + (
                                ActiveSection == sec.Section ? "active" : ""));
                            __builder2.AddAttribute(38, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                                () => OnSectionClick.InvokeAsync(sec.Section)));
                            __builder2.AddContent(39,
                                sec.IconGlyph);
                            __builder2.CloseElement();
                        }
                        ));
                        __builder.CloseComponent();
                    }
                    __builder.AddMarkupContent(40, "<hr class=\"jgycd-sep\">");
                }
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "jgycd-menuitems " + (
                    MenuItemsDisabled ? "disabled" : ""));
                // In this branch the rail gets the whole item list and ActiveMenuId and decides
                // for itself which item is active, so IsActiveMenuItem is used only in the open
                // branch.
                __builder.OpenComponent<Lanletro.Shared.Components.Menu.NsMenuCategoryDotRail>(43);
                __builder.AddComponentParameter(44, "MenuItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Lanletro.Shared.Models.MenuItem>>(
                    MenuItems));
                __builder.AddComponentParameter(45, "ActiveMenuId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                    ActiveMenuId));
                __builder.AddComponentParameter(46, "OnMenuItemClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Lanletro.Shared.Models.MenuItem>>(
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Lanletro.Shared.Models.MenuItem>(this, OnMenuItemClick)));
                __builder.CloseComponent();
                // Closing the wrapper here means the disabled class set above also covers the
                // collapsed rail.
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(47, "\r\n\r\n");
            // The class selectors in this block are not scoped to the component. They apply to any
            // element on the page that uses these jgycd class names.
            __builder.AddMarkupContent(48, "<style>\r\n    /* ── ドメイン別メニュー (開閉式) ── */\r\n    .jgycd-menu {\r\n        flex: 0 0 13rem; border-right: 1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));\r\n        display: flex; flex-direction: column; gap: 0.25rem; padding: 0.75rem 0.5rem; overflow: auto;\r\n        transition: flex-basis 0.15s;\r\n    }\r\n    .jgycd-menu.collapsed { flex: 0 0 2.75rem; align-items: center; overflow: visible; }\r\n    .jgycd-menuitems { display: contents; }\r\n    /* 新規作成中は事業所スコープのメニュー項目 (兄弟ページ) を無効化する: グレーアウト + クリック不可\r\n       (ツールチップは出さない)。上部のアンカー (TOC) は対象外=有効のまま。\r\n       display:contents のままだと opacity/pointer-events が効かないため、無効時のみ block へ上書きする。 */\r\n    .jgycd-menuitems.disabled { display: block; pointer-events: none; opacity: 0.45; }\r\n    .jgycd-menu-toggle {\r\n        display: flex; align-items: center; justify-content: flex-start;\r\n        width: 100%; padding: 0.4rem 0.6rem; border-radius: 0.375rem; cursor: pointer; box-sizing: border-box;\r\n    }\r\n    .jgycd-menu.collapsed .jgycd-menu-toggle { justify-content: center; padding: 0.4rem 0; }\r\n    .jgycd-menu-toggle:hover { background: rgba(0,0,0,0.06); }\r\n    .jgycd-cat { font-size: 0.75rem; color: var(--mud-palette-text-secondary); padding: 0.5rem 0.6rem 0.2rem; font-weight: 600; }\r\n    /* アンカー1項目の縦幅は padding 0.2rem(上下) + line-height 1.25 で ≈24〜25px に詰める\r\n       (セクション増に伴う縦圧縮。line-height を明示して button 既定 line-height の不定性を排除)。 */\r\n    /* 開時アンカー = ドキュメント風の目次 (TOC) スクロールスパイ。左に細いグレーのレール線を連ね、本文は\r\n       そこからインデントした素のテキスト。アクティブ区間のレール線と文字をプライマリで着色 (塗り背景は使わない)。\r\n       ホバーは文字/レール線をわずかに濃くするのみ。\r\n       消費者は事業所詳細 (OfficeHome) の 6 セクションアンカーのみ — アプリ内で唯一のアンカーであり、\r\n       この窓のサイドメニュー構成が事業所ドメイン単位で固定される (ページが任意のアンカーを積む機構は撤去済み)。 */\r\n    .jgycd-anchor {\r\n        background: none; border: none; border-left: 3px solid #e0e0e0; text-align: left; padding: 0.2rem 0.75rem;\r\n        border-radius: 0; cursor: pointer; font-size: 0.9rem; line-height: 1.25; color: var(--mud-palette-text-primary); width: 100%;\r\n        display: block;   /* ボタン既定の flex 中央寄せを打ち消して左寄せを確実にする */\r\n    }\r\n    .jgycd-anchor:hover { color: #424242; border-left-color: #bdbdbd; background-color: #f5f5f5; }\r\n    .jgycd-anchor.active { border-left-color: #1976d2; color: var(--mud-palette-primary); font-weight: 600; background: #E3F2FD; }\r\n    /* 折りたたみミニアンカーは .jgycd-anchor を併用するため、TOC レール線を明示的に打ち消して従来の\r\n       中央寄せ・角丸・淡色ホバー背景の見た目を保つ (TASK 2 は開時 TOC のみが対象)。 */\r\n    .jgycd-anchor-mini { text-align: center; padding: 0.2rem 0; width: 100%; border-left: none; border-radius: 0.375rem; color: inherit; }\r\n    .jgycd-anchor-mini:hover { background: rgba(0,0,0,0.06); color: inherit; }\r\n    /* 折りたたみ時のアクティブは従来どおり薄青の背景ボックス (開時 TOC のレール着色とは別体裁)。\r\n       base の .jgycd-anchor.active から背景指定が消えたため、ミニ側で明示的に復元する。 */\r\n    .jgycd-anchor-mini.active { background: #E3F2FD; color: var(--mud-palette-primary); font-weight: 700; }\r\n    .jgycd-sep { width: 100%; border: none; margin: 0.5rem 0; border-top: 1px solid var(--mud-palette-lines-default, rgba(0,0,0,0.12)); }\r\n\r\n    /* ★ 閉時カテゴリ○ドット + ホバー popover の CSS 5 ブロックは共通パーツ\r\n       Lanletro.Shared/Components/Menu/NsMenuCategoryDotRail.razor.css へ移した (メイン窓 DomainFrameShell に\r\n       一字一句同じものがあったため)。あちらはスコープ付き — 部品自身が吐く DOM だけを狙うので\r\n       ::deep は要らず、当窓の 4 状態 (開/閉 × 新規/既存) での当たり方も変わらない。 */\r\n</style>");
        }

    /// <summary>
    /// Defaults to false, so a parent that never sets it gets the open layout.
    /// </summary>
    [Parameter] public bool Collapsed { get; set; }
    [Parameter] public EventCallback OnToggle { get; set; }
    [Parameter] public bool ShowSectionAnchors { get; set; }
    /// <summary>
    /// Leave null to highlight no anchor.
    /// </summary>
    [Parameter] public GallenoOfficeDetailForm.OfficeSection? ActiveSection { get; set; }
    [Parameter] public EventCallback<GallenoOfficeDetailForm.OfficeSection> OnSectionClick { get; set; }
    /// <summary>
    /// When this is null no item is active, even one whose MenuId is also null, because
    /// IsActiveMenuItem checks for null before comparing.
    /// </summary>
    [Parameter] public string ActiveMenuId { get; set; }
    [Parameter] public EventCallback<MenuItem> OnMenuItemClick { get; set; }
    /// <summary>
    /// Affects only the item list, never the section anchors or the toggle.
    /// </summary>
    [Parameter] public bool MenuItemsDisabled { get; set; }
    /// <summary>
    /// Uses ordinal string equality: an ActiveMenuId of "m1" matches only an item whose MenuId is
    /// exactly "m1", with the same case.
    /// </summary>
    private bool IsActiveMenuItem(MenuItem item) => ActiveMenuId != null && ActiveMenuId == item.MenuId;

    /// <summary>
    /// Used only in the open layout, to turn a CategoryId into its heading text.
    /// </summary>
    [Inject] private IDomainMenuService MenuService { get; set; } = default!;
    /// <summary>
    /// Defaults to an empty sequence, so a parent that omits this parameter gets an empty item area
    /// and no category headings.
    /// </summary>
    [Parameter] public IEnumerable<MenuItem> MenuItems { get; set; } = Enumerable.Empty<MenuItem>();
    }
}
