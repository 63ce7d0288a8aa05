/*
 * Renders nothing and only carries the parameters of a date column. BuildColumn hands them, in a
 * fixed order, to the Date method of the NsGridColumns builder and returns the first column that
 * Build produces. The defaults below decide what a column shows when a parameter is left unset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// Grid の日付列の宣言的な定義（<c>NsGridColumns.For&lt;T&gt;().Date(...)</c> で列仕様を作る）。
/// </summary>
public class NsGridDateColumn<TRow> : NsGridColumnDefinitionBase<TRow>
{
    /// <inheritdoc />
    protected override NsGridColumn<TRow> BuildColumn()
        => NsGridColumns.For<TRow>().Date(ItemId, Title, Get, Set, FieldName, Format, Align, EditableWhen, CssClass, SortBy, false, Required).Build()[0];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // 視覚出力はない。
    }

    // ---- パラメータ ----

    [Parameter] public string ItemId { get; set; } = "";
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string FieldName { get; set; } = "";
    /// <summary>
    /// With the default getter every row shows no date, and with the default setter edits are
    /// discarded, so a usable column needs both.
    /// </summary>
    [Parameter] public Func<TRow, DateTime?> Get { get; set; } = _ => null;
    [Parameter] public Action<TRow, DateTime?> Set { get; set; } = (_, _) => { };
    /// <summary>
    /// Passed to Date unchanged as the column's format string.
    /// </summary>
    [Parameter] public string Format { get; set; } = "yyyy/MM/dd";

    /// <summary>
    /// Left unset, this is the enum's zero value.
    /// </summary>
    [Parameter] public NsGridAlign Align { get; set; }

    [Parameter] public Func<NsGridEditContext<TRow>, bool>? EditableWhen { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public Func<TRow, object?>? SortBy { get; set; }
    [Parameter] public bool Required { get; set; }
}
