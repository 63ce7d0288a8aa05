/*
 * Shows a MudBlazor dialog that lists offices in a sortable grid. The user picks one by row click,
 * radio button or keyboard, and the dialog closes with the chosen GallenoDto as its Ok result.
 * Rows start from the Offices parameter, copied into _offices, and are replaced through
 * OfficesReloader when admin-status or office-authority events arrive or the refresh button is
 * pressed. On each render the grid items pass through the contract-expiry filter and then the
 * keyword filter. Keyboard moves also apply the grid's current sort, so the cursor follows the
 * on-screen order. _selectedCode is the one selection state read by the radio group, the row
 * highlight, the submit button and Submit. JS hooks and event subscriptions are set up at start
 * and released in DisposeAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Extensions;
using Lanletro.Shared.Help;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Components.MainHeader;

/// <summary>
/// <para>事業所選択ダイアログ</para>
/// <para>
/// 全ページ共通で使用する事業所選択ダイアログ。<br/>
/// 会社設定・ユーザー設定などから事業所を選択する際に利用される。<br/>
/// 行クリックで選択、Enter / ダブルクリックで即確定 (「設定」ボタン経由不要)。
/// </para>
/// </summary>
public class OfficeSelectDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Cascaded from the enclosing MudBlazor dialog host; Close and Cancel on it end the dialog and
    /// hand the result back to whoever opened it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Used only for an optional IHelpService lookup; GetService returns null when the service is
    /// not registered, so the help preload is skipped instead of throwing.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private ILogger<OfficeSelectDialog> Logger { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    /// <summary>
    /// Subscribed only when OfficesReloader is set, because its handler does nothing except reload
    /// the list.
    /// </summary>
    [Inject] private IOfficeAuthorityHubClient OfficeAuthorityHub { get; set; } = null!;
    /// <summary>
    /// Subscribed under the same condition as the hub; its handler also updates the admin badge
    /// before reloading.
    /// </summary>
    [Inject] private IAdminRevocationNotifier AdminNotifier { get; set; } = null!;
    /// <summary>
    /// Queried once during initialization when ShowAdminBadge is true; later changes arrive through
    /// AdminNotifier instead.
    /// </summary>
    [Inject] private IAdminStatusProvider AdminStatus { get; set; } = null!;
    /// <summary>
    /// Reports reload failures and confirms the chosen office on submit.
    /// </summary>
    [Inject] private ISnackbarService SnkBar { get; set; } = null!;
    /// <summary>
    /// Drives the header sort-menu hook, scrolling the cursor row into view, and teardown of the
    /// sort hook.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>事業所一覧</summary>
    [Parameter] public IReadOnlyList<GallenoDto> Offices { get; set; } = Array.Empty<GallenoDto>();

    /// <summary>ダイアログのタイトル</summary>
    [Parameter] public string Title { get; set; } = "事業所選択";

    /// <summary>選択済み事業所</summary>
    [Parameter] public GallenoDto? SelectedOffice { get; set; }

    /// <summary>
    /// <para>ヘッダーの「管理者のため全事業所を表示」バッジを表示する。</para>
    /// <para>
    /// true にすると内部で <see cref="IAdminStatusProvider.IsCurrentUserAdminAsync"/> を 1 回呼んで可否を判定する。
    /// </para>
    /// </summary>
    [Parameter] public bool ShowAdminBadge { get; set; }

    /// <summary>
    /// <para>事業所一覧の再取得関数（Hub 権限変更イベント・更新ボタンで呼ばれる）</para>
    /// <para>
    /// 指定しない場合は <see cref="Offices"/> のみで運用される（ライブ反映なし）。
    /// </para>
    /// </summary>
    [Parameter] public Func<Task<IReadOnlyList<GallenoDto>>>? OfficesReloader { get; set; }

    /// <summary>
    /// <para>「＋ 新規作成」ボタン押下時のコールバック</para>
    /// <para>
    /// 指定時はヘッダー右端に「＋ 新規作成」ボタン (primary) を表示する。
    /// </para>
    /// </summary>
    [Parameter] public Func<Task>? OnCreateNew { get; set; }

    /// <summary>
    /// <see cref="OnCreateNew"/> 実行後にダイアログを閉じるか
    /// </summary>
    [Parameter] public bool CloseAfterCreateNew { get; set; }

    /// <summary>
    /// <para>フッター右端に「更新」ボタンを表示するか</para>
    /// <para>
    /// 押下で <see cref="OfficesReloader"/> を再実行して事業所一覧を再取得する。<br/>
    /// 検索キーワード等のグリッド状態は維持したまま取得元だけを建て直すのが目的。<br/>
    /// <see cref="OfficesReloader"/> 未指定時は押下しても何もしない。
    /// </para>
    /// </summary>
    [Parameter] public bool ShowRefreshButton { get; set; }

    /// <summary>
    /// <para>呼出元システム区分 (操作ログの系統判定用)</para>
    /// <para>
    /// 確定時の操作ログ <c>OfficeSelectConfirm</c> に呼出元の系統として出力する。
    /// </para>
    /// </summary>
    [Parameter] public OfficeSelectSystem LogSystem { get; set; }

    /// <summary>
    /// Raw keyword text as typed; FilteredRows re-splits and re-normalizes it on every render
    /// rather than caching tokens.
    /// </summary>
    private string _searchText = "";

    /// <summary>
    /// <para>検索バー右端に「契約満期」フィルタ (含めない / 含める / のみ の 3 択メニュー) を出すか</para>
    /// <para>
    /// false (既定) のときはメニューを描画せず、一覧の絞り込みも行わない。<br/>
    /// true のときは契約満期の行を赤字で表示し、3 択で一覧表示対象を絞り込む。
    /// </para>
    /// </summary>
    [Parameter] public bool ShowContractExpiry { get; set; }

    /// <summary>
    /// Rebuilt on every access so each item's check icon matches _contractExpiry at render time; a
    /// cached list would keep showing the old mark.
    /// </summary>
    private List<NsContextMenuItemData> _contractExpiryMenuItems => new()
    {
        ContractExpiryMenuItem("含めない", OfficeExpiryFilter.Exclude),
        ContractExpiryMenuItem("含める", OfficeExpiryFilter.Include),
        ContractExpiryMenuItem("のみ", OfficeExpiryFilter.Only),
    };

    /// <summary>
    /// Marks the item whose value equals the active filter with a check icon; all other items get
    /// no icon.
    /// </summary>
    private NsContextMenuItemData ContractExpiryMenuItem(string text, OfficeExpiryFilter value) => new()
    {
        Text = text,
        IconKey = _contractExpiry == value ? IconKey.Check : IconKey.None,
        OnClick = () =>
        {
            // Setting the filter and requesting a render makes ExpiryFilteredRows apply the new
            // choice and moves the check mark on the next menu build.
            _contractExpiry = value;
            StateHasChanged();
            return Task.CompletedTask;
        }
    };

    /// <summary>
    /// <para>契約満期フィルタの3択 (初期値=「含めない」)</para>
    /// <para>
    /// <see cref="ShowContractExpiry"/>=false の呼出元では参照されない。
    /// </para>
    /// </summary>
    private OfficeExpiryFilter _contractExpiry = OfficeExpiryFilter.Exclude;

    /// <summary>検索キーワードの一致モード (AND / OR)</summary>
    private NsKeywordMode _searchMode;
    /// <summary>
    /// Shows the admin badge; set at initialization only when ShowAdminBadge is true, and
    /// overwritten by each AdminStatusChanged event.
    /// </summary>
    private bool _isOperatorAdmin;
    /// <summary>
    /// True while RefreshAsync runs; it disables the refresh button and makes repeated presses
    /// return early.
    /// </summary>
    private bool _refreshing;
    /// <summary>
    /// Records whether OnInitialized attached the event handlers, so DisposeAsync detaches only
    /// what was attached.
    /// </summary>
    private bool _hubSubscribed;

    /// <summary>
    /// Filled by the component reference capture in BuildGrid; it is null until the grid first
    /// renders, and DisplayRows and OnSortClearRequested both allow for that.
    /// </summary>
    private NsSpreadDataGrid<GallenoDto>? _spread;

    /// <summary>
    /// <para>JS (<c>nsGrid.initSortUi</c>) 用の自己参照</para>
    /// <para>
    /// 列ヘッダーの右クリックでソートメニューを開き、<br/>
    /// 「ソート解除」確定時に <see cref="OnSortClearRequested"/> を呼んで該当列のソートを外す。
    /// </para>
    /// </summary>
    private DotNetObjectReference<OfficeSelectDialog>? _selfRef;

    /// <summary>ソートメニューを仕掛けるグリッドの入れ物の CSS セレクタ</summary>
    private const string GridRootSelector = "#office-select-grid-host";

    /// <summary>
    /// <para>事業所選択ダイアログ全体のコンテナの CSS セレクタ</para>
    /// <para>
    /// 適用先 = <c>&lt;div id="office-select-container"&gt;</c> (ヘッダー + 検索バー + グリッド + フッター)。<br/>
    /// モーダルキー操作フック (<see cref="_modalKeys"/>) がこの範囲の keydown を拾う。
    /// </para>
    /// </summary>
    private const string ContainerSelector = "#office-select-container";

    /// <summary>
    /// <para>事業所グリッドのモーダルキー操作フック</para>
    /// <para>
    /// ダイアログ全体 (<see cref="ContainerSelector"/>) で行移動・確定・新規作成・閉じるを拾い、<br/>
    /// <see cref="OnModalGridHotkey"/> で処理する。
    /// </para>
    /// </summary>
    private NsModalGridKeysController? _modalKeys;

    /// <summary>
    /// true のとき次の <c>OnAfterRenderAsync</c> でカーソル行を表示域へスクロールする
    /// </summary>
    private bool _scrollCursorIntoView;

    /// <summary>PageUp / PageDown で移動する行数</summary>
    private const int PageStep = 10;

    /// <summary>待機中</summary>
    private bool _loading = true;

    /// <summary>
    /// Working list read by filtering and submit lookups. It starts as the Offices parameter and is
    /// then replaced only by ReloadOfficesAsync, so later changes to Offices are not copied in.
    /// </summary>
    private IReadOnlyList<GallenoDto> _offices = Array.Empty<GallenoDto>();

    /// <summary>
    /// <para>グリッドで選ばれている事業所コード</para>
    /// <para><see cref="GallenoCode.Empty"/> で「選択なし」(確定不可、矢印キーは先頭 / 末尾から開始)。</para>
    /// </summary>
    private GallenoCode _selectedCode = GallenoCode.Empty;

    /// <summary>
    /// The style element is emitted as a sibling after the dialog component, so the CSS from
    /// BuildStyleSheet is present whenever the dialog renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "ContentStyle", "padding: 0; height: 90vh; width: 75vw; display: flex; flex-direction: column;");
        builder.AddComponentParameter(2, "Style", NsRem.PxToRem("border-radius: 10px;"));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();

        builder.OpenElement(173, "style");
        builder.AddMarkupContent(175, BuildStyleSheet());
        builder.CloseElement();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // The id set here is what ContainerSelector targets, so the modal key hook covers the
        // header, search bar, grid and footer together.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "office-container");
        builder.AddAttribute(6, "id", "office-select-container");

        BuildHeader(builder);

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "office-divider-wrapper");
        builder.OpenComponent<MudDivider>(51);
        builder.CloseComponent();
        builder.CloseElement();

        BuildSearchBox(builder);
        BuildGridArea(builder);
        BuildFooter(builder);

        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "office-dialog-header");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "office-icon-circle");
        builder.AddAttribute(13, "style", "background-color: #E1E6F2;");
        builder.OpenComponent<NsIcon>(15);
        builder.AddComponentParameter(16, "IconKey", IconKey.Office);
        builder.AddComponentParameter(17, "Color", "#416DBF");
        builder.AddComponentParameter(18, "Size", NsRem.FromPx(28d));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudText>(20);
        builder.AddComponentParameter(21, "Class", "office-title");
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(title => title.AddContent(23, Title)));
        builder.CloseComponent();

        // All three conditions must hold: the caller opted in, initialization has finished (so the
        // admin lookup has answered), and the user is an admin.
        if (ShowAdminBadge && !_loading && _isOperatorAdmin)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "style", "display:flex; align-items:center;");
            builder.OpenComponent<NsAdminBadge>(27);
            builder.AddComponentParameter(28, "Tooltip", "管理者のため全事業所を表示");
            builder.AddComponentParameter(29, "Size", Size.Medium);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The create button appears only when a callback is supplied; the "new" hotkey reaches the
        // same CreateNew method either way.
        if (OnCreateNew is not null)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "style", "margin-left:auto; display:flex; align-items:center;");
            builder.OpenComponent<NsButton>(33);
            builder.AddComponentParameter(34, "Variant", Variant.Filled);
            builder.AddComponentParameter(35, "Color", Color.Primary);
            builder.AddComponentParameter(36, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNew));
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(39, "span");
                content.AddAttribute(40, "style", "display:inline-flex; align-items:center; gap:0.25rem;");
                content.OpenComponent<NsIcon>(42);
                content.AddComponentParameter(43, "IconKey", IconKey.Add);
                content.AddComponentParameter(44, "Color", "#FFFFFF");
                content.AddComponentParameter(45, "Size", "1.125rem");
                content.CloseComponent();
                content.AddContent(46, "新規作成");
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildSearchBox(RenderTreeBuilder builder)
    {
        builder.OpenElement(53, "div");
        // The modifier class adds spacing only when the expiry filter button shares the row;
        // without it the trailing space in the class string is harmless.
        builder.AddAttribute(54, "class", "office-search-box " + (ShowContractExpiry ? "office-search-box--with-filter" : ""));

        builder.OpenComponent<NsFilterKeyword>(56);
        builder.AddComponentParameter(57, "Value", _searchText);
        // Each change stores the text, and the event callback triggers a re-render that recomputes
        // FilteredRows from it.
        builder.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchTextChanged));
        builder.AddComponentParameter(59, "Mode", _searchMode);
        builder.AddComponentParameter(60, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, OnSearchModeChanged));
        builder.AddComponentParameter(61, "Placeholder", UiText.SearchPlaceholder(new[] { "コード", "事業所名称", "カナ" }));
        builder.AddComponentParameter(62, "ImeMode", ImeMode.Hiragana);
        builder.AddComponentParameter(63, "MaxLength", 200);
        builder.AddComponentParameter(64, "MaxWidth", "100%");
        builder.CloseComponent();

        // The filter menu and its help icon render together only when ShowContractExpiry is true,
        // the same condition under which OnInitializedAsync preloads that help page.
        if (ShowContractExpiry)
        {
            builder.OpenComponent<NsContextMenu>(65);
            builder.AddComponentParameter(66, "Items", _contractExpiryMenuItems);
            builder.AddComponentParameter(67, "TriggerPivot", ContextMenuTriggerPivot.BottomLeft);
            builder.AddComponentParameter(68, "MenuAnchor", ContextMenuAnchor.TopLeft);
            builder.AddAttribute(69, "ChildContent", (RenderFragment)(trigger =>
            {
                trigger.OpenComponent<NsButton>(70);
                trigger.AddComponentParameter(71, "Variant", Variant.Outlined);
                trigger.AddComponentParameter(72, "Color", Color.Default);
                trigger.AddComponentParameter(73, "ButtonType", ButtonType.Button);
                trigger.AddComponentParameter(74, "Text", "契約満期");
                trigger.AddComponentParameter(75, "IconKey", IconKey.Filter);
                trigger.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<HelpIcon>(76);
            builder.AddComponentParameter(77, "Key", "一覧_契約満期");
            builder.AddComponentParameter(78, "Page", "NSJ100");
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildGridArea(RenderTreeBuilder builder)
    {
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "office-grid-area");
        // This id is GridRootSelector, the anchor used by both the JS sort menu hook and the
        // cursor-row scroll.
        builder.AddAttribute(82, "id", "office-select-grid-host");

        // The group is bound to _selectedCode, and each row's radio carries that row's Code. So
        // clicking a radio, clicking a row and moving with the keys all change the same selection.
        builder.OpenComponent<MudRadioGroup<GallenoCode>>(84);
        builder.AddComponentParameter(85, "Value", _selectedCode);
        builder.AddComponentParameter(86, "ValueChanged",
            EventCallback.Factory.Create<GallenoCode>(this, new Action<GallenoCode>(value => _selectedCode = value)));
        builder.AddAttribute(87, "ChildContent", (RenderFragment)BuildGrid);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsSpreadDataGrid<GallenoDto>>(88);
        // The grid gets FilteredRows and sorts them itself; DisplayRows copies that sort only so
        // that keyboard navigation matches the visible order.
        builder.AddComponentParameter(89, "Items", (IEnumerable<GallenoDto>)FilteredRows);
        builder.AddComponentParameter(90, "Hover", true);
        builder.AddComponentParameter(91, "Dense", true);
        builder.AddComponentParameter(92, "Striped", true);
        builder.AddComponentParameter(93, "Bordered", false);
        builder.AddComponentParameter(94, "HeaderRuled", false);
        builder.AddComponentParameter(95, "Loading", _loading);
        builder.AddComponentParameter(96, "LoadingProgressColor", Color.Primary);
        builder.AddComponentParameter(97, "SortMode", SortMode.Single);
        builder.AddComponentParameter(98, "ShowColumnOptions", false);
        builder.AddComponentParameter(99, "FixedHeader", true);
        builder.AddComponentParameter(100, "Height", "100%");
        builder.AddComponentParameter(101, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(102, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<GallenoDto>>(this, OnRowClick));
        // Called for every row on each render; it supplies the cursor highlight and expiry classes
        // that the stylesheet and the scroll lookup rely on.
        builder.AddComponentParameter(103, "RowClassFunc", new Func<GallenoDto, int, string>(RowClassFunc));
        builder.AddComponentParameter(104, "Class", "office-grid ns-grid-sortui");
        builder.AddAttribute(105, "LeadingColumns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<TemplateColumn<GallenoDto>>(106);
            columns.AddComponentParameter(107, "Title", "");
            columns.AddComponentParameter(108, "Sortable", (bool?)false);
            columns.AddComponentParameter(109, "Resizable", (bool?)false);
            columns.AddComponentParameter(110, "HeaderStyle", "width: 2.5rem; padding: 0 0.25rem;");
            columns.AddComponentParameter(111, "CellStyle", "width: 2.5rem; text-align: center; padding: 0 0.25rem;");
            columns.AddAttribute(112, "CellTemplate", (RenderFragment<CellContext<GallenoDto>>)(context => cell =>
            {
                cell.OpenComponent<MudRadio<GallenoCode>>(113);
                cell.AddComponentParameter(114, "Value", context.Item.Code);
                cell.AddComponentParameter(115, "Color", Color.Primary);
                cell.AddComponentParameter(116, "Size", Size.Small);
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.AddAttribute(117, "ColumnDefinitions", (RenderFragment)(columns =>
        {
            columns.OpenComponent<NsGridTextColumn<GallenoDto>>(118);
            columns.AddComponentParameter(119, "ItemId", "OSC001");
            columns.AddComponentParameter(120, "Title", "コード");
            columns.AddComponentParameter(121, "FieldName", "Code");
            // Displays the code as text but sorts by the Code value itself, so ordering follows
            // GallenoCode comparison rather than the display string.
            columns.AddComponentParameter(122, "Get", new Func<GallenoDto, string>(r => r.Code.ToString()));
            columns.AddComponentParameter(123, "EditableWhen", new Func<NsGridEditContext<GallenoDto>, bool>(_ => false));
            columns.AddComponentParameter(124, "Align", NsGridAlign.Center);
            columns.AddComponentParameter(125, "SortBy", new Func<GallenoDto, object>(x => x.Code));
            columns.CloseComponent();

            columns.OpenComponent<NsGridTextColumn<GallenoDto>>(127);
            columns.AddComponentParameter(128, "ItemId", "OSC002");
            columns.AddComponentParameter(129, "Title", "事業所名称");
            columns.AddComponentParameter(130, "FieldName", "Name");
            columns.AddComponentParameter(131, "Get", new Func<GallenoDto, string>(r => r.Name));
            columns.AddComponentParameter(132, "EditableWhen", new Func<NsGridEditContext<GallenoDto>, bool>(_ => false));
            columns.AddComponentParameter(133, "SortBy", new Func<GallenoDto, object>(x => x.Name));
            columns.CloseComponent();

            columns.OpenComponent<NsGridTextColumn<GallenoDto>>(135);
            columns.AddComponentParameter(136, "ItemId", "OSC003");
            columns.AddComponentParameter(137, "Title", "カナ");
            columns.AddComponentParameter(138, "FieldName", "Kana");
            columns.AddComponentParameter(139, "Get", new Func<GallenoDto, string>(r => r.Kana));
            columns.AddComponentParameter(140, "EditableWhen", new Func<NsGridEditContext<GallenoDto>, bool>(_ => false));
            columns.AddComponentParameter(141, "SortBy", new Func<GallenoDto, object>(x => x.Kana));
            columns.CloseComponent();
        }));
        // Keeps the grid instance so its SortDefinitions and RenderedColumns can be read outside
        // rendering.
        builder.AddComponentReferenceCapture(142, reference => _spread = (NsSpreadDataGrid<GallenoDto>)reference);
        builder.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "office-footer");

        builder.OpenComponent<MudButton>(147);
        builder.AddComponentParameter(148, "Variant", Variant.Filled);
        builder.AddComponentParameter(149, "Color", Color.Primary);
        builder.AddComponentParameter(150, "Class", "office-submit-btn");
        // Disabled while nothing is selected; the Enter and double-click paths do their own checks
        // instead of relying on this flag.
        builder.AddComponentParameter(151, "Disabled", _selectedCode.IsEmpty());
        builder.AddComponentParameter(152, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Submit(OfficeSelectConfirmMethod.Button))));
        builder.AddAttribute(153, "ChildContent", (RenderFragment)(content => content.AddContent(154, "設定")));
        builder.CloseComponent();

        if (ShowRefreshButton)
        {
            builder.OpenElement(155, "div");
            // Positioned absolutely against .office-footer, which the stylesheet makes position:
            // relative for this purpose.
            builder.AddAttribute(156, "style", "position:absolute; right:" + NsRem.PxToRem("35px") + "; top:50%; transform:translateY(-50%);");
            builder.OpenComponent<MudTooltip>(158);
            builder.AddComponentParameter(159, "Text", "更新");
            builder.AddComponentParameter(160, "Placement", Placement.Top);
            builder.AddAttribute(161, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<NsButton>(162);
                tooltip.AddComponentParameter(163, "Variant", Variant.Outlined);
                tooltip.AddComponentParameter(164, "Color", Color.Default);
                tooltip.AddComponentParameter(165, "ButtonType", ButtonType.Button);
                // Disabled for the duration of RefreshAsync, alongside that method's own early
                // return on _refreshing.
                tooltip.AddComponentParameter(166, "Disabled", _refreshing);
                tooltip.AddComponentParameter(167, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAsync));
                tooltip.AddAttribute(168, "ChildContent", (RenderFragment)(icon =>
                {
                    icon.OpenComponent<NsIcon>(169);
                    icon.AddComponentParameter(170, "IconKey", IconKey.Refresh);
                    icon.AddComponentParameter(171, "Color", "#416DBF");
                    icon.CloseComponent();
                }));
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A $$ raw string: single braces are literal CSS braces and only {{...}} interpolates, which
    /// lets NsRem.PxToRem turn pixel sizes into rem inline.
    /// </summary>
    private static string BuildStyleSheet() => $$"""

        /* ── 全体コンテナ ── */
        .office-container {
            height: 100%;
            display: flex;
            flex-direction: column;
            overflow: hidden;
        }

        /* ── ヘッダー ── */
        .office-dialog-header {
            height: {{NsRem.PxToRem("80px")}};
            padding: 0 {{NsRem.PxToRem("35px")}};
            gap: {{NsRem.PxToRem("10px")}};
        }

        /* ── アイコン円 ── */
        .office-icon-circle {
            width: {{NsRem.PxToRem("48px")}};
            height: {{NsRem.PxToRem("48px")}};
        }

        /* ── タイトル ──
           NsPageHeader 共通の 6px 下げとは別系統 (独自ヘッダー) のため、本ダイアログ
           単独で 5px 下げを指定する例外。アイコン円との視覚中心を揃える目的。 */
        .office-title {
            font-size: {{NsRem.PxToRem("27px")}};
            font-weight: bold;
            position: relative;
            top: {{NsRem.PxToRem("5px")}};
        }

        /* ── 区切り線ラッパー ── */
        .office-divider-wrapper {
            margin: 0 {{NsRem.PxToRem("35px")}};
        }

        /* ── 検索ボックス ──
           高さは指定せず中身に合わせる。以前は囲み枠に合わせて height: 50px / padding: 0 10px を
           持たせていたが、枠を外した後はどちらも「表との間の余白が広い」「検索欄が表より 10px 内側にずれる」
           として残るだけなので落とした。 */
        .office-search-box {
            margin: {{NsRem.PxToRem("15px 35px 0 35px")}};
        }

        /* ── 検索ボックス: 契約満期フィルタを並べるとき (次世代型) の要素間隔 ──
           横並び自体は .razor.css の .office-search-box (display:flex) が担う。 */
        .office-search-box--with-filter {
            gap: {{NsRem.PxToRem("8px")}};
        }


        /* 契約満期の行は文字色を赤にする。クラスは RowClassFunc が付ける (付ける条件はサーバ付与の 契約満期)。
           カーソル行 (office-row-current) の背景ハイライトとは独立に効く。 */
        .office-grid .mud-table-body .mud-table-row.ns-office-expired > .mud-table-cell {
            color: #FF0000;
        }

        /* ── 事業所グリッド領域 ──
           検索バーとの間隔 (上マージン) は NSJ100 一覧に合わせて 12px = 0.75rem
           (あちらはページのルートが flex + gap:0.75rem でバンドとグリッドを離している)。 */
        .office-grid-area {
            margin: {{NsRem.PxToRem("12px 35px 0 35px")}};
            flex: 1;
            min-height: 0;
            font-size: {{NsRem.PxToRem("16px")}};
        }

        /* ── フッター ── */
        .office-footer {
            height: {{NsRem.PxToRem("70px")}};
            margin-top: {{NsRem.PxToRem("15px")}};
            position: relative; /* 更新ボタンを右端へ絶対配置するための基準 */
        }

        /* ── 設定ボタン ── */
        .office-submit-btn {
            min-width: {{NsRem.PxToRem("80px")}};
            height: {{NsRem.PxToRem("30px")}};
            font-size: {{NsRem.PxToRem("16px")}};
        }

        /* 事業所名称セルは素の PropertyColumn にしたため専用スタイル (.office-name-cell / .office-name-text) は撤去。
           省略表示は office-grid.razor.css のセル単位 ellipsis が担う。 */

        /* キーボードカーソル (= ラジオ選択行) のハイライト。↑↓ 移動の視認性を上げる。ゼブラ縞の上に primary 淡色を重ねる。 */
        .office-grid .mud-table-body .mud-table-row.office-row-current > .mud-table-cell {
            background-color: var(--mud-palette-primary-hover, rgba(65, 109, 191, 0.14));
        }

        """;

    /// <summary>
    /// Runs before the first await of initialization, so _offices and _selectedCode are already set
    /// for the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        _offices = Offices;
        // The initial selection is only the code of SelectedOffice; if that code is missing from
        // Offices, Submit later finds no matching row.
        if (SelectedOffice is { } sel) _selectedCode = sel.Code;

        // Both handlers end in ReloadOfficesAsync, which needs a reloader, so without one nothing
        // is subscribed and the list stays fixed.
        if (OfficesReloader is not null)
        {
            AdminNotifier.AdminStatusChanged += OnAdminStatusChangedHandler;
            OfficeAuthorityHub.OnOfficeAuthorityChanged += OnOfficeAuthorityChangedHandler;
            _hubSubscribed = true;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The finally ensures _loading is cleared whatever happens, so the grid's loading
        // indicator always goes away.
        try
        {
            if (ShowAdminBadge)
            {
                try
                {
                    _isOperatorAdmin = await AdminStatus.IsCurrentUserAdminAsync();
                }
                catch
                {
                    // A failed admin lookup counts as not admin, which keeps the badge hidden.
                    _isOperatorAdmin = false;
                }
            }

            if (ShowContractExpiry)
            {
                // 契約満期フィルタのヘルプを事前に読み込む
                try
                {
                    // The help service is optional; when it is not registered the preload is
                    // skipped silently.
                    if (Services.GetService<IHelpService>() is { } helpService)
                    {
                        await helpService.LoadAsync("NSJ100", false);
                    }
                }
                catch (Exception ex)
                {
                    // A preload failure is only logged, so the dialog still opens normally.
                    Logger.LogWarning(ex, "契約満期ヘルプ ({Page}) の事前読み込みに失敗", "NSJ100");
                }
            }
        }
        finally
        {
            _loading = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Done only on the first render, when the grid host and container exist in the DOM for the
        // JS hooks to attach to.
        if (firstRender)
        {
            // ??= keeps a single reference for the component's lifetime; DisposeAsync releases it.
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initSortUi", GridRootSelector, _selfRef);

            // モーダルキー操作フック初期化
            _modalKeys = new NsModalGridKeysController(
                JS,
                ContainerSelector,
                new[] { "row-up", "row-down", "row-home", "row-end", "row-pageup", "row-pagedown", "submit", "new", "close" },
                OnModalGridHotkey,
                ".office-search-box input[type=\"text\"]",
                null,
                false);
            // The action names registered above must match the cases in OnModalGridHotkey, so a
            // new key has to be added in both places. The search box input selector is handed to
            // the controller together with the container.
            await _modalKeys.InitAsync();
        }

        if (_scrollCursorIntoView)
        {
            // The flag is cleared before the JS call, so a failing scroll is not retried on every
            // later render.
            _scrollCursorIntoView = false;
            try
            {
                // Finds the row that RowClassFunc marked office-row-current; since this runs after
                // render, the newly selected row already carries that class.
                await JS.InvokeVoidAsync("nsGrid.scrollGridRowIntoView", GridRootSelector, ".office-row-current");
            }
            catch
            {
            }
        }
    }

    private void OnAdminStatusChangedHandler(object? sender, AdminStatusChangedEvent e)
    {
        // イベントハンドラ内の await で例外を飛ばさないよう FireAndForget で握る<br/>
        // (通知元のスレッドは Blazor の SynchronizationContext を持たないため InvokeAsync で処理する)
        FireAndForget.Run(() => InvokeAsync(async () =>
        {
            // The badge state is rendered first, then the list reloads and renders again, so the
            // badge does not wait for the reload.
            _isOperatorAdmin = e.IsAdmin;
            StateHasChanged();
            await ReloadOfficesAsync();
            StateHasChanged();
        }), Logger, "Ui.OfficeSelect", "AdminStatusChanged");
    }

    private void OnOfficeAuthorityChangedHandler(OfficeAuthorityChangedEvent e)
    {
        FireAndForget.Run(() => InvokeAsync(async () =>
        {
            // Authority changes only reload the list; the admin badge is left as it is.
            await ReloadOfficesAsync();
            StateHasChanged();
        }), Logger, "Ui.OfficeSelect", "OfficeAuthorityChanged");
    }

    private async Task ReloadOfficesAsync()
    {
        // Without a reloader this is a no-op, which is also why RefreshAsync checks for it first.
        if (OfficesReloader is null) return;
        try
        {
            _offices = await OfficesReloader();
            // A selection whose code no longer appears is dropped. For example, if the selected
            // code is absent from the reloaded list, _selectedCode becomes Empty and the submit
            // button is disabled.
            if (!_selectedCode.IsEmpty() && !_offices.Any(o => o.Code == _selectedCode))
            {
                _selectedCode = GallenoCode.Empty;
            }
        }
        catch (Exception ex)
        {
            // On failure _offices keeps the previous list, and the exception message is shown to
            // the user.
            SnkBar.Error($"事業所一覧の再取得に失敗しました: {ex.Message}");
        }
    }

    /// <summary>
    /// Teardown order: detach the events, remove the JS sort hook, dispose the key hook, and only
    /// then release _selfRef, so the JS side is gone before its .NET reference is invalidated.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_hubSubscribed)
        {
            AdminNotifier.AdminStatusChanged -= OnAdminStatusChangedHandler;
            OfficeAuthorityHub.OnOfficeAuthorityChanged -= OnOfficeAuthorityChangedHandler;
        }
        try
        {
            // Any exception from this JS call is swallowed so that the rest of the cleanup still
            // runs.
            await JS.InvokeVoidAsync("nsGrid.disposeSortUi", GridRootSelector);
        }
        catch
        {
        }

        if (_modalKeys is not null)
        {
            await _modalKeys.DisposeAsync();
        }

        _selfRef?.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// <para>列ヘッダーのソートメニューで「ソート解除」が選ばれたときに JS から呼ばれる</para>
    /// <para>
    /// <c>index</c> 位置の列のタイトルが <c>title</c> と一致しなければ、タイトルで列を探し直す。
    /// </para>
    /// </summary>
    [JSInvokable]
    public async Task OnSortClearRequested(int index, string? title)
    {
        // Before the first render, or if the grid was never captured, a request from JS is
        // ignored.
        var grid = _spread?.InnerGrid;
        if (grid is null) return;

        var columns = grid.RenderedColumns;
        // Guards the index from JS against the current column list; an out-of-range index does
        // nothing.
        if (columns is null || index < 0 || index >= columns.Count) return;

        var column = columns[index];
        if (!string.Equals(column.Title, title, StringComparison.Ordinal))
        {
            // When the column at the given position has a different title, the first column whose
            // title matches exactly (ordinal) is used; if none matches, the positional column is
            // kept.
            column = columns.FirstOrDefault(c => string.Equals(c.Title, title, StringComparison.Ordinal)) ?? column;
        }

        var propertyName = column.PropertyName;
        // Sorts are removed by property name, so a column that reports none cannot be unsorted and
        // the request is dropped.
        if (string.IsNullOrEmpty(propertyName))
        {
            return;
        }

        // After removal the grid's SortDefinitions shrink, and DisplayRows, which reads them,
        // returns to the unsorted or remaining order for keyboard moves.
        await grid.RemoveSortAsync(propertyName);
    }

    /// <summary>
    /// 契約満期絞り込み後の一覧を、検索キーワード (コード・事業所名称・カナのあいまい一致) で絞り込んだもの
    /// </summary>
    private List<GallenoDto> FilteredRows
    {
        get
        {
            var src = ExpiryFilteredRows;
            // Empty text returns every expiry-filtered row, as a fresh list.
            if (string.IsNullOrEmpty(_searchText)) return src.ToList();

            // Splitting with an empty separator array splits on whitespace. Each token is
            // normalized with NormalizeFuzzy, and tokens that are empty after normalization are
            // dropped.
            var tokens = _searchText
                .Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.NormalizeFuzzy())
                .Where(t => t.Length > 0)
                .ToArray();
            // Input made only of whitespace, or of characters that normalize away, behaves like an
            // empty search.
            if (tokens.Length == 0) return src.ToList();

            return src.Where(o =>
            {
                // Code, name and kana are normalized the same way as the tokens, so matching
                // compares like with like.
                var code = o.Code.ToString().NormalizeFuzzy();
                var name = o.Name.NormalizeFuzzy();
                var kana = o.Kana.NormalizeFuzzy();
                bool Match(string n) => code.Contains(n) || name.Contains(n) || kana.Contains(n);
                // With text "a b", All mode keeps a row only if both tokens appear in its code,
                // name or kana; any other mode keeps it if either one does.
                return _searchMode == NsKeywordMode.All
                    ? tokens.All(Match)
                    : tokens.Any(Match);
            }).ToList();
        }
    }

    /// <summary>
    /// <para>契約満期絞り込みを反映した一覧</para>
    /// <para>
    /// <see cref="ShowContractExpiry"/> が false のときは <c>_offices</c> をそのまま返す。<br/>
    /// 選択済み事業所は絞り込み条件に関わらず <see cref="OfficeExpiry.IsVisible"/> に現在行として渡す。
    /// </para>
    /// </summary>
    private IEnumerable<GallenoDto> ExpiryFilteredRows
    {
        get
        {
            // With the filter hidden, the list is not narrowed at all and _contractExpiry is
            // ignored.
            if (!ShowContractExpiry) return _offices;

            // The row flagged as current comes from the SelectedOffice parameter the dialog was
            // opened with, not from the cursor's _selectedCode.
            var currentCode = OfficeSelectButtonText.IsUnselected(SelectedOffice)
                ? (GallenoCode?)null
                : SelectedOffice!.Code;
            // Only the row whose code equals that parameter's code gets true as the third
            // argument; every other row is judged by the filter and its own expiry flag.
            return _offices.Where(o => OfficeExpiry.IsVisible(_contractExpiry, o.契約満期, currentCode is { } c && o.Code == c));
        }
    }

    /// <summary>
    /// <para>グリッド表示・キーボード操作の生成元</para>
    /// <para>
    /// <see cref="FilteredRows"/> をグリッドの現在のソート状態に並び替えた一覧。
    /// </para>
    /// </summary>
    private List<GallenoDto> DisplayRows
    {
        get
        {
            var rows = FilteredRows;
            // Sort definitions are applied in their Index order so that a multi-level sort has the
            // same priority as in the grid.
            var definitions = _spread?.InnerGrid?.SortDefinitions?.Values.OrderBy(d => d.Index).ToList();
            if (definitions is not { Count: > 0 })
            {
                return rows.ToList();
            }

            IOrderedEnumerable<GallenoDto>? ordered = null;
            foreach (var definition in definitions)
            {
                // Definitions without a sort function are skipped, and the first usable one starts
                // the ordering.
                if (definition.SortFunc is null) continue;
                if (ordered is null)
                {
                    ordered = definition.Descending
                        ? rows.OrderByDescending(definition.SortFunc)
                        : rows.OrderBy(definition.SortFunc);
                }
                else
                {
                    ordered = definition.Descending
                        ? ordered.ThenByDescending(definition.SortFunc)
                        : ordered.ThenBy(definition.SortFunc);
                }
            }

            // If no definition had a sort function, the filtered order is used unchanged.
            return ordered?.ToList() ?? rows.ToList();
        }
    }

    private string RowClassFunc(GallenoDto row, int index)
    {
        // The cursor class depends only on _selectedCode, so it follows keyboard moves as well as
        // clicks.
        var currentClass = row.Code == _selectedCode ? "office-row-current" : "";
        var expiredClass = ShowContractExpiry ? OfficeExpiry.RowClassFor(row.契約満期) : "";
        if (string.IsNullOrEmpty(expiredClass)) return currentClass;
        // A row that is both current and expired gets "office-row-current" followed by the expiry
        // class; a row that is neither gets an empty string.
        return string.IsNullOrEmpty(currentClass) ? expiredClass : currentClass + " " + expiredClass;
    }

    private void MoveCursor(int delta)
    {
        var rows = DisplayRows;
        // With no visible rows the cursor does not move and no scroll is requested.
        if (rows.Count == 0) return;

        // A selection that is empty, or that is not among the displayed rows, counts as index -1.
        var currentIndex = _selectedCode.IsEmpty() ? -1 : rows.FindIndex(o => o.Code == _selectedCode);
        // From -1, a forward move starts at the first row and a backward move at the last.
        // Otherwise the move is clamped: with 25 rows at index 20, PageDown (+10) gives 30, which
        // clamps to 24.
        var nextIndex = currentIndex < 0
            ? (delta > 0 ? 0 : rows.Count - 1)
            : Math.Clamp(currentIndex + delta, 0, rows.Count - 1);
        // Updates the shared selection and asks the next render to scroll the row into view; the
        // hotkey handler then requests that render.
        _selectedCode = rows[nextIndex].Code;
        _scrollCursorIntoView = true;
    }

    private void MoveCursorEdge(bool first)
    {
        var rows = DisplayRows;
        if (rows.Count == 0) return;

        // Home and End jump straight to the first or last displayed row, in the grid's current
        // sort order.
        _selectedCode = (first ? rows[0] : rows[rows.Count - 1]).Code;
        _scrollCursorIntoView = true;
    }

    /// <summary>
    /// Actions from the key controller arrive here; movement cases fall through to the explicit
    /// render request at the end.
    /// </summary>
    private async Task OnModalGridHotkey(string action)
    {
        switch (action)
        {
            case "row-up":
                MoveCursor(-1);
                break;
            case "row-down":
                MoveCursor(1);
                break;
            case "row-pageup":
                MoveCursor(-PageStep);
                break;
            case "row-pagedown":
                MoveCursor(PageStep);
                break;
            case "row-home":
                MoveCursorEdge(true);
                break;
            case "row-end":
                MoveCursorEdge(false);
                break;
            case "submit":
                if (!_selectedCode.IsEmpty())
                {
                    // Looks the code up in the full _offices list rather than in the filtered
                    // rows, so Enter still confirms the selection if the row is hidden by the
                    // current filter.
                    var office = _offices.FirstOrDefault(o => o.Code == _selectedCode);
                    if (office is not null)
                    {
                        await SelectAndSubmit(office);
                    }
                }
                // Returns without requesting a render because confirming closes the dialog.
                return;
            case "new":
                await CreateNew();
                return;
            case "close":
                // Closes the dialog as cancelled, with no office passed back.
                Cancel();
                return;
        }

        await InvokeAsync(StateHasChanged);
    }

    private void OnSearchTextChanged(string value)
    {
        // A null value is stored as "" so the filters can treat it as no search.
        _searchText = value ?? "";
    }

    private void OnSearchModeChanged(NsKeywordMode mode)
    {
        _searchMode = mode;
    }

    private async Task OnRowClick(DataGridRowClickEventArgs<GallenoDto> args)
    {
        _selectedCode = args.Item.Code;
        // Detail is the browser's click count, so a second click within a double-click confirms
        // immediately; the first click has already set the selection.
        if (args.MouseEventArgs.Detail >= 2)
        {
            await SelectAndSubmit(args.Item);
        }
    }

    private async Task CreateNew()
    {
        if (OnCreateNew is not null)
        {
            await OnCreateNew();
        }
        // This runs whether or not the callback exists, and it closes the dialog as cancelled, not
        // with a selected office.
        if (CloseAfterCreateNew)
        {
            MudDialog.Cancel();
        }
    }

    private async Task RefreshAsync()
    {
        // Ignores presses when there is no reloader or a refresh is already running.
        if (OfficesReloader is null || _refreshing) return;

        _refreshing = true;
        try
        {
            await ReloadOfficesAsync();
        }
        finally
        {
            // Cleared in finally so the button becomes usable again even if the reload throws.
            _refreshing = false;
        }
    }

    private async Task SelectAndSubmit(GallenoDto office)
    {
        // Sets the selection first, because Submit looks the office up by _selectedCode.
        _selectedCode = office.Code;
        await Submit(OfficeSelectConfirmMethod.Immediate);
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private Task Submit(OfficeSelectConfirmMethod method)
    {
        // Looks the code up in _offices; when nothing matches, no log line or snackbar is
        // produced.
        var office = _offices.FirstOrDefault(o => o.Code == _selectedCode);
        if (office is not null)
        {
            Logger.LogInformation("事業所選択確定 OfficeSelectConfirm System={System} Method={Method}", LogSystem, method);
            // Names longer than 10 characters are cut to their first 10 followed by "..." for the
            // snackbar; a 12-character name shows 10 characters plus the ellipsis.
            var name = office.Name.Length > 10 ? office.Name.Substring(0, 10) + "..." : office.Name;
            SnkBar.Normal($"{office.Code} {name} を選択",
                "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,7V3H2v18h20V7H12z M10,19H4v-2h6V19z M10,15H4v-2h6V15z M10,11H4V9h6V11z M10,7H4V5h6V7z M20,19h-8V9h8V19z M18,11h-4v2 h4V11z M18,15h-4v2h4V15z\"/>");
        }

        // Closes with an Ok result whose data is the matched office, or null when _selectedCode
        // matched no row.
        MudDialog.Close(DialogResult.Ok(office));
        return Task.CompletedTask;
    }
}
