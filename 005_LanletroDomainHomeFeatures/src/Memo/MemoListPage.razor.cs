/*
 * Renders a month-calendar dialog of memos with a filter panel beside it, and keeps the calendar's
 * data, colours and visibility in step with the memo service. Filters load once and are split into
 * the user's own "U|" entry, "J|" entries sorted by numeric code, "G|" entries and the other "U|"
 * entries; each row has a visibility checkbox and a colour menu. Calendar items are fetched for a
 * six-week window around the current month and then pushed to the script-side "memoCalendar"
 * module, which can only happen after the first render has initialised it. Month changes, filter
 * toggles, colour picks and external memo-change notifications each reload or resend the event
 * list. Script code calls back through a DotNetObjectReference into the JSInvokable methods for
 * clicks, truncation state and the hover tooltip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo;

public class MemoListPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected services are assigned by the framework before OnInitializedAsync runs, so the
    /// default! and null! initialisers only silence nullable warnings and are never read.
    /// </summary>
    [Inject] private ISnackbarService SnkBar { get; set; } = default!;
    [Inject] private IUsageLog UsageLog { get; set; } = null!;
    [Inject] private ILogger<MemoListPage> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IMemoFilterChangeNotifier MemoFilterChangeNotifier { get; set; } = default!;
    [Inject] private IMemoChangeNotifier MemoChangeNotifier { get; set; } = default!;
    [Inject] private ISubWindowService SubWindowService { get; set; } = default!;
    [Inject] private IMemoService MemoService { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    /// <summary>
    /// Created on the first render, handed to both script modules so they can call the JSInvokable
    /// methods, and disposed in Dispose.
    /// </summary>
    private DotNetObjectReference<MemoListPage>? _dotNetRef;
    /// <summary>
    /// Calendar items for the currently loaded six-week window; LoadCalendarDataAsync replaces the
    /// whole list on every load instead of merging into it.
    /// </summary>
    private List<MemoCalendarItem> _allItems = new();

    /// <summary>
    /// Stays null until OnInitializedAsync has loaded the filters; while it is null the filter
    /// panel renders only its title and loading overlay.
    /// </summary>
    private List<MemoFilterItem>? _filters;
    /// <summary>
    /// Visibility per filter key, seeded from the loaded filters and updated by the checkboxes;
    /// GetFilterVisible treats a missing key as visible.
    /// </summary>
    private Dictionary<string, bool> _filterVisibility = new();

    /// <summary>
    /// Always the first day of the displayed month, so AddMonths(±1) moves cleanly between months
    /// without day-of-month clamping.
    /// </summary>
    private DateTime _currentMonth = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    /// <summary>
    /// Set once the script calendar has been initialised; until then the container div is hidden
    /// and no setEvents call is made.
    /// </summary>
    private bool _calendarInitialized;
    /// <summary>
    /// Marks that _allItems is ready but not yet sent to the script calendar; OnAfterRenderAsync
    /// consumes it.
    /// </summary>
    private bool _needsEventUpdate;
    /// <summary>
    /// Shows the calendar panel's overlay while a month change or external reload is in progress.
    /// </summary>
    private bool _isReloading;
    /// <summary>
    /// Covers both panels with overlays until the first event list has reached the calendar.
    /// </summary>
    private bool _initialLoading = true;

    /// <summary>
    /// Colour choices shown in every filter's colour menu; null until loaded, which renders an
    /// empty menu.
    /// </summary>
    private IReadOnlyList<string>? _colorPalette;

    /// <summary>
    /// A binary semaphore that lets only one month navigation run at a time; a second click waits
    /// until the first has loaded data and moved the script view.
    /// </summary>
    private readonly SemaphoreSlim _reloadLock = new(1, 1);

    /// <summary>事業所フィルタ (J|)。code 昇順。</summary>
    private List<MemoFilterItem> _gallenoFilters = new();
    /// <summary>グループフィルタ (G|)。共有メモのグループ別集計。</summary>
    private List<MemoFilterItem> _groupFilters = new();
    /// <summary>他ユーザーフィルタ (U| で自分以外)。共有メモのユーザー別集計。</summary>
    private List<MemoFilterItem> _otherUserFilters = new();
    /// <summary>
    /// The filter whose key equals "U|" plus the current user id, rendered above the accordion
    /// rather than inside any group; null if the service returned no such entry.
    /// </summary>
    private MemoFilterItem? _selfFilter;

    /// <summary>MudMenu が開いているフィルタキーを個別に追跡する辞書（同時に複数開く事はない）。</summary>
    private readonly Dictionary<string, bool> _colorMenuOpen = new();
    /// <summary>
    /// A key that has never been opened reads as closed.
    /// </summary>
    private bool GetColorMenuOpen(string filterKey) =>
        _colorMenuOpen.TryGetValue(filterKey, out var open) && open;
    /// <summary>
    /// Bound to MudMenu's OpenChanged, and also called with false by SelectColor so the menu closes
    /// after a swatch is picked.
    /// </summary>
    private void SetColorMenuOpen(string filterKey, bool open) =>
        _colorMenuOpen[filterKey] = open;

    /// <summary>JS 側で判定したフィルタ名の省略状態。tooltip 表示可否の判定source。</summary>
    private Dictionary<string, bool> _isTruncated = new();
    /// <summary>
    /// Keys the script has not reported, or reported as false, keep the name tooltip disabled.
    /// </summary>
    private bool GetIsTruncated(string filterKey) =>
        _isTruncated.TryGetValue(filterKey, out var t) && t;

    /// <summary>フィルタ並び順の事業所コードキーをパースする（例: "00810" → 810）。</summary>
    private static int ParseGallenoCode(string filterKey)
    {
        // Trace: "J|00810" strips the prefix to "00810" and parses to 810. A key without the
        // prefix, an empty remainder or non-digits such as "J|A1" returns int.MaxValue, so those
        // entries sort after every parsed code, and OrderBy's stable sort keeps their service
        // order among themselves.
        if (filterKey.StartsWith("J|"))
        {
            var codeStr = filterKey[2..];
            if (int.TryParse(codeStr, out var code))
                return code;
        }
        return int.MaxValue; // パース失敗時は末尾へ
    }
    /// <summary>
    /// Supplied when the page is hosted inside a MudDialog; Close only acts when it is present.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Builds the markup by hand; each sequence number is fixed per source position so the renderer
    /// can diff successive renders, and numbers must stay unique within each builder, which is why
    /// FilterRow starts its own range at 200.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "memo-list-dialog-root");

        // タイトル行
        builder.OpenElement(2, "div");
        // Title row: icon, heading, Today button, previous month, month label, next month, new
        // memo and close.
        builder.AddAttribute(3, "class", "memo-dialog-title");
        builder.OpenComponent<NsIcon>(4);
        builder.AddComponentParameter(5, "IconKey", IconKey.Memo);
        builder.AddComponentParameter(6, "Color", "#416DBF");
        builder.AddComponentParameter(7, "Size", NsRem.FromPx(22));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "<span class=\"memo-dialog-title-text\">メモ一覧</span><div class=\"memo-dialog-spacer\"></div>");

        // Every toolbar button is wired through EventCallback.Factory with this component as
        // receiver, so the component re-renders after each handler completes.
        builder.OpenComponent<NsButton>(9);
        builder.AddComponentParameter(10, "Text", "今日");
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToToday));
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Color", Color.Default);
        builder.CloseComponent();

        builder.OpenComponent<MudTooltip>(14);
        builder.AddComponentParameter(15, "Text", "前月");
        builder.AddComponentParameter(16, "Placement", Placement.End);
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<NsButton>(18);
            tooltip.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoPrev));
            tooltip.AddComponentParameter(20, "Variant", Variant.Outlined);
            tooltip.AddComponentParameter(21, "Color", Color.Default);
            tooltip.AddComponentParameter(22, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<NsIcon>(23);
                button.AddComponentParameter(24, "IconKey", IconKey.ChevronLeft);
                button.AddComponentParameter(25, "Color", "#416DBF");
                button.AddComponentParameter(26, "Size", NsRem.FromPx(18));
                button.CloseComponent();
            }));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();

        // Rendered with no text from this component; its id gives the script side a fixed element
        // to address.
        builder.AddMarkupContent(27, "<span class=\"memo-month-label\" id=\"memo-month-label\"></span>");

        builder.OpenComponent<MudTooltip>(28);
        builder.AddComponentParameter(29, "Text", "翌月");
        builder.AddComponentParameter(30, "Placement", Placement.End);
        builder.AddComponentParameter(31, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<NsButton>(32);
            tooltip.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoNext));
            tooltip.AddComponentParameter(34, "Variant", Variant.Outlined);
            tooltip.AddComponentParameter(35, "Color", Color.Default);
            tooltip.AddComponentParameter(36, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<NsIcon>(37);
                button.AddComponentParameter(38, "IconKey", IconKey.ChevronRight);
                button.AddComponentParameter(39, "Color", "#416DBF");
                button.AddComponentParameter(40, "Size", NsRem.FromPx(18));
                button.CloseComponent();
            }));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(41, "<div class=\"memo-dialog-spacer\"></div>");

        // Opens a blank memo for today through HandleNewMemo, the same window that clicking
        // today's cell opens.
        builder.OpenComponent<NsButton>(42);
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNewMemo));
        builder.AddComponentParameter(44, "Variant", Variant.Outlined);
        builder.AddComponentParameter(45, "Color", Color.Default);
        builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(button =>
        {
            button.OpenElement(47, "div");
            button.AddAttribute(48, "style", "display:flex; align-items:center; gap:0.5rem;");
            button.OpenComponent<NsIcon>(49);
            button.AddComponentParameter(50, "IconKey", IconKey.Add);
            button.AddComponentParameter(51, "Color", "#416DBF");
            button.AddComponentParameter(52, "Size", NsRem.FromPx(16));
            button.CloseComponent();
            button.AddMarkupContent(53, "新規メモ");
            button.CloseElement();
        }));
        builder.CloseComponent();

        // Close only closes the cascaded dialog; the disposal in Dispose then releases the script
        // calendar.
        builder.OpenComponent<MudTooltip>(54);
        builder.AddComponentParameter(55, "Text", "閉じる");
        builder.AddComponentParameter(56, "Placement", Placement.End);
        builder.AddComponentParameter(57, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(58);
            tooltip.AddComponentParameter(59, "Icon", MudBlazor.Icons.Material.Filled.Close);
            tooltip.AddComponentParameter(60, "Color", Color.Default);
            tooltip.AddComponentParameter(61, "Size", Size.Small);
            tooltip.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // 本体
        builder.OpenElement(63, "div");
        // The body is a horizontal flex row with the filter panel on the left and the calendar on
        // the right.
        builder.AddAttribute(64, "class", "memo-dialog-body");

        // フィルタパネル
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "memo-filter-panel");
        // Visible only during the initial load; later month changes cover just the calendar panel,
        // so the filters stay usable.
        builder.OpenComponent<NsLoading>(67);
        builder.AddComponentParameter(68, "Visible", _initialLoading);
        builder.AddComponentParameter(69, "Size", (Size?)Size.Medium);
        builder.AddComponentParameter(70, "SpinnerColor", Color.Default);
        builder.AddComponentParameter(71, "ScrimOpacity", (double?)0.8);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(72);
        builder.AddComponentParameter(73, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(74, "Class", "memo-filter-title");
        builder.AddComponentParameter(75, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(76, "カテゴリ")));
        builder.CloseComponent();

        // Nothing below the title renders until the filters have loaded.
        if (_filters is not null)
        {
            if (_selfFilter is not null)
            {
                builder.AddContent(77, FilterRow(_selfFilter));
            }

            // MultiExpansion lets the three groups stay open together; each panel is emitted only
            // if its list is non-empty.
            builder.OpenComponent<MudExpansionPanels>(78);
            builder.AddComponentParameter(79, "MultiExpansion", true);
            builder.AddComponentParameter(80, "Elevation", 0);
            builder.AddComponentParameter(81, "Gutters", false);
            builder.AddComponentParameter(82, "Class", "memo-filter-accordion");
            builder.AddComponentParameter(83, "ChildContent", (RenderFragment)(panels =>
            {
                if (_gallenoFilters.Count > 0)
                {
                    panels.OpenComponent<MudExpansionPanel>(84);
                    panels.AddComponentParameter(85, "Expanded", true);
                    panels.AddComponentParameter(86, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenElement(87, "div");
                        title.AddAttribute(88, "class", "memo-filter-header");
                        title.OpenElement(89, "div");
                        title.AddAttribute(90, "class", "memo-filter-header-checkbox-wrap");
                        // The no-op handler plus stopPropagation keeps a click on the checkbox
                        // from reaching the panel header, so toggling every "J|" filter does not
                        // also collapse the accordion.
                        title.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
                        title.AddEventStopPropagationAttribute(92, "onclick", true);
                        title.OpenComponent<MudCheckBox<bool?>>(93);
                        // A tri-state checkbox whose value comes from GetGallenoHeaderCheckState
                        // on every render, so it follows individual row changes without separate
                        // bookkeeping.
                        title.AddComponentParameter(94, "Value", GetGallenoHeaderCheckState());
                        title.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<bool?>(this, OnGallenoHeaderCheckChanged));
                        title.AddComponentParameter(96, "TriState", true);
                        title.AddComponentParameter(97, "Size", Size.Small);
                        title.AddComponentParameter(98, "Color", Color.Primary);
                        title.AddComponentParameter(99, "Class", "memo-filter-header-checkbox");
                        title.AddComponentParameter(100, "Style", "--mud-palette-primary: #416DBF;");
                        title.CloseComponent();
                        title.CloseElement();
                        title.OpenElement(101, "span");
                        // The count shown is the number of "J|" filters, not how many are visible.
                        title.AddContent(102, $"事業所 ({_gallenoFilters.Count})");
                        title.CloseElement();
                        title.CloseElement();
                    }));
                    panels.AddComponentParameter(103, "ChildContent", (RenderFragment)(panel =>
                    {
                        foreach (var f in _gallenoFilters)
                        {
                            panel.AddContent(104, FilterRow(f));
                        }
                    }));
                    panels.CloseComponent();
                }

                // Group and other-user panels use a plain Text title because they have no bulk
                // toggle.
                if (_groupFilters.Count > 0)
                {
                    panels.OpenComponent<MudExpansionPanel>(105);
                    panels.AddComponentParameter(106, "Text", $"グループ ({_groupFilters.Count})");
                    panels.AddComponentParameter(107, "Expanded", true);
                    panels.AddComponentParameter(108, "ChildContent", (RenderFragment)(panel =>
                    {
                        foreach (var f in _groupFilters)
                        {
                            panel.AddContent(109, FilterRow(f));
                        }
                    }));
                    panels.CloseComponent();
                }

                if (_otherUserFilters.Count > 0)
                {
                    panels.OpenComponent<MudExpansionPanel>(110);
                    panels.AddComponentParameter(111, "Text", $"ユーザー ({_otherUserFilters.Count})");
                    panels.AddComponentParameter(112, "Expanded", true);
                    panels.AddComponentParameter(113, "ChildContent", (RenderFragment)(panel =>
                    {
                        foreach (var f in _otherUserFilters)
                        {
                            panel.AddContent(114, FilterRow(f));
                        }
                    }));
                    panels.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // カレンダーパネル
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "memo-calendar-panel");
        builder.OpenComponent<NsLoading>(117);
        // The calendar overlay also shows during month navigation and external reloads.
        builder.AddComponentParameter(118, "Visible", _initialLoading || _isReloading);
        builder.AddComponentParameter(119, "Size", (Size?)Size.Medium);
        builder.AddComponentParameter(120, "SpinnerColor", Color.Default);
        builder.AddComponentParameter(121, "ScrimOpacity", (double?)0.8);
        builder.CloseComponent();
        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "id", "fc-container");
        // visibility:hidden keeps the container's size in layout while it is invisible, unlike
        // display:none; it becomes visible on the render after _calendarInitialized is set.
        builder.AddAttribute(124, "style", "width: 100%; height: 100%; " + (!_calendarInitialized ? "visibility: hidden;" : ""));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Rendered only while the script reports a hovered, truncated entry; it sits outside the
        // panels and is positioned with fixed coordinates.
        if (_eventTooltipOpen)
        {
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "memo-event-tooltip");
            builder.AddAttribute(127, "style", _eventTooltipStyle);
            builder.AddContent(128, _eventTooltipText);
            builder.CloseElement();
        }

        builder.CloseElement();

        // The style block is emitted as markup with the component, so its rules are present
        // whenever the dialog is.
        builder.AddMarkupContent(129, PageStyle);
    }

    /// <summary>
    /// One filter row: a checkbox with an optional full-name tooltip and a colour menu; the closure
    /// captures the filter, so handlers act on that object.
    /// </summary>
    private RenderFragment FilterRow(MemoFilterItem filter) => builder =>
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "memo-filter-item");
        builder.AddAttribute(202, "data-filter-key", filter.FilterKey);
        // Keys the row by filter key so the renderer matches rows by identity rather than position
        // when lists change between renders.
        builder.SetKey(filter.FilterKey);

        builder.OpenComponent<MudTooltip>(203);
        builder.AddComponentParameter(204, "Text", filter.Name);
        // The tooltip is disabled unless the script reported this row's label as truncated, so
        // untruncated names get no duplicate tooltip.
        builder.AddComponentParameter(205, "Disabled", !GetIsTruncated(filter.FilterKey));
        builder.AddComponentParameter(206, "Placement", Placement.Start);
        builder.AddComponentParameter(207, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudCheckBox<bool>>(208);
            // The checked state is read from _filterVisibility, not from filter.Visible, though
            // both are updated together by the change handlers.
            tooltip.AddComponentParameter(209, "Value", GetFilterVisible(filter.FilterKey));
            tooltip.AddComponentParameter(210, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => OnFilterChanged(filter.FilterKey, v)));
            tooltip.AddComponentParameter(211, "Label", filter.Name);
            tooltip.AddComponentParameter(212, "Size", Size.Small);
            tooltip.AddComponentParameter(213, "Color", Color.Primary);
            tooltip.AddComponentParameter(214, "Class", "memo-filter-checkbox");
            // Setting the primary palette variable to the filter's colour draws the checked box in
            // the same colour as its calendar entries.
            tooltip.AddComponentParameter(215, "Style", $"--mud-palette-primary: {filter.Color};");
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudMenu>(216);
        // The menu's open state is tracked per filter key so a re-render does not reopen or close
        // the wrong row's menu.
        builder.AddComponentParameter(217, "Open", GetColorMenuOpen(filter.FilterKey));
        builder.AddComponentParameter(218, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => SetColorMenuOpen(filter.FilterKey, open)));
        builder.AddComponentParameter(219, "AnchorOrigin", (Origin?)Origin.BottomRight);
        builder.AddComponentParameter(220, "TransformOrigin", Origin.TopRight);
        builder.AddComponentParameter(221, "Class", "memo-filter-color-btn");
        builder.AddComponentParameter(222, "ActivatorContent", (RenderFragment)(activator =>
        {
            activator.OpenComponent<MudTooltip>(223);
            activator.AddComponentParameter(224, "Text", "色変更");
            activator.AddComponentParameter(225, "Placement", Placement.Start);
            activator.AddComponentParameter(226, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(227);
                tooltip.AddComponentParameter(228, "Icon", MudBlazor.Icons.Material.Outlined.Palette);
                tooltip.AddComponentParameter(229, "Size", Size.Small);
                tooltip.AddComponentParameter(230, "Color", Color.Default);
                tooltip.CloseComponent();
            }));
            activator.CloseComponent();
        }));
        builder.AddComponentParameter(231, "ChildContent", (RenderFragment)(menu =>
        {
            menu.OpenElement(232, "div");
            menu.AddAttribute(233, "class", "memo-filter-color-grid");
            // A null palette yields an empty grid rather than an error.
            foreach (var color in _colorPalette ?? Array.Empty<string>())
            {
                menu.OpenElement(234, "span");
                // The swatch matching the filter's current colour gets the "selected" class, by
                // exact string comparison.
                menu.AddAttribute(235, "class", $"memo-filter-color-swatch {(color == filter.Color ? "selected" : "")}");
                menu.AddAttribute(236, "style", $"background-color: {color};");
                // Each swatch captures its own colour value, so clicking it passes that colour and
                // this filter to SelectColor.
                menu.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectColor(filter, color)));
                menu.CloseElement();
            }
            menu.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    };

    /// <summary>
    /// The loading order matters: filters and palette first so ApplyFilterColorsToItems has colours
    /// to apply, then the calendar items; the script push waits for OnAfterRenderAsync.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the loads, because Dispose can run while they are awaited.
        MemoChangeNotifier.OnChanged += OnMemoChanged;
        // The key format matches the "U|" prefix used to split user filters, so the current user's
        // entry can be pulled out of them.
        var myFilterKey = $"U|{AppSettings.UserId}";
        // The filter list is materialised once; the three group lists hold references to the same
        // objects, so later Visible and Color edits are seen through _filters too.
        var items = await MemoService.GetMemoFilterItemsAsync();
        _filters = items.ToList();

        // フィルタを 3 グループに分類する
        _selfFilter = _filters.FirstOrDefault(f => f.FilterKey == myFilterKey);
        // Sorted numerically by ParseGallenoCode, so "J|00810" (810) comes before "J|01200" (1200)
        // regardless of leading zeros.
        _gallenoFilters = _filters.Where(f => f.FilterKey.StartsWith("J|"))
                              .OrderBy(f => ParseGallenoCode(f.FilterKey))
                              .ToList();
        // Group and other-user filters keep the order the service returned.
        _groupFilters = _filters.Where(f => f.FilterKey.StartsWith("G|")).ToList();
        // Excluding myFilterKey keeps the user's own filter out of the Users panel, since it is
        // already rendered on its own at the top.
        _otherUserFilters = _filters.Where(f => f.FilterKey.StartsWith("U|") && f.FilterKey != myFilterKey).ToList();

        // Keys starting with none of the three prefixes appear in no panel but still get a
        // visibility entry and are sent to the calendar with _filters.
        foreach (var f in _filters)
        {
            _filterVisibility[f.FilterKey] = f.Visible;
        }

        // The palette is loaded before the first filter row can open its colour menu.
        _colorPalette = await MemoService.GetColorPaletteAsync();

        // Loads the six-week window around the current month, then overrides each item's colour
        // with its filter's colour.
        await LoadCalendarDataAsync(_currentMonth);
        ApplyFilterColorsToItems();
        // Only flags the push; the container div and the script calendar do not exist until the
        // first render and the init call in OnAfterRenderAsync.
        _needsEventUpdate = true;
    }

    /// <summary>
    /// The first pass initialises both script modules; any pass with a pending update then sends
    /// the events, so data loaded before or after the first render reaches the calendar either way.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The same reference is passed to both modules, so both call back into this instance.
            _dotNetRef = DotNetObjectReference.Create(this);
            // The calendar is initialised before the filter panel module, and both calls are
            // awaited before the calendar is marked ready.
            await JS.InvokeVoidAsync("memoCalendar.init", "fc-container", _dotNetRef);
            await JS.InvokeVoidAsync("memoFilterPanel.init", _dotNetRef);
            _calendarInitialized = true;
        }

        // If OnInitializedAsync is still awaiting service calls on the first render, the flag is
        // false here; the render that follows its completion brings the update in a later pass.
        if (_calendarInitialized && _needsEventUpdate)
        {
            // The flag is cleared before awaiting so a render triggered during the interop call
            // does not send the same events twice.
            _needsEventUpdate = false;
            // Sends both items and filters so the script can apply per-filter visibility as well
            // as the items' colours.
            await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);

            // Clearing the flag and re-rendering removes both overlays and applies the now-visible
            // container style; the next pass finds no pending update and stops.
            _initialLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Called by the filter panel script with the truncation state of each label, keyed by filter
    /// key.
    /// </summary>
    [JSInvokable]
    public void UpdateTruncationStates(Dictionary<string, bool> states)
    {
        // The dictionary is replaced as a whole, so keys missing from the latest report read as
        // not truncated; a null argument clears every entry.
        _isTruncated = states ?? new Dictionary<string, bool>();
        // InvokeAsync moves the re-render onto the renderer's dispatcher because the call arrives
        // from script interop.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>日付セルがクリックされた時（JS から呼ばれる）</summary>
    [JSInvokable]
    public void OnDateClicked(string dateStr)
    {
        // The date arrives as a string from the script calendar and is parsed with the current
        // culture.
        Logger.LogDebug("Date clicked: {Date}", dateStr);
        // An unparseable string is ignored: no window opens and nothing is logged to usage.
        if (DateTime.TryParse(dateStr, out var date))
        {
            // Usage is recorded before the window opens, so it counts reactivations of an existing
            // window too.
            UsageLog.MemoAction(MemoActionKind.OpenNew, HomeFeatureSource.MemoList);
            // MemoId 0 with the clicked date opens the blank detail form; the single-instance key
            // contains the date as yyyyMMdd, so a second click on the same day returns to the
            // already open window.
            var outcome = SubWindowService.OpenWindow(typeof(MemoDetailPage), parameters: new Dictionary<string, object?>
            {
                ["MemoId"] = 0,
                ["StartDate"] = date
            }, title: "メモ編集", singleInstanceKey: $"MemoDetail:new:{date:yyyyMMdd}",
                width: 480,
                height: 720);
            // Only a reactivated window produces the snackbar; any other outcome is silent.
            if (outcome == SubWindowOpenOutcome.Reactivated)
            {
                SnackbarPresets.AlreadyOpen(SnkBar);
            }
        }
    }

    /// <summary>予定のタイルがクリックされた時（JS から呼ばれる）</summary>
    [JSInvokable]
    public void OnEventClicked(MemoId memoId, string startDateStr)
    {
        // Unlike a date click, an event click always opens a window even when the start date
        // cannot be parsed.
        Logger.LogDebug("Event clicked: MemoId={MemoId}", memoId);
        UsageLog.MemoAction(MemoActionKind.OpenExisting, HomeFeatureSource.MemoList);
        // The strongly typed id is unwrapped to its Value because the window parameters are passed
        // untyped.
        var parameters = new Dictionary<string, object?> { ["MemoId"] = memoId.Value };
        // StartDate is added only when it parses; otherwise the detail page receives only MemoId.
        if (DateTime.TryParse(startDateStr, out var startDate))
        {
            parameters["StartDate"] = startDate;
        }
        // The single-instance key depends only on the memo id, so clicking the same memo on any
        // day returns to one window.
        var outcome = SubWindowService.OpenWindow(typeof(MemoDetailPage), parameters: parameters, title: "メモ編集", singleInstanceKey: $"MemoDetail:{memoId}",
                width: 480,
                height: 720);
        if (outcome == SubWindowOpenOutcome.Reactivated)
        {
            SnackbarPresets.AlreadyOpen(SnkBar);
        }
    }

    /// <summary>
    /// Month navigation backwards; the order inside the lock is load data, recolour, move the
    /// script view, then resend events.
    /// </summary>
    private async Task GoPrev()
    {
        // The render right after the flag is set shows the reload overlay while data loads. The finally
        // block clears the flag even if loading or JS fails. The render after the handler ends
        // comes from the event callback.
        await _reloadLock.WaitAsync();
        // Set after the lock is acquired, so a queued click raises the overlay only once its turn
        // comes.
        _isReloading = true;
        StateHasChanged();
        try
        {
            _currentMonth = _currentMonth.AddMonths(-1);
            await LoadCalendarDataAsync(_currentMonth);
            ApplyFilterColorsToItems();
            await JS.InvokeVoidAsync("memoCalendar.prev");
            await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);
        }
        finally
        {
            _isReloading = false;
            _reloadLock.Release();
        }
    }

    /// <summary>
    /// Same sequence as GoPrev, one month forward.
    /// </summary>
    private async Task GoNext()
    {
        // Shares the lock with GoPrev and GoToToday, so _currentMonth and the script view advance
        // in step even under rapid clicking.
        await _reloadLock.WaitAsync();
        _isReloading = true;
        StateHasChanged();
        try
        {
            // Because _currentMonth is always a first-of-month date, January 1 plus one month
            // gives February 1 with no clamping.
            _currentMonth = _currentMonth.AddMonths(1);
            await LoadCalendarDataAsync(_currentMonth);
            ApplyFilterColorsToItems();
            await JS.InvokeVoidAsync("memoCalendar.next");
            await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);
        }
        finally
        {
            _isReloading = false;
            _reloadLock.Release();
        }
    }

    /// <summary>
    /// Same sequence as GoPrev, but jumps to the first day of today's month instead of stepping.
    /// </summary>
    private async Task GoToToday()
    {
        await _reloadLock.WaitAsync();
        _isReloading = true;
        StateHasChanged();
        try
        {
            // Recomputed from DateTime.Today at click time rather than reused from the field
            // initialiser, so it stays correct if the dialog stays open into a new month.
            _currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            await LoadCalendarDataAsync(_currentMonth);
            ApplyFilterColorsToItems();
            await JS.InvokeVoidAsync("memoCalendar.today");
            await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);
        }
        finally
        {
            _isReloading = false;
            _reloadLock.Release();
        }
    }

    /// <summary>
    /// Overrides each loaded item's colour with the colour of its filter, so the calendar shows the
    /// colour chosen in the panel rather than the one delivered with the item.
    /// </summary>
    private void ApplyFilterColorsToItems()
    {
        if (_filters is null) return;
        // ToDictionary requires each FilterKey to be distinct; a duplicate key throws here.
        var filterColors = _filters.ToDictionary(f => f.FilterKey, f => f.Color);
        foreach (var item in _allItems)
        {
            // Items whose FilterKey matches no filter keep the colour they were loaded with.
            if (filterColors.TryGetValue(item.FilterKey, out var color))
            {
                item.Color = color;
            }
        }
    }

    /// <summary>
    /// Requests a fixed six-week grid starting on the Sunday on or before the first of the month.
    /// </summary>
    private async Task LoadCalendarDataAsync(DateTime monthStart)
    {
        // DayOfWeek counts from Sunday as 0, so a month starting on a Wednesday gives 3 and the
        // window starts three days earlier, on the preceding Sunday.
        var dayOfWeek = (int)monthStart.DayOfWeek;
        var viewStart = monthStart.AddDays(-dayOfWeek);
        // 42 days covers six full week rows; for a month beginning on a Sunday the window starts
        // on the 1st itself and still spans 42 days.
        var viewEnd = viewStart.AddDays(42);

        Logger.LogDebug("メモカレンダーデータ取得: {Start} ～ {End}", viewStart, viewEnd);

        // The window is passed unchanged to the service; the returned sequence is copied into a
        // new list that replaces _allItems.
        var items = await MemoService.GetMemoCalendarItemsAsync(viewStart, viewEnd);
        _allItems = items.ToList();
    }

    /// <summary>
    /// A single row toggle: updates local state, tells the script to show or hide that filter,
    /// persists the choice and notifies listeners, in that order.
    /// </summary>
    private async Task OnFilterChanged(string filterKey, bool visible)
    {
        UsageLog.MemoAction(MemoActionKind.FilterToggle, HomeFeatureSource.MemoList);
        // Updating the dictionary drives the checkbox on the next render, including the header's
        // tri-state count.
        _filterVisibility[filterKey] = visible;

        var target = _filters?.FirstOrDefault(f => f.FilterKey == filterKey);
        // The filter object is updated too because it is what later setEvents calls send, so the
        // choice survives month changes.
        if (target is not null) target.Visible = visible;

        // Only this filter is toggled on the script side; no item list is resent.
        await JS.InvokeVoidAsync("memoCalendar.toggleFilter", filterKey, visible);
        // Persisted after the calendar has changed, so the view responds without waiting for the
        // service.
        await MemoService.UpdateFilterVisibilityAsync(filterKey, visible);

        // Notifies other listeners once per toggle, after the new state has been saved.
        MemoFilterChangeNotifier.NotifyChanged();
    }

    /// <summary>フィルタキーの表示状態を返す（辞書未登録時は true）。</summary>
    private bool GetFilterVisible(string filterKey)
        => _filterVisibility.TryGetValue(filterKey, out var v) ? v : true;

    /// <summary>事業所アコーディオンに置いたヘッダーチェックボックスの表示状態。
    /// 空=false、全件=true、部分=null (indeterminate)。</summary>
    private bool? GetGallenoHeaderCheckState()
    {
        // With no "J|" filters the header reads as unchecked; the panel is not rendered in that
        // case anyway.
        if (_gallenoFilters.Count == 0) return false;
        // Counts through GetFilterVisible, so a filter missing from the dictionary counts as
        // visible.
        var visibleCount = _gallenoFilters.Count(f => GetFilterVisible(f.FilterKey));
        // Example with three filters: 0 visible gives false, 3 give true, and 1 or 2 give null,
        // the indeterminate state.
        return visibleCount switch
        {
            0 => false,
            var n when n == _gallenoFilters.Count => true,
            _ => null,
        };
    }

    /// <summary>事業所ヘッダーチェックボックスの一括 ON/OFF。
    /// 現在の状態から「反転すべき方向」を逆算して setVisible を決め（null=indeterminate のときは true を優先）、
    /// 事業所群の各フィルタに同じ値を当てる。
    /// 既存の <see cref="OnFilterChanged"/> を個別に呼ぶと JS 反映と MemoFilterChangeNotifier 通知が N 回発生してしまうため、
    /// ここでは JS へは setEvents で一度だけ反映し、通知も最後に一度だけ発火させる。</summary>
    private async Task OnGallenoHeaderCheckChanged(bool? _)
    {
        // The checkbox value passed in is ignored and the direction is recomputed: all visible
        // (true) turns everything off, while none (false) or some (null) turns everything on; with
        // 2 of 3 visible, all three become visible.
        var setVisible = !(GetGallenoHeaderCheckState() == true);

        foreach (var f in _gallenoFilters)
        {
            _filterVisibility[f.FilterKey] = setVisible;
            f.Visible = setVisible;
        }
        // Skipped before the script calendar is ready; the filters still carry the new flags,
        // which OnAfterRenderAsync sends with its first setEvents.
        if (_calendarInitialized && _filters is not null)
        {
            await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);
        }
        // The saves for all "J|" filters run concurrently, and the notification fires only after
        // every one has completed.
        await Task.WhenAll(_gallenoFilters.Select(f => MemoService.UpdateFilterVisibilityAsync(f.FilterKey, setVisible)));
        MemoFilterChangeNotifier.NotifyChanged();
    }

    /// <summary>
    /// Recolours one filter: updates the model, closes its menu, saves, recolours the loaded items
    /// and notifies.
    /// </summary>
    private async Task SelectColor(MemoFilterItem filter, string color)
    {
        UsageLog.MemoAction(MemoActionKind.ColorChange, HomeFeatureSource.MemoList);
        // The filter object is changed first, so the selected swatch and the checkbox colour
        // update on the next render even while the save is awaited.
        filter.Color = color;
        // Closed explicitly because the swatch is a plain span whose click does not close the menu
        // by itself.
        SetColorMenuOpen(filter.FilterKey, false);
        // Saved before the calendar is redrawn, so the script is not updated when the save throws.
        await MemoService.UpdateFilterColorAsync(filter.FilterKey, color);

        // Before the calendar is ready there is nothing to redraw; ApplyFilterColorsToItems
        // applies the new colour on the next load.
        if (_calendarInitialized && _filters is not null)
        {
            foreach (var item in _allItems.Where(i => i.FilterKey == filter.FilterKey))
            {
                item.Color = color;
            }
            await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);
        }

        MemoFilterChangeNotifier.NotifyChanged();
    }

    /// <summary>
    /// Opens the blank detail form dated today; it shares the single-instance key format with
    /// OnDateClicked, so clicking today's cell and this button reach the same window.
    /// </summary>
    private void HandleNewMemo()
    {
        UsageLog.MemoAction(MemoActionKind.OpenNew, HomeFeatureSource.MemoList);
        // Unlike the other openers, this call also passes a layout type as the second argument.
        var outcome = SubWindowService.OpenWindow(typeof(MemoDetailPage), typeof(Lanletro.Shared.Components.Layout.SimpleLayout), new Dictionary<string, object?>
        {
            ["MemoId"] = 0,
            ["StartDate"] = DateTime.Today
        }, title: "メモ編集", singleInstanceKey: $"MemoDetail:new:{DateTime.Today:yyyyMMdd}",
                width: 480,
                height: 720);
        if (outcome == SubWindowOpenOutcome.Reactivated)
        {
            SnackbarPresets.AlreadyOpen(SnkBar);
        }
    }

    private void Close()
    {
        // The null-conditional makes this a no-op when the page is not hosted in a dialog.
        MudDialog?.Close();
    }

    /// <summary>
    /// Handler for MemoChangeNotifier, which can be raised outside the renderer's dispatcher; the
    /// reload runs inside InvokeAsync, and the returned task is discarded.
    /// </summary>
    private void OnMemoChanged()
    {
        _ = InvokeAsync(async () =>
        {
            // Reloads the displayed month without taking _reloadLock; the current value of
            // _currentMonth is used as read inside the dispatcher.
            _isReloading = true;
            StateHasChanged();
            try
            {
                await LoadCalendarDataAsync(_currentMonth);
                ApplyFilterColorsToItems();
                if (_calendarInitialized)
                {
                    await JS.InvokeVoidAsync("memoCalendar.setEvents", _allItems, _filters);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged here because the discarded task would otherwise hide them.
                Logger.LogError(ex, "メモカレンダー再読込に失敗しました");
            }
            finally
            {
                // An explicit render is needed in the finally block because this path has no event
                // callback to re-render when it ends.
                _isReloading = false;
                StateHasChanged();
            }
        });
    }

    /// <summary>
    /// Detaches from the notifier first, so no reload begins after the component is gone.
    /// </summary>
    public void Dispose()
    {
        MemoChangeNotifier.OnChanged -= OnMemoChanged;

        // Both teardown calls are started without awaiting because Dispose is synchronous.
        _ = JS.InvokeVoidAsync("memoCalendar.destroy");
        _ = JS.InvokeVoidAsync("memoFilterPanel.dispose");
        // Disposing the reference stops the script modules from calling back into this instance;
        // the null check covers a component disposed before its first render.
        _dotNetRef?.Dispose();
    }

    // ===== +more ポップオーバーのテキスト省略時にホバーで表示するツールチップ =====

    private bool _eventTooltipOpen;
    /// <summary>
    /// The text shown in the event tooltip, replaced on each ShowEventTooltip call.
    /// </summary>
    private string _eventTooltipText = string.Empty;
    /// <summary>
    /// Viewport coordinates in pixels supplied by the script, used with position:fixed.
    /// </summary>
    private double _eventTooltipAnchorTop;
    private double _eventTooltipAnchorLeft;

    /// <summary>
    /// Built on every render from the stored anchor point; the translate moves the tooltip so its
    /// bottom edge sits centred on that point.
    /// </summary>
    private string _eventTooltipStyle
    {
        get
        {
            // Invariant culture keeps the decimal point a ".", since a culture using a comma would
            // produce invalid CSS such as "12,5px".
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            return $"position: fixed; " +
                   $"top: {_eventTooltipAnchorTop.ToString(inv)}px; " +
                   $"left: {_eventTooltipAnchorLeft.ToString(inv)}px; " +
                   $"transform: translate(-50%, -100%);";
        }
    }

    /// <summary>
    /// Called by the calendar script when an entry in the "+more" popover is hovered, with the
    /// entry's bounding box.
    /// </summary>
    [JSInvokable]
    public void ShowEventTooltip(string text, double rectTop, double rectLeft, double rectWidth)
    {
        _eventTooltipText = text;
        _eventTooltipAnchorTop = rectTop;
        // The anchor is the top edge's midpoint: a box with left 100 and width 60 gives left 130,
        // and the box's top is used as is.
        _eventTooltipAnchorLeft = rectLeft + rectWidth / 2.0;
        _eventTooltipOpen = true;
        // Marshalled onto the dispatcher because the call comes from script interop.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Hides the tooltip; the stored text and anchor are kept until the next ShowEventTooltip
    /// overwrites them.
    /// </summary>
    [JSInvokable]
    public void HideEventTooltip()
    {
        _eventTooltipOpen = false;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Raw string literal holding the dialog's CSS, emitted as markup by BuildRenderTree; its rules
    /// target both the markup above and the classes generated by MudBlazor and the calendar
    /// library.
    /// </summary>
    private const string PageStyle = """
    <style>
        /* NsModal を DialogFullCreated=true で使うため、外枠の余白はこのルートが持つ。
           値は変換前の実効値に合わせている: MudDialog 既定 (タイトル/コンテンツとも左右 24px) のうち
           上下だけ 0.5rem に詰めて縦方向を稼いでいた、という構成をそのまま再現する。
           box-sizing: border-box は必須 —— ルートは flex:1 + min-height:0 で高さを配分されるので、
           content-box のままだと padding のぶん高さが溢れてカレンダー下端が切れる。 */
        .memo-list-dialog-root {
            display: flex;
            flex-direction: column;
            flex: 1 1 auto;
            min-height: 0;
            overflow: hidden;
            padding: 0.5rem 1.5rem;   /* 8px 24px */
            box-sizing: border-box;
        }

        .memo-dialog-title {
            display: flex;
            align-items: center;
            gap: 0.5rem;
            width: 100%;
            /* 変換前はヘッダーの padding-bottom 0.5rem と本文の padding-top 0.5rem が合わさって
               16px の間隔になっていた。ルート 1 枚に畳んだぶんをここで足して同じ見た目にする。 */
            margin-bottom: 1rem;      /* 16px */
        }

        .memo-dialog-title-text {
            font-size: 1rem;
            font-weight: bold;
            color: #333;
        }

        .memo-dialog-spacer {
            flex: 1;
        }

        .memo-hdr-btn {
            display: inline-flex;
            align-items: center;
            gap: 0.25rem;
            padding: 0.25rem 0.625rem;
            border: 1px solid #ccc;
            border-radius: 0.25rem;
            background: white;
            cursor: pointer;
            font-size: 0.8125rem;
            color: #333;
            font-family: "Meiryo", sans-serif;
        }

            .memo-hdr-btn:hover {
                background: #F0F3FA;
            }

        .memo-hdr-btn-primary {
            background: #416DBF;
            color: white;
            border-color: #416DBF;
        }

            .memo-hdr-btn-primary:hover {
                background: #355da6;
            }

        .memo-month-label {
            font-size: 0.875rem;
            font-weight: bold;
            color: #333;
            min-width: 6.25rem;
            text-align: center;
        }

        .memo-dialog-body {
            display: flex;
            gap: 0;
            /* 変換前は .mud-dialog-content が flex:1 + min-height:0 を持ち、その中で height:100% が効いていた。
               ルート直下の flex item になったので、高さは自分で flex:1 + min-height:0 として受け取る
               (height:100% のままだと flex column 親の下で解決できずカレンダーが潰れる)。 */
            flex: 1 1 auto;
            min-height: 0;
        }

        .memo-filter-panel {
            width: 11.25rem;
            min-width: 11.25rem;
            border-right: 1px solid #e0e0e0;
            padding: 0.625rem;
            overflow-y: auto;
            /* 初期読込オーバーレイ (NsLoading) の inset:0 基準。 */
            position: relative;
        }

        .memo-filter-title {
            font-size: 0.8125rem;
            font-weight: bold;
            color: #666;
            margin-bottom: 0.5rem;
        }

        .memo-filter-item {
            display: flex;
            align-items: center;
            gap: 0.375rem;
            /* 左端を panel content edge 揃え (アコーディオン見出しと x 位置一致のため)。
               右側はマウス目標を確保するため僅かに余白を残す。 */
            padding: 0.3125rem 0.125rem 0.3125rem 0;
            cursor: pointer;
            font-size: 0.8125rem;
            border-radius: 0.1875rem;
            position: relative;
        }

            .memo-filter-item:hover {
                background: #F0F3FA;
            }

        .memo-filter-item input[type="checkbox"] {
            width: 1rem;
            height: 1rem;
            flex-shrink: 0;
            cursor: pointer;
        }

        /* パレットボタンは項目 hover 時のみ表示。
           opacity でレイアウト空間は確保し続けるため、表示名は常にパレット幅を引いた残りで折り返さず ellipsis 化される。
           margin-left: auto で右端寄せ、flex-shrink: 0 で表示名が伸びても縮まない。 */
        .memo-filter-color-btn {
            display: flex;
            align-items: center;
            margin-left: auto;
            color: #999;
            flex-shrink: 0;
            border-radius: 0.125rem;
            opacity: 0;
            transition: opacity 0.15s;
        }

            .memo-filter-item:hover .memo-filter-color-btn {
                opacity: 1;
            }

            .memo-filter-color-btn:hover {
                color: #416DBF;
            }

        /* MudTooltip wrapper を flex 子として shrink 可能にする。
           既定 `.mud-tooltip-inline` で `display: inline-block` になっており、
           flex container 内で min-width: 0 が効かず子の ellipsis が動かないため、ここで上書き。
           overflow: hidden は MudCheckBox 内の label に ellipsis を効かせるため必須。 */
        .memo-filter-item > .mud-tooltip-root {
            flex: 1 1 auto;
            min-width: 0;
            display: flex;
            align-items: center;
            overflow: hidden;
        }

        .memo-filter-name {
            overflow: hidden;
            text-overflow: ellipsis;
            white-space: nowrap;
        }

        /* MudMenu 内に描画する色パレット (旧 .color-picker-popup の中身相当) */
        .memo-filter-color-grid {
            display: grid;
            grid-template-columns: repeat(5, 1fr);
            gap: 0.25rem;
            padding: 0.5rem;
        }

        .memo-filter-color-swatch {
            width: 1.5rem;
            height: 1.5rem;
            border-radius: 0.25rem;
            cursor: pointer;
            border: 0.125rem solid transparent;
        }

            .memo-filter-color-swatch:hover {
                border-color: #333;
            }

            .memo-filter-color-swatch.selected {
                border-color: #333;
                box-shadow: 0 0 0 0.0625rem white, 0 0 0 0.1875rem #333;
            }

        /* MudExpansionPanel をフィルタパネル幅 (11.25rem) に収め、左端揃えで描画する上書き。
           既定では padding が大きく見出し折返し + 左インデントが目立つので、左 padding を 0 にする。 */
        .memo-filter-accordion {
            margin-top: 0.25rem;
            background: transparent;
        }

            .memo-filter-accordion .mud-expand-panel {
                background: transparent;
                box-shadow: none;
                border: none;
            }

            /* 見出し「事業所 (20)」等: 左 padding 0、font は filter 項目側 (0.8125rem) に合わせる。
               MudBlazor 8 では .mud-expand-panel-header 自身に font-size: 0.9375rem が掛かっており、
               内側の Text は MudTypography ラップではないため、ここで直接上書きする必要がある。 */
            .memo-filter-accordion .mud-expand-panel-header,
            .memo-filter-accordion .mud-expand-panel-text {
                padding: 0;
                min-height: unset;
                font-size: 0.8125rem;
                font-weight: bold;
                color: #666;
            }

            .memo-filter-accordion .mud-expand-panel-header {
                padding: 0.25rem 0;
            }

            /* 内側の描画領域: padding 0 でフィルタ行を左端付け
               MudBlazor 8 ではコンテンツ領域は .mud-expand-panel-content。
               .mud-expand-panel-text は header 内のテキストラッパーだが念のため両方 0 化。 */
            .memo-filter-accordion .mud-expand-panel-content,
            .memo-filter-accordion .mud-expand-panel-text {
                padding: 0;
            }

        /* 事業所アコーディオン見出しに置く「全事業所 ON/OFF」トグル用チェックボックスのレイアウト。
           既存の見出し font/color/weight (.mud-expand-panel-header / .mud-expand-panel-text 側で
           0.8125rem bold #666) を継承させたいので、ここでは flex / gap だけ持たせる。 */
        .memo-filter-header {
            display: flex;
            align-items: center;
            gap: 0.375rem;
        }

        /* チェックボックスを包む wrap。stopPropagation の効くクリック領域を絞ることで、
           テキスト「事業所 (N)」のクリックは従来通りアコーディオン開閉に流す。 */
        .memo-filter-header-checkbox-wrap {
            display: inline-flex;
            align-items: center;
        }

        .memo-filter-header-checkbox.mud-input-control {
            margin: 0;
            padding: 0;
            flex: 0 0 auto;
        }

            /* チェックボックスアイコンの内側 padding を 0 にして他のフィルタ行と同じ x 位置揃え。
               クリック領域は SVG (約 1.25rem) 自体で十分。 */
            .memo-filter-header-checkbox .mud-button-root {
                padding: 0;
            }

        /* MudCheckBox 余白詰め + ラベル 1 行 ellipsis 化 */
        .memo-filter-checkbox.mud-input-control {
            margin: 0;
            padding: 0;
            flex: 1;
            min-width: 0;  /* flex 子の ellipsis を効かせるため必須 */
        }

            /* チェックボックスアイコンの内側 padding を 0 にして左端を panel content edge と揃える。
               クリック領域は SVG (約 1.25rem) 自体で十分確保できる。 */
            .memo-filter-checkbox .mud-button-root {
                padding: 0;
            }

            /* ラベルテキスト: 折り返さず ellipsis (…) で省略、tooltip は MudTooltip 側で表示 */
            .memo-filter-checkbox .mud-typography {
                font-size: 0.8125rem;
                white-space: nowrap;
                overflow: hidden;
                text-overflow: ellipsis;
                min-width: 0;
            }

        .memo-calendar-panel {
            flex: 1;
            min-width: 0;
            padding: 0 0.5rem;
            /* +more ポップオーバーが下段カレンダー行で画面外にはみ出した際に、
               縦方向スクロールで確認できるようにする。横方向はカレンダーの
               はみ出し抑制のため hidden のまま。 */
            overflow-x: hidden;
            overflow-y: auto;
            position: relative;
        }

        /* 旧 .memo-calendar-loading (初期化中) / .memo-calendar-reloading (月変更暗幕) はともに
           NsLoading (ScrimOpacity=0.8 の被覆スピナー) へ統合済み。 */

        /* FullCalendar 微調整 */
        #fc-container .fc {
            height: 100%;
        }

            #fc-container .fc .fc-event {
                font-size: 0.8125rem;
                padding: 0 0.1875rem;
            }

        /* ヘッダー行の曜日テキスト (月/火/水...) を 10px に縮め、ヘッダー行の縦幅を圧縮する。
           浮いた分だけ .fc-daygrid-day-events (予定タイル領域) が縦に伸び、表示できる予定件数が増える。 */
        #fc-container .fc-col-header-cell-cushion {
            font-size: 0.6875rem;  /* 11px */
        }

        /* 日付セル右上の "11日" 等のナンバーリンクも 10px に。
           同様に予定タイル領域が浮いて1行分のスペースが増える。 */
        #fc-container .fc-daygrid-day-number {
            font-size: 0.6875rem;  /* 11px */
        }

        /* +more ポップオーバーを不透明にする。
           FC 既定は --fc-page-bg-color 任せで透過しがち。!important + body にも明示
           して、背後の日付セル hover 背景 (rgba(65,109,191,0.08)) が透けないようにする。 */
        #fc-container .fc-popover,
        #fc-container .fc-popover-body {
            background-color: #fff !important;
        }

        /* +more ポップオーバー内のイベント行の hover 背景は FC 既定だと
           rgba(0,0,0,0.1) の半透明で、背後の日付セル hover 色が透けて見える。
           不透明グレーに置き換えて塞ぐ。 */
        #fc-container .fc-popover .fc-daygrid-dot-event:hover,
        #fc-container .fc-popover .fc-daygrid-event:hover {
            background: #f0f0f0;
        }

        /* 予定 hover 時のツールチップ本体。MudTooltip 既定 (.mud-tooltip-default) と
           同じ CSS 変数 / padding / 角丸を採用し、視覚的に区別なく扱う。
           position: fixed + inline top/left + transform: translate(-50%, -100%) で
           「イベント上端中央 + 8px 上方」に配置 (style 側は座標のみ動的に流す)。 */
        .memo-event-tooltip {
            padding: 0.25rem 0.5rem;            /* MudTooltip 既定 4px 8px */
            font-size: 0.75rem;                 /* 12px */
            font-weight: 500;
            line-height: 1.4em;
            color: var(--mud-palette-dark-text);
            background-color: var(--mud-palette-gray-darker);
            border-radius: var(--mud-default-borderradius);
            white-space: nowrap;
            pointer-events: none;
            z-index: var(--mud-zindex-tooltip);
        }

    </style>
    """;
}
