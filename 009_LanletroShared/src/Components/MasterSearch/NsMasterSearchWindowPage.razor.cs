/*
 * Shows a keyword box, a result grid with a radio-style selection column, and Cancel/Confirm
 * buttons, then hands the chosen row to the caller. Keyword or mode changes call the caller's
 * Search delegate through SearchAsync. A generation counter keeps only the latest response, and
 * the current selection is re-found by key in the new rows. Keyboard actions from
 * NsModalGridKeysController move the selection through the rows in the grid's current sort order,
 * confirm or cancel. Confirm marks the page resolved, closes the window and then calls OnSelected;
 * DisposeAsync calls OnClosedWithoutSelection when no confirm happened first.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Microsoft.JSInterop;
using Lanletro.Shared.Navigation;

namespace Lanletro.Shared.Components.MasterSearch;

/// <summary>
/// 新規独立ウィンドウでも、モーダル(<see cref="NsMasterSearchDialog{TRow}"/>)でも使う検索共通UIの本体。
/// 表示面(ダイアログ/ウィンドウ)に依存しない純粋な中身。
/// 呼出し側が <see cref="WindowId"/>(カスケドパラメータ)と <see cref="OnSelected"/>/<see cref="OnClosedWithoutSelection"/> を渡す。
/// </summary>
public class NsMasterSearchWindowPage<TRow> : ComponentBase, IAsyncDisposable where TRow : class
{
    /// <summary>配置先サブウィンドウのID。<c>NsDialogHost</c> がカスケードで渡す。</summary>
    [CascadingParameter] private Guid WindowId { get; set; }

    /// <summary>検索結果0件かつキーワード入力済み(検索中を除く)のときに表示するメッセージ(「{0}が存在しません」等)。</summary>
    [Parameter, EditorRequired] public string NotFoundMessage { get; set; } = "";

    /// <summary><see cref="NotFoundMessage"/> を表示しないとき、キーワード入力欄の直下にグレーで表示する案内文
    /// (「30文字で絞込み」等の操作ガイド)。null/空白なら非表示(案内なし)。</summary>
    [Parameter] public string? EmptyGuideText { get; set; }

    // ─── 検索コア(呼出し側から渡す)──────────────────────

    /// <summary>検索実行。第1引数=キーワード、第2引数=検索モード("all"=先頭一致 / "any"=部分一致)。</summary>
    [Parameter, EditorRequired] public Func<string, string, Task<IReadOnlyList<TRow>>> Search { get; set; } = null!;

    /// <summary>一覧を再取得する必要があるときの比較キー。親側がダイアログ欄の値を変えたときなど、
    /// パラメータ値が変わったら選択と陳腐化した結果を捨て、<see cref="InitialKeyword"/> で再検索する。</summary>
    [Parameter] public object? SearchResetToken { get; set; }

    /// <summary>結果行からキーを取り出す。行を再取得して差し替える時、現在のカーソル行の対応物を見つけるのに使う。</summary>
    [Parameter, EditorRequired] public Func<TRow, string> KeyOf { get; set; } = null!;

    /// <summary>一覧の列定義。各列の ItemId の並びがそのまま一覧の列順になる。</summary>
    [Parameter, EditorRequired] public IReadOnlyList<NsMasterSearchColumn<TRow>> Columns { get; set; } = null!;

    /// <summary>検索ウィンドウの見出し。</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>キーワード入力欄のプレースホルダー。</summary>
    [Parameter] public string Placeholder { get; set; } = "検索";

    /// <summary>入力欄にプレフィル表示するキーワード。初期化時と <see cref="SearchResetToken"/> が変わった時に適用する。</summary>
    [Parameter] public string? InitialKeyword { get; set; }

    /// <summary>配置先親サブウィンドウのID(任意)。指定時は自ウィンドウを親の子ウィンドウとして登録する。</summary>
    [Parameter] public Guid OwnerWindowId { get; set; }

    /// <summary>選択行を受け取る後処理。確定時にウィンドウを閉じてから呼ぶ。未指定なら確定しない。</summary>
    [Parameter] public Func<TRow, Task>? OnSelected { get; set; }

    /// <summary>選択せずに閉じた場合のフォールバック(破棄時に確定していなければ呼ぶ)。</summary>
    [Parameter] public Func<Task>? OnClosedWithoutSelection { get; set; }

    /// <summary>見出しの下に区切り線を表示するか。</summary>
    [Parameter] public bool ShowDivider { get; set; } = true;

    /// <summary>NsFilterKeyword の検索モードの初期値。</summary>
    [Parameter] public NsKeywordMode InitialMode { get; set; } = NsKeywordMode.All;

    /// <summary>モード1つ分(<see cref="NsKeywordMode.Any"/>)の表示文言。<see cref="NsFilterKeyword"/> と同じ値をそのまま流し込む。</summary>
    [Parameter] public string AnyLabel { get; set; } = "部分一致";

    /// <summary>モード1つ分(<see cref="NsKeywordMode.All"/>)の表示文言。</summary>
    [Parameter] public string AllLabel { get; set; } = "先頭一致";

    /// <summary>モード1つ分(<see cref="NsKeywordMode.Any"/>)の説明ツールチップ。</summary>
    [Parameter] public string AnyTooltip { get; set; } = "どこかに一致する語を含む (部分一致)。押すと「先頭一致」に切替";

    /// <summary>モード1つ分(<see cref="NsKeywordMode.All"/>)の説明ツールチップ。</summary>
    [Parameter] public string AllTooltip { get; set; } = "先頭から一致する語のみ (先頭一致)。押すと「部分一致」に切替";

    /// <summary>NsFilterKeyword に渡す、AllLabel を先に並べるかの指定。既定true。</summary>
    [Parameter] public bool AllFirst { get; set; } = true;

    /// <summary>キーワード即時検索のデバウンス時間(既定300ms)。</summary>
    [Parameter] public double DebounceInterval { get; set; } = 300d;

    /// <summary>キーワード入力欄のIME状態(既定「ひらがな」)。</summary>
    [Parameter] public ImeMode ImeMode { get; set; } = ImeMode.Hiragana;

    /// <summary>最終列の最小幅。CSS変数 <c>--ns-master-search-last-col-min</c> に渡す。既定16rem。</summary>
    [Parameter] public string LastColumnMinWidth { get; set; } = "16rem";

    /// <summary>検索語未入力(空欄)でも検索を実行するか。false なら空欄時は検索せず結果を空にする。</summary>
    [Parameter] public bool SearchOnEmptyKeyword { get; set; } = true;

    /// <summary>JS相互運用(キー操作の購読・選択行のスクロール)。</summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>ウィンドウ操作(親子登録・クローズ)。</summary>
    [Inject] private ISubWindowService SubWindow { get; set; } = null!;

    /// <summary>
    /// These selectors must match the markup built in BuildRenderTree: the container id, the grid
    /// host id, and the text input inside the element with class ns-master-search-box.
    /// </summary>
    private const string ContainerSelector = "#ns-master-search-container";
    private const string GridHostSelector = "#ns-master-search-grid-host";
    private const string SearchInputSelector = ".ns-master-search-box input[type=\"text\"]";
    /// <summary>
    /// RowClass applies this class to the selected row, and OnAfterRenderAsync uses it as the
    /// selector for the row to scroll into view.
    /// </summary>
    private const string SelectedRowClass = "ns-master-search-row-selected";

    /// <summary>
    /// SVG path markup passed as the MudIcon Icon value for the selected-row mark; the next
    /// constant is used for the unselected mark.
    /// </summary>
    private const string RadioCheckedIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5zm0-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";
    private const string RadioUncheckedIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/>";

    /// <summary>
    /// Current keyword text; null until the user types or InitialKeyword is applied.
    /// </summary>
    private string? _keyword;
    /// <summary>
    /// The selected row; compared by KeyOf rather than by reference, so it can point at an instance
    /// from an older result list.
    /// </summary>
    private TRow? _selected;
    private bool _loading;
    /// <summary>
    /// Incremented on every SearchAsync call; a search whose captured value no longer equals this
    /// is stale.
    /// </summary>
    private int _searchGen;
    private NsFilterKeyword? _filterKeyword;
    /// <summary>
    /// Ensures the keyword box gets focus only once, on the first render after its component
    /// reference has been captured.
    /// </summary>
    private bool _focusedOnce;
    /// <summary>
    /// Set by Confirm so DisposeAsync can tell whether the window closed with a selection.
    /// </summary>
    private bool _resolved;
    private object? _lastResetToken;
    private NsModalGridKeysController? _modalKeys;
    private NsSpreadDataGrid<TRow>? _spread;
    /// <summary>
    /// Set by MoveCursor and consumed in the next OnAfterRenderAsync, once the highlighted row
    /// exists in the DOM.
    /// </summary>
    private bool _scrollCursorIntoView;
    private NsKeywordMode _mode = NsKeywordMode.All;
    private IReadOnlyList<TRow> _results = Array.Empty<TRow>();
    /// <summary>
    /// Column ItemIds taken from Columns once in OnInitializedAsync, so a later change to Columns
    /// does not change the column order.
    /// </summary>
    private IReadOnlyList<string> _order = Array.Empty<string>();

    // ─── 画面構成 ──────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "ns-master-search-container");
        // The five grid rows match the five child divs: title, keyword box, message line, grid
        // (takes the remaining height) and buttons. A null LastColumnMinWidth becomes "0".
        builder.AddAttribute(2, "style", "display:grid; grid-template-rows:auto auto auto 1fr auto; gap:0.5rem; height:100%; padding:1rem; box-sizing:border-box; --ns-master-search-last-col-min:" + (LastColumnMinWidth ?? "0") + ";");

        // 見出し
        builder.OpenElement(3, "div");
        builder.OpenComponent<NsLabel>(4);
        builder.AddComponentParameter(5, "Text", Title);
        builder.AddComponentParameter(6, "Typo", Typo.h6);
        builder.CloseComponent();
        if (ShowDivider)
        {
            builder.OpenComponent<MudDivider>(7);
            builder.AddComponentParameter(8, "Style", "margin-top:0.5rem;");
            builder.CloseComponent();
        }
        builder.CloseElement();

        // キーワード入力欄
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "ns-master-search-box");
        builder.OpenComponent<NsFilterKeyword>(11);
        builder.AddComponentParameter(12, "Value", _keyword);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, OnKeywordChanged));
        builder.AddComponentParameter(14, "Mode", _mode);
        builder.AddComponentParameter(15, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, OnModeChanged));
        builder.AddComponentParameter(16, "Placeholder", Placeholder);
        builder.AddComponentParameter(17, "AnyLabel", AnyLabel);
        builder.AddComponentParameter(18, "AllLabel", AllLabel);
        builder.AddComponentParameter(19, "AllFirst", AllFirst);
        builder.AddComponentParameter(20, "AnyTooltip", AnyTooltip);
        builder.AddComponentParameter(21, "AllTooltip", AllTooltip);
        builder.AddComponentParameter(22, "DebounceInterval", DebounceInterval);
        builder.AddComponentParameter(23, "ImeMode", ImeMode);
        builder.AddComponentParameter(24, "MaxWidth", "100%");
        // The captured reference is what OnAfterRenderAsync needs to focus the input.
        builder.AddComponentReferenceCapture(25, component => _filterKeyword = (NsFilterKeyword)component);
        builder.CloseComponent();
        builder.CloseElement();

        // 0件メッセージ / 案内文
        if (!string.IsNullOrWhiteSpace(_keyword) && !_loading && _results.Count == 0)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "style", "font-size:0.8rem; color:var(--mud-palette-error);");
            builder.AddContent(28, NotFoundMessage);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(EmptyGuideText))
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "style", "font-size:0.8rem; color:var(--mud-palette-text-secondary);");
            builder.AddContent(31, EmptyGuideText);
            builder.CloseElement();
        }
        else
        {
            // The non-breaking space keeps the message row occupied at the same height when there
            // is nothing to show.
            builder.AddMarkupContent(32, "<div style=\"font-size:0.8rem;\">&nbsp;</div>");
        }

        // 一覧
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "id", "ns-master-search-grid-host");
        builder.AddAttribute(35, "style", "min-height:0; overflow:hidden; position:relative;");
        builder.OpenComponent<NsSpreadDataGrid<TRow>>(36);
        builder.AddComponentParameter(37, "Class", "ns-master-search-grid");
        // Items are passed in search order; any column sorting happens inside the grid, which
        // DisplayRows reproduces for keyboard moves.
        builder.AddComponentParameter(38, "Items", _results);
        builder.AddComponentParameter(39, "Order", _order);
        builder.AddComponentParameter(40, "Hover", true);
        builder.AddComponentParameter(41, "Dense", true);
        builder.AddComponentParameter(42, "Striped", true);
        builder.AddComponentParameter(43, "Bordered", true);
        builder.AddComponentParameter(44, "FixedHeader", true);
        builder.AddComponentParameter(45, "Height", "100%");
        builder.AddComponentParameter(46, "ShowColumnOptions", false);
        builder.AddComponentParameter(47, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(48, "Loading", _loading);
        builder.AddComponentParameter(49, "LoadingProgressColor", Color.Primary);
        builder.AddComponentParameter(50, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<TRow>>(this, OnRowClick));
        // Highlights the row that matches the current selection by key.
        builder.AddComponentParameter(51, "RowClassFunc", new Func<TRow, int, string>(RowClass));
        builder.AddComponentParameter(52, "LeadingColumns", new RenderFragment(BuildLeadingColumns));
        builder.AddComponentParameter(53, "ColumnDefinitions", new RenderFragment(BuildColumnDefinitions));
        // DisplayRows reads the inner grid's sort definitions through this reference.
        builder.AddComponentReferenceCapture(54, component => _spread = (NsSpreadDataGrid<TRow>)component);
        builder.CloseComponent();
        builder.CloseElement();

        // ボタン
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "style", "display:flex; justify-content:flex-end; gap:0.5rem; flex-shrink:0;");
        builder.OpenComponent<NsButton>(57);
        builder.AddComponentParameter(58, "Text", "キャンセル");
        builder.AddComponentParameter(59, "Variant", Variant.Outlined);
        builder.AddComponentParameter(60, "Color", Color.Default);
        builder.AddComponentParameter(61, "Width", "7rem");
        builder.AddComponentParameter(62, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseComponent();
        builder.OpenComponent<NsButton>(64);
        builder.AddComponentParameter(65, "Text", "決定");
        builder.AddComponentParameter(66, "Variant", Variant.Filled);
        builder.AddComponentParameter(67, "Color", Color.Primary);
        builder.AddComponentParameter(68, "Width", "7rem");
        builder.AddComponentParameter(69, "ButtonType", ButtonType.Button);
        // Confirm stays disabled until a row is selected, including after a new search drops the
        // selected row.
        builder.AddComponentParameter(70, "Disabled", _selected == null);
        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>先頭の選択マーク列。</summary>
    private void BuildLeadingColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TemplateColumn<TRow>>(0);
        builder.AddComponentParameter(1, "Title", "");
        builder.AddComponentParameter(2, "Sortable", false);
        builder.AddComponentParameter(3, "Resizable", false);
        builder.AddComponentParameter(4, "HeaderStyle", "width:2.5rem; padding:0 0.25rem;");
        builder.AddComponentParameter(5, "CellStyle", "width:2.5rem; text-align:center; padding:0 0.25rem;");
        builder.AddComponentParameter(6, "CellTemplate", new RenderFragment<CellContext<TRow>>(SelectionCell));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws a checked or unchecked radio icon in primary or default colour, depending on whether
    /// the cell's row is selected.
    /// </summary>
    private RenderFragment SelectionCell(CellContext<TRow> context) => builder =>
    {
        var selected = IsSelected(context.Item);
        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Icon", selected ? RadioCheckedIcon : RadioUncheckedIcon);
        builder.AddComponentParameter(3, "Color", selected ? Color.Primary : Color.Default);
        builder.CloseComponent();
    };

    /// <summary>呼出し側が渡した列定義。</summary>
    private void BuildColumnDefinitions(RenderTreeBuilder builder)
    {
        // Each caller column becomes a text column. Reusing sequence numbers 0–5 inside the loop
        // is the normal Blazor pattern for repeated components.
        foreach (var column in Columns)
        {
            builder.OpenComponent<NsGridTextColumn<TRow>>(0);
            builder.AddComponentParameter(1, "ItemId", column.ItemId);
            builder.AddComponentParameter(2, "Title", column.Title);
            builder.AddComponentParameter(3, "FieldName", column.FieldName);
            builder.AddComponentParameter(4, "Get", column.Get);
            builder.AddComponentParameter(5, "SortBy", column.EffectiveSortBy);
            builder.CloseComponent();
        }
    }

    private string RowClass(TRow row, int index)
        => IsSelected(row) ? SelectedRowClass : string.Empty;

    /// <summary>
    /// Matching by key keeps the same record selected after a re-search returns new row instances.
    /// </summary>
    private bool IsSelected(TRow item)
        => _selected != null && KeyOf(item) == KeyOf(_selected);

    // ─── ライフサイクル ──────────────────────

    protected override async Task OnInitializedAsync()
    {
        // The three EditorRequired delegates and the column list must be set, or initialisation
        // throws ArgumentNullException.
        ArgumentNullException.ThrowIfNull(Search);
        ArgumentNullException.ThrowIfNull(KeyOf);
        ArgumentNullException.ThrowIfNull(Columns);

        _order = Columns.Select(c => c.ItemId).ToArray();
        _mode = InitialMode;
        // Recording the token here makes the OnParametersSetAsync that follows initialisation see
        // no change, so it does not run a second search.
        _lastResetToken = SearchResetToken;

        if (OwnerWindowId != Guid.Empty)
        {
            // Registers this window as a child of the owner only when an owner id was supplied.
            SubWindow.RegisterChildWindow(OwnerWindowId, WindowId);
        }

        // At start a blank InitialKeyword leaves _keyword null; on a reset token change it is
        // copied as is.
        if (!string.IsNullOrWhiteSpace(InitialKeyword))
        {
            _keyword = InitialKeyword;
        }

        // Blank keyword with SearchOnEmptyKeyword false starts with an empty list and no search
        // call.
        if (SearchOnEmptyKeyword || !string.IsNullOrWhiteSpace(_keyword))
        {
            await SearchAsync();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Equals also works for null and boxed values: tokens 1 and 1 count as unchanged, while 1
        // then 2 clears the page and searches again.
        if (Equals(SearchResetToken, _lastResetToken))
        {
            return;
        }

        _lastResetToken = SearchResetToken;
        _keyword = InitialKeyword;
        _selected = null;
        // Clear results and selection before searching so stale rows and a stale selection never
        // show with the new keyword.
        _results = Array.Empty<TRow>();

        if (SearchOnEmptyKeyword || !string.IsNullOrWhiteSpace(_keyword))
        {
            await SearchAsync();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on every render until the keyword component exists, then only once; any focus error
        // is ignored.
        if (!_focusedOnce && _filterKeyword != null)
        {
            _focusedOnce = true;
            try
            {
                await _filterKeyword.FocusAsync();
            }
            catch
            {
                // フォーカス失敗は無視する
            }
        }

        // The keyboard controller is created once on the first render, because it needs the
        // container element in the DOM. It is bound to the row-up, row-down, submit and close
        // actions.
        if (firstRender)
        {
            _modalKeys = new NsModalGridKeysController(
                JS,
                ContainerSelector,
                new[] { "row-up", "row-down", "submit", "close" },
                OnModalGridHotkey,
                SearchInputSelector,
                null,
                true);
            await _modalKeys.InitAsync();
        }

        // The flag is cleared before the JS call, so a failed scroll is not retried on later
        // renders.
        if (_scrollCursorIntoView)
        {
            _scrollCursorIntoView = false;
            try
            {
                await JS.InvokeVoidAsync("nsGrid.scrollGridRowIntoView", GridHostSelector, "." + SelectedRowClass);
            }
            catch
            {
                // スクロール失敗は無視する
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The fallback is started but not awaited, so dispose does not wait for it and its
        // exceptions are not observed here.
        if (!_resolved && OnClosedWithoutSelection != null)
        {
            _ = OnClosedWithoutSelection();
        }

        if (_modalKeys != null)
        {
            // Releases the key subscription created in the first render.
            await _modalKeys.DisposeAsync();
        }
    }

    // ─── 検索 ──────────────────────

    private Task OnModeChanged(NsKeywordMode mode)
    {
        _mode = mode;
        // With SearchOnEmptyKeyword false and a blank keyword, a mode change only stores the mode.
        // OnKeywordChanged always searches, and SearchAsync itself yields an empty list in that
        // case.
        if (!SearchOnEmptyKeyword && string.IsNullOrWhiteSpace(_keyword))
        {
            return Task.CompletedTask;
        }
        return SearchAsync();
    }

    private Task OnKeywordChanged(string value)
    {
        _keyword = value;
        return SearchAsync();
    }

    private async Task SearchAsync()
    {
        // Example: keyword "a" starts gen 1, keyword "ab" starts gen 2. If gen 1 finishes later, 1
        // != 2, so its rows are discarded and the loading state stays on until gen 2 finishes.
        var gen = ++_searchGen;
        _loading = true;
        // Renders the loading indicator before awaiting Search.
        StateHasChanged();
        try
        {
            // The mode is mapped to the strings Search expects: All to "all", Any to "any". A null
            // keyword is passed as an empty string.
            IReadOnlyList<TRow> rows = SearchOnEmptyKeyword || !string.IsNullOrWhiteSpace(_keyword)
                ? await Search(_keyword ?? string.Empty, _mode == NsKeywordMode.All ? "all" : "any")
                : Array.Empty<TRow>();

            // 後発の検索が走っていれば古い結果は捨てる
            if (gen != _searchGen)
            {
                return;
            }

            _results = rows;
            if (_selected != null)
            {
                var key = KeyOf(_selected);
                // Keeps the selection on the row with the same key in the new results, or clears
                // it if that row is gone.
                _selected = rows.FirstOrDefault(r => KeyOf(r) == key);
            }
        }
        finally
        {
            // Only the newest search turns loading off. A failing Search still gets here through
            // finally before the exception leaves SearchAsync.
            if (gen == _searchGen)
            {
                _loading = false;
            }
            StateHasChanged();
        }
    }

    // ─── 選択・キー操作 ──────────────────────

    private void OnRowClick(DataGridRowClickEventArgs<TRow> e)
    {
        _selected = e.Item;
        // Detail 2 is the second click of a double click; the first click has already selected the
        // same row, so Confirm has something to confirm.
        if (e.MouseEventArgs.Detail == 2)
        {
            Confirm();
        }
    }

    /// <summary>グリッドの現在のソート順を反映した表示行。</summary>
    private List<TRow> DisplayRows
    {
        get
        {
            // Sort definitions are applied in Index order, so the lowest Index becomes the primary
            // key and later ones become ThenBy keys.
            var sorts = _spread?.InnerGrid?.SortDefinitions?.Values.OrderBy(d => d.Index).ToList();
            if (sorts == null || sorts.Count == 0)
            {
                return _results.ToList();
            }

            IOrderedEnumerable<TRow>? ordered = null;
            foreach (var sort in sorts)
            {
                // Definitions without a sort function are skipped; if every one is skipped, the
                // unsorted results are returned.
                if (sort.SortFunc == null)
                {
                    continue;
                }
                if (ordered == null)
                {
                    ordered = sort.Descending
                        ? _results.OrderByDescending(sort.SortFunc)
                        : _results.OrderBy(sort.SortFunc);
                }
                else
                {
                    ordered = sort.Descending
                        ? ordered.ThenByDescending(sort.SortFunc)
                        : ordered.ThenBy(sort.SortFunc);
                }
            }

            return ordered?.ToList() ?? _results.ToList();
        }
    }

    private void MoveCursor(int delta)
    {
        var rows = DisplayRows;
        if (rows.Count == 0)
        {
            return;
        }

        // -1 means nothing is selected, or the selected row is not among the displayed rows.
        var current = -1;
        if (_selected != null)
        {
            var key = KeyOf(_selected);
            current = rows.FindIndex(r => KeyOf(r) == key);
        }

        // Example with 5 rows: no selection and down gives index 0, no selection and up gives 4.
        // From index 4, down is clamped to 4, so there is no wrap-around.
        var next = current < 0
            ? (delta > 0 ? 0 : rows.Count - 1)
            : Math.Clamp(current + delta, 0, rows.Count - 1);
        _selected = rows[next];
        _scrollCursorIntoView = true;
    }

    /// <summary>
    /// Invoked from JS key handling, so the row-move cases re-render through InvokeAsync. Submit
    /// and close return early because they close the window instead.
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
            // Submit without a selection does nothing.
            case "submit":
                if (_selected != null)
                {
                    Confirm();
                }
                return;
            case "close":
                Cancel();
                return;
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>確定。自ウィンドウを閉じてから <see cref="OnSelected"/> へ選択行を渡す。</summary>
    private void Confirm()
    {
        if (_selected == null || OnSelected == null)
        {
            return;
        }

        var selected = _selected;
        // Set before closing, because closing disposes the page and DisposeAsync must not report a
        // close without selection.
        _resolved = true;
        // Runs on the renderer's dispatcher without being awaited: the window closes first, then
        // the caller receives the captured row, even if _selected changes afterwards.
        _ = InvokeAsync(async () =>
        {
            SubWindow.CloseWindow(WindowId);
            await OnSelected(selected);
        });
    }

    private void Cancel()
    {
        // Only closes the window; _resolved is still false, so disposal triggers
        // OnClosedWithoutSelection.
        SubWindow.CloseWindow(WindowId);
    }
}
