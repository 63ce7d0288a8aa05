/*
 * Exports the selected rows of a MudDataGrid through the export service. Rows come from the
 * SelectedItems parameter or the grid's own selection, passed with the grid's filtered items for
 * ordering. Columns come from the Columns parameter reordered by Order, or else from the grid's
 * rendered columns filtered by visibility read through JS from the element captured at render. A
 * busy flag disables the button and blocks re-entry while an export runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Export;
using Lanletro.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;


namespace Lanletro.Shared.Components.Export
{
    public class GridExportButton<T>:ComponentBase
    {

        [Parameter, EditorRequired] public MudDataGrid<T> Grid { get; set; } = default!;
        [Parameter, EditorRequired] public string FileName { get; set; } = "export";
        [Parameter] public string ButtonText { get; set; } = "実行";
        [Parameter] public string? Width { get; set; }
        [Parameter] public string Height { get; set; } = "1.875rem";
        private ElementReference _selfRef;

        [Parameter] public HashSet<T>? SelectedItems { get; set; }
        [Parameter] public IReadOnlyList<string> Order { get; set; } = Array.Empty<string>();


        /// <summary>並べ替え済み列。指定があれば Grid.RenderedColumns より優先</summary>
        [Parameter] public IReadOnlyList<NsGridColumn<T>>? Columns { get; set; }

        /// <summary>ExportService 実行完了後（ファイル保存成功後）に発火する</summary>
        [Parameter] public EventCallback OnExported { get; set; }

        [Inject] private IExportService ExportService { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;

        private string EffectiveWidth => !string.IsNullOrEmpty(Width) ? Width! : "5rem";
        /// <summary>
        /// An empty Height falls back to 30px via NsRem, not to the 1.875rem default, which applies
        /// only when the parameter is never set.
        /// </summary>
        private string EffectiveHeight => !string.IsNullOrEmpty(Height) ? Height! : NsRem.FromPx(30);

        /// <summary>
        /// The parameter wins over the grid's selection; with neither, a new empty set leaves the
        /// button disabled.
        /// </summary>
        private HashSet<T> ActiveSelectedItems =>
       SelectedItems ?? Grid?.SelectedItems ?? new();

        private bool CanExport => !_isBusy &&
            ActiveSelectedItems is { Count: > 0 };

        private IReadOnlyList<T> BuildOrderedExportRows()
        {
            var selected = ActiveSelectedItems;
            // Passes the set's own equality comparer along with the grid's filtered items, which
            // are null when Grid is null.
            return ExportRowOrder.ByDisplayOrder(selected, Grid?.FilteredItems, selected.Comparer);
        }

        private bool _isBusy;

        private async Task ExecuteExportAsync()
        {
            // Ignores clicks while an export runs; the flag is set and rendered before the first
            // await so the button shows as disabled during the export.
            if (_isBusy) return;
            _isBusy = true;
            StateHasChanged();
            try
            {
                var selectedItems = BuildOrderedExportRows();
                // Early returns still pass through finally, which clears the busy flag and
                // re-renders; a thrown exception does the same before propagating.
                if (selectedItems.Count == 0) return;

                var definition = await BuildDefinitionAsync();
                if (definition.Columns.Count == 0)
                {
                    Snackbar.Add("エクスポート対象の列が見つかりませんでした", Severity.Warning);
                    return;
                }

                var shown = await ExportService.ExportWithFormatChoiceAsync(selectedItems, definition, FileName);
                // Success is announced and OnExported raised only when the service returns true.
                if (shown)
                {
                    Snackbar.Add("エクスポートが完了しました。", Severity.Success);
                    await OnExported.InvokeAsync();
                }
            }
            finally
            {
                _isBusy = false;
                StateHasChanged();
            }
        }

        /// <summary>列定義からエクスポート用定義を組み立て（非表示列は除外）</summary>
        private async Task<ExportDefinition<T>> BuildDefinitionAsync()
        {
            // An empty Columns list counts as unset, so the grid's rendered columns are used.
            if (Columns is { Count: > 0 })
                return GridColumnExportProjection.FromColumns(NsGridColumnOrder.Apply(Columns, Order));

            return await BuildDefinitionFromGridAsync();
        }

        /// <summary>
        /// NsGridColumn の Columns パラメータ（並べ替え反映）が優先。
        /// 指定がない場合は、Grid.RenderedColumns から、非表示列を除いてエクスポート定義を作る。
        /// </summary>
        private async Task<ExportDefinition<T>> BuildDefinitionFromGridAsync()
        {
            var definition = new ExportDefinition<T>();
            var columns = Grid.RenderedColumns;
            if (columns is null) return definition;

            // Stays null if the JS call fails, and then every column is treated as visible.
            bool[]? visibility = null;
            try
            {
                // Relies on _selfRef captured during render; the returned flags are matched to
                // RenderedColumns by index.
                visibility = await JS.InvokeAsync<bool[]>("nsGrid.getColumnVisibilityFromAnchor", _selfRef);
            }
            catch { }

            for (var i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                // A column is skipped only when a flag exists for its index and is false; with
                // flags true,false,true and five columns, only the second is dropped.
                if (visibility != null && i < visibility.Length && !visibility[i]) continue;
                var propertyName = column.PropertyName;
                if (string.IsNullOrEmpty(propertyName)) continue;

                // Columns without a property name, or without a public instance property of that
                // name on T, are not exported.
                var prop = typeof(T).GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
                if (prop is null) continue;

                // The header falls back to the property name when the column has no title.
                var displayName = string.IsNullOrEmpty(column.Title) ? propertyName : column.Title!;

                // The property is looked up once per column; the getter returns null for null rows
                // and trims string values, leaving other types unchanged.
                definition.AddColumn(displayName, item =>
                {
                    if (item is null) return null;
                    var value = prop.GetValue(item);
                    if (value is string s) return s.Trim();
                    return value;
                });
            }

            return definition;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; justify-content:flex-end;");
            // Captures the wrapper div so BuildDefinitionFromGridAsync can hand it to the JS
            // visibility lookup.
            builder.AddElementReferenceCapture(2, value => _selfRef = value);

            builder.OpenComponent<NsButton>(3);
            builder.AddComponentParameter(4, "Variant", Variant.Filled);
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.AddComponentParameter(6, "Width", EffectiveWidth);
            builder.AddComponentParameter(7, "Height", EffectiveHeight);
            builder.AddComponentParameter(8, "ButtonType", ButtonType.Button);
            // Disabled while busy or with nothing selected, re-evaluated on each render.
            builder.AddComponentParameter(9, "Disabled", !CanExport);
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteExportAsync));
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, ButtonText)));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
