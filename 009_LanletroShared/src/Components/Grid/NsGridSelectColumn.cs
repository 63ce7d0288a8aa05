/*
 * Renders nothing and only holds the parameters of a string select column. BuildColumn passes them
 * to the Select builder method, together with the key shortcuts, tooltip and search flag, and
 * returns the first built column. Items is not passed as a value but wrapped in a lambda that
 * reads the property each time it is invoked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// Grid の Select 列の宣言的な定義（<c>NsGridColumns.For&lt;T&gt;().Select(...)</c> で列仕様を作る）。
/// </summary>
public class NsGridSelectColumn<TRow> : NsGridColumnDefinitionBase<TRow>
{
    /// <inheritdoc />
    protected override NsGridColumn<TRow> BuildColumn()
        => NsGridColumns.For<TRow>().Select(ItemId, Title, Get, Set, () => Items, ToLabel, FieldName, Align, EditableWhen, CssClass, SortBy, false, Required, KeyShortcuts, Tooltip, Searchable).Build()[0];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // 視覚出力はない。
    }

    // ---- パラメータ ----

    [Parameter] public string ItemId { get; set; } = "";
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string FieldName { get; set; } = "";
    [Parameter] public Func<TRow, string> Get { get; set; } = _ => "";
    [Parameter] public Action<TRow, string> Set { get; set; } = (_, _) => { };
    /// <summary>
    /// Because the builder receives it as () =&gt; Items, a later assignment to this parameter is
    /// seen whenever that lambda is next invoked.
    /// </summary>
    [Parameter] public IReadOnlyList<string> Items { get; set; } = Array.Empty<string>();
    /// <summary>
    /// The default is the identity function, so the label shown equals the stored string.
    /// </summary>
    [Parameter] public Func<string, string> ToLabel { get; set; } = x => x;

    [Parameter] public NsGridAlign Align { get; set; }

    [Parameter] public Func<NsGridEditContext<TRow>, bool>? EditableWhen { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public Func<TRow, object?>? SortBy { get; set; }
    /// <summary>
    /// Passed positionally to Select, after the false argument.
    /// </summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>セルのキーショートカット。</summary>
    [Parameter] public IReadOnlyDictionary<string, string>? KeyShortcuts { get; set; }

    /// <summary>列のツールチップ。</summary>
    [Parameter] public string? Tooltip { get; set; }

    /// <summary>検索対象にするか。</summary>
    [Parameter] public bool Searchable { get; set; }
}
