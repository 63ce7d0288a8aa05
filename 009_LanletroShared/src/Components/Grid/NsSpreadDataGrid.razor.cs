/*
 * Wraps a MudBlazor data grid whose columns are declared as child content, registered back through
 * a cascading sink, put in the requested order and rendered as template columns with read-only,
 * inline-edit or bulk-edit cells. Columns registered during a render only reach the grid after
 * OnAfterRender schedules one more render. Bulk edits are written into the row objects and
 * reported through OnBulkCellChanged, while inline edits go to EditBuffer. In facade bulk mode
 * cells start as light placeholders, and JS focus callbacks turn one row at a time into real
 * editors, with a generation counter cancelling stale work.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;

namespace Lanletro.Shared.Components.Grid;

public class NsSpreadDataGrid<TRow> : ComponentBase, INsGridColumnSink<TRow>, IAsyncDisposable
{
    /// <summary>
    /// Attribute added to every element built in code here, so that the component's scoped
    /// stylesheet selectors also match elements that this class builds by hand.
    /// </summary>
    private const string CssScope = "b-8rg35qmf21";
    /// <summary>
    /// Text box length limit used whenever a column leaves MaxLength null, in both bulk and inline
    /// text editors.
    /// </summary>
    private const int DefaultMaxLength = 524288;
    /// <summary>
    /// Identity label function given to dropdowns and combos of columns without SelectToLabel, so
    /// each stored value is shown as its own label.
    /// </summary>
    private static readonly Func<string, string> SameLabel = s => s;

    [Parameter] public IEnumerable<TRow> Items { get; set; } = Array.Empty<TRow>();
    [Parameter] public IReadOnlyList<string> Order { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Row copy that inline editors read and write; while it is null no cell is inline-editable,
    /// see ShouldEditCell.
    /// </summary>
    [Parameter] public TRow? EditBuffer { get; set; }
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// Decides which displayed rows show inline editors; those editors still bind to EditBuffer,
    /// not to the row passed in here.
    /// </summary>
    [Parameter] public Func<TRow, bool> IsRowEditing { get; set; } = _ => false;

    [Parameter] public RenderFragment? TrailingColumns { get; set; }
    [Parameter] public RenderFragment? LeadingColumns { get; set; }
    [Parameter] public RenderFragment? ColumnDefinitions { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<NsGridColumn<TRow>>> OnColumnsCollected { get; set; }

    [Parameter] public bool MultiSelection { get; set; }
    [Parameter] public bool SelectOnRowClick { get; set; }
    [Parameter] public bool Hover { get; set; } = true;
    [Parameter] public bool Dense { get; set; } = true;
    [Parameter] public bool Striped { get; set; } = true;
    [Parameter] public bool Bordered { get; set; } = true;
    [Parameter] public bool FixedHeader { get; set; }
    [Parameter] public string? Height { get; set; }

    // ヘッダー下縦線（既定 ON）: ヘッダーと先頭セルを分離する細線。false でオフ。
    [Parameter] public bool HeaderRuled { get; set; } = true;

    [Parameter] public SortMode SortMode { get; set; } = SortMode.Multiple;
    [Parameter] public bool ShowColumnOptions { get; set; } = true;
    [Parameter] public ResizeMode ColumnResizeMode { get; set; }

    /// <summary>
    /// Passed through to the inner grid with SelectedItemsChanged; this class itself never reads
    /// it.
    /// </summary>
    [Parameter] public HashSet<TRow> SelectedItems { get; set; } = new();
    [Parameter] public bool Loading { get; set; }
    [Parameter] public Color LoadingProgressColor { get; set; }

    [Parameter] public EventCallback<DataGridRowClickEventArgs<TRow>> RowClick { get; set; }
    [Parameter] public EventCallback<HashSet<TRow>> SelectedItemsChanged { get; set; }
    [Parameter] public Func<TRow, int, string>? RowClassFunc { get; set; }

    [Parameter] public bool BulkEdit { get; set; }
    [Parameter] public NsBulkEditMode BulkEditMode { get; set; }
    [Parameter] public EventCallback<TRow> OnBulkCellChanged { get; set; }
    /// <summary>
    /// These callbacks take the row and the column ItemId: CellHasError and CellClassFunc feed
    /// CellClassOf, CellErrorText feeds EditTooltipOf, and CellTooltip applies only to cells that
    /// are not being edited.
    /// </summary>
    [Parameter] public Func<TRow, string, bool>? CellHasError { get; set; }
    [Parameter] public Func<TRow, string, string?>? CellErrorText { get; set; }
    [Parameter] public Func<TRow, string, string?>? CellTooltip { get; set; }
    [Parameter] public Func<TRow, string, string?>? CellClassFunc { get; set; }
    /// <summary>
    /// Has an effect only together with RowKey; then the first ordered column carries a hidden span
    /// holding the row key.
    /// </summary>
    [Parameter] public bool RecordCursor { get; set; }
    [Parameter] public Func<TRow, string>? RowKey { get; set; }
    /// <summary>
    /// Handed to the JS sort UI on first render only; later changes are not picked up.
    /// </summary>
    [Parameter] public string? SortUiHostSelector { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Columns in registration order, unique by ItemId; display order is worked out again on each
    /// render from Order.
    /// </summary>
    private readonly List<NsGridColumn<TRow>> _collected = new();
    /// <summary>
    /// Null until the inner grid has rendered and its reference has been captured.
    /// </summary>
    private MudDataGrid<TRow>? _inner;
    public MudDataGrid<TRow>? InnerGrid => _inner;
    /// <summary>
    /// Set by AddColumn during a render and consumed by OnAfterRender, which turns it into one
    /// follow-up render.
    /// </summary>
    private bool _needsRerender;
    /// <summary>
    /// One reference shared by the sort UI and facade hydration registrations, created lazily and
    /// disposed in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<NsSpreadDataGrid<TRow>>? _selfRef;
    /// <summary>
    /// Selector the sort UI was started with; non-null means DisposeAsync has to ask JS to tear it
    /// down.
    /// </summary>
    private string? _sortUiInited;
    /// <summary>
    /// Outer div of the grid, passed to the JS hydration and focus functions.
    /// </summary>
    private ElementReference _root;

    // 方式Y: アクティブ行だけ本物 Blazor セルへ hydrate して ns-focusable / CE-host の輪郭を載せる。
    private bool _hydrInited;
    /// <summary>
    /// Row index, taken from _rowIndex, of the focused facade cell; -1 when no cell is active,
    /// including after every change in the row sequence.
    /// </summary>
    private int _activeRowIndex = -1;
    /// <summary>
    /// ItemId of the active column; together with _activeRowIndex it picks the single cell that is
    /// hydrated before the rest of its row.
    /// </summary>
    private string? _activeCol;
    /// <summary>
    /// Rows whose bulk cells render as real editors; OnFacadeFocus clears it before adding, so it
    /// holds at most one row.
    /// </summary>
    private readonly HashSet<int> _hydratedRows = new();
    /// <summary>
    /// Bumped by each slow-path OnFacadeFocus and by each row sequence change, so an older
    /// OnFacadeFocus resuming after a yield sees a newer number and stops.
    /// </summary>
    private int _focusGen;
    // 先読み/戻り hydrate の commit 後に、描画確定を待ってセル要素を再捕捉して輪郭を再適用するための保留。
    private int _pendingFocusRow = -1;
    private string? _pendingFocusCol;

    // 行→index 辞書（Items 変更検知時に再構築）。パラメータ再設定時のみ構築するのでレンダー毎のコストはない。
    private readonly Dictionary<TRow, int> _rowIndex = new();
    /// <summary>
    /// Copy of the row references from the last rebuild, compared by reference in OnParametersSet.
    /// </summary>
    private IReadOnlyList<TRow> _rowSnapshot = Array.Empty<TRow>();

    /// <summary>
    /// Column definitions are rendered inside a cascading value so their components can call
    /// AddColumn on this instance; the grid below is built from whatever _collected holds right
    /// now, which is why newly added columns need the follow-up render. Sequence numbers here and
    /// in the nested fragments are literals that Blazor's diff relies on, so each must stay
    /// constant for its source position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ColumnDefinitions is not null)
        {
            // IsFixed marks the cascaded value as never changing, so receivers are not tracked for
            // updates to it.
            builder.OpenComponent<CascadingValue<INsGridColumnSink<TRow>>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, ColumnDefinitions)));
            builder.CloseComponent();
        }

        var ordered = NsGridColumnOrder.Apply(_collected, Order);
        // Key built from the ordered ItemIds, e.g. columns a and b give "a-b" and after reordering
        // "b-a"; a changed key makes Blazor drop and recreate the inner grid rather than reuse it
        // with a different column set.
        var columnsKey = string.Join("-", ordered.Select(c => c.ItemId));
        // Only the first ordered column carries the record key, and only when RecordCursor is on
        // and RowKey is set; null turns the hidden span off in BuildCell.
        var keyColItemId = RecordCursor && RowKey is not null ? ordered.FirstOrDefault()?.ItemId : null;
        // With both flags on the class is "ns-spread-root ns-grid-header-ruled
        // ns-has-record-cursor".
        var rootClass = "ns-spread-root"
                        + (HeaderRuled ? " ns-grid-header-ruled" : "")
                        + (RecordCursor ? " ns-has-record-cursor" : "");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", rootClass);
        builder.AddAttribute(7, CssScope);
        builder.AddElementReferenceCapture(8, r => _root = r);
        builder.OpenComponent<MudDataGrid<TRow>>(9);
        builder.AddComponentParameter(10, "Items", Items);
        builder.AddComponentParameter(11, "Breakpoint", Breakpoint.None);
        builder.AddComponentParameter(12, "MultiSelection", MultiSelection);
        builder.AddComponentParameter(13, "SelectOnRowClick", SelectOnRowClick);
        builder.AddComponentParameter(14, "Hover", Hover);
        builder.AddComponentParameter(15, "Dense", Dense);
        builder.AddComponentParameter(16, "Striped", Striped);
        builder.AddComponentParameter(17, "Bordered", Bordered);
        builder.AddComponentParameter(18, "FixedHeader", FixedHeader);
        builder.AddComponentParameter(19, "Height", Height);
        builder.AddComponentParameter(20, "SortMode", SortMode);
        builder.AddComponentParameter(21, "ShowColumnOptions", ShowColumnOptions);
        builder.AddComponentParameter(22, "ColumnResizeMode", ColumnResizeMode);
        builder.AddComponentParameter(23, "Loading", Loading);
        builder.AddComponentParameter(24, "LoadingProgressColor", LoadingProgressColor);
        builder.AddComponentParameter(25, "RowClick", EventCallback.Factory.Create(this, RowClick));
        builder.AddComponentParameter(26, "RowClassFunc", RowClassFunc);
        builder.AddComponentParameter(27, "SelectedItems", SelectedItems);
        builder.AddComponentParameter(28, "SelectedItemsChanged", EventCallback.Factory.Create(this, SelectedItemsChanged));
        // Unmatched attributes from the caller go to the inner grid, not to the wrapper div.
        builder.AddMultipleAttributes(29, AdditionalAttributes);
        // The fragment captures the ordered list and key column id of this render.
        builder.AddAttribute(30, "Columns", (RenderFragment)(b => BuildColumns(b, ordered, keyColItemId)));
        builder.SetKey(columnsKey);
        builder.AddComponentReferenceCapture(198, r => _inner = (MudDataGrid<TRow>)r);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a selection column when MultiSelection is on, then LeadingColumns, one template column
    /// per ordered column, and TrailingColumns, in that order.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder, IReadOnlyList<NsGridColumn<TRow>> ordered, string? keyColItemId)
    {
        if (MultiSelection)
        {
            builder.OpenComponent<SelectColumn<TRow>>(31);
            builder.CloseComponent();
        }

        builder.AddContent(32, LeadingColumns);

        foreach (var col in ordered)
        {
            // Columns with a HelpKey get a custom header fed with title, help key, help page and
            // the required flag; others use the grid's default header from Title.
            RenderFragment<HeaderContext<TRow>>? header = string.IsNullOrEmpty(col.HelpKey)
                ? null
                : _ => hb =>
                {
                    hb.OpenComponent<NsGridHelpHeader>(33);
                    hb.AddComponentParameter(34, "Title", col.Title);
                    hb.AddComponentParameter(35, "HelpKey", col.HelpKey);
                    hb.AddComponentParameter(36, "HelpPage", col.HelpPage);
                    hb.AddComponentParameter(37, "Required", col.Required);
                    hb.CloseComponent();
                };

            builder.OpenComponent<TemplateColumn<TRow>>(38);
            builder.AddComponentParameter(39, "Title", col.Title);
            // Column options and filtering are off for every generated column; sorting is on only
            // when the column supplies SortBy.
            builder.AddComponentParameter(40, "ShowColumnOptions", (bool?)false);
            builder.AddComponentParameter(41, "Sortable", (bool?)(col.SortBy is not null));
            builder.AddComponentParameter(42, "SortBy", col.SortBy);
            builder.AddComponentParameter(43, "Filterable", (bool?)false);
            builder.AddComponentParameter(44, "Resizable", (bool?)true);
            builder.AddComponentParameter(45, "HeaderTemplate", header);
            builder.AddComponentParameter(46, "HeaderClass", HeaderClassOf(col));
            builder.AddComponentParameter(47, "CellClass", col.CssClass);
            // Evaluated by the grid for each row, combining the error and custom classes through
            // CellClassOf.
            builder.AddComponentParameter(48, "CellClassFunc", new Func<TRow, string>(item => CellClassOf(item, col.ItemId)));
            builder.AddAttribute(49, "CellTemplate", (RenderFragment<CellContext<TRow>>)(context => cb => BuildCell(cb, col, context, keyColItemId)));
            // Keyed by ItemId so reordering moves existing column components instead of rebuilding
            // them.
            builder.SetKey(col.ItemId);
            builder.CloseComponent();
        }

        builder.AddContent(197, TrailingColumns);
    }

    /// <summary>
    /// Picks one of four shapes for a cell: a facade placeholder, a real editor wrapped with
    /// data-row and data-col in facade mode, an inline editor wrapped with data-col, or bare
    /// content; the hidden record key span comes before any of them.
    /// </summary>
    private void BuildCell(RenderTreeBuilder builder, NsGridColumn<TRow> col, CellContext<TRow> context, string? keyColItemId)
    {
        var item = context.Item;

        // RowKey is non-null here because keyColItemId is only set when RowKey was.
        if (keyColItemId is not null && string.Equals(col.ItemId, keyColItemId, StringComparison.Ordinal))
        {
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "ns-record-key");
            builder.AddAttribute(52, "data-rowkey", RowKey!(item));
            builder.AddAttribute(53, "hidden");
            builder.AddAttribute(54, CssScope);
            builder.CloseElement();
        }

        // Bulk editing wins over inline editing, so a row that is both being edited and
        // bulk-editable shows bulk editors bound to the row itself.
        var bulkEdit = ShouldBulkEditCell(col, item);
        var inlineEdit = !bulkEdit && ShouldEditCell(col, item);
        var facadeMode = BulkEdit && BulkEditMode == NsBulkEditMode.Facade;
        // The row index is looked up only in facade mode; unknown rows get -1, which is never in
        // _hydratedRows because OnFacadeFocus only adds indexes of zero or more.
        var rowIndex = facadeMode ? RowIndexOf(item) : -1;
        var isActiveCell = facadeMode
                           && rowIndex == _activeRowIndex
                           && string.Equals(col.ItemId, _activeCol, StringComparison.Ordinal);
        // The active cell counts as hydrated before its row is in _hydratedRows, so the first
        // render in OnFacadeFocus shows one real editor and the second the whole row.
        var hydrated = facadeMode && (_hydratedRows.Contains(rowIndex) || isActiveCell);
        // Only bulk-editable cells get a facade; read-only cells in facade mode render their
        // normal content inside ns-bulk-cell.
        var showFacade = facadeMode && bulkEdit && !hydrated;

        // CellTooltip applies only to read-only cells; editors take their tooltip from
        // EditTooltipOf or the column.
        var cellTip = bulkEdit || inlineEdit ? null : CellTooltip?.Invoke(item, col.ItemId);
        // Empty text becomes null so the title attribute is left out, as Blazor omits attributes
        // whose value is null.
        if (string.IsNullOrEmpty(cellTip))
        {
            cellTip = null;
        }

        // Facade cells build no content fragment, since they show plain text instead of an editor.
        RenderFragment? content = showFacade
            ? null
            : b => BuildCellContent(b, col, item, bulkEdit, inlineEdit, isActiveCell, cellTip);

        if (showFacade)
        {
            var variant = FacadeVariant(col);
            var text = col.Display(item);
            // Only select facades count as filled, e.g. a dropdown facade showing "A" gets
            // ns-facade--filled and a clear button, while a text facade with text gets neither.
            var filled = variant == "select" && !string.IsNullOrWhiteSpace(text);
            var facadeClass = "ns-facade ns-facade--" + variant + (filled ? " ns-facade--filled" : "");

            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", facadeClass);
            // Tabindex makes the placeholder focusable, and data-row and data-col give JS the
            // logical cell it reports back to OnFacadeFocus.
            builder.AddAttribute(170, "tabindex", "0");
            builder.AddAttribute(171, "data-row", rowIndex);
            builder.AddAttribute(172, "data-col", col.ItemId);
            builder.AddAttribute(173, CssScope);
            builder.OpenElement(174, "span");
            builder.AddAttribute(175, "class", "ns-facade-text");
            builder.AddAttribute(176, CssScope);
            builder.AddContent(177, text);
            builder.CloseElement();
            if (filled)
            {
                builder.OpenElement(178, "span");
                builder.AddAttribute(179, "class", "ns-facade-clear");
                builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFacadeClear(col, item)));
                // Stopping click propagation keeps the clear click away from cell and row
                // handlers; preventing the mousedown default keeps the browser from moving focus
                // to the span, and stopping its propagation keeps parent listeners from seeing it.
                builder.AddEventStopPropagationAttribute(181, "onclick", true);
                builder.AddEventPreventDefaultAttribute(182, "onmousedown", true);
                builder.AddEventStopPropagationAttribute(183, "onmousedown", true);
                builder.AddAttribute(184, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // Facade mode with a hydrated or read-only cell: content sits in ns-bulk-cell with the
        // same data attributes so JS can still find it by row and column.
        if (facadeMode)
        {
            builder.OpenElement(185, "div");
            builder.AddAttribute(186, "class", "ns-bulk-cell");
            builder.AddAttribute(187, "data-row", rowIndex);
            builder.AddAttribute(188, "data-col", col.ItemId);
            builder.AddAttribute(189, CssScope);
            builder.AddContent(190, content);
            builder.CloseElement();
            return;
        }

        if (inlineEdit)
        {
            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "ns-inline-cell");
            builder.AddAttribute(193, "data-col", col.ItemId);
            builder.AddAttribute(194, CssScope);
            builder.AddContent(195, content);
            builder.CloseElement();
            return;
        }

        // Read-only cell outside facade mode: the display content with no wrapper.
        builder.AddContent(196, content);
    }

    /// <summary>
    /// Tries editor shapes in a fixed order and returns at the first match: bulk string select,
    /// bulk date, bulk text, bulk int select, bulk number, then the inline shapes with a searchable
    /// combo before the plain string dropdown and no date editor, and finally read-only text. A
    /// column with both a string and an int accessor pair therefore gets the text editor.
    /// </summary>
    private void BuildCellContent(RenderTreeBuilder builder, NsGridColumn<TRow> col, TRow item, bool bulkEdit, bool inlineEdit, bool isActiveCell, string? cellTip)
    {
        // Bulk editors read and write the row item; each change goes through an OnBulkSet method,
        // which skips unchanged values and then raises OnBulkCellChanged.
        if (bulkEdit && col.SelectItemsProvider is not null && col.Get is not null && col.Set is not null)
        {
            builder.OpenComponent<NsDropDown<string>>(55);
            builder.AddComponentParameter(56, "Value", col.Get(item) ?? string.Empty);
            builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => OnBulkSetText(col, item, v ?? string.Empty)));
            builder.AddComponentParameter(58, "Items", col.SelectItemsProvider());
            builder.AddComponentParameter(59, "ToLabel", col.SelectToLabel ?? SameLabel);
            builder.AddComponentParameter(60, "KeyShortcuts", col.SelectKeyShortcuts);
            builder.AddComponentParameter(61, "Tooltip", col.Tooltip);
            // Only the active facade cell opens automatically, so the rest of the hydrated row
            // stays closed.
            builder.AddComponentParameter(62, "AutoOpen", isActiveCell);
            builder.AddComponentParameter(63, "Dense", true);
            builder.AddComponentParameter(64, "Clearable", true);
            builder.AddComponentParameter(65, "Width", "100%");
            builder.AddComponentParameter(66, "Height", "30px");
            builder.CloseComponent();
            return;
        }

        // Checked before the text box, so a column with both date and string accessors edits as a
        // date in bulk mode.
        if (bulkEdit && col.DateGet is not null && col.DateSet is not null)
        {
            builder.OpenComponent<NsDate>(67);
            builder.AddComponentParameter(68, "Value", col.DateGet(item));
            builder.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this,
                v => OnBulkSetDate(col, item, v)));
            builder.AddComponentParameter(70, "ShowJapaneseToggle", false);
            builder.AddComponentParameter(71, "Width", "100%");
            builder.AddComponentParameter(72, "Height", "30px");
            builder.CloseComponent();
            return;
        }

        if (bulkEdit && col.Get is not null && col.Set is not null)
        {
            builder.OpenComponent<NsTextBox>(73);
            builder.AddComponentParameter(74, "Value", col.Get(item));
            builder.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => OnBulkSetText(col, item, v ?? string.Empty)));
            builder.AddComponentParameter(76, "Width", "100%");
            builder.AddComponentParameter(77, "MaxLength", col.MaxLength ?? DefaultMaxLength);
            builder.AddComponentParameter(78, "LengthMode", col.LengthMode);
            builder.AddComponentParameter(79, "ImeMode", col.ImeMode);
            builder.AddComponentParameter(80, "InputFilter", col.InputFilter);
            builder.AddComponentParameter(81, "Tooltip", col.Tooltip);
            builder.CloseComponent();
            return;
        }

        if (bulkEdit && col.IntSelectOptions is not null && col.IntGet is not null && col.IntSet is not null)
        {
            // Options are computed once per row and shared by Items and ToLabel; a value missing
            // from them shows empty text, e.g. options 1 "A" and 2 "B" show 3 as "".
            var opts = col.IntSelectOptions(item);
            builder.OpenComponent<NsDropDown<int>>(82);
            builder.AddComponentParameter(83, "Value", col.IntGet(item));
            builder.AddComponentParameter(84, "ValueChanged", EventCallback.Factory.Create<int>(this,
                v => OnBulkSetInt(col, item, v)));
            builder.AddComponentParameter(85, "Items", opts.Select(o => o.Value).ToList());
            builder.AddComponentParameter(86, "ToLabel", new Func<int, string>(v => opts.FirstOrDefault(o => o.Value == v)?.Label ?? string.Empty));
            builder.AddComponentParameter(87, "AutoOpen", isActiveCell);
            builder.AddComponentParameter(88, "Dense", true);
            builder.AddComponentParameter(89, "Clearable", true);
            builder.AddComponentParameter(90, "Width", "100%");
            builder.AddComponentParameter(91, "Height", "30px");
            builder.CloseComponent();
            return;
        }

        if (bulkEdit && col.IntGet is not null && col.IntSet is not null)
        {
            builder.OpenComponent<NsNumber>(92);
            builder.AddComponentParameter(93, "Value", (decimal?)col.IntGet(item));
            // A cleared number arrives as null and is stored as 0.
            builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<decimal?>(this,
                v => OnBulkSetInt(col, item, (int)v.GetValueOrDefault())));
            builder.AddComponentParameter(95, "Width", "100%");
            builder.AddComponentParameter(96, "DecimalPlaces", (int?)0);
            // Minimum 0 with AllowMinus off keeps entered values at zero or above.
            builder.AddComponentParameter(97, "MinValue", (decimal?)0m);
            builder.AddComponentParameter(98, "AllowMinus", false);
            builder.AddComponentParameter(99, "IntegerDigits", col.IntegerDigits);
            builder.AddComponentParameter(100, "Tooltip", col.Tooltip);
            builder.CloseComponent();
            return;
        }

        // Inline editors bind to EditBuffer, not to the displayed row, and call the column setters
        // directly without a change check or OnBulkCellChanged.
        if (inlineEdit && col.SelectItemsProvider is not null && col.Get is not null && col.Set is not null && col.SelectSearchable)
        {
            builder.OpenComponent<NsCombo<string>>(101);
            // EditBuffer is non-null here because ShouldEditCell requires it.
            builder.AddComponentParameter(102, "Value", col.Get(EditBuffer!) ?? string.Empty);
            builder.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => col.Set(EditBuffer!, v ?? string.Empty)));
            builder.AddComponentParameter(104, "Items", col.SelectItemsProvider());
            builder.AddComponentParameter(105, "ToLabel", col.SelectToLabel ?? SameLabel);
            builder.AddComponentParameter(106, "SearchAliases", col.SelectKeyShortcuts);
            // The tooltip asks CellErrorText about the displayed row while the value comes from
            // EditBuffer.
            builder.AddComponentParameter(107, "Tooltip", EditTooltipOf(col, item));
            builder.AddComponentParameter(108, "Class", "ns-combo-cell");
            builder.AddComponentParameter(109, "Dense", true);
            builder.AddComponentParameter(110, "Clearable", false);
            builder.AddComponentParameter(111, "Width", "100%");
            builder.AddComponentParameter(112, "Height", "30px");
            builder.CloseComponent();
            return;
        }

        if (inlineEdit && col.SelectItemsProvider is not null && col.Get is not null && col.Set is not null)
        {
            builder.OpenComponent<NsDropDown<string>>(113);
            builder.AddComponentParameter(114, "Value", col.Get(EditBuffer!) ?? string.Empty);
            builder.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => col.Set(EditBuffer!, v ?? string.Empty)));
            builder.AddComponentParameter(116, "Items", col.SelectItemsProvider());
            builder.AddComponentParameter(117, "ToLabel", col.SelectToLabel ?? SameLabel);
            builder.AddComponentParameter(118, "KeyShortcuts", col.SelectKeyShortcuts);
            builder.AddComponentParameter(119, "Tooltip", EditTooltipOf(col, item));
            builder.AddComponentParameter(120, "Dense", true);
            builder.AddComponentParameter(121, "Clearable", true);
            builder.AddComponentParameter(122, "Width", "100%");
            builder.AddComponentParameter(123, "Height", "30px");
            builder.CloseComponent();
            return;
        }

        if (inlineEdit && col.Get is not null && col.Set is not null)
        {
            builder.OpenComponent<NsTextBox>(124);
            builder.AddComponentParameter(125, "Value", col.Get(EditBuffer!));
            builder.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => col.Set(EditBuffer!, v ?? string.Empty)));
            builder.AddComponentParameter(127, "Width", "100%");
            builder.AddComponentParameter(128, "MaxLength", col.MaxLength ?? DefaultMaxLength);
            builder.AddComponentParameter(129, "LengthMode", col.LengthMode);
            builder.AddComponentParameter(130, "ImeMode", col.ImeMode);
            builder.AddComponentParameter(131, "InputFilter", col.InputFilter);
            builder.AddComponentParameter(132, "Tooltip", EditTooltipOf(col, item));
            builder.CloseComponent();
            return;
        }

        if (inlineEdit && col.IntSelectOptions is not null && col.IntGet is not null && col.IntSet is not null)
        {
            // Options are built from EditBuffer, so they follow the values being edited in it.
            var editOpts = col.IntSelectOptions(EditBuffer!);
            builder.OpenComponent<NsDropDown<int>>(133);
            builder.AddComponentParameter(134, "Value", col.IntGet(EditBuffer!));
            builder.AddComponentParameter(135, "ValueChanged", EventCallback.Factory.Create<int>(this,
                v => col.IntSet(EditBuffer!, v)));
            builder.AddComponentParameter(136, "Items", editOpts.Select(o => o.Value).ToList());
            builder.AddComponentParameter(137, "ToLabel", new Func<int, string>(v => editOpts.FirstOrDefault(o => o.Value == v)?.Label ?? string.Empty));
            builder.AddComponentParameter(138, "Tooltip", EditTooltipOf(col, item));
            builder.AddComponentParameter(139, "Dense", true);
            builder.AddComponentParameter(140, "Clearable", true);
            builder.AddComponentParameter(141, "Width", "100%");
            builder.AddComponentParameter(142, "Height", "30px");
            builder.CloseComponent();
            return;
        }

        if (inlineEdit && col.IntGet is not null && col.IntSet is not null)
        {
            builder.OpenComponent<NsNumber>(143);
            builder.AddComponentParameter(144, "Value", (decimal?)col.IntGet(EditBuffer!));
            builder.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<decimal?>(this,
                v => col.IntSet(EditBuffer!, (int)v.GetValueOrDefault())));
            builder.AddComponentParameter(146, "Width", "100%");
            builder.AddComponentParameter(147, "DecimalPlaces", (int?)0);
            builder.AddComponentParameter(148, "MinValue", (decimal?)0m);
            builder.AddComponentParameter(149, "AllowMinus", false);
            builder.AddComponentParameter(150, "IntegerDigits", col.IntegerDigits);
            builder.AddComponentParameter(151, "Tooltip", EditTooltipOf(col, item));
            builder.CloseComponent();
            return;
        }

        // Read-only display: centre and right alignment use a div that also carries the tooltip;
        // left-aligned cells get an ellipsis span only when there is a tooltip, and bare text
        // otherwise.
        if (col.Align == NsGridAlign.Center)
        {
            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "style", "text-align:center;");
            builder.AddAttribute(154, "title", cellTip);
            builder.AddAttribute(155, CssScope);
            builder.AddContent(156, col.Display(item));
            builder.CloseElement();
            return;
        }

        if (col.Align == NsGridAlign.Right)
        {
            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "style", "text-align:right;");
            builder.AddAttribute(159, "title", cellTip);
            builder.AddAttribute(160, CssScope);
            builder.AddContent(161, col.Display(item));
            builder.CloseElement();
            return;
        }

        if (!string.IsNullOrEmpty(cellTip))
        {
            builder.OpenElement(162, "span");
            builder.AddAttribute(163, "title", cellTip);
            builder.AddAttribute(164, "style", "display:inline-block; width:100%; overflow:hidden; text-overflow:ellipsis; white-space:nowrap; vertical-align:middle;");
            builder.AddAttribute(165, CssScope);
            builder.AddContent(166, col.Display(item));
            builder.CloseElement();
            return;
        }

        builder.AddContent(167, col.Display(item));
    }

    /// <summary>
    /// Position of the row in the last rebuilt sequence, or -1 for null or unknown rows; the
    /// dictionary uses TRow's default equality, so rows that compare equal share the first index.
    /// </summary>
    private int RowIndexOf(TRow item)
    {
        return item is not null && _rowIndex.TryGetValue(item, out var i) ? i : -1;
    }

    protected override void OnParametersSet()
    {
        // Items が同一参照でも行参照の並びを比べ、変わらなければ索引とアクティブ状態を保ち、
        // 変われば作り直す。
        // Items is materialised once so that the snapshot compare and the index both walk the same
        // sequence. A list that is already an IReadOnlyList is kept by reference, not copied.
        var current = Items as IReadOnlyList<TRow> ?? Items?.ToList() ?? (IReadOnlyList<TRow>)Array.Empty<TRow>();
        // Same references in the same order keep the index, active cell and hydrated row, so
        // parameter updates do not drop hydrated editors.
        if (SameRowSequence(_rowSnapshot, current))
        {
            return;
        }

        // The snapshot is a copy, so rows later added to or moved within the same list still differ
        // from it.
        _rowSnapshot = current.ToList();
        _rowIndex.Clear();
        var i = 0;
        foreach (var row in current)
        {
            // Null rows are skipped and duplicates keep their first position, but i advances for
            // each entry, e.g. A, null, A indexes A as 0.
            if (row is not null && !_rowIndex.ContainsKey(row))
            {
                _rowIndex[row] = i;
            }
            i++;
        }

        // A changed sequence voids every stored index, so the active cell and hydrated row are
        // dropped and _focusGen is bumped to stop any OnFacadeFocus still between its renders.
        _activeRowIndex = -1;
        _activeCol = null;
        _focusGen++;
        _hydratedRows.Clear();
    }

    /// <summary>
    /// Same length and same reference at each position; Equals overrides play no part, e.g. A, B
    /// against B, A is different.
    /// </summary>
    private static bool SameRowSequence(IReadOnlyList<TRow> a, IReadOnlyList<TRow> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        for (var idx = 0; idx < a.Count; idx++)
        {
            if (!ReferenceEquals(a[idx], b[idx]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Called through the cascaded sink; a column whose ItemId is already present is ignored, so
    /// the first registration stays in effect, and each new column only marks that another render
    /// is needed.
    /// </summary>
    public void AddColumn(NsGridColumn<TRow> column)
    {
        if (_collected.Any(c => c.ItemId == column.ItemId))
        {
            return;
        }

        _collected.Add(column);
        _needsRerender = true;
    }

    /// <summary>
    /// Turns a render that added columns into one follow-up render so the grid is rebuilt with
    /// them.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (!_needsRerender)
        {
            return;
        }

        // Cleared before StateHasChanged so the follow-up render adds no further round unless new
        // ItemIds arrive.
        _needsRerender = false;
        StateHasChanged();

        if (OnColumnsCollected.HasDelegate)
        {
            // Not awaited, and given a copy so later AddColumn calls do not change the receiver's
            // list.
            _ = OnColumnsCollected.InvokeAsync(_collected.ToList());
        }
    }

    /// <summary>
    /// Three independent steps: start the sort UI on first render, start or stop facade hydration
    /// as BulkEdit and BulkEditMode change, and apply a pending focus after a hydration render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !string.IsNullOrEmpty(SortUiHostSelector))
        {
            // Stored so disposal uses the same selector even if the parameter changes later.
            _sortUiInited = SortUiHostSelector;
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initSortUi", _sortUiInited, _selfRef);
        }

        // 方式Y: Facade モードのときだけアクティブ検出を JS 側で起動する。
        var needFocus = BulkEdit && BulkEditMode == NsBulkEditMode.Facade;
        // _hydrInited makes each mode change cause a single init or dispose call instead of one
        // per render.
        if (needFocus && !_hydrInited)
        {
            _hydrInited = true;
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initFacadeHydration", _root, _selfRef);
        }
        else if (!needFocus && _hydrInited)
        {
            // Facade モードを外れたら破棄する。
            _hydrInited = false;
            // Errors from the dispose call are ignored so rendering continues.
            try { await JS.InvokeVoidAsync("nsGrid.disposeFacadeHydration", _root); } catch { }
        }

        // 先読み/戻り hydrate の commit 描画が確定したので、セル要素を再捕捉して ns-focusable / CE-host の輪郭を再適用する。
        // 値のコミットはしない。
        if (_pendingFocusRow >= 0)
        {
            // Cleared before the await so the pending focus is applied once.
            var row = _pendingFocusRow;
            var col = _pendingFocusCol;
            _pendingFocusRow = -1;
            _pendingFocusCol = null;
            try { await JS.InvokeVoidAsync("nsGrid.focusLogicalCell", _root, row, col); } catch { }
        }
    }

    // 方式Y: JS のフォーカス検出から呼ばれ、アクティブ行を hydrate する。
    [JSInvokable]
    public async Task OnFacadeFocus(int active, string col)
    {
        // active<0 や hydrate 済みの行では再描画せず、必要ならフォーカスだけ移す。
        if (active < 0 || active == _activeRowIndex || _hydratedRows.Contains(active))
        {
            // Fast path for a negative index, the active row or an already hydrated row: no
            // render, focus moves only when row or column differ from the active ones, and JS is
            // always told hydration is over.
            if (active >= 0 && col is not null && (active != _activeRowIndex || !string.Equals(col, _activeCol, StringComparison.Ordinal)))
            {
                // Only the column is updated; _activeRowIndex keeps the row set by the last
                // slow-path call.
                _activeCol = col;
                JS.InvokeVoidAsync("nsGrid.focusLogicalCell", _root, active, col);
            }
            JS.InvokeVoidAsync("nsGrid.setHydrating", false);
            return;
        }

        // Slow path: this generation identifies the call, and a later call or a row change bumps
        // _focusGen so this one stops after its yield.
        var gen = ++_focusGen;
        _activeRowIndex = active;
        _activeCol = col;
        // Hydrating is set true before the two renders and set false in finally, bracketing them
        // for JS.
        JS.InvokeVoidAsync("nsGrid.setHydrating", true);
        try
        {
            // Clearing first leaves only the active cell hydrated in the first render; the pending
            // fields make OnAfterRenderAsync refocus that cell after it renders.
            _hydratedRows.Clear();
            _pendingFocusRow = active;
            _pendingFocusCol = col;
            StateHasChanged();
            // Lets the first render go ahead before the whole row is hydrated.
            await Task.Yield();
            // A newer focus or row change came in while yielding, so this row is abandoned and the
            // newer call owns the hydrating flag.
            if (gen != _focusGen)
            {
                return;
            }
            // Second render: every bulk cell of the row becomes a real editor.
            _hydratedRows.Add(active);
            StateHasChanged();
            await Task.Yield();
        }
        finally
        {
            // Only the latest call clears the flag, so a superseded call cannot end a newer call's
            // hydration early.
            if (gen == _focusGen)
            {
                JS.InvokeVoidAsync("nsGrid.setHydrating", false);
            }
        }
    }

    // ソート解除「×」押下: _inner の列(Title→PropertyName)から PropertyName を解決して
    // MudDataGrid 公開 API（RemoveSortAsync）で解除する。
    [JSInvokable]
    public async Task OnSortClearRequested(int index, string title)
    {
        // Called from the JS sort UI with a column position and title; does nothing when the grid,
        // the column or its PropertyName is missing.
        if (_inner is null)
        {
            return;
        }

        var columns = _inner.RenderedColumns;
        if (columns is null || index < 0 || index >= columns.Count)
        {
            return;
        }

        // The index is used only if its title matches; otherwise the first column with that title
        // is taken, and if none has it the indexed column stays, e.g. index 2 titled "Name" with
        // title "Code" picks the first "Code" column.
        var col = columns[index];
        if (!string.Equals(col.Title, title, StringComparison.Ordinal))
        {
            col = columns.FirstOrDefault(c => string.Equals(c.Title, title, StringComparison.Ordinal)) ?? col;
        }

        var property = col.PropertyName;
        if (string.IsNullOrEmpty(property))
        {
            return;
        }

        await _inner.RemoveSortAsync(property);
    }

    /// <summary>
    /// Stops the JS sort UI and hydration where they were started, ignoring JS errors, then
    /// disposes the shared object reference so JS can no longer call back into this instance.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_sortUiInited is not null)
        {
            try { await JS.InvokeVoidAsync("nsGrid.disposeSortUi", _sortUiInited); } catch { }
        }
        if (_hydrInited)
        {
            try { await JS.InvokeVoidAsync("nsGrid.disposeFacadeHydration", _root); } catch { }
        }
        _selfRef?.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Adds ns-col-required only for required columns without a HelpKey, since help headers receive
    /// Required themselves; e.g. CssClass "w-sm" gives "w-sm ns-col-required" and an empty CssClass
    /// gives "ns-col-required".
    /// </summary>
    private static string HeaderClassOf(NsGridColumn<TRow> col)
    {
        if (!col.Required || !string.IsNullOrEmpty(col.HelpKey))
        {
            return col.CssClass;
        }

        return string.IsNullOrEmpty(col.CssClass)
            ? "ns-col-required"
            : $"{col.CssClass} ns-col-required";
    }

    // 入力セル（エラー枠が付く）上のホスト title は既定だと CellErrorText に置き換わり
    // 静的説明が消える。設定があれば説明を保ったままエラーを併記する。
    private string? EditTooltipOf(NsGridColumn<TRow> col, TRow item)
    {
        // Tooltip "Code" with error "Required" gives "Code\nRequired"; with no tooltip only the
        // error is shown, and with no error the tooltip is returned, possibly null.
        var err = CellErrorText?.Invoke(item, col.ItemId);
        if (string.IsNullOrEmpty(err))
        {
            return col.Tooltip;
        }

        return string.IsNullOrEmpty(col.Tooltip)
            ? err
            : $"{col.Tooltip}\n{err}";
    }

    /// <summary>
    /// Joins the error class and the custom class with a space, error first, e.g.
    /// "ns-bulk-cell-error warn"; no error and a null custom class give an empty string.
    /// </summary>
    private string CellClassOf(TRow item, string colItemId)
    {
        var error = CellHasError is not null && CellHasError(item, colItemId) ? "ns-bulk-cell-error" : null;
        var custom = CellClassFunc?.Invoke(item, colItemId);
        if (string.IsNullOrEmpty(error))
        {
            return custom ?? string.Empty;
        }

        return string.IsNullOrEmpty(custom) ? error : $"{error} {custom}";
    }

    /// <summary>
    /// Select wins over date and number, so a column with both IntSelectOptions and IntGet shows a
    /// select placeholder; anything else is text.
    /// </summary>
    private static string FacadeVariant(NsGridColumn<TRow> col)
    {
        if (col.SelectItemsProvider is not null || col.IntSelectOptions is not null)
        {
            return "select";
        }

        return col.DateGet is not null ? "date" : col.IntGet is not null ? "number" : "text";
    }

    /// <summary>
    /// Needs a non-null EditBuffer, the displayed row marked as editing, a column editable for
    /// EditBuffer with IsNew, and a string or int accessor pair; date accessors alone do not
    /// qualify.
    /// </summary>
    private bool ShouldEditCell(NsGridColumn<TRow> col, TRow rowItem)
    {
        return EditBuffer is not null
               && IsRowEditing(rowItem)
               && col.Editable(new NsGridEditContext<TRow> { Row = EditBuffer, IsNew = IsNew })
               && (col.Get is not null && col.Set is not null || col.IntGet is not null && col.IntSet is not null);
    }

    /// <summary>
    /// Clear button action: string selects get empty text, int selects get 0, and other columns are
    /// left as they are.
    /// </summary>
    private System.Threading.Tasks.Task OnFacadeClear(NsGridColumn<TRow> col, TRow row)
    {
        if (col.SelectItemsProvider is not null)
        {
            return OnBulkSetText(col, row, string.Empty);
        }

        return col.IntSelectOptions is not null ? OnBulkSetInt(col, row, 0) : System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Judged on the row itself with IsNew false, and accepts a string, int or date accessor pair.
    /// </summary>
    private bool ShouldBulkEditCell(NsGridColumn<TRow> col, TRow rowItem)
    {
        return BulkEdit
               && col.Editable(new NsGridEditContext<TRow> { Row = rowItem, IsNew = false })
               && (col.Get is not null && col.Set is not null
                   || col.IntGet is not null && col.IntSet is not null
                   || col.DateGet is not null && col.DateSet is not null);
    }

    /// <summary>
    /// Compares before writing, so choosing the current value neither writes nor raises
    /// OnBulkCellChanged; a stored null and a new empty string count as equal.
    /// </summary>
    private async System.Threading.Tasks.Task OnBulkSetText(NsGridColumn<TRow> col, TRow row, string value)
    {
        if (string.Equals(col.Get!(row) ?? string.Empty, value ?? string.Empty, StringComparison.Ordinal))
        {
            return;
        }

        col.Set!(row, value ?? string.Empty);
        if (OnBulkCellChanged.HasDelegate)
        {
            await OnBulkCellChanged.InvokeAsync(row);
        }
    }

    private async System.Threading.Tasks.Task OnBulkSetInt(NsGridColumn<TRow> col, TRow row, int value)
    {
        // Writing 0 to a cell already at 0, as clearing an empty int select does, is a no-op.
        if (col.IntGet!(row) == value)
        {
            return;
        }

        col.IntSet!(row, value);
        if (OnBulkCellChanged.HasDelegate)
        {
            await OnBulkCellChanged.InvokeAsync(row);
        }
    }

    // 日付セル。DateGet/DateSet 未指定列には無影響。
    private async System.Threading.Tasks.Task OnBulkSetDate(NsGridColumn<TRow> col, TRow row, DateTime? value)
    {
        // Nullable comparison, so clearing a date that is already empty changes nothing and raises
        // no event.
        if (col.DateGet!(row) == value)
        {
            return;
        }

        col.DateSet!(row, value);
        if (OnBulkCellChanged.HasDelegate)
        {
            await OnBulkCellChanged.InvokeAsync(row);
        }
    }
}
