/*
 * Renders a compact numeric filter row: an optional caption, one number input (or two joined by a
 * tilde when the operator is Between) and an operator dropdown. Each child edit goes through a
 * handler that first stores the new value in the matching parameter and then raises its Changed
 * callback, so Op, V1 and V2 all support two-way binding. Values stay decimal? throughout, with
 * null meaning an empty input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Filtering;

namespace Lanletro.Shared.Components.Filter;

/// <summary>数値の演算子＋N＋/範囲指定値を 1 行で編集する小コンポーネント(<see cref="NsNumber"/> は Min/Max/Grouping/Highlight / Icon などの調整 UI を持つ重い
/// 数値入力で強い存在感が出るので、Filter 用に Value + 比較演算子 + （Between のとき）2 値 という最小構成にした)
///
/// <para>UI 型非依存: 内部値は Nullable&lt;decimal&gt; で持つ。利用側が View() 用に Int へ詰め込むのは利用側の責務</para>
/// </summary>
public class NsFilterNumber : ComponentBase
{
#pragma warning disable CS8618
  /// <summary>
  /// Fixed order in which operators are offered in the dropdown; each entry's visible text comes
  /// from NsFilter.OpLabel.
  /// </summary>
  private static readonly NsCompareOp[] _ops =
  {
    NsCompareOp.Equal,
    NsCompareOp.NotEqual,
    NsCompareOp.Greater,
    NsCompareOp.GreaterOrEqual,
    NsCompareOp.Less,
    NsCompareOp.LessOrEqual,
    NsCompareOp.Between,
  };

  [Parameter] public string Label { get; set; } = "";

  /// <summary>
  /// Used when the caller does not bind Op.
  /// </summary>
  [Parameter] public NsCompareOp Op { get; set; } = NsCompareOp.GreaterOrEqual;

  [Parameter] public EventCallback<NsCompareOp> OpChanged { get; set; }

  [Parameter] public decimal? V1 { get; set; }

  [Parameter] public EventCallback<decimal?> V1Changed { get; set; }

  /// <summary>
  /// Only shown and edited while Op is Between; otherwise it is kept but not displayed.
  /// </summary>
  [Parameter] public decimal? V2 { get; set; }

  [Parameter] public EventCallback<decimal?> V2Changed { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:0.25rem;");
    // The caption span is emitted only for a non-empty Label. The row below keeps the same
    // sequence numbers either way.
    if (!string.IsNullOrEmpty(Label))
    {
      builder.OpenElement(2, "span");
      builder.AddAttribute(3, "style", "font-size:0.75rem; color:#616161;");
      builder.AddContent(4, Label);
      builder.CloseElement();
    }

    builder.OpenElement(5, "div");
    builder.AddAttribute(6, "style", "display:flex; align-items:center; gap:0.5rem; flex-wrap:wrap;");

    // Sequence numbers are laid out in fixed blocks: V1's input uses 7–14, the tilde 15, V2's
    // input 16–23 and the operator select 24 onward. The Between block can appear or vanish
    // without shifting the others.
    AddValueInput(builder, 7, V1, OnV1Changed);
    // Switching Op away from Between only hides the second input; V2 keeps its last value.
    if (Op == NsCompareOp.Between)
    {
      builder.AddMarkupContent(15, "<span>〜</span>");
      AddValueInput(builder, 16, V2, OnV2Changed);
    }

    builder.OpenElement(24, "div");
    builder.AddAttribute(25, "style", "flex:0 0 auto; min-width:7rem;");
    builder.OpenComponent<MudSelect<NsCompareOp>>(26);
    builder.AddComponentParameter(27, "Value", Op);
    builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<NsCompareOp>(this, OnOpChanged));
    builder.AddComponentParameter(29, "Dense", true);
    builder.AddComponentParameter(30, "Margin", Margin.Dense);
    builder.AddComponentParameter(31, "Variant", Variant.Outlined);
    // Items are written through the fragment's own builder, so sequence numbers 33–36 repeat for
    // every operator in the loop.
    builder.AddAttribute(32, "ChildContent", (RenderFragment)(items =>
    {
      foreach (var op in _ops)
      {
        items.OpenComponent<MudSelectItem<NsCompareOp>>(33);
        items.AddComponentParameter(34, "Value", op);
        items.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, NsFilter.OpLabel(op))));
        items.CloseComponent();
      }
    }));
    builder.CloseComponent();
    builder.CloseElement();

    // Closes the input row first, then the outer column div.
    builder.CloseElement();
    builder.CloseElement();
  }

  /// <summary>値入力 1 つ分（枠 div + <see cref="NsNumber"/>）。シーケンス番号は <paramref name="seq"/> から 8 個を使う</summary>
  private void AddValueInput(RenderTreeBuilder builder, int seq, decimal? value, Func<decimal?, Task> onChanged)
  {
    builder.OpenElement(seq, "div");
    builder.AddAttribute(seq + 1, "style", "flex:1 1 6rem; min-width:6rem;");
    builder.OpenComponent<NsNumber>(seq + 2);
    builder.AddComponentParameter(seq + 3, "Value", value);
    // The callback is created with this component as receiver, so this component re-renders after
    // onChanged runs.
    builder.AddComponentParameter(seq + 4, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, onChanged));
    builder.AddComponentParameter(seq + 5, "Width", "100%");
    builder.AddComponentParameter(seq + 6, "Grouping", false);
    builder.AddComponentParameter(seq + 7, "Highlight", false);
    builder.CloseComponent();
    builder.CloseElement();
  }

  /// <summary>
  /// Op is stored before notifying the parent. A switch to or from Between then shows or hides the
  /// second input on the next render, even if the caller does not bind Op back.
  /// </summary>
  private async Task OnOpChanged(NsCompareOp value)
  {
    Op = value;
    await OpChanged.InvokeAsync(value);
  }

  /// <summary>
  /// Same pattern as OnOpChanged: local update first, then the parent callback.
  /// </summary>
  private async Task OnV1Changed(decimal? value)
  {
    V1 = value;
    await V1Changed.InvokeAsync(value);
  }

  private async Task OnV2Changed(decimal? value)
  {
    V2 = value;
    await V2Changed.InvokeAsync(value);
  }
#pragma warning restore CS8618
}
