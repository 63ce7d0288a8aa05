/*
 * Renders a collapsible menu section: a header with icon, title, favorite star and chevron, and
 * when open a body of category blocks arranged to fit the container width. The body is built in
 * two passes. The first render draws every block hidden, OnAfterRenderAsync reads their sizes and
 * the container width through JS, then either CalculateColumnsLayout or CalculateGridLayout stores
 * the arrangement before a second render draws it. The measured sizes are kept so that a JS resize
 * observer can re-run the layout through OnContainerResized without measuring again. Closing the
 * section or changing the UI scale clears all measured state so the next open measures afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Models;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.Home.Features.Menu.Components;

/// <summary>
/// The render tree is written by hand rather than from markup. IDisposable is needed to detach from
/// the settings event and to release the object reference handed to JS.
/// </summary>
public class MenuAccordion : ComponentBase, IDisposable
{
    /// <summary>
    /// Pixel spacing used by both layout calculations between columns or grid items. At the 16px
    /// root size the CSS assumes, it equals the 0.625rem gaps in the styles, so computed widths
    /// agree with the rendered spacing.
    /// </summary>
    private const int Gap = 10;

    /// <summary>
    /// The class names here must match those set in BuildAccordion. .menu-measure uses visibility
    /// hidden with absolute positioning so the measuring pass still lays blocks out at real size
    /// without showing them or pushing content.
    /// </summary>
    private const string StyleMarkup = @"<style>
    /* 長さ系は rem ベース (1rem = 16px、nsApp.setScale で html font-size が動く)。
       border 幅・border-radius は固定 px (縮小ぼやけ + 拡大時の不釣合な太さ回避)。色は絶対値。
       旧実装の calc(50px * var(--ui-scale)) / calc(14px * var(--ui-scale)) は親 (MenuWidget) から
       Scale が渡ってこないデッドコードだった。rem だけで素直にスケール連動するため撤去済み。 */
    .menu-accordion-wrapper {
        width: 100%;
        font-family: ""Meiryo"", sans-serif;
    }

    .accordion-header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding: 0.5rem 1rem;     /* 8px 16px */
        height: 3.125rem;         /* 50px (rem 化でスケール連動) */
        cursor: pointer;
        background-color: #F0F3FA;
        border: 1px solid lightgray;
        border-radius: 4px;
        transition: background-color 0.2s;
    }

        .accordion-header:hover {
            background-color: #E1E6F2;
        }

        .accordion-header.disabled {
            pointer-events: none;
            cursor: default;
            background-color: #f5f5f5;
            color: #aaa;
            border-color: #ddd;
        }

            .accordion-header.disabled .accordion-title {
                color: #aaa;
            }

            .accordion-header.disabled .icon-mask {
                background-color: #aaa !important;
            }

    .left-section {
        display: flex;
        align-items: center;
        gap: 0.625rem;            /* 10px */
    }

    .accordion-title {
        font-size: 0.875rem;      /* 14px (rem 化でスケール連動) */
        font-weight: bold;
        color: #333;
    }

    .favorite-icon {
        opacity: 0;
        transition: opacity 0.2s;
        cursor: pointer;
    }

    .accordion-header:hover .favorite-icon,
    .accordion-header.is-favorite .favorite-icon {
        opacity: 1;
    }

    .right-section {
        display: flex;
        align-items: center;
    }

    .menu-content {
        padding: 0.625rem 1rem;   /* 10px 16px */
    }

    .menu-measure {
        visibility: hidden;
        position: absolute;
    }

    /* ── Columns パターン ── */
    .menu-columns-container {
        display: flex;
        flex-direction: row;
        gap: 0.625rem;
        align-items: start;
    }

    .menu-column {
        display: flex;
        flex-direction: column;
        gap: 0.625rem;
    }

    /* ── Grid パターン ── */
    .menu-grid-row {
        display: flex;
        flex-direction: row;
        gap: 0.625rem;
        align-items: start;
        margin-bottom: 0.625rem;
    }

    .menu-grid-item {
        flex: 0 0 auto;
        white-space: nowrap;
        box-sizing: border-box;
    }
</style>";

    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter]
    public string Title { get; set; } = "";

    [Parameter]
    public string DomainId { get; set; } = "";

    [Parameter]
    public IconKey IconKey { get; set; }

    /// <summary>
    /// メニュー項目の列パターン（fmAccHome2.frm 由来）
    /// Grid パターン（自然流し込み）または Columns パターン（厳格バランス）
    /// </summary>
    [Parameter]
    public MenuLayoutPattern LayoutPattern { get; set; } = MenuLayoutPattern.AlignedGrid;

    [Parameter]
    public bool IsFavorite { get; set; }

    /// <summary>
    /// When null, the body is not drawn even while open. When empty, the measuring pass renders an
    /// empty hidden block and OnAfterRenderAsync never measures, because it requires at least one
    /// category.
    /// </summary>
    [Parameter]
    public IReadOnlyList<HomeMenuCategory>? Categories { get; set; }

    /// <summary>
    /// Only the CSS class reacts to this; pointer-events none on the header is what stops
    /// ToggleOpen, since the handler itself does not check it.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Receives DomainId; IsFavorite is not changed here, so the parent must pass the new value
    /// back.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnFavoriteToggled { get; set; }

    /// <summary>
    /// Captured on each render; used for the container-width query and as the element the resize
    /// observer watches.
    /// </summary>
    private ElementReference wrapperRef;

    private bool IsOpen { get; set; }

    // 列配置未確定状態（_hasMeasured=false）で先に測定専用の全項目ブロックを
    // レンダーする参照アンカー。各カテゴリブロックの実寸を取る JS のクエリ対象。
    private ElementReference _measureRef;

    // 計測値
    private List<double> _measuredWidths = new();
    /// <summary>
    /// Indexed in the same order as Categories. Each layout method checks the counts match before
    /// reading it.
    /// </summary>
    private List<int> _measuredHeights = new();
    /// <summary>
    /// Columns pattern result, one inner list per column in top-to-bottom order; _columnWidths runs
    /// parallel to it.
    /// </summary>
    private List<List<HomeMenuCategory>> _columns = new();
    private List<double> _columnWidths = new();
    /// <summary>
    /// Grid pattern result, one inner list per rendered row.
    /// </summary>
    private List<List<GridEntry>> _gridRows = new();

    // リサイズ監視（メニュー展開中のウィンドウサイズ変更を再レイアウトに反映する経路）。
    private DotNetObjectReference<MenuAccordion>? _resizeObjRef;
    /// <summary>
    /// Selects between the hidden measuring render and the laid-out render. Only MeasureLayout sets
    /// it and only ResetMeasurement clears it.
    /// </summary>
    private bool _hasMeasured;
    /// <summary>
    /// Not cleared on close, so the observer is registered at most once per component and reused
    /// when the section is reopened.
    /// </summary>
    private bool _resizeObserving;

    /// <summary>
    /// Wraps the whole output in a fixed cascading MenuClickSource.Accordion, so nested menu blocks
    /// can tell their clicks came from an accordion. The sequence numbers across both builder
    /// methods are distinct constants. Blazor's diffing matches on them, so added elements need new
    /// numbers rather than reused or computed ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<MenuClickSource>>(0);
        builder.AddComponentParameter(1, "Value", MenuClickSource.Accordion);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildAccordion);
        builder.CloseComponent();
        builder.AddMarkupContent(66, "\r\n\r\n");
        builder.AddMarkupContent(67, StyleMarkup);
    }

    private void BuildAccordion(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "menu-accordion-wrapper");
        builder.AddElementReferenceCapture(6, value => wrapperRef = value);

        // ヘッダー
        builder.OpenElement(7, "div");
        // For example, favorite and not disabled gives "accordion-header is-favorite " with a
        // trailing space, which the browser ignores. is-favorite keeps the star visible without
        // hover.
        builder.AddAttribute(8, "class", "accordion-header " + (IsFavorite ? "is-favorite" : "") + " " + (Disabled ? "disabled" : ""));
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpen));

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "left-section");
        builder.OpenComponent<NsIcon>(12);
        builder.AddComponentParameter(13, "IconKey", IconKey);
        builder.AddComponentParameter(14, "Color", "#416DBF");
        builder.AddComponentParameter(15, "Size", "1.5625rem");
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n\r\n            ");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "accordion-title");
        builder.AddContent(19, Title);
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n\r\n            ");
        builder.OpenComponent<MudTooltip>(21);
        builder.AddComponentParameter(22, "Text", IsFavorite ? "お気に入り解除" : "お気に入り登録");
        builder.AddComponentParameter(23, "Placement", Placement.Right);
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenElement(25, "div");
            tooltipBuilder.AddAttribute(26, "class", "favorite-icon");
            tooltipBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFavorite));
            // Stops the star's click from reaching the header, so toggling a favorite does not
            // also open or close the section.
            tooltipBuilder.AddEventStopPropagationAttribute(28, "onclick", true);
            tooltipBuilder.OpenComponent<NsIcon>(29);
            tooltipBuilder.AddComponentParameter(30, "IconKey", IsFavorite ? IconKey.StarFilled : IconKey.Star);
            tooltipBuilder.AddComponentParameter(31, "Color", "#416DBF");
            tooltipBuilder.AddComponentParameter(32, "Size", "1.125rem");
            tooltipBuilder.CloseComponent();
            tooltipBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n\r\n        ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "right-section");
        builder.OpenComponent<NsIcon>(36);
        builder.AddComponentParameter(37, "IconKey", IsOpen ? IconKey.ChevronUp : IconKey.ChevronDown);
        builder.AddComponentParameter(38, "Color", "#416DBF");
        builder.AddComponentParameter(39, "Size", "1.125rem");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // 本体
        if (IsOpen && Categories != null)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "menu-content");
            // Until measurement completes, only the hidden measuring copy is drawn; the real
            // layout cannot be computed before the browser has sized each block.
            if (!_hasMeasured)
            {
                // 測定専用の描画（非表示）
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "menu-measure");
                // One menu-category-measure wrapper per category in Categories order.
                // MeasureLayout requires the JS result to have exactly that many entries.
                builder.AddElementReferenceCapture(44, value => _measureRef = value);
                foreach (HomeMenuCategory category in Categories)
                {
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "menu-category-measure");
                    builder.OpenComponent<MenuCategoryBlock>(47);
                    builder.AddComponentParameter(48, "Title", category.Title);
                    builder.AddComponentParameter(49, "Items", category.Items);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (LayoutPattern == MenuLayoutPattern.AlignedGridColumns)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "menu-columns-container");
                for (int columnIndex = 0; columnIndex < _columns.Count; columnIndex++)
                {
                    // Falls back to 200px if the width list is shorter than the column list; both
                    // come from the same calculation pass, so normally they match.
                    double columnWidth = _columnWidths.Count > columnIndex ? _columnWidths[columnIndex] : 200d;
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "menu-column");
                    // A fixed flex basis makes every column exactly as wide as its widest block,
                    // which is the width the fit test summed.
                    builder.AddAttribute(54, "style", "flex: 0 0 " + columnWidth.ToString() + "px;");
                    foreach (HomeMenuCategory category in _columns[columnIndex])
                    {
                        builder.OpenComponent<MenuCategoryBlock>(55);
                        builder.AddComponentParameter(56, "Title", category.Title);
                        builder.AddComponentParameter(57, "Items", category.Items);
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Any pattern other than AlignedGridColumns, including the default AlignedGrid,
                // uses the grid rows.
                foreach (List<GridEntry> row in _gridRows)
                {
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "menu-grid-row");
                    foreach (GridEntry entry in row)
                    {
                        builder.OpenElement(60, "div");
                        builder.AddAttribute(61, "class", "menu-grid-item");
                        builder.AddAttribute(62, "style", "width: " + entry.Width.ToString() + "px;");
                        builder.OpenComponent<MenuCategoryBlock>(63);
                        builder.AddComponentParameter(64, "Title", entry.Category.Title);
                        builder.AddComponentParameter(65, "Items", entry.Category.Items);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // スケール変更でメニューを再計測する（OnAppSettingsChanged 参照）。
        AppSettings.PropertyChanged += OnAppSettingsChanged;
    }

    /// <summary>
    /// Closing discards the measurements, so reopening always measures again and picks up changed
    /// categories or sizes. Opening only flips the flag; the render that follows shows the
    /// measuring copy, and OnAfterRenderAsync takes it from there.
    /// </summary>
    private void ToggleOpen()
    {
        IsOpen = !IsOpen;
        if (!IsOpen)
        {
            ResetMeasurement();
        }
    }

    // スケール変更時はブロック寸法が変わるため、計測をやり直して再描画する。
    private void OnAppSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a scale change alters block sizes in rem, so other settings are ignored.
        if (e.PropertyName != nameof(IAppSettingsService.CurrentScale))
        {
            return;
        }
        // A closed section will remeasure on open anyway, and an unmeasured one already has a
        // measurement pending.
        if (!IsOpen || !_hasMeasured)
        {
            return;
        }
        ResetMeasurement();
        // Marshalled through InvokeAsync because the event can be raised outside the renderer's
        // synchronization context.
        InvokeAsync(StateHasChanged);
    }

    private void ResetMeasurement()
    {
        _hasMeasured = false;
        _columns = new();
        _columnWidths = new();
        _measuredHeights = new();
        _measuredWidths = new();
        _gridRows = new();
    }

    /// <summary>
    /// Runs after every render, but the condition holds only during the measuring pass. Once
    /// MeasureLayout sets _hasMeasured and re-renders, later calls skip it. If measurement returns
    /// early, the flag stays false and the next render tries again. The observer registration still
    /// happens in that case.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsOpen && !_hasMeasured && Categories is { Count: > 0 })
        {
            // 測定専用の描画（_measureRef）が出た後に実寸を取得し、列配置を確定する。
            await MeasureLayout();

            // 列配置確定後にウィンドウサイズ変更を監視し、再レイアウトする経路。
            if (!_resizeObserving)
            {
                _resizeObjRef = DotNetObjectReference.Create(this);
                // Passes the wrapper element and a reference to this component, so the JS helper
                // can call back into OnContainerResized.
                await JS.InvokeVoidAsync("menuLayoutHelper.observeResize", wrapperRef, _resizeObjRef);
                _resizeObserving = true;
            }
        }
    }

    /// <summary>
    /// ウィンドウサイズ変更時に JS の observeResize から呼ばれる。
    /// 引数はコンテナの内部幅（px）。計測済みの寸法から再レイアウトする。
    /// </summary>
    [JSInvokable]
    public void OnContainerResized(int newWidth)
    {
        // Ignored while closed or when no widths are stored, which includes the time between
        // ResetMeasurement and the next measurement.
        if (!IsOpen || !_measuredWidths.Any())
        {
            return;
        }

        if (LayoutPattern == MenuLayoutPattern.AlignedGridColumns)
        {
            CalculateColumnsLayout(newWidth);
        }
        else
        {
            CalculateGridLayout(newWidth);
        }

        // Called directly because JS-invoked callbacks do not re-render on their own.
        StateHasChanged();
    }

    // 測定専用レンダーから各カテゴリブロックの実寸とコンテナ幅を取得し、
    // 列パターンに従って配置を計算した後に測定レンダーを破棄する。
    private async Task MeasureLayout()
    {
        if (Categories == null)
        {
            return;
        }

        List<CategoryMeasurement> measurements =
            await JS.InvokeAsync<List<CategoryMeasurement>>("menuLayoutHelper.getCategoryBlockMeasurements", _measureRef);
        int containerWidth = await JS.InvokeAsync<int>("menuLayoutHelper.getContainerWidth", wrapperRef);
        // On a count mismatch, nothing is stored and the measuring state remains.
        if (measurements.Count != Categories.Count)
        {
            return;
        }

        _measuredHeights = measurements.Select(m => m.Height).ToList();
        _measuredWidths = measurements.Select(m => m.Width).ToList();
        if (LayoutPattern == MenuLayoutPattern.AlignedGridColumns)
        {
            CalculateColumnsLayout(containerWidth);
        }
        else
        {
            CalculateGridLayout(containerWidth);
        }
        // Set only after a layout has been computed, so the next render never draws empty columns
        // or rows. StateHasChanged is needed because OnAfterRenderAsync does not trigger a render
        // itself.
        _hasMeasured = true;
        StateHasChanged();
    }

    /// <summary>
    /// Example with widths 120, 90 and 150, Gap 10 and a container of 300. Three columns need
    /// 120+90+150+2·10 = 380, which is rejected. If the two-column split puts the first two blocks
    /// together, the widths become 120 and 150, giving 270+10 = 280, which fits and is kept.
    /// </summary>
    private void CalculateColumnsLayout(int containerWidth)
    {
        if (Categories == null)
        {
            return;
        }
        int total = Categories.Count;
        if (_measuredHeights.Count != total || _measuredWidths.Count != total)
        {
            return;
        }

        // 列本数を total から 1 まで減らしながら試し、各列の最大幅の合計（列間隔込み）が
        // コンテナ幅に収まる最初の配置を採用する。1 列でも収まらない場合は 1 列で出す。
        List<HomeMenuCategory> orderedCategories = Categories.ToList();
        // Counts down from one column per category, so the first fit found is the one with the
        // most columns.
        for (int columnCount = total; columnCount >= 1; columnCount--)
        {
            Lanletro.Shared.Helpers.MenuLayoutCalculator.LayoutResult<HomeMenuCategory> fit =
                Lanletro.Shared.Helpers.MenuLayoutCalculator.Calculate(
                    orderedCategories,
                    _measuredHeights,
                    containerWidth,
                    1d,
                    Gap,
                    columnCount);

            List<double> columnWidths = new();
            for (int columnIndex = 0; columnIndex < fit.Columns.Count; columnIndex++)
            {
                double maxWidth = 0d;
                foreach (HomeMenuCategory category in fit.Columns[columnIndex])
                {
                    // Maps a block back to its measured width by list position. Categories that
                    // compare equal all resolve to the first match's width.
                    int index = orderedCategories.IndexOf(category);
                    if (index >= 0 && index < _measuredWidths.Count && _measuredWidths[index] > maxWidth)
                    {
                        maxWidth = _measuredWidths[index];
                    }
                }
                columnWidths.Add(maxWidth);
            }

            // Gaps exist only between columns, hence Count − 1. The columnCount == 1 clause
            // guarantees a result even when no arrangement fits.
            if (columnWidths.Sum() + (columnWidths.Count - 1) * Gap <= containerWidth || columnCount == 1)
            {
                _columns = fit.Columns;
                _columnWidths = columnWidths;
                return;
            }
        }
    }

    /// <summary>
    /// The aligner receives widths in Categories order. Each returned item carries OriginalIndex,
    /// which maps it back to its category.
    /// </summary>
    private void CalculateGridLayout(int containerWidth)
    {
        if (Categories == null)
        {
            return;
        }
        if (_measuredWidths.Count != Categories.Count)
        {
            return;
        }

        List<Lanletro.Shared.Helpers.GridColumnAligner.AlignedRow> rows =
            Lanletro.Shared.Helpers.GridColumnAligner.Align(
                _measuredWidths,
                containerWidth,
                Gap);

        _gridRows = rows.Select(row =>
            row.Items.Select(item => new GridEntry(Categories[item.OriginalIndex], item.AlignedWidth)).ToList()
        ).ToList();
    }

    /// <summary>
    /// Notifies the parent with this section's DomainId; the star icon and tooltip text change only
    /// when IsFavorite comes back updated.
    /// </summary>
    private async Task ToggleFavorite()
    {
        await OnFavoriteToggled.InvokeAsync(DomainId);
    }

    /// <summary>
    /// Removes the handler added in OnInitialized so the settings service does not hold this
    /// component. It also disposes the JS callback reference if one was created.
    /// </summary>
    public void Dispose()
    {
        AppSettings.PropertyChanged -= OnAppSettingsChanged;
        _resizeObjRef?.Dispose();
    }

    /// <summary>
    /// Pairs a category with the pixel width the grid pattern renders it at.
    /// </summary>
    private record GridEntry(HomeMenuCategory Category, double Width);

    // ブロック実寸の計測結果
    private record CategoryMeasurement(int Height, double Width);
}
