/*
 * Lays out menu items grouped by CategoryId, either as packed columns or as aligned grid rows,
 * depending on LayoutPattern. After a render, the component asks JavaScript to measure each
 * category block and the container, computes the arrangement, and renders again. It then registers
 * a resize observer with a .NET object reference, so JavaScript can call OnContainerResized, which
 * rebuilds the layout from the cached measurements without measuring again. A change to
 * CurrentScale clears the measurements, so the next render measures afresh. Dispose unsubscribes
 * from settings and releases both object references.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using Lanletro.Shared.Settings;
using System.ComponentModel;

namespace Lanletro.Shared.Components.Display;

public partial class DomainMenuView : ComponentBase, IDisposable
{
    [Parameter] public IEnumerable<MenuItem>? MenuItems { get; set; }
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Parameter] public MenuLayoutPattern LayoutPattern { get; set; } = MenuLayoutPattern.Grid;
    [Parameter] public MenuClickSource ClickSource { get; set; } = MenuClickSource.DomainPage;

    /// <summary>
    /// One entry per category, in the order GroupBy produces; it must stay parallel to
    /// measuredWidths for the index lookups in CalculateLayout.
    /// </summary>
    private List<int> measuredHeights = new();
    private List<List<IGrouping<string, MenuItem>>> Columns = new();
    private List<double> columnWidths = new();
    private List<double> measuredWidths = new();
    /// <summary>
    /// Width of the widest column, or 200 when no column was produced.
    /// </summary>
    private double catWidth;
    private const int gap = 10;

    private List<double> gridMeasuredWidths = new();
    private List<List<GridEntry>> gridRows = new();

    protected override void OnInitialized()
    {
        AppSettings.PropertyChanged += OnAppSettingsChanged;
    }

    private void OnAppSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only scale changes matter, because they change rendered block sizes. Clearing the
        // measured flag makes OnAfterRenderAsync measure again, and InvokeAsync brings the
        // re-render onto the renderer's context from the event.
        if (e.PropertyName != nameof(IAppSettingsService.CurrentScale))
            return;

        if (LayoutPattern == MenuLayoutPattern.Grid && gridHasMeasured)
        {
            gridHasMeasured = false;
            gridMeasuredWidths = new();
            gridRows = new();
            _ = InvokeAsync(StateHasChanged);
        }
        else if (LayoutPattern == MenuLayoutPattern.Columns && hasMeasured)
        {
            hasMeasured = false;
            measuredHeights = new();
            measuredWidths = new();
            Columns = new();
            columnWidths = new();
            _ = InvokeAsync(StateHasChanged);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (LayoutPattern == MenuLayoutPattern.Grid)
        {
            if (!gridHasMeasured && MenuItems is not null)
                await MeasureGridLayout();

            // The null check registers the observer only once per reference. If MenuItems is null,
            // registration waits until items arrive.
            if (gridObjRef is null && MenuItems is not null)
            {
                gridObjRef = DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("menuLayoutHelper.observeResize", gridContainerRef, gridObjRef);
            }
        }
        else if (LayoutPattern == MenuLayoutPattern.Columns)
        {
            if (!hasMeasured && MenuItems is not null)
                await RefreshLayout();

            if (objRef is null && MenuItems is not null)
            {
                objRef = DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("menuLayoutHelper.observeResize", containerRef, objRef);
            }
        }
    }

    [JSInvokable]
    public void OnContainerResized(int newWidth)
    {
        if (LayoutPattern == MenuLayoutPattern.Grid)
        {
            // Resize events that arrive before the first measurement are ignored, since there are
            // no widths to lay out yet.
            if (gridMeasuredWidths.Any())
            {
                RecalculateGridRows(newWidth);
                StateHasChanged();
            }
        }
        else if (LayoutPattern == MenuLayoutPattern.Columns)
        {
            if (measuredHeights != null && measuredHeights.Any())
            {
                CalculateLayout(newWidth);
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Releasing the references lets JavaScript callbacks stop reaching this instance.
    /// </summary>
    public void Dispose()
    {
        AppSettings.PropertyChanged -= OnAppSettingsChanged;
        objRef?.Dispose();
        gridObjRef?.Dispose();
    }

    // ==================== Columns 協調測量 & 布局 ====================

    private bool hasMeasured = false;
    private ElementReference containerRef;
    private ElementReference measureRef;
    private DotNetObjectReference<DomainMenuView>? objRef;

    private async Task RefreshLayout()
    {
        var measurements = await JS.InvokeAsync<List<CategoryMeasurement>>(
            "menuLayoutHelper.getCategoryBlockMeasurements", measureRef);
        int cw = await JS.InvokeAsync<int>("menuLayoutHelper.getContainerWidth", containerRef);

        measuredHeights = measurements.Select(m => m.Height).ToList();
        measuredWidths = measurements.Select(m => m.Width).ToList();

        CalculateLayout(cw);
    }

    /// <summary>
    /// Tries column counts from the number of categories down to 1 and keeps the first result whose
    /// column widths plus gaps fit. For example, three one-per-column categories of width 150, 200
    /// and 120 need 150+200+120+2×10 = 490, which is too wide for 400, so the next smaller count is
    /// tried.
    /// </summary>
    private void CalculateLayout(int containerWidth)
    {
        if (MenuItems is null || !MenuItems.Any()) return;

        var categorized = MenuItems.GroupBy(mi => mi.CategoryId).ToList();
        int cc = categorized.Count;

        // A count mismatch means the measurements are stale, so the previous layout is kept.
        if (measuredHeights.Count != cc || measuredWidths.Count != cc) return;

        int startCol = cc;
        List<List<IGrouping<string, MenuItem>>>? bestCols = null;
        List<double>? bestWidths = null;

        for (int mc = startCol; mc >= 1; mc--)
        {
            var result = MenuLayoutCalculator.Calculate(categorized, measuredHeights, containerWidth, 1.0, gap, mc);
            var colWidths = new List<double>();
            for (int i = 0; i < result.Columns.Count; i++)
            {
                double maxW = 0;
                foreach (var cat in result.Columns[i])
                {
                    // IndexOf maps a returned grouping back to its measurement index by equality
                    // with the groupings in categorized. Categories not found give -1 and are
                    // skipped.
                    int idx = categorized.IndexOf(cat);
                    if (idx >= 0 && idx < measuredWidths.Count && measuredWidths[idx] > maxW)
                        maxW = measuredWidths[idx];
                }
                colWidths.Add(maxW);
            }
            // Columns are separated by gaps, so n columns add n-1 gaps.
            double totalNeeded = colWidths.Sum() + (colWidths.Count - 1) * gap;
            // One column is accepted even when too wide, so a layout is always produced.
            if (totalNeeded <= containerWidth || mc == 1)
            {
                bestCols = result.Columns;
                bestWidths = colWidths;
                break;
            }
        }

        Columns = bestCols ?? new(); columnWidths = bestWidths ?? new();
        catWidth = columnWidths.Any() ? columnWidths.Max() : 200;
        hasMeasured = true;
        StateHasChanged();
    }

    // ==================== Grid 協調測量 & CSS Grid 布局 ====================

    private bool gridHasMeasured = false;
    private ElementReference gridContainerRef;
    private ElementReference gridMeasureRef;
    private DotNetObjectReference<DomainMenuView>? gridObjRef;

    private async Task MeasureGridLayout()
    {
        if (MenuItems is null) return;

        var widths = await JS.InvokeAsync<List<double>>(
            "menuLayoutHelper.getCategoryBlockWidths", gridMeasureRef);

        int containerWidth = await JS.InvokeAsync<int>(
            "menuLayoutHelper.getContainerWidth", gridContainerRef);

        var categorized = MenuItems.GroupBy(mi => mi.CategoryId).ToList();
        // On a mismatch gridHasMeasured stays false, so the next render tries measuring again.
        if (widths.Count != categorized.Count) return;

        gridMeasuredWidths = widths;
        RecalculateGridRows(containerWidth);
        gridHasMeasured = true;
        StateHasChanged();
    }

    private void RecalculateGridRows(int containerWidth)
    {
        if (MenuItems is null) return;

        var categorized = MenuItems.GroupBy(mi => mi.CategoryId).ToList();
        if (gridMeasuredWidths.Count != categorized.Count) return;

        // Each aligned item carries OriginalIndex into the GroupBy order, which links it back to
        // its category group.
        var aligned = GridColumnAligner.Align(gridMeasuredWidths, containerWidth, gap);
        gridRows = aligned
            .Select(row => row.Items
                .Select(item => new GridEntry(categorized[item.OriginalIndex], item.AlignedWidth))
                .ToList())
            .ToList();
    }

    /// <summary>
    /// One grid cell: a category group and the width it is rendered with.
    /// </summary>
    private record GridEntry(IGrouping<string, MenuItem> Category, double Width);
    /// <summary>
    /// Shape of each element returned by getCategoryBlockMeasurements.
    /// </summary>
    private record CategoryMeasurement(int Height, double Width);
}
