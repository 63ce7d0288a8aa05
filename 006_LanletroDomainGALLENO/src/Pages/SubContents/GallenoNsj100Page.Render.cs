/*
 * Builds the office list page's whole render tree by hand with RenderTreeBuilder. Inside a domain
 * frame shell it draws a toolbar with an action band and a filter band, a spreadsheet-style grid
 * of OfficeDto rows and, while a list mode is active, a footer for that mode; a progress overlay
 * sits outside the shell. What is drawn comes from page state such as _mode, _selectedItems,
 * _activeFilterCount and _loading. Every event callback is created with the page as receiver, so
 * after each handler finishes the page renders again from the updated state. Columns pair a Get
 * with an optional Set; each text column whose Get computes display text has no Set and is locked.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Inputs;
using OfficeText = System.Func<Lanletro.Domain.GALLENO.Services.Office.OfficeDto, string>;
using OfficeTextSet = System.Action<Lanletro.Domain.GALLENO.Services.Office.OfficeDto, string>;
using OfficeDate = System.Func<Lanletro.Domain.GALLENO.Services.Office.OfficeDto, System.DateTime?>;
using OfficeDateSet = System.Action<Lanletro.Domain.GALLENO.Services.Office.OfficeDto, System.DateTime?>;
using OfficeSortKey = System.Func<Lanletro.Domain.GALLENO.Services.Office.OfficeDto, object>;
using OfficeEditable = System.Func<Lanletro.Shared.Components.Grid.NsGridEditContext<Lanletro.Domain.GALLENO.Services.Office.OfficeDto>, bool>;
using CodeLabel = System.Func<string, string>;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// NSJ100 事業所 一覧 Page。
/// ツールバー（権限設定 / モード切替 / 印刷 / 新規作成）、フィルタバンド、
/// 事業所一覧グリッド、モード別フッター、取込進捗オーバーレイを描画する。
/// </summary>
public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Runs on every render of the page and re-emits the full tree. Each Open/Add call carries a
    /// fixed literal sequence number, and the renderer's diff uses these to match frames between
    /// renders. Reusing a number, or computing one at run time, would make the diff pair the wrong
    /// frames, so any new element needs a fresh literal. Every Open call has its Close in the same
    /// fragment; an unbalanced pair corrupts the tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The shell frames the page. DomainId is fixed to "GALLENO" and ActiveMenuId comes from
        // MenuId. All visible content except the progress overlay is passed in as the shell's
        // ChildContent.
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "GALLENO");
        builder.AddComponentParameter(2, "ActiveMenuId", MenuId);
        // This fragment is a lambda over the page, not a snapshot. It reads fields such as _mode
        // and _selectedItems when the shell invokes it, so the shell always renders the current
        // page state.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(shell =>
        {
            // Root container of the page body: a flex column at full shell height. Its gap spaces
            // the toolbar, the grid host and the optional footer, and the bottom padding stays
            // inside the height because of border-box sizing.
            shell.OpenElement(4, "div");
            shell.AddAttribute(5, "id", "nsj100-list-root");
            shell.AddAttribute(6, "class", "nsj100-root");
            // Exposes IsSelectMode on the root as the string "1" or "0". Styles or scripts keyed
            // on this attribute can change behaviour in a select mode without a separate class
            // being swapped.
            shell.AddAttribute(7, "data-cursor-select", IsSelectMode ? "1" : "0");
            shell.AddAttribute(8, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");
            // This bare attribute is the page's CSS isolation scope. Isolated stylesheet selectors
            // match only elements that carry it. Because this tree is written by hand, every
            // element and every markup string below repeats it. A new element without it is not
            // reached by the page's scoped styles, and it must match the scope the stylesheet
            // uses.
            shell.AddAttribute(9, "b-8df1qreeo8");

            // The toolbar takes two fragments, ActionsBand and FilterBand, and places them itself;
            // this page only supplies their content.
            shell.OpenComponent<NsToolbarBands>(10);
            shell.AddAttribute(11, "ActionsBand", (RenderFragment)(band =>
            {
                // A flexible empty div placed first in the band takes up all free space, which
                // pushes every following action button to the right end.
                band.AddMarkupContent(12, "<div style=\"flex:1 1 auto;\" b-8df1qreeo8></div>");

                // The tooltip is disabled for admins, so it appears only for users who are not
                // admins. For them the button below is always disabled, and the tooltip explains
                // why.
                band.OpenComponent<MudTooltip>(13);
                band.AddComponentParameter(14, "Text", "管理者のみ起動可能");
                // Disabled takes the admin flag directly, not its negation. An admin sees no
                // tooltip and a non-admin sees it; inverting this would show the note to exactly
                // the wrong users.
                band.AddComponentParameter(15, "Disabled", _isAdmin);
                band.AddComponentParameter(16, "Placement", Placement.Start);
                band.AddComponentParameter(17, "Arrow", true);
                band.AddAttribute(18, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<NsButton>(19);
                    inner.AddComponentParameter(20, "Variant", Variant.Filled);
                    inner.AddComponentParameter(21, "Color", Color.Primary);
                    inner.AddComponentParameter(22, "ButtonType", ButtonType.Button);
                    inner.AddComponentParameter(23, "CollapsibleLabel", true);
                    // The label tooltip is shown only to admins. Non-admins already get the outer
                    // admin-only tooltip, and this keeps two tooltips from stacking on one button.
                    inner.AddComponentParameter(24, "ShowLabelTooltip", _isAdmin);
                    // Enabled only when the user is an admin and
                    // ManualDisplay.DisableOfficePermission is false. Admin with flag false →
                    // enabled. Admin with flag true → disabled. Non-admin → disabled whatever the
                    // flag says.
                    inner.AddComponentParameter(25, "Disabled", !_isAdmin || ManualDisplay.DisableOfficePermission);
                    inner.AddComponentParameter(26, "Text", "事業所権限設定");
                    // The icon is passed as a raw SVG fragment string through Glyph instead of an
                    // IconKey, unlike every other button on this page. The string is handed over
                    // as it stands.
                    inner.AddComponentParameter(27, "Glyph", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><path d=\"M12,7V3H2v18h20V7H12z M6,19H4v-2h2V19z M6,15H4v-2h2V15z M6,11H4V9h2V11z M6,7H4V5h2V7z M10,19H8v-2h2V19z M10,15H8v-2h2 V15z M10,11H8V9h2V11z M10,7H8V5h2V7z M20,19h-8v-2h2v-2h-2v-2h2v-2h-2V9h8V19z M18,11h-2v2h2V11z M18,15h-2v2h2V15z\"/></g>");
                    inner.AddComponentParameter(28, "IconColor", "#FFFFFF");
                    // The click goes to OpenPermissionDialogAsync through a method group with the
                    // page as receiver. The page renders again once the returned task completes.
                    inner.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPermissionDialogAsync));
                    inner.CloseComponent();
                }));
                band.CloseComponent();

                // The mode toggle is generic over NsListSelectMode. The list of modes comes from
                // ModeDefs and the highlighted one is _mode, so the highlight always follows the
                // page field and not the toggle's own state.
                band.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(31);
                band.AddComponentParameter(32, "Modes", ModeDefs);
                band.AddComponentParameter(33, "ActiveMode", _mode);
                // The lambda awaits ToggleModeAsync, so the callback's task covers the whole
                // toggle. The page's re-render comes only after that, and so sees the new _mode:
                // the footer, BulkEdit and the disabled state of the new-office button all switch
                // together.
                band.AddComponentParameter(34, "OnModeClick", EventCallback.Factory.Create<NsListSelectMode>(this, async m => await ToggleModeAsync(m)));
                band.CloseComponent();

                // The toolbar print menu and its button are rendered with Disabled true whatever
                // the state. A print menu built from the same _printMenuItems is drawn enabled in
                // the footer while _mode is Print.
                band.OpenComponent<NsContextMenu>(36);
                band.AddComponentParameter(37, "Items", _printMenuItems);
                band.AddComponentParameter(38, "Disabled", true);
                // The toolbar menus use TriggerPivot BottomLeft with MenuAnchor TopLeft. The
                // footer print menu uses the reverse pair, TopLeft with BottomLeft.
                band.AddComponentParameter(39, "TriggerPivot", ContextMenuTriggerPivot.BottomLeft);
                band.AddComponentParameter(40, "MenuAnchor", ContextMenuAnchor.TopLeft);
                band.AddAttribute(41, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<NsButton>(42);
                    inner.AddComponentParameter(43, "Variant", Variant.Outlined);
                    inner.AddComponentParameter(44, "Color", Color.Default);
                    inner.AddComponentParameter(45, "ButtonType", ButtonType.Button);
                    inner.AddComponentParameter(46, "CollapsibleLabel", true);
                    inner.AddComponentParameter(47, "Disabled", true);
                    inner.AddComponentParameter(48, "Text", "印刷");
                    inner.AddComponentParameter(49, "IconKey", IconKey.Print);
                    inner.CloseComponent();
                }));
                band.CloseComponent();

                // New office creation is disabled while any list mode other than None is active.
                // It can only be started from the plain list, never during bulk edit, export or
                // print selection.
                band.OpenComponent<NsButton>(51);
                band.AddComponentParameter(52, "Variant", Variant.Filled);
                band.AddComponentParameter(53, "Color", Color.Primary);
                band.AddComponentParameter(54, "ButtonType", ButtonType.Button);
                band.AddComponentParameter(55, "Disabled", _mode != NsListSelectMode.None);
                band.AddComponentParameter(56, "CollapsibleLabel", true);
                band.AddComponentParameter(57, "Text", "新規作成");
                band.AddComponentParameter(58, "IconKey", IconKey.Add);
                band.AddComponentParameter(59, "IconColor", "#FFFFFF");
                // Calls OpenOfficeWindow with null instead of a row. Row clicks in the grid go to
                // OnRowClick instead.
                band.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenOfficeWindow(null)));
                band.CloseComponent();
            }));
            // The filter band holds, from left to right: the filter button with its badge, the
            // keyword search, the contract-expiry menu with its help icon, a spacer, then the
            // column-setting help and button.
            shell.AddAttribute(61, "FilterBand", (RenderFragment)(band =>
            {
                band.OpenComponent<MudTooltip>(62);
                // The tooltip listing active filters is disabled when _activeFilterCount is 0, so
                // hovering the filter button with no filters applied shows nothing.
                band.AddComponentParameter(63, "Disabled", _activeFilterCount == 0);
                band.AddComponentParameter(64, "Placement", Placement.Right);
                band.AddComponentParameter(65, "Arrow", true);
                band.AddAttribute(66, "TooltipContent", (RenderFragment)(tip =>
                {
                    tip.OpenElement(67, "div");
                    // white-space:pre-line turns newline characters in FilterTooltip into line
                    // breaks and collapses runs of spaces. One filter per line in the text
                    // therefore shows as one per line in the tooltip.
                    tip.AddAttribute(68, "style", "text-align:left; white-space:pre-line; font-size:0.8rem;");
                    tip.AddAttribute(69, "b-8df1qreeo8");
                    // AddContent with a string renders it as text, not markup. Any angle brackets
                    // inside FilterTooltip show literally and cannot inject elements.
                    tip.AddContent(70, FilterTooltip);
                    tip.CloseElement();
                }));
                band.AddAttribute(71, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<MudBadge>(72);
                    // The badge shows the active filter count and is visible only when that count
                    // is above zero. Example: 3 filters → badge "3" and tooltip enabled; 0 filters
                    // → neither appears.
                    inner.AddComponentParameter(73, "Content", _activeFilterCount);
                    inner.AddComponentParameter(74, "Color", Color.Error);
                    inner.AddComponentParameter(75, "Overlap", true);
                    inner.AddComponentParameter(76, "Visible", _activeFilterCount > 0);
                    inner.AddAttribute(77, "ChildContent", (RenderFragment)(badge =>
                    {
                        badge.OpenComponent<NsButton>(78);
                        badge.AddComponentParameter(79, "Variant", Variant.Outlined);
                        badge.AddComponentParameter(80, "Color", Color.Default);
                        badge.AddComponentParameter(81, "ButtonType", ButtonType.Button);
                        // Opens the filter dialog through an awaited async lambda. The page
                        // re-renders after the dialog task ends, which refreshes the badge count
                        // and the tooltip text from whatever state that task left behind.
                        badge.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OpenFilterDialogAsync()));
                        badge.AddAttribute(83, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenElement(84, "span");
                            label.AddAttribute(85, "style", "display:inline-flex; align-items:center; gap:0.25rem;");
                            label.AddAttribute(86, "b-8df1qreeo8");
                            // Unlike the other toolbar buttons, this one builds its label from
                            // ChildContent: an NsIcon with a fixed colour and size, followed by a
                            // span.
                            label.OpenComponent<NsIcon>(87);
                            label.AddComponentParameter(88, "IconKey", IconKey.Filter);
                            label.AddComponentParameter(89, "Color", "#416DBF");
                            label.AddComponentParameter(90, "Size", "1.125rem");
                            label.CloseComponent();
                            // The label span uses the ns-btn-label class and repeats the scope
                            // attribute, because markup strings are not scoped automatically.
                            label.AddMarkupContent(92, "<span class=\"ns-btn-label\" b-8df1qreeo8>フィルタ</span>");
                            label.CloseElement();
                        }));
                        badge.CloseComponent();
                    }));
                    inner.CloseComponent();
                }));
                band.CloseComponent();

                band.OpenComponent<NsFilterKeyword>(94);
                // The keyword box is told its value from _searchText on every render. The page
                // owns the text, so the box shows whatever the page holds after
                // OnSearchTextChanged runs.
                band.AddComponentParameter(95, "Value", _searchText);
                // Each value change from the box is forwarded as a string to OnSearchTextChanged.
                // Because the callback has the page as receiver, the grid re-renders afterwards.
                band.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnSearchTextChanged(v)));
                band.AddComponentParameter(97, "Mode", _searchMode);
                // On a mode change the lambda stores the new mode first and only then calls
                // ApplyFilter, so ApplyFilter reads the new mode. Swapping the two lines would
                // filter with the previous mode until the next change.
                band.AddComponentParameter(98, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, m =>
                {
                    _searchMode = m;
                    ApplyFilter();
                }));
                // The keyword box is collapsible and capped at 24rem wide so it cannot crowd the
                // other items in the band.
                band.AddComponentParameter(99, "Collapsible", true);
                band.AddComponentParameter(100, "MaxWidth", "24rem");
                band.AddComponentParameter(101, "Placeholder", "検索");
                band.CloseComponent();

                // The contract-expiry menu takes its entries from _contractExpiryMenuItems. Its
                // button has no OnClick of its own; it is only the trigger content inside
                // NsContextMenu.
                band.OpenComponent<NsContextMenu>(103);
                band.AddComponentParameter(104, "Items", _contractExpiryMenuItems);
                band.AddComponentParameter(105, "TriggerPivot", ContextMenuTriggerPivot.BottomLeft);
                band.AddComponentParameter(106, "MenuAnchor", ContextMenuAnchor.TopLeft);
                band.AddAttribute(107, "ChildContent", (RenderFragment)(inner =>
                {
                    inner.OpenComponent<NsButton>(108);
                    inner.AddComponentParameter(109, "Variant", Variant.Outlined);
                    inner.AddComponentParameter(110, "Color", Color.Default);
                    inner.AddComponentParameter(111, "ButtonType", ButtonType.Button);
                    inner.AddComponentParameter(112, "CollapsibleLabel", true);
                    inner.AddComponentParameter(113, "Text", "契約満期");
                    inner.AddComponentParameter(114, "IconKey", IconKey.Calendar);
                    inner.CloseComponent();
                }));
                band.CloseComponent();

                // Help icons are looked up by a key string together with ProgramId. This one uses
                // the key "一覧_契約満期" and sits directly after the menu it describes.
                band.OpenComponent<HelpIcon>(116);
                band.AddComponentParameter(117, "Key", "一覧_契約満期");
                band.AddComponentParameter(118, "Page", ProgramId);
                band.CloseComponent();

                // The second spacer splits the filter band. Filter, search and expiry stay on the
                // left; the column-settings help and button are pushed to the right end.
                band.AddMarkupContent(119, "<div style=\"flex:1 1 auto;\" b-8df1qreeo8></div>");

                band.OpenComponent<HelpIcon>(120);
                band.AddComponentParameter(121, "Key", "一覧_表示項目設定");
                band.AddComponentParameter(122, "Page", ProgramId);
                band.CloseComponent();

                // The column-settings button receives ProgramId, ListId and _catalog. It reports
                // an applied order back as a list of strings through OnAppliedOrderChanged. The
                // grid reads its order from _columnOrder, so the button and the grid are connected
                // only through page state.
                band.OpenComponent<NsSpreadItemSettingButton>(124);
                band.AddComponentParameter(125, "ProgramId", ProgramId);
                band.AddComponentParameter(126, "ListId", ListId);
                band.AddComponentParameter(127, "Catalog", _catalog);
                band.AddComponentParameter(128, "OnAppliedOrderChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, OnAppliedOrderChanged));
                band.CloseComponent();
            }));
            shell.CloseComponent();

            // Host for the grid. tabindex 0 makes the div focusable from the keyboard, and
            // outline:none hides the focus ring that would then be drawn around it.
            shell.OpenElement(130, "div");
            shell.AddAttribute(131, "id", "nsj100-grid-host");
            shell.AddAttribute(132, "tabindex", "0");
            // flex:1 1 auto lets the host take the height left under the toolbar. min-height:0 and
            // min-width:0 remove the automatic minimum size of a flex item, so the host can shrink
            // below the grid's content size. The grid's 100% height then scrolls inside the host
            // instead of stretching the page.
            shell.AddAttribute(133, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");
            shell.AddAttribute(134, "b-8df1qreeo8");

            // The grid is typed to OfficeDto. Its rows come from DisplayRows and its column order
            // from _columnOrder; both are read anew on every render.
            shell.OpenComponent<NsSpreadDataGrid<OfficeDto>>(135);
            shell.AddComponentParameter(136, "Items", DisplayRows);
            shell.AddComponentParameter(137, "Order", _columnOrder);
            // RecordCursor is switched on. It goes with the data-cursor-select flag on the root
            // element above.
            shell.AddComponentParameter(138, "RecordCursor", true);
            // Rows are keyed by 事業所コード. A null code becomes the empty string, so the key function
            // never returns null; every row with a null code gets that same empty key.
            shell.AddComponentParameter(139, "RowKey", new OfficeText(r => r.事業所コード ?? string.Empty));
            // Once the grid has gathered the column components declared below, it reports them to
            // OnColumnsCollected as NsGridColumn<OfficeDto> objects.
            shell.AddComponentParameter(140, "OnColumnsCollected", EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<OfficeDto>>>(this, OnColumnsCollected));
            // Multi-selection is on, but clicking a row does not select it. A row click reaches
            // OnRowClick only, and the selection changes only through SelectedItemsChanged.
            shell.AddComponentParameter(141, "MultiSelection", true);
            shell.AddComponentParameter(142, "SelectOnRowClick", false);
            // Multiple-column sorting is on. For each column the sort key comes from its SortBy
            // delegate, not from the text shown in the cell.
            shell.AddComponentParameter(143, "SortMode", SortMode.Multiple);
            shell.AddComponentParameter(144, "ShowColumnOptions", false);
            shell.AddComponentParameter(145, "FixedHeader", true);
            // Height 100% works only because the host div above is a flex item with a definite
            // height. FixedHeader keeps the header row visible while rows scroll, and column
            // resizing is set to the container mode.
            shell.AddComponentParameter(146, "Height", "100%");
            shell.AddComponentParameter(147, "ColumnResizeMode", ResizeMode.Container);
            shell.AddComponentParameter(148, "Class", GridClass);
            // Row classes come from BulkRowClass, which gets each row and an int. CellHasError is
            // asked for each row together with a string, so errors can be marked per cell and not
            // just per row.
            shell.AddComponentParameter(149, "RowClassFunc", new Func<OfficeDto, int, string>(BulkRowClass));
            shell.AddComponentParameter(150, "CellHasError", new Func<OfficeDto, string, bool>(CellHasError));
            // The grid's loading indicator follows _loading and uses the primary colour.
            shell.AddComponentParameter(151, "Loading", _loading);
            shell.AddComponentParameter(152, "LoadingProgressColor", Color.Primary);
            shell.AddComponentParameter(153, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<OfficeDto>>(this, OnRowClick));
            // Bulk editing is on only while _mode is Bulk, and works cell by cell. Each changed
            // row is reported to OnBulkCellChanged; saving starts from the footer's save button.
            shell.AddComponentParameter(154, "BulkEdit", _mode == NsListSelectMode.Bulk);
            shell.AddComponentParameter(155, "BulkEditMode", NsBulkEditMode.Cell);
            shell.AddComponentParameter(156, "OnBulkCellChanged", EventCallback.Factory.Create<OfficeDto>(this, OnBulkCellChanged));
            // Two-way selection binding. The grid is given _selectedItems, and the lambda swaps in
            // whatever set the grid sends back. Because the receiver is the page, the footer
            // re-renders: selecting two rows makes Count 2 and enables 実行 and 印刷, and clearing
            // them disables both again.
            shell.AddComponentParameter(157, "SelectedItems", _selectedItems);
            shell.AddComponentParameter(158, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<OfficeDto>>(this, value => _selectedItems = value));
            // Columns are declared in this order with ItemIds OF0001 to OF0088 in sequence. Titles
            // come from OfficeFields.<field>.Display. The Get and Set delegates use the file's
            // aliases: OfficeText and OfficeTextSet for strings, OfficeDate and OfficeDateSet for
            // DateTime?, OfficeSortKey for sort keys and OfficeEditable for edit rules.
            shell.AddAttribute(159, "ColumnDefinitions", (RenderFragment)(cols =>
            {
                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(160);
                cols.AddComponentParameter(161, "ItemId", "OF0001");
                cols.AddComponentParameter(162, "Title", OfficeFields.事業所コード.Display);
                cols.AddComponentParameter(163, "Get", new OfficeText(r => r.事業所コード));
                cols.AddComponentParameter(164, "Set", new OfficeTextSet((r, v) => r.事業所コード = v));
                cols.AddComponentParameter(165, "Align", NsGridAlign.Center);
                // The code can be edited only while the grid's edit context marks the row as new.
                // On existing rows it stays read-only, which keeps the row key shown above stable.
                cols.AddComponentParameter(166, "EditableWhen", new OfficeEditable(ctx => ctx.IsNew));
                cols.AddComponentParameter(167, "IsStatic", true);
                cols.AddComponentParameter(168, "ImeMode", ImeMode.Off);
                // The code column is given ns-frozen-col next to its own class, marks it IsStatic
                // and centres its text. IME input is off, so the code is typed directly and not
                // through a conversion.
                cols.AddComponentParameter(169, "CssClass", "galleno-col-code ns-frozen-col");
                // The code column sorts by a key from NsSortKeys.NaturalCode instead of by the raw
                // string that most other columns use.
                cols.AddComponentParameter(170, "SortBy", new OfficeSortKey(x => NsSortKeys.NaturalCode(x.事業所コード)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(172);
                cols.AddComponentParameter(173, "ItemId", "OF0002");
                cols.AddComponentParameter(174, "Title", OfficeFields.事業所名称.Display);
                cols.AddComponentParameter(175, "Get", new OfficeText(r => r.事業所名称));
                cols.AddComponentParameter(176, "Set", new OfficeTextSet((r, v) => r.事業所名称 = v));
                // The name columns are capped at 40 characters and open with Hiragana IME. The
                // kana name columns further down use KatakanaHalf instead.
                cols.AddComponentParameter(177, "MaxLength", (int?)40);
                cols.AddComponentParameter(178, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(179, "CssClass", "galleno-col-name");
                cols.AddComponentParameter(180, "SortBy", new OfficeSortKey(x => x.事業所名称));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(182);
                cols.AddComponentParameter(183, "ItemId", "OF0003");
                cols.AddComponentParameter(184, "Title", OfficeFields.事業所カナ名.Display);
                cols.AddComponentParameter(185, "Get", new OfficeText(r => r.事業所カナ名));
                cols.AddComponentParameter(186, "Set", new OfficeTextSet((r, v) => r.事業所カナ名 = v));
                cols.AddComponentParameter(187, "MaxLength", (int?)40);
                cols.AddComponentParameter(188, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(189, "CssClass", "galleno-col-kana");
                cols.AddComponentParameter(190, "SortBy", new OfficeSortKey(x => x.事業所カナ名));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(192);
                cols.AddComponentParameter(193, "ItemId", "OF0004");
                cols.AddComponentParameter(194, "Title", OfficeFields.事業所略称.Display);
                // FieldName is a plain string equal to the property's name. Renaming the OfficeDto
                // property does not update it, so it must be changed by hand. Only some columns
                // pass a FieldName at all.
                cols.AddComponentParameter(195, "FieldName", "事業所略称");
                cols.AddComponentParameter(196, "Get", new OfficeText(r => r.事業所略称));
                cols.AddComponentParameter(197, "Set", new OfficeTextSet((r, v) => r.事業所略称 = v));
                cols.AddComponentParameter(198, "MaxLength", (int?)20);
                cols.AddComponentParameter(199, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(200, "SortBy", new OfficeSortKey(x => x.事業所略称));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(202);
                cols.AddComponentParameter(203, "ItemId", "OF0005");
                cols.AddComponentParameter(204, "Title", OfficeFields.事業所カナ略称.Display);
                cols.AddComponentParameter(205, "FieldName", "事業所カナ略称");
                cols.AddComponentParameter(206, "Get", new OfficeText(r => r.事業所カナ略称));
                cols.AddComponentParameter(207, "Set", new OfficeTextSet((r, v) => r.事業所カナ略称 = v));
                cols.AddComponentParameter(208, "MaxLength", (int?)20);
                cols.AddComponentParameter(209, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(210, "SortBy", new OfficeSortKey(x => x.事業所カナ略称));
                cols.CloseComponent();

                // A select column stores the raw code. Items lists the codes that can be chosen
                // and ToLabel turns each code into display text. Get and Set work on the code
                // itself, so an edit writes a code from _bizTypeCodes, never a label.
                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(212);
                cols.AddComponentParameter(213, "ItemId", "OF0006");
                cols.AddComponentParameter(214, "Title", OfficeFields.事業形態区分.Display);
                cols.AddComponentParameter(215, "FieldName", "事業形態区分");
                cols.AddComponentParameter(216, "Get", new OfficeText(r => r.事業形態区分));
                cols.AddComponentParameter(217, "Set", new OfficeTextSet((r, v) => r.事業形態区分 = v));
                cols.AddComponentParameter(218, "Items", _bizTypeCodes);
                cols.AddComponentParameter(219, "ToLabel", new CodeLabel(BizTypeLabel));
                cols.AddComponentParameter(220, "CssClass", "galleno-col-biztype");
                // Business-type sorting goes through NsSortKeys.CodeNullLast applied to the raw
                // code, not through the label.
                cols.AddComponentParameter(221, "SortBy", new OfficeSortKey(x => NsSortKeys.CodeNullLast(x.事業形態区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(223);
                cols.AddComponentParameter(224, "ItemId", "OF0007");
                cols.AddComponentParameter(225, "Title", OfficeFields.法人番号.Display);
                // The cell shows Houjin's text for the stored value. There is no Set and
                // EditableWhen always returns false, so the column is display-only. Sorting uses
                // the stored 法人番号, not the Houjin text.
                cols.AddComponentParameter(226, "Get", new OfficeText(r => Houjin(r.法人番号)));
                cols.AddComponentParameter(227, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(228, "SortBy", new OfficeSortKey(x => x.法人番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(230);
                cols.AddComponentParameter(231, "ItemId", "OF0008");
                cols.AddComponentParameter(232, "Title", OfficeFields.郵便番号.Display);
                cols.AddComponentParameter(233, "Get", new OfficeText(r => r.郵便番号));
                cols.AddComponentParameter(234, "Set", new OfficeTextSet((r, v) => r.郵便番号 = v));
                // Postal codes are capped at 8 characters with IME off. The representative's
                // postal code column further down uses the same settings.
                cols.AddComponentParameter(235, "MaxLength", (int?)8);
                cols.AddComponentParameter(236, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(237, "CssClass", "galleno-col-postal");
                cols.AddComponentParameter(238, "SortBy", new OfficeSortKey(x => x.郵便番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(240);
                cols.AddComponentParameter(241, "ItemId", "OF0009");
                cols.AddComponentParameter(242, "Title", OfficeFields.都道府県コード.Display);
                cols.AddComponentParameter(243, "FieldName", "都道府県コード");
                cols.AddComponentParameter(244, "Get", new OfficeText(r => r.都道府県コード));
                cols.AddComponentParameter(245, "Set", new OfficeTextSet((r, v) => r.都道府県コード = v));
                // The two prefecture columns share the list _prefCodes and the label function
                // Pref. Both set ExportUsesDisplay true, so their export setting differs from the
                // other select columns, which leave that parameter unset.
                cols.AddComponentParameter(246, "Items", _prefCodes);
                cols.AddComponentParameter(247, "ToLabel", new CodeLabel(Pref));
                cols.AddComponentParameter(248, "ExportUsesDisplay", true);
                cols.AddComponentParameter(249, "CssClass", "galleno-col-pref");
                cols.AddComponentParameter(250, "SortBy", new OfficeSortKey(x => x.都道府県コード));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(252);
                cols.AddComponentParameter(253, "ItemId", "OF0010");
                cols.AddComponentParameter(254, "Title", OfficeFields.住所1.Display);
                cols.AddComponentParameter(255, "Get", new OfficeText(r => r.住所1));
                cols.AddComponentParameter(256, "Set", new OfficeTextSet((r, v) => r.住所1 = v));
                cols.AddComponentParameter(257, "MaxLength", (int?)40);
                cols.AddComponentParameter(258, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(259, "CssClass", "galleno-col-addr1");
                cols.AddComponentParameter(260, "SortBy", new OfficeSortKey(x => x.住所1));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(262);
                cols.AddComponentParameter(263, "ItemId", "OF0011");
                cols.AddComponentParameter(264, "Title", OfficeFields.住所2.Display);
                cols.AddComponentParameter(265, "Get", new OfficeText(r => r.住所2));
                cols.AddComponentParameter(266, "Set", new OfficeTextSet((r, v) => r.住所2 = v));
                cols.AddComponentParameter(267, "MaxLength", (int?)40);
                cols.AddComponentParameter(268, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(269, "SortBy", new OfficeSortKey(x => x.住所2));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(271);
                cols.AddComponentParameter(272, "ItemId", "OF0012");
                cols.AddComponentParameter(273, "Title", OfficeFields.住所カナ1.Display);
                cols.AddComponentParameter(274, "Get", new OfficeText(r => r.住所カナ1));
                cols.AddComponentParameter(275, "Set", new OfficeTextSet((r, v) => r.住所カナ1 = v));
                cols.AddComponentParameter(276, "MaxLength", (int?)40);
                cols.AddComponentParameter(277, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(278, "CssClass", "galleno-col-addrkana1");
                cols.AddComponentParameter(279, "SortBy", new OfficeSortKey(x => x.住所カナ1));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(281);
                cols.AddComponentParameter(282, "ItemId", "OF0013");
                cols.AddComponentParameter(283, "Title", OfficeFields.住所カナ2.Display);
                cols.AddComponentParameter(284, "Get", new OfficeText(r => r.住所カナ2));
                cols.AddComponentParameter(285, "Set", new OfficeTextSet((r, v) => r.住所カナ2 = v));
                cols.AddComponentParameter(286, "MaxLength", (int?)40);
                cols.AddComponentParameter(287, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(288, "SortBy", new OfficeSortKey(x => x.住所カナ2));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(290);
                cols.AddComponentParameter(291, "ItemId", "OF0014");
                cols.AddComponentParameter(292, "Title", OfficeFields.電話番号.Display);
                cols.AddComponentParameter(293, "Get", new OfficeText(r => r.電話番号));
                cols.AddComponentParameter(294, "Set", new OfficeTextSet((r, v) => r.電話番号 = v));
                cols.AddComponentParameter(295, "MaxLength", (int?)15);
                cols.AddComponentParameter(296, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(297, "SortBy", new OfficeSortKey(x => x.電話番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(299);
                cols.AddComponentParameter(300, "ItemId", "OF0015");
                cols.AddComponentParameter(301, "Title", OfficeFields.FAX番号.Display);
                cols.AddComponentParameter(302, "Get", new OfficeText(r => r.FAX番号));
                cols.AddComponentParameter(303, "Set", new OfficeTextSet((r, v) => r.FAX番号 = v));
                cols.AddComponentParameter(304, "MaxLength", (int?)15);
                cols.AddComponentParameter(305, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(306, "SortBy", new OfficeSortKey(x => x.FAX番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(308);
                cols.AddComponentParameter(309, "ItemId", "OF0016");
                cols.AddComponentParameter(310, "Title", OfficeFields.代表者氏名.Display);
                cols.AddComponentParameter(311, "Get", new OfficeText(r => r.代表者氏名));
                cols.AddComponentParameter(312, "Set", new OfficeTextSet((r, v) => r.代表者氏名 = v));
                cols.AddComponentParameter(313, "MaxLength", (int?)40);
                cols.AddComponentParameter(314, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(315, "SortBy", new OfficeSortKey(x => x.代表者氏名));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(317);
                cols.AddComponentParameter(318, "ItemId", "OF0017");
                cols.AddComponentParameter(319, "Title", OfficeFields.代表者カナ名.Display);
                cols.AddComponentParameter(320, "FieldName", "代表者カナ名");
                cols.AddComponentParameter(321, "Get", new OfficeText(r => r.代表者カナ名));
                cols.AddComponentParameter(322, "Set", new OfficeTextSet((r, v) => r.代表者カナ名 = v));
                cols.AddComponentParameter(323, "MaxLength", (int?)40);
                cols.AddComponentParameter(324, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(325, "SortBy", new OfficeSortKey(x => x.代表者カナ名));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(327);
                cols.AddComponentParameter(328, "ItemId", "OF0018");
                cols.AddComponentParameter(329, "Title", OfficeFields.代表者職名.Display);
                cols.AddComponentParameter(330, "Get", new OfficeText(r => r.代表者職名));
                cols.AddComponentParameter(331, "Set", new OfficeTextSet((r, v) => r.代表者職名 = v));
                cols.AddComponentParameter(332, "MaxLength", (int?)20);
                cols.AddComponentParameter(333, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(334, "SortBy", new OfficeSortKey(x => x.代表者職名));
                cols.CloseComponent();

                cols.OpenComponent<NsGridDateColumn<OfficeDto>>(336);
                cols.AddComponentParameter(337, "ItemId", "OF0019");
                cols.AddComponentParameter(338, "Title", OfficeFields.代表者生年月日.Display);
                // Unlike the other date columns, the representative's birth date is read and
                // written directly. The OfficeDateSet alias assigns a DateTime? straight to the
                // property, which compiles only if the property accepts DateTime?.
                cols.AddComponentParameter(339, "Get", new OfficeDate(r => r.代表者生年月日));
                cols.AddComponentParameter(340, "Set", new OfficeDateSet((r, v) => r.代表者生年月日 = v));
                cols.AddComponentParameter(341, "SortBy", new OfficeSortKey(x => x.代表者生年月日));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(343);
                cols.AddComponentParameter(344, "ItemId", "OF0020");
                cols.AddComponentParameter(345, "Title", OfficeFields.代表者郵便番号.Display);
                cols.AddComponentParameter(346, "Get", new OfficeText(r => r.代表者郵便番号));
                cols.AddComponentParameter(347, "Set", new OfficeTextSet((r, v) => r.代表者郵便番号 = v));
                cols.AddComponentParameter(348, "MaxLength", (int?)8);
                cols.AddComponentParameter(349, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(350, "SortBy", new OfficeSortKey(x => x.代表者郵便番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(352);
                cols.AddComponentParameter(353, "ItemId", "OF0021");
                cols.AddComponentParameter(354, "Title", OfficeFields.代表者都道府県コード.Display);
                cols.AddComponentParameter(355, "FieldName", "代表者都道府県コード");
                cols.AddComponentParameter(356, "Get", new OfficeText(r => r.代表者都道府県コード));
                cols.AddComponentParameter(357, "Set", new OfficeTextSet((r, v) => r.代表者都道府県コード = v));
                cols.AddComponentParameter(358, "Items", _prefCodes);
                cols.AddComponentParameter(359, "ToLabel", new CodeLabel(Pref));
                cols.AddComponentParameter(360, "ExportUsesDisplay", true);
                cols.AddComponentParameter(361, "CssClass", "galleno-col-rep-pref");
                cols.AddComponentParameter(362, "SortBy", new OfficeSortKey(x => x.代表者都道府県コード));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(364);
                cols.AddComponentParameter(365, "ItemId", "OF0022");
                cols.AddComponentParameter(366, "Title", OfficeFields.代表者住所1.Display);
                cols.AddComponentParameter(367, "Get", new OfficeText(r => r.代表者住所1));
                cols.AddComponentParameter(368, "Set", new OfficeTextSet((r, v) => r.代表者住所1 = v));
                cols.AddComponentParameter(369, "MaxLength", (int?)40);
                cols.AddComponentParameter(370, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(371, "CssClass", "galleno-col-rep-addr1");
                cols.AddComponentParameter(372, "SortBy", new OfficeSortKey(x => x.代表者住所1));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(374);
                cols.AddComponentParameter(375, "ItemId", "OF0023");
                cols.AddComponentParameter(376, "Title", OfficeFields.代表者住所2.Display);
                cols.AddComponentParameter(377, "Get", new OfficeText(r => r.代表者住所2));
                cols.AddComponentParameter(378, "Set", new OfficeTextSet((r, v) => r.代表者住所2 = v));
                cols.AddComponentParameter(379, "MaxLength", (int?)40);
                cols.AddComponentParameter(380, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(381, "SortBy", new OfficeSortKey(x => x.代表者住所2));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(383);
                cols.AddComponentParameter(384, "ItemId", "OF0024");
                cols.AddComponentParameter(385, "Title", OfficeFields.代表者住所1カナ.Display);
                cols.AddComponentParameter(386, "Get", new OfficeText(r => r.代表者住所1カナ));
                cols.AddComponentParameter(387, "Set", new OfficeTextSet((r, v) => r.代表者住所1カナ = v));
                cols.AddComponentParameter(388, "MaxLength", (int?)40);
                cols.AddComponentParameter(389, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(390, "CssClass", "galleno-col-rep-addrkana1");
                cols.AddComponentParameter(391, "SortBy", new OfficeSortKey(x => x.代表者住所1カナ));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(393);
                cols.AddComponentParameter(394, "ItemId", "OF0025");
                cols.AddComponentParameter(395, "Title", OfficeFields.代表者住所2カナ.Display);
                cols.AddComponentParameter(396, "Get", new OfficeText(r => r.代表者住所2カナ));
                cols.AddComponentParameter(397, "Set", new OfficeTextSet((r, v) => r.代表者住所2カナ = v));
                cols.AddComponentParameter(398, "MaxLength", (int?)40);
                cols.AddComponentParameter(399, "ImeMode", ImeMode.KatakanaHalf);
                cols.AddComponentParameter(400, "SortBy", new OfficeSortKey(x => x.代表者住所2カナ));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(402);
                cols.AddComponentParameter(403, "ItemId", "OF0026");
                cols.AddComponentParameter(404, "Title", OfficeFields.代表者電話番号.Display);
                cols.AddComponentParameter(405, "Get", new OfficeText(r => r.代表者電話番号));
                cols.AddComponentParameter(406, "Set", new OfficeTextSet((r, v) => r.代表者電話番号 = v));
                cols.AddComponentParameter(407, "MaxLength", (int?)15);
                cols.AddComponentParameter(408, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(409, "SortBy", new OfficeSortKey(x => x.代表者電話番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(411);
                cols.AddComponentParameter(412, "ItemId", "OF0027");
                cols.AddComponentParameter(413, "Title", OfficeFields.代表者FAX番号.Display);
                cols.AddComponentParameter(414, "Get", new OfficeText(r => r.代表者FAX番号));
                cols.AddComponentParameter(415, "Set", new OfficeTextSet((r, v) => r.代表者FAX番号 = v));
                cols.AddComponentParameter(416, "MaxLength", (int?)15);
                cols.AddComponentParameter(417, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(418, "SortBy", new OfficeSortKey(x => x.代表者FAX番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(420);
                cols.AddComponentParameter(421, "ItemId", "OF0028");
                cols.AddComponentParameter(422, "Title", OfficeFields.代表者携帯電話番号.Display);
                cols.AddComponentParameter(423, "FieldName", "代表者携帯電話番号");
                cols.AddComponentParameter(424, "Get", new OfficeText(r => r.代表者携帯電話番号));
                cols.AddComponentParameter(425, "Set", new OfficeTextSet((r, v) => r.代表者携帯電話番号 = v));
                cols.AddComponentParameter(426, "MaxLength", (int?)15);
                cols.AddComponentParameter(427, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(428, "SortBy", new OfficeSortKey(x => x.代表者携帯電話番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(430);
                cols.AddComponentParameter(431, "ItemId", "OF0029");
                cols.AddComponentParameter(432, "Title", OfficeFields.代表者メールアドレス.Display);
                cols.AddComponentParameter(433, "Get", new OfficeText(r => r.代表者メールアドレス));
                cols.AddComponentParameter(434, "Set", new OfficeTextSet((r, v) => r.代表者メールアドレス = v));
                cols.AddComponentParameter(435, "MaxLength", (int?)100);
                cols.AddComponentParameter(436, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(437, "CssClass", "galleno-col-rep-mail");
                cols.AddComponentParameter(438, "SortBy", new OfficeSortKey(x => x.代表者メールアドレス));
                cols.CloseComponent();

                cols.OpenComponent<NsGridDateColumn<OfficeDto>>(440);
                cols.AddComponentParameter(441, "ItemId", "OF0030");
                cols.AddComponentParameter(442, "Title", OfficeFields.事業開始年月日.Display);
                cols.AddComponentParameter(443, "FieldName", "事業開始年月日");
                // This date column converts on both sides: ParseYmd turns the stored value into
                // DateTime? for the editor, and FmtYmd turns the edited DateTime? back before
                // assigning it. Sorting uses the stored value, not the parsed date.
                cols.AddComponentParameter(444, "Get", new OfficeDate(r => ParseYmd(r.事業開始年月日)));
                cols.AddComponentParameter(445, "Set", new OfficeDateSet((r, v) => r.事業開始年月日 = FmtYmd(v)));
                cols.AddComponentParameter(446, "SortBy", new OfficeSortKey(x => x.事業開始年月日));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(448);
                cols.AddComponentParameter(449, "ItemId", "OF0031");
                cols.AddComponentParameter(450, "Title", OfficeFields.決算月.Display);
                // 決算月 is shown through Kessan and locked against editing. Its sort key is
                // NsSortKeys.NaturalZeroLast over the raw month value.
                cols.AddComponentParameter(451, "Get", new OfficeText(r => Kessan(r.決算月)));
                cols.AddComponentParameter(452, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(453, "CssClass", "galleno-col-kessan");
                cols.AddComponentParameter(454, "SortBy", new OfficeSortKey(x => NsSortKeys.NaturalZeroLast(x.決算月)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(456);
                cols.AddComponentParameter(457, "ItemId", "OF0032");
                cols.AddComponentParameter(458, "Title", OfficeFields.処理コード.Display);
                cols.AddComponentParameter(459, "Get", new OfficeText(r => r.処理コード));
                cols.AddComponentParameter(460, "Set", new OfficeTextSet((r, v) => r.処理コード = v));
                cols.AddComponentParameter(461, "MaxLength", (int?)10);
                cols.AddComponentParameter(462, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(463, "SortBy", new OfficeSortKey(x => x.処理コード));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(465);
                cols.AddComponentParameter(466, "ItemId", "OF0033");
                cols.AddComponentParameter(467, "Title", OfficeFields.地区コード.Display);
                cols.AddComponentParameter(468, "Get", new OfficeText(r => r.地区コード));
                cols.AddComponentParameter(469, "Set", new OfficeTextSet((r, v) => r.地区コード = v));
                // The 地区コード cap of 6 is counted in bytes, not characters, and input is filtered to
                // HankakuAlnum. 産業分類コード below follows the same rule with a cap of 5.
                cols.AddComponentParameter(470, "MaxLength", (int?)6);
                cols.AddComponentParameter(471, "LengthMode", NsTextLengthMode.Bytes);
                cols.AddComponentParameter(472, "InputFilter", NsInputFilter.HankakuAlnum);
                cols.AddComponentParameter(473, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(474, "SortBy", new OfficeSortKey(x => x.地区コード));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(476);
                cols.AddComponentParameter(477, "ItemId", "OF0034");
                cols.AddComponentParameter(478, "Title", OfficeFields.産業分類コード.Display);
                cols.AddComponentParameter(479, "Get", new OfficeText(r => r.産業分類コード));
                cols.AddComponentParameter(480, "Set", new OfficeTextSet((r, v) => r.産業分類コード = v));
                cols.AddComponentParameter(481, "MaxLength", (int?)5);
                cols.AddComponentParameter(482, "LengthMode", NsTextLengthMode.Bytes);
                cols.AddComponentParameter(483, "InputFilter", NsInputFilter.HankakuAlnum);
                cols.AddComponentParameter(484, "ImeMode", ImeMode.Off);
                cols.AddComponentParameter(485, "SortBy", new OfficeSortKey(x => x.産業分類コード));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(487);
                cols.AddComponentParameter(488, "ItemId", "OF0035");
                cols.AddComponentParameter(489, "Title", OfficeFields.メモ.Display);
                cols.AddComponentParameter(490, "Get", new OfficeText(r => r.メモ));
                cols.AddComponentParameter(491, "Set", new OfficeTextSet((r, v) => r.メモ = v));
                // The memo allows the longest text in the grid, 200 characters, with Hiragana IME.
                cols.AddComponentParameter(492, "MaxLength", (int?)200);
                cols.AddComponentParameter(493, "ImeMode", ImeMode.Hiragana);
                cols.AddComponentParameter(494, "CssClass", "galleno-col-memo");
                cols.AddComponentParameter(495, "SortBy", new OfficeSortKey(x => x.メモ));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(497);
                cols.AddComponentParameter(498, "ItemId", "OF0036");
                cols.AddComponentParameter(499, "Title", OfficeFields.給与計算有無.Display);
                cols.AddComponentParameter(500, "FieldName", "給与計算有無");
                cols.AddComponentParameter(501, "Get", new OfficeText(r => r.給与計算有無));
                cols.AddComponentParameter(502, "Set", new OfficeTextSet((r, v) => r.給与計算有無 = v));
                // Each flag or class column pairs its own code list with its own label function:
                // _kyCalcCodes with KyCalcLabel, _payInputCodes with PayInputLabel, and so on.
                // Changing a list without its label function leaves codes with no matching text.
                cols.AddComponentParameter(503, "Items", _kyCalcCodes);
                cols.AddComponentParameter(504, "ToLabel", new CodeLabel(KyCalcLabel));
                cols.AddComponentParameter(505, "SortBy", new OfficeSortKey(x => x.給与計算有無));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(507);
                cols.AddComponentParameter(508, "ItemId", "OF0037");
                cols.AddComponentParameter(509, "Title", OfficeFields.賃金入力方法区分.Display);
                cols.AddComponentParameter(510, "FieldName", "賃金入力方法区分");
                cols.AddComponentParameter(511, "Get", new OfficeText(r => r.賃金入力方法区分));
                cols.AddComponentParameter(512, "Set", new OfficeTextSet((r, v) => r.賃金入力方法区分 = v));
                cols.AddComponentParameter(513, "Items", _payInputCodes);
                cols.AddComponentParameter(514, "ToLabel", new CodeLabel(PayInputLabel));
                cols.AddComponentParameter(515, "SortBy", new OfficeSortKey(x => x.賃金入力方法区分));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(517);
                cols.AddComponentParameter(518, "ItemId", "OF0038");
                cols.AddComponentParameter(519, "Title", OfficeFields.所得税_年末調整有無.Display);
                cols.AddComponentParameter(520, "FieldName", "所得税_年末調整有無");
                cols.AddComponentParameter(521, "Get", new OfficeText(r => r.所得税_年末調整有無));
                cols.AddComponentParameter(522, "Set", new OfficeTextSet((r, v) => r.所得税_年末調整有無 = v));
                cols.AddComponentParameter(523, "Items", _nenchoCodes);
                cols.AddComponentParameter(524, "ToLabel", new CodeLabel(NenchoLabel));
                cols.AddComponentParameter(525, "SortBy", new OfficeSortKey(x => x.所得税_年末調整有無));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(527);
                cols.AddComponentParameter(528, "ItemId", "OF0039");
                cols.AddComponentParameter(529, "Title", OfficeFields.所得税_計算区分.Display);
                cols.AddComponentParameter(530, "FieldName", "所得税_計算区分");
                cols.AddComponentParameter(531, "Get", new OfficeText(r => r.所得税_計算区分));
                cols.AddComponentParameter(532, "Set", new OfficeTextSet((r, v) => r.所得税_計算区分 = v));
                cols.AddComponentParameter(533, "Items", _incomeTaxCodes);
                cols.AddComponentParameter(534, "ToLabel", new CodeLabel(IncomeTaxLabel));
                cols.AddComponentParameter(535, "CssClass", "galleno-col-incometax");
                cols.AddComponentParameter(536, "SortBy", new OfficeSortKey(x => x.所得税_計算区分));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(538);
                cols.AddComponentParameter(539, "ItemId", "OF0040");
                cols.AddComponentParameter(540, "Title", OfficeFields.所得税_税務署コード.Display);
                cols.AddComponentParameter(541, "FieldName", "所得税_税務署コード");
                // For 所得税_税務署コード the display and the sort both go through Tax, so rows sort by the
                // shown text and not by the raw code.
                cols.AddComponentParameter(542, "Get", new OfficeText(r => Tax(r.所得税_税務署コード)));
                cols.AddComponentParameter(543, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(544, "SortBy", new OfficeSortKey(x => Tax(x.所得税_税務署コード)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(546);
                cols.AddComponentParameter(547, "ItemId", "OF0041");
                cols.AddComponentParameter(548, "Title", OfficeFields.部門使用有無.Display);
                cols.AddComponentParameter(549, "Get", new OfficeText(r => r.部門使用有無));
                cols.AddComponentParameter(550, "Set", new OfficeTextSet((r, v) => r.部門使用有無 = v));
                cols.AddComponentParameter(551, "Items", _deptUseCodes);
                cols.AddComponentParameter(552, "ToLabel", new CodeLabel(DeptUseLabel));
                cols.AddComponentParameter(553, "SortBy", new OfficeSortKey(x => x.部門使用有無));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(555);
                cols.AddComponentParameter(556, "ItemId", "OF0042");
                cols.AddComponentParameter(557, "Title", OfficeFields.給与現金支払初期値設定区分.Display);
                cols.AddComponentParameter(558, "FieldName", "給与現金支払初期値設定区分");
                // This and the following locked columns (paid-leave classes, rounding classes and
                // others) use the same label function for both Get and SortBy. Sort order
                // therefore follows the displayed wording, not the code values behind it.
                cols.AddComponentParameter(559, "Get", new OfficeText(r => KyPayCashLabel(r.給与現金支払初期値設定区分)));
                cols.AddComponentParameter(560, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(561, "SortBy", new OfficeSortKey(x => KyPayCashLabel(x.給与現金支払初期値設定区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(563);
                cols.AddComponentParameter(564, "ItemId", "OF0043");
                cols.AddComponentParameter(565, "Title", OfficeFields.有給_有給管理区分.Display);
                cols.AddComponentParameter(566, "FieldName", "有給_有給管理区分");
                cols.AddComponentParameter(567, "Get", new OfficeText(r => PaidLeaveMngLabel(r.有給_有給管理区分)));
                cols.AddComponentParameter(568, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(569, "SortBy", new OfficeSortKey(x => PaidLeaveMngLabel(x.有給_有給管理区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(571);
                cols.AddComponentParameter(572, "ItemId", "OF0044");
                cols.AddComponentParameter(573, "Title", OfficeFields.有給_繰越区分.Display);
                cols.AddComponentParameter(574, "FieldName", "有給_繰越区分");
                cols.AddComponentParameter(575, "Get", new OfficeText(r => PaidLeaveRestLabel(r.有給_繰越区分)));
                cols.AddComponentParameter(576, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(577, "SortBy", new OfficeSortKey(x => PaidLeaveRestLabel(x.有給_繰越区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(579);
                cols.AddComponentParameter(580, "ItemId", "OF0045");
                cols.AddComponentParameter(581, "Title", OfficeFields.有給_付与月_区分.Display);
                cols.AddComponentParameter(582, "FieldName", "有給_付与月_区分");
                cols.AddComponentParameter(583, "Get", new OfficeText(r => PaidLeaveGrandLabel(r.有給_付与月_区分)));
                cols.AddComponentParameter(584, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(585, "SortBy", new OfficeSortKey(x => PaidLeaveGrandLabel(x.有給_付与月_区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(587);
                cols.AddComponentParameter(588, "ItemId", "OF0046");
                cols.AddComponentParameter(589, "Title", OfficeFields.有給_付与月_初年度.Display);
                cols.AddComponentParameter(590, "FieldName", "有給_付与月_初年度");
                // The first-year grant month is shown through NyusyaMonths but sorted with
                // NaturalZeroLast on the raw value. Display and order can therefore follow
                // different rules.
                cols.AddComponentParameter(591, "Get", new OfficeText(r => NyusyaMonths(r.有給_付与月_初年度)));
                cols.AddComponentParameter(592, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(593, "SortBy", new OfficeSortKey(x => NsSortKeys.NaturalZeroLast(x.有給_付与月_初年度)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(595);
                cols.AddComponentParameter(596, "ItemId", "OF0047");
                cols.AddComponentParameter(597, "Title", OfficeFields.有給_付与月_開始月_事業所単位.Display);
                cols.AddComponentParameter(598, "FieldName", "有給_付与月_開始月_事業所単位");
                // The office-level start month reuses the Kessan label function that the
                // closing-month column uses, together with the same NaturalZeroLast sort.
                cols.AddComponentParameter(599, "Get", new OfficeText(r => Kessan(r.有給_付与月_開始月_事業所単位)));
                cols.AddComponentParameter(600, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(601, "SortBy", new OfficeSortKey(x => NsSortKeys.NaturalZeroLast(x.有給_付与月_開始月_事業所単位)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(603);
                cols.AddComponentParameter(604, "ItemId", "OF0048");
                cols.AddComponentParameter(605, "Title", OfficeFields.有給_付与日数_区分.Display);
                cols.AddComponentParameter(606, "FieldName", "有給_付与日数_区分");
                cols.AddComponentParameter(607, "Get", new OfficeText(r => PaidLeaveGrandDayLabel(r.有給_付与日数_区分)));
                cols.AddComponentParameter(608, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(609, "SortBy", new OfficeSortKey(x => PaidLeaveGrandDayLabel(x.有給_付与日数_区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(611);
                cols.AddComponentParameter(612, "ItemId", "OF0049");
                cols.AddComponentParameter(613, "Title", OfficeFields.有給_付与日数_初年度.Display);
                cols.AddComponentParameter(614, "FieldName", "有給_付与日数_初年度");
                // Grant days are formatted with two decimals in the current culture, and null
                // shows as empty. Example: 1.5 → "1.50". Sorting uses the raw number, so 9 comes
                // before 10.5, whereas comparing the texts "10.50" and "9.00" would put 10.5
                // first.
                cols.AddComponentParameter(615, "Get", new OfficeText(r => r.有給_付与日数_初年度?.ToString("F2") ?? string.Empty));
                // The numeric day columns are right-aligned so their decimals line up.
                cols.AddComponentParameter(616, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(617, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(618, "SortBy", new OfficeSortKey(x => x.有給_付与日数_初年度));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(620);
                cols.AddComponentParameter(621, "ItemId", "OF0050");
                cols.AddComponentParameter(622, "Title", OfficeFields.有給_付与日数_次年度増加日数.Display);
                cols.AddComponentParameter(623, "FieldName", "有給_付与日数_次年度増加日数");
                cols.AddComponentParameter(624, "Get", new OfficeText(r => r.有給_付与日数_次年度増加日数?.ToString("F2") ?? string.Empty));
                cols.AddComponentParameter(625, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(626, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(627, "SortBy", new OfficeSortKey(x => x.有給_付与日数_次年度増加日数));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(629);
                cols.AddComponentParameter(630, "ItemId", "OF0051");
                cols.AddComponentParameter(631, "Title", OfficeFields.有給_付与日数_次次年度増加日数.Display);
                cols.AddComponentParameter(632, "FieldName", "有給_付与日数_次次年度増加日数");
                cols.AddComponentParameter(633, "Get", new OfficeText(r => r.有給_付与日数_次次年度増加日数?.ToString("F2") ?? string.Empty));
                cols.AddComponentParameter(634, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(635, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(636, "SortBy", new OfficeSortKey(x => x.有給_付与日数_次次年度増加日数));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(638);
                cols.AddComponentParameter(639, "ItemId", "OF0052");
                cols.AddComponentParameter(640, "Title", OfficeFields.有給_付与日数_上限.Display);
                cols.AddComponentParameter(641, "FieldName", "有給_付与日数_上限");
                cols.AddComponentParameter(642, "Get", new OfficeText(r => r.有給_付与日数_上限?.ToString("F2") ?? string.Empty));
                cols.AddComponentParameter(643, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(644, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(645, "SortBy", new OfficeSortKey(x => x.有給_付与日数_上限));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(647);
                cols.AddComponentParameter(648, "ItemId", "OF0053");
                cols.AddComponentParameter(649, "Title", OfficeFields.有給_管理簿作成区分.Display);
                cols.AddComponentParameter(650, "FieldName", "有給_管理簿作成区分");
                cols.AddComponentParameter(651, "Get", new OfficeText(r => PaidLeaveRecordLabel(r.有給_管理簿作成区分)));
                cols.AddComponentParameter(652, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(653, "SortBy", new OfficeSortKey(x => PaidLeaveRecordLabel(x.有給_管理簿作成区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(655);
                cols.AddComponentParameter(656, "ItemId", "OF0054");
                cols.AddComponentParameter(657, "Title", OfficeFields.有給_基準日区分.Display);
                cols.AddComponentParameter(658, "FieldName", "有給_基準日区分");
                cols.AddComponentParameter(659, "Get", new OfficeText(r => PaidLeaveStdDateLabel(r.有給_基準日区分)));
                cols.AddComponentParameter(660, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(661, "SortBy", new OfficeSortKey(x => PaidLeaveStdDateLabel(x.有給_基準日区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(663);
                cols.AddComponentParameter(664, "ItemId", "OF0055");
                cols.AddComponentParameter(665, "Title", OfficeFields.健保_保険者区分.Display);
                cols.AddComponentParameter(666, "FieldName", "健保_保険者区分");
                cols.AddComponentParameter(667, "Get", new OfficeText(r => r.健保_保険者区分));
                cols.AddComponentParameter(668, "Set", new OfficeTextSet((r, v) => r.健保_保険者区分 = v));
                cols.AddComponentParameter(669, "Items", _kenpoCodes);
                cols.AddComponentParameter(670, "ToLabel", new CodeLabel(KenpoLabel));
                cols.AddComponentParameter(671, "SortBy", new OfficeSortKey(x => x.健保_保険者区分));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(673);
                cols.AddComponentParameter(674, "ItemId", "OF0056");
                cols.AddComponentParameter(675, "Title", OfficeFields.健保_協会支部コード.Display);
                cols.AddComponentParameter(676, "FieldName", "健保_協会支部コード");
                // 健保_協会支部コード is shown through the prefecture label function Pref and sorted by
                // that label. It is read-only here, unlike the two editable prefecture select
                // columns.
                cols.AddComponentParameter(677, "Get", new OfficeText(r => Pref(r.健保_協会支部コード)));
                cols.AddComponentParameter(678, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(679, "SortBy", new OfficeSortKey(x => Pref(x.健保_協会支部コード)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(681);
                cols.AddComponentParameter(682, "ItemId", "OF0057");
                cols.AddComponentParameter(683, "Title", OfficeFields.健保_最終番号.Display);
                cols.AddComponentParameter(684, "FieldName", "健保_最終番号");
                // The last number is shown with ToString() and no format; a null value shows as
                // empty. The sort key is the raw value, not the text.
                cols.AddComponentParameter(685, "Get", new OfficeText(r => r.健保_最終番号?.ToString() ?? string.Empty));
                cols.AddComponentParameter(686, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(687, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(688, "SortBy", new OfficeSortKey(x => x.健保_最終番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(690);
                cols.AddComponentParameter(691, "ItemId", "OF0058");
                cols.AddComponentParameter(692, "Title", OfficeFields.健保_自動採番.Display);
                cols.AddComponentParameter(693, "FieldName", "健保_自動採番");
                cols.AddComponentParameter(694, "Get", new OfficeText(r => KenpoAutoLabel(r.健保_自動採番)));
                cols.AddComponentParameter(695, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(696, "SortBy", new OfficeSortKey(x => KenpoAutoLabel(x.健保_自動採番)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridDateColumn<OfficeDto>>(698);
                cols.AddComponentParameter(699, "ItemId", "OF0059");
                cols.AddComponentParameter(700, "Title", OfficeFields.健保_適用年月日.Display);
                cols.AddComponentParameter(701, "FieldName", "健保_適用年月日");
                cols.AddComponentParameter(702, "Get", new OfficeDate(r => ParseYmd(r.健保_適用年月日)));
                cols.AddComponentParameter(703, "Set", new OfficeDateSet((r, v) => r.健保_適用年月日 = FmtYmd(v)));
                cols.AddComponentParameter(704, "SortBy", new OfficeSortKey(x => x.健保_適用年月日));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(706);
                cols.AddComponentParameter(707, "ItemId", "OF0060");
                cols.AddComponentParameter(708, "Title", OfficeFields.健保組合コード.Display);
                // The title comes from OfficeFields.健保組合コード, but the cell shows 健保組合名称 (null as
                // empty), and FieldName names 健保組合名称.
                cols.AddComponentParameter(709, "FieldName", "健保組合名称");
                cols.AddComponentParameter(710, "Get", new OfficeText(r => r.健保組合名称 ?? string.Empty));
                cols.AddComponentParameter(711, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(712, "SortBy", new OfficeSortKey(x => x.健保組合名称));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(714);
                cols.AddComponentParameter(715, "ItemId", "OF0061");
                cols.AddComponentParameter(716, "Title", OfficeFields.健組_編入年月日.Display);
                cols.AddComponentParameter(717, "FieldName", "健組_編入年月日");
                // 健組_編入年月日 is shown as text through Ymd and locked. Unlike the NsGridDateColumn
                // columns it offers no date editor.
                cols.AddComponentParameter(718, "Get", new OfficeText(r => Ymd(r.健組_編入年月日)));
                cols.AddComponentParameter(719, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(720, "SortBy", new OfficeSortKey(x => x.健組_編入年月日));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(722);
                cols.AddComponentParameter(723, "ItemId", "OF0062");
                cols.AddComponentParameter(724, "Title", OfficeFields.健保組合整理記号_表示.Display);
                cols.AddComponentParameter(725, "FieldName", "健組_社会保険事業所整理記号_前");
                // The cell joins the two parts of the reference mark with Combine and sorts by
                // that joined text. FieldName names only the first part. ExportParts passes
                // KenpoUnionSeiriParts so the grid can treat the two parts separately.
                cols.AddComponentParameter(726, "Get", new OfficeText(r => Combine(r.健組_社会保険事業所整理記号_前, r.健組_社会保険事業所整理記号_後)));
                cols.AddComponentParameter(727, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(728, "SortBy", new OfficeSortKey(x => Combine(x.健組_社会保険事業所整理記号_前, x.健組_社会保険事業所整理記号_後)));
                cols.AddComponentParameter(729, "ExportParts", KenpoUnionSeiriParts);
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(731);
                cols.AddComponentParameter(732, "ItemId", "OF0063");
                cols.AddComponentParameter(733, "Title", OfficeFields.健組_社会保険事業所番号.Display);
                cols.AddComponentParameter(734, "FieldName", "健組_社会保険事業所番号");
                cols.AddComponentParameter(735, "Get", new OfficeText(r => r.健組_社会保険事業所番号 ?? string.Empty));
                cols.AddComponentParameter(736, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(737, "SortBy", new OfficeSortKey(x => x.健組_社会保険事業所番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(739);
                cols.AddComponentParameter(740, "ItemId", "OF0064");
                cols.AddComponentParameter(741, "Title", OfficeFields.厚年_適用区分.Display);
                cols.AddComponentParameter(742, "FieldName", "厚年_適用区分");
                cols.AddComponentParameter(743, "Get", new OfficeText(r => r.厚年_適用区分));
                cols.AddComponentParameter(744, "Set", new OfficeTextSet((r, v) => r.厚年_適用区分 = v));
                cols.AddComponentParameter(745, "Items", _konenCodes);
                cols.AddComponentParameter(746, "ToLabel", new CodeLabel(KonenLabel));
                cols.AddComponentParameter(747, "SortBy", new OfficeSortKey(x => x.厚年_適用区分));
                cols.CloseComponent();

                cols.OpenComponent<NsGridDateColumn<OfficeDto>>(749);
                cols.AddComponentParameter(750, "ItemId", "OF0065");
                cols.AddComponentParameter(751, "Title", OfficeFields.厚年_適用年月日.Display);
                cols.AddComponentParameter(752, "FieldName", "厚年_適用年月日");
                cols.AddComponentParameter(753, "Get", new OfficeDate(r => ParseYmd(r.厚年_適用年月日)));
                cols.AddComponentParameter(754, "Set", new OfficeDateSet((r, v) => r.厚年_適用年月日 = FmtYmd(v)));
                cols.AddComponentParameter(755, "SortBy", new OfficeSortKey(x => x.厚年_適用年月日));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(757);
                cols.AddComponentParameter(758, "ItemId", "OF0066");
                cols.AddComponentParameter(759, "Title", OfficeFields.基金団体コード.Display);
                cols.AddComponentParameter(760, "FieldName", "基金団体名称");
                cols.AddComponentParameter(761, "Get", new OfficeText(r => r.基金団体名称 ?? string.Empty));
                cols.AddComponentParameter(762, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(763, "SortBy", new OfficeSortKey(x => x.基金団体名称));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(765);
                cols.AddComponentParameter(766, "ItemId", "OF0067");
                cols.AddComponentParameter(767, "Title", OfficeFields.基金_加入年月日.Display);
                cols.AddComponentParameter(768, "FieldName", "基金_加入年月日");
                cols.AddComponentParameter(769, "Get", new OfficeText(r => Ymd(r.基金_加入年月日)));
                cols.AddComponentParameter(770, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(771, "SortBy", new OfficeSortKey(x => x.基金_加入年月日));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(773);
                cols.AddComponentParameter(774, "ItemId", "OF0068");
                cols.AddComponentParameter(775, "Title", OfficeFields.基金団体整理記号_表示.Display);
                cols.AddComponentParameter(776, "FieldName", "基金_事業所整理記号_前");
                cols.AddComponentParameter(777, "Get", new OfficeText(r => Combine(r.基金_事業所整理記号_前, r.基金_事業所整理記号_後)));
                cols.AddComponentParameter(778, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(779, "SortBy", new OfficeSortKey(x => Combine(x.基金_事業所整理記号_前, x.基金_事業所整理記号_後)));
                // The fund reference mark follows the same pattern: Combine joins the two parts
                // for display and sort, and KikinSeiriParts is passed for export.
                cols.AddComponentParameter(780, "ExportParts", KikinSeiriParts);
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(782);
                cols.AddComponentParameter(783, "ItemId", "OF0069");
                cols.AddComponentParameter(784, "Title", OfficeFields.基金_事業所番号.Display);
                cols.AddComponentParameter(785, "FieldName", "基金_事業所番号");
                cols.AddComponentParameter(786, "Get", new OfficeText(r => r.基金_事業所番号 ?? string.Empty));
                cols.AddComponentParameter(787, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(788, "SortBy", new OfficeSortKey(x => x.基金_事業所番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(790);
                cols.AddComponentParameter(791, "ItemId", "OF0070");
                cols.AddComponentParameter(792, "Title", OfficeFields.事業所整理記号_表示.Display);
                cols.AddComponentParameter(793, "FieldName", "健保_社会保険事業所整理記号_漢字");
                // The display joins the 漢字 part with the カナ part, but sorting uses the 漢字 part
                // alone. Rows with equal 漢字 parts compare as equal whatever their カナ parts hold.
                cols.AddComponentParameter(794, "Get", new OfficeText(r => Combine(r.健保_社会保険事業所整理記号_漢字, r.健保_社会保険事業所整理記号_カナ)));
                cols.AddComponentParameter(795, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(796, "SortBy", new OfficeSortKey(x => x.健保_社会保険事業所整理記号_漢字));
                cols.AddComponentParameter(797, "ExportParts", OfficeSeiriParts);
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(799);
                cols.AddComponentParameter(800, "ItemId", "OF0071");
                cols.AddComponentParameter(801, "Title", OfficeFields.事業所整理記号_健保協会用_表示.Display);
                cols.AddComponentParameter(802, "FieldName", "健保_社会保険事業所整理記号_協会けんぽ_前");
                cols.AddComponentParameter(803, "Get", new OfficeText(r => Combine(r.健保_社会保険事業所整理記号_協会けんぽ_前, r.健保_社会保険事業所整理記号_協会けんぽ_後)));
                cols.AddComponentParameter(804, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(805, "SortBy", new OfficeSortKey(x => Combine(x.健保_社会保険事業所整理記号_協会けんぽ_前, x.健保_社会保険事業所整理記号_協会けんぽ_後)));
                // The 協会けんぽ and CSV variants each join their own pair of fields with Combine, sort
                // on the joined text and pass their own ExportParts value.
                cols.AddComponentParameter(806, "ExportParts", OfficeSeiriKyokaiParts);
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(808);
                cols.AddComponentParameter(809, "ItemId", "OF0072");
                cols.AddComponentParameter(810, "Title", OfficeFields.事業所整理記号_CSV用_表示.Display);
                cols.AddComponentParameter(811, "FieldName", "健保_社会保険事業所整理記号_CSV用_数字");
                cols.AddComponentParameter(812, "Get", new OfficeText(r => Combine(r.健保_社会保険事業所整理記号_CSV用_数字, r.健保_社会保険事業所整理記号_CSV用_カナ)));
                cols.AddComponentParameter(813, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(814, "SortBy", new OfficeSortKey(x => Combine(x.健保_社会保険事業所整理記号_CSV用_数字, x.健保_社会保険事業所整理記号_CSV用_カナ)));
                cols.AddComponentParameter(815, "ExportParts", OfficeSeiriCsvParts);
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(817);
                cols.AddComponentParameter(818, "ItemId", "OF0073");
                cols.AddComponentParameter(819, "Title", OfficeFields.管轄年金事務所コード.Display);
                cols.AddComponentParameter(820, "FieldName", "管轄年金事務所コード");
                cols.AddComponentParameter(821, "Get", new OfficeText(r => r.管轄年金事務所コード));
                cols.AddComponentParameter(822, "Set", new OfficeTextSet((r, v) => r.管轄年金事務所コード = v));
                // The pension-office select column draws its choices from _nenkinCodes with Nenkin
                // as the label function, and it is editable.
                cols.AddComponentParameter(823, "Items", _nenkinCodes);
                cols.AddComponentParameter(824, "ToLabel", new CodeLabel(Nenkin));
                cols.AddComponentParameter(825, "CssClass", "galleno-col-pension");
                cols.AddComponentParameter(826, "SortBy", new OfficeSortKey(x => x.管轄年金事務所コード));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(828);
                cols.AddComponentParameter(829, "ItemId", "OF0074");
                cols.AddComponentParameter(830, "Title", OfficeFields.健保_社会保険事業所番号.Display);
                cols.AddComponentParameter(831, "FieldName", "健保_社会保険事業所番号");
                cols.AddComponentParameter(832, "Get", new OfficeText(r => r.健保_社会保険事業所番号 ?? string.Empty));
                cols.AddComponentParameter(833, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(834, "SortBy", new OfficeSortKey(x => x.健保_社会保険事業所番号));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(836);
                cols.AddComponentParameter(837, "ItemId", "OF0075");
                cols.AddComponentParameter(838, "Title", OfficeFields.特定適用事業所区分.Display);
                cols.AddComponentParameter(839, "FieldName", "特定適用事業所区分");
                cols.AddComponentParameter(840, "Get", new OfficeText(r => r.特定適用事業所区分));
                cols.AddComponentParameter(841, "Set", new OfficeTextSet((r, v) => r.特定適用事業所区分 = v));
                cols.AddComponentParameter(842, "Items", _specCodes);
                cols.AddComponentParameter(843, "ToLabel", new CodeLabel(SpecLabel));
                cols.AddComponentParameter(844, "SortBy", new OfficeSortKey(x => x.特定適用事業所区分));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(846);
                cols.AddComponentParameter(847, "ItemId", "OF0076");
                cols.AddComponentParameter(848, "Title", OfficeFields.社保_健保_端数処理法令区分.Display);
                cols.AddComponentParameter(849, "FieldName", "社保_健保_端数処理法令区分");
                cols.AddComponentParameter(850, "Get", new OfficeText(r => KonenRoundLegalLabel(r.社保_健保_端数処理法令区分)));
                cols.AddComponentParameter(851, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(852, "SortBy", new OfficeSortKey(x => KonenRoundLegalLabel(x.社保_健保_端数処理法令区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(854);
                cols.AddComponentParameter(855, "ItemId", "OF0077");
                cols.AddComponentParameter(856, "Title", OfficeFields.社保_健保_端数処理区分.Display);
                cols.AddComponentParameter(857, "FieldName", "社保_健保_端数処理区分");
                // The rounding label is computed from two fields, the legal class and the rounding
                // class. The same 端数処理区分 can therefore show different text when 端数処理法令区分 differs,
                // and the sort follows that combined text.
                cols.AddComponentParameter(858, "Get", new OfficeText(r => SyahoRoundLabel(r.社保_健保_端数処理法令区分, r.社保_健保_端数処理区分)));
                cols.AddComponentParameter(859, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(860, "SortBy", new OfficeSortKey(x => SyahoRoundLabel(x.社保_健保_端数処理法令区分, x.社保_健保_端数処理区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(862);
                cols.AddComponentParameter(863, "ItemId", "OF0078");
                cols.AddComponentParameter(864, "Title", OfficeFields.社保_健保_切上額.Display);
                cols.AddComponentParameter(865, "FieldName", "社保_健保_切上額");
                // The round-up amount is shown through SyahoRoundUpSen and sorted through
                // SyahoRoundUpSenValue. Both take the legal class as well as the amount, and the
                // sort key comes from the value function, not from the displayed string.
                cols.AddComponentParameter(866, "Get", new OfficeText(r => SyahoRoundUpSen(r.社保_健保_端数処理法令区分, r.社保_健保_切上額)));
                cols.AddComponentParameter(867, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(868, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(869, "SortBy", new OfficeSortKey(x => SyahoRoundUpSenValue(x.社保_健保_端数処理法令区分, x.社保_健保_切上額)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(871);
                cols.AddComponentParameter(872, "ItemId", "OF0079");
                cols.AddComponentParameter(873, "Title", OfficeFields.社保_厚年_端数処理法令区分.Display);
                cols.AddComponentParameter(874, "FieldName", "社保_厚年_端数処理法令区分");
                // The 厚年 rounding columns repeat the 健保 rounding trio with the 厚年 fields:
                // legal-class label, combined rounding label and round-up amount.
                cols.AddComponentParameter(875, "Get", new OfficeText(r => KonenRoundLegalLabel(r.社保_厚年_端数処理法令区分)));
                cols.AddComponentParameter(876, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(877, "SortBy", new OfficeSortKey(x => KonenRoundLegalLabel(x.社保_厚年_端数処理法令区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(879);
                cols.AddComponentParameter(880, "ItemId", "OF0080");
                cols.AddComponentParameter(881, "Title", OfficeFields.社保_厚年_端数処理区分.Display);
                cols.AddComponentParameter(882, "FieldName", "社保_厚年_端数処理区分");
                cols.AddComponentParameter(883, "Get", new OfficeText(r => SyahoRoundLabel(r.社保_厚年_端数処理法令区分, r.社保_厚年_端数処理区分)));
                cols.AddComponentParameter(884, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(885, "SortBy", new OfficeSortKey(x => SyahoRoundLabel(x.社保_厚年_端数処理法令区分, x.社保_厚年_端数処理区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(887);
                cols.AddComponentParameter(888, "ItemId", "OF0081");
                cols.AddComponentParameter(889, "Title", OfficeFields.社保_厚年_切上額.Display);
                cols.AddComponentParameter(890, "FieldName", "社保_厚年_切上額");
                cols.AddComponentParameter(891, "Get", new OfficeText(r => SyahoRoundUpSen(r.社保_厚年_端数処理法令区分, r.社保_厚年_切上額)));
                cols.AddComponentParameter(892, "Align", NsGridAlign.Right);
                cols.AddComponentParameter(893, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(894, "SortBy", new OfficeSortKey(x => SyahoRoundUpSenValue(x.社保_厚年_端数処理法令区分, x.社保_厚年_切上額)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(896);
                cols.AddComponentParameter(897, "ItemId", "OF0082");
                cols.AddComponentParameter(898, "Title", OfficeFields.社保_健保_介護保険料調整方法.Display);
                cols.AddComponentParameter(899, "FieldName", "社保_健保_介護保険料調整方法");
                cols.AddComponentParameter(900, "Get", new OfficeText(r => KaigoAdjustLabel(r.社保_健保_介護保険料調整方法)));
                cols.AddComponentParameter(901, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(902, "SortBy", new OfficeSortKey(x => KaigoAdjustLabel(x.社保_健保_介護保険料調整方法)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(904);
                cols.AddComponentParameter(905, "ItemId", "OF0083");
                cols.AddComponentParameter(906, "Title", OfficeFields.社保_控除月区分.Display);
                cols.AddComponentParameter(907, "FieldName", "社保_控除月区分");
                cols.AddComponentParameter(908, "Get", new OfficeText(r => SyahoDeductionMmLabel(r.社保_控除月区分)));
                cols.AddComponentParameter(909, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(910, "SortBy", new OfficeSortKey(x => SyahoDeductionMmLabel(x.社保_控除月区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridSelectColumn<OfficeDto>>(912);
                cols.AddComponentParameter(913, "ItemId", "OF0084");
                cols.AddComponentParameter(914, "Title", OfficeFields.主となる労災業種.Display);
                // The main 労災 industry is an editable select column over _rosaiCodes and passes no
                // FieldName. The employment-insurance column after it is read-only text through
                // KohoLabel.
                cols.AddComponentParameter(915, "Get", new OfficeText(r => r.主となる労災業種));
                cols.AddComponentParameter(916, "Set", new OfficeTextSet((r, v) => r.主となる労災業種 = v));
                cols.AddComponentParameter(917, "Items", _rosaiCodes);
                cols.AddComponentParameter(918, "ToLabel", new CodeLabel(Rosai));
                cols.AddComponentParameter(919, "CssClass", "galleno-col-rosai");
                cols.AddComponentParameter(920, "SortBy", new OfficeSortKey(x => x.主となる労災業種));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(922);
                cols.AddComponentParameter(923, "ItemId", "OF0085");
                cols.AddComponentParameter(924, "Title", OfficeFields.主となる雇用保険事業種類.Display);
                cols.AddComponentParameter(925, "FieldName", "主となる雇用保険事業種類");
                cols.AddComponentParameter(926, "Get", new OfficeText(r => KohoLabel(r.主となる雇用保険事業種類)));
                cols.AddComponentParameter(927, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(928, "SortBy", new OfficeSortKey(x => KohoLabel(x.主となる雇用保険事業種類)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(930);
                cols.AddComponentParameter(931, "ItemId", "OF0086");
                cols.AddComponentParameter(932, "Title", OfficeFields.労保_端数処理区分.Display);
                cols.AddComponentParameter(933, "FieldName", "労保_端数処理区分");
                cols.AddComponentParameter(934, "Get", new OfficeText(r => RouhoRoundLabel(r.労保_端数処理区分)));
                cols.AddComponentParameter(935, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(936, "SortBy", new OfficeSortKey(x => RouhoRoundLabel(x.労保_端数処理区分)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(938);
                cols.AddComponentParameter(939, "ItemId", "OF0087");
                cols.AddComponentParameter(940, "Title", OfficeFields.日付入力形式.Display);
                cols.AddComponentParameter(941, "FieldName", "日付入力形式");
                cols.AddComponentParameter(942, "Get", new OfficeText(r => DateFmtInpLabel(r.日付入力形式)));
                cols.AddComponentParameter(943, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(944, "SortBy", new OfficeSortKey(x => DateFmtInpLabel(x.日付入力形式)));
                cols.CloseComponent();

                cols.OpenComponent<NsGridTextColumn<OfficeDto>>(946);
                cols.AddComponentParameter(947, "ItemId", "OF0088");
                cols.AddComponentParameter(948, "Title", OfficeFields.契約終了日.Display);
                cols.AddComponentParameter(949, "FieldName", "契約終了日");
                // The contract end date is shown through Ymd and sorted by the raw stored value.
                cols.AddComponentParameter(950, "Get", new OfficeText(r => Ymd(r.契約終了日)));
                cols.AddComponentParameter(951, "EditableWhen", new OfficeEditable(_ => false));
                cols.AddComponentParameter(952, "SortBy", new OfficeSortKey(x => x.契約終了日));
                cols.CloseComponent();
            }));
            // _spread is assigned from the component reference after the grid has rendered. Before
            // the first render completes the field is still unset, so code that uses it must run
            // after rendering.
            shell.AddComponentReferenceCapture(953, grid => _spread = (NsSpreadDataGrid<OfficeDto>)grid);
            shell.CloseComponent();
            shell.CloseElement();

            // The footer exists only while a list mode is active. NsModeFooter's cancel goes to
            // CancelMode through the non-generic EventCallback factory, with no event arguments.
            if (_mode != NsListSelectMode.None)
            {
                shell.OpenComponent<NsModeFooter>(954);
                shell.AddComponentParameter(955, "OnCancel", EventCallback.Factory.Create(this, CancelMode));
                shell.AddAttribute(956, "ChildContent", (RenderFragment)(footer =>
                {
                    // The footer's content depends on _mode. Bulk, Export and Print have their own
                    // cases; the default case covers every other mode value reaching this point,
                    // since None never gets here.
                    switch (_mode)
                    {
                        // Bulk mode shows a save button bound to OnBulkSave. It does not look at
                        // _selectedItems, so it stays enabled with nothing selected, unlike the
                        // other footer buttons.
                        case NsListSelectMode.Bulk:
                            footer.OpenElement(957, "div");
                            footer.AddAttribute(958, "id", "nsj100-bulk-save-host");
                            footer.AddAttribute(959, "b-8df1qreeo8");
                            footer.OpenComponent<NsButton>(960);
                            footer.AddComponentParameter(961, "Variant", Variant.Filled);
                            footer.AddComponentParameter(962, "Color", Color.Primary);
                            footer.AddComponentParameter(963, "ButtonType", ButtonType.Button);
                            footer.AddComponentParameter(964, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBulkSave));
                            // The label text is added as a markup fragment inside ChildContent,
                            // not through a Text parameter.
                            footer.AddAttribute(965, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(966, "保存する")));
                            footer.CloseComponent();
                            footer.CloseElement();
                            break;

                        // Export mode shows a right-aligned 実行 button, 5rem wide. It is disabled
                        // until at least one row is selected and then opens the export target
                        // modal.
                        case NsListSelectMode.Export:
                            footer.OpenElement(967, "div");
                            footer.AddAttribute(968, "id", "nsj100-exec-host");
                            footer.AddAttribute(969, "style", "display:flex; justify-content:flex-end;");
                            footer.AddAttribute(970, "b-8df1qreeo8");
                            footer.OpenComponent<NsButton>(971);
                            footer.AddComponentParameter(972, "Variant", Variant.Filled);
                            footer.AddComponentParameter(973, "Color", Color.Primary);
                            footer.AddComponentParameter(974, "Width", "5rem");
                            footer.AddComponentParameter(975, "ButtonType", ButtonType.Button);
                            footer.AddComponentParameter(976, "Disabled", _selectedItems.Count == 0);
                            footer.AddComponentParameter(977, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenExportTargetModalAsync));
                            footer.AddAttribute(978, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(979, "実行")));
                            footer.CloseComponent();
                            footer.CloseElement();
                            break;

                        // Print mode shows the same print menu items as the toolbar, here with the
                        // reverse pivot pair. Its button has no OnClick; it is disabled with an
                        // empty selection and otherwise acts only as the menu trigger.
                        case NsListSelectMode.Print:
                            footer.OpenComponent<NsContextMenu>(980);
                            footer.AddComponentParameter(981, "Items", _printMenuItems);
                            footer.AddComponentParameter(982, "TriggerPivot", ContextMenuTriggerPivot.TopLeft);
                            footer.AddComponentParameter(983, "MenuAnchor", ContextMenuAnchor.BottomLeft);
                            footer.AddAttribute(984, "ChildContent", (RenderFragment)(menu =>
                            {
                                menu.OpenComponent<NsButton>(985);
                                menu.AddComponentParameter(986, "Variant", Variant.Filled);
                                menu.AddComponentParameter(987, "Color", Color.Primary);
                                menu.AddComponentParameter(988, "ButtonType", ButtonType.Button);
                                menu.AddComponentParameter(989, "Disabled", _selectedItems.Count == 0);
                                menu.AddAttribute(990, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(991, "印刷")));
                                menu.CloseComponent();
                            }));
                            footer.CloseComponent();
                            break;

                        // Any other mode gets a 実行 button bound to ExecuteMode, disabled while
                        // nothing is selected. It shares the host id "nsj100-exec-host" with the
                        // Export case; only one case renders at a time, so the id stays unique in
                        // the page.
                        default:
                            footer.OpenElement(992, "div");
                            footer.AddAttribute(993, "id", "nsj100-exec-host");
                            footer.AddAttribute(994, "b-8df1qreeo8");
                            footer.OpenComponent<NsButton>(995);
                            footer.AddComponentParameter(996, "Variant", Variant.Filled);
                            footer.AddComponentParameter(997, "Color", Color.Primary);
                            footer.AddComponentParameter(998, "ButtonType", ButtonType.Button);
                            footer.AddComponentParameter(999, "Disabled", _selectedItems.Count == 0);
                            footer.AddComponentParameter(1000, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode));
                            footer.AddAttribute(1001, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(1002, "実行")));
                            footer.CloseComponent();
                            footer.CloseElement();
                            break;
                    }
                }));
                shell.CloseComponent();
            }

            // Closes the root flex container that was opened at the top of the shell content.
            shell.CloseElement();
        }));
        builder.CloseComponent();

        // The overlay is emitted at the top level after the shell, not inside it. It is visible
        // exactly when _importProgressMessage is not null, and it receives the current and total
        // counts as nullable ints.
        builder.OpenComponent<NsProgressOverlay>(1004);
        builder.AddComponentParameter(1005, "Visible", _importProgressMessage != null);
        builder.AddComponentParameter(1006, "Message", _importProgressMessage);
        builder.AddComponentParameter(1007, "Current", (int?)_importProgressCurrent);
        builder.AddComponentParameter(1008, "Total", (int?)_importProgressTotal);
        builder.CloseComponent();
    }
}
