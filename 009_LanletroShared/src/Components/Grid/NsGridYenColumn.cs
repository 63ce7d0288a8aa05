/*
 * Declares one yen-amount grid column in Razor markup. The component stores its parameters as
 * properties and renders nothing itself. The grid obtains the column through BuildColumn, which
 * forwards every parameter to the NsGridColumns builder's Yen call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// NsGrid の 1 円金額列を Razor で宣言するためのコンポーネント。
/// </summary>
public class NsGridYenColumn<TRow> : NsGridColumnDefinitionBase<TRow>
{
    /// <summary>
    /// This is intentionally empty: the component contributes a column definition, not markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }

    /// <summary>列の項目 ID。</summary>
    [Parameter]
    public string ItemId { get; set; } = "";

    /// <summary>列ヘッダのタイトル。</summary>
    [Parameter]
    public string Title { get; set; } = "";

    /// <summary>エラー/警告メッセージに使うフィールド名。</summary>
    [Parameter]
    public string FieldName { get; set; } = "";

    /// <summary>セル値の取得。</summary>
    [Parameter]
    public Func<TRow, int> Get { get; set; } = _ => 0;

    /// <summary>セル値の反映。</summary>
    [Parameter]
    public Action<TRow, int> Set { get; set; } = (_, _) => { };

    /// <summary>列に付与する CSS クラス。</summary>
    [Parameter]
    public string CssClass { get; set; } = "";

    /// <summary>行ごとの編集可否の判定。</summary>
    [Parameter]
    public Func<NsGridEditContext<TRow>, bool>? EditableWhen { get; set; }

    /// <summary>並び替えに使うキー。</summary>
    [Parameter]
    public Func<TRow, object?>? SortBy { get; set; }

    /// <summary>必須列かどうか。</summary>
    [Parameter]
    public bool Required { get; set; }

    /// <summary>整数部の桁数。</summary>
    [Parameter]
    public int? IntegerDigits { get; set; }

    /// <summary>ホバー時の説明ツールチップ。</summary>
    [Parameter]
    public string? Tooltip { get; set; }

    /// <summary>
    /// The ninth argument is a hard-coded false that no parameter can change. Build returns a
    /// collection from which index 0 is taken, because exactly one Yen column was added. With the
    /// default Get and Set, every cell reads 0 and edits are discarded.
    /// </summary>
    protected override NsGridColumn<TRow> BuildColumn() =>
        NsGridColumns.For<TRow>()
            .Yen(ItemId, Title, Get, Set, FieldName, EditableWhen, CssClass, SortBy, false, Required, IntegerDigits, Tooltip)
            .Build()[0];
}
