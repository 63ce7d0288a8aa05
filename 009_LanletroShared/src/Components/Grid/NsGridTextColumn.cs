using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Inputs;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// NsGrid の 1 文字列列を Razor で宣言するためのコンポーネント。
///
/// <code>
/// &lt;NsGridTextColumn TItem="ExpEntry" ItemId="SubSubject[i].Name" Title="@rowHeader" IsStatic="true"
///                    Get="@(static r => r.Name)" Set="@((r, v) => r.Name = v)" /&gt;
/// </code>
/// </summary>
public class NsGridTextColumn<TItem> : NsGridColumnDefinitionBase<TItem>
{
    /// <summary>
    /// Renders nothing of its own; the component only exists so its parameters can be turned into a
    /// grid column through BuildColumn.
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
    public Func<TItem, string> Get { get; set; } = _ => "";

    /// <summary>セル値の反映。</summary>
    [Parameter]
    public Action<TItem, string> Set { get; set; } = (_, _) => { };

    /// <summary>列に付与する CSS クラス。</summary>
    [Parameter]
    public string CssClass { get; set; } = "";

    /// <summary>
    /// 入力長の上限。null=上限なし。<see cref="LengthMode"/> で文字数 / バイト数の判定軸を切替。
    /// </summary>
    [Parameter]
    public int? MaxLength { get; set; }

    /// <summary>MaxLength の判定軸 (文字数 / バイト数)。</summary>
    [Parameter]
    public Lanletro.Shared.Enums.NsTextLengthMode LengthMode { get; set; }

    /// <summary>列全体のテキスト整列。</summary>
    [Parameter]
    public NsGridAlign Align { get; set; }

    /// <summary>行ごとの編集可否の判定。</summary>
    [Parameter]
    public Func<NsGridEditContext<TItem>, bool>? EditableWhen { get; set; }

    /// <summary>並び替えに使うキー。</summary>
    [Parameter]
    public Func<TItem, object?>? SortBy { get; set; }

    /// <summary>列の IME モード。</summary>
    [Parameter]
    public ImeMode ImeMode { get; set; }

    /// <summary>入力文字の制限。</summary>
    [Parameter]
    public NsInputFilter InputFilter { get; set; }

    /// <summary>
    /// ホバー時の説明ツールチップ。
    /// - 指定あり → そのまま使う。
    /// - 未指定 + <see cref="LengthMode"/>=Byte + <see cref="MaxLength"/> あり → <see cref="TextLengthGuide.ByteLenTipFor"/> が <see cref="ImeMode"/> 別の案内文を生成する。
    /// - それ以外 → ツールチップなし。
    /// </summary>
    [Parameter]
    public string? Tooltip { get; set; }

    /// <summary>
    /// <see cref="Tooltip"/> 未指定時に <see cref="LengthMode"/>=Byte の案内文として補うための算出値。
    /// </summary>
    private string? EffectiveTooltip =>
        !string.IsNullOrEmpty(Tooltip)
            ? Tooltip
            : LengthMode == NsTextLengthMode.Bytes && MaxLength is > 0
                ? TextLengthGuide.ByteLenTipFor(ImeMode, MaxLength.Value, false)
                : null;

    /// <summary>表示専用の列かどうか。</summary>
    [Parameter]
    public bool IsStatic { get; set; }

    /// <summary>必須列かどうか。</summary>
    [Parameter]
    public bool Required { get; set; }

    /// <summary>
    /// Builds a one-column set through the shared builder and takes element 0, so the Razor form
    /// and the fluent form produce the same column. EffectiveTooltip is passed instead of Tooltip,
    /// so a byte-limited column without its own tooltip still gets the length hint; MaxLength of
    /// null or 0 gives no hint.
    /// </summary>
    protected override NsGridColumn<TItem> BuildColumn() =>
        NsGridColumns.For<TItem>()
            .Text(ItemId, Title, Get, Set, FieldName, MaxLength, Align, EditableWhen, CssClass, SortBy, ImeMode, IsStatic, Required, EffectiveTooltip, LengthMode, InputFilter)
            .Build()[0];
}
