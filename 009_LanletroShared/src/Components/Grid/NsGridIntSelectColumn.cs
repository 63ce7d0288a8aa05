/*
 * Renders nothing and only holds the parameters of an integer select column. BuildColumn passes
 * them to the IntSelect builder method and keeps the first built column. Options and Display are
 * functions of the row, so each row can offer its own choices and its own text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// Grid の整数 Select 列の宣言的な定義（<c>NsGridColumns.For&lt;T&gt;().IntSelect(...)</c> で列仕様を作る）。
/// </summary>
public class NsGridIntSelectColumn<TRow> : NsGridColumnDefinitionBase<TRow>
{
    /// <inheritdoc />
    protected override NsGridColumn<TRow> BuildColumn()
        => NsGridColumns.For<TRow>().IntSelect(ItemId, Title, Get, Set, Options, Display, FieldName, Align, EditableWhen, CssClass, SortBy, false, Required).Build()[0];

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
    /// Left unset, every row reads as 0, and Set discards the chosen value.
    /// </summary>
    [Parameter] public Func<TRow, int> Get { get; set; } = _ => 0;
    [Parameter] public Action<TRow, int> Set { get; set; } = (_, _) => { };
    /// <summary>
    /// Evaluated per row, so the option list may differ from row to row. The default gives every
    /// row an empty list.
    /// </summary>
    [Parameter] public Func<TRow, IReadOnlyList<NsGridIntOption>> Options { get; set; } = _ => Array.Empty<NsGridIntOption>();
    /// <summary>
    /// The default shows an empty string for every row.
    /// </summary>
    [Parameter] public Func<TRow, string> Display { get; set; } = _ => "";

    [Parameter] public NsGridAlign Align { get; set; }

    [Parameter] public Func<NsGridEditContext<TRow>, bool>? EditableWhen { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public Func<TRow, object?>? SortBy { get; set; }
    [Parameter] public bool Required { get; set; }
}
