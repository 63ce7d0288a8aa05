/*
 * Renders one single-choice filter line: a clearable dropdown of Items whose labels pass through
 * ToLabel. When AllowNot is true, a negation checkbox follows; it stays disabled while Code is
 * null or empty. Code and Not are each written locally and then echoed through their Changed
 * callbacks. Clearing Code also resets a set Not flag, and that change is reported after
 * CodeChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lanletro.Shared.Components.Forms;

namespace Lanletro.Shared.Components.Filter;

/// <summary>単一選択式フィルタの 1 行: 値(<see cref="Code"/>) + 反転チェック（<see cref="Not"/> / AccessDevice / AccessProject のような任意性がある）
///
/// <para><see cref="AllowNot"/>=false にすると「以外」チェックを出さない（RunResult の Result のように排他的な enum 表現では以外指定が無いので非表示にする）。
/// Code 未選択のときは以外チェックは無効化し、Code が空になる操作で Not も false に戻す（無意味な状態を残さない）
///
/// </para><para>独自の値バリデータ/ユニーク名解決は持たない（呼び出し側の Items / ToLabel の責務）—AccessDevice など、編集中の自身を一覧から
/// 除外したいケースは呼び出し側で Items を渡す前に Where する。このコンポーネントは「現在の Items から 1 つ選ぶ」だけを担う</para>
/// </summary>
public class NsFilterSelect : ComponentBase
{
#pragma warning disable CS8618
  [Parameter] public string Code { get; set; }

  [Parameter] public EventCallback<string> CodeChanged { get; set; }

  [Parameter] public bool Not { get; set; }

  [Parameter] public EventCallback<bool> NotChanged { get; set; }

  [Parameter] public string Label { get; set; } = "";

  /// <summary>取りうる値一覧（呼び出し側がフィルタ前の母集合から生成して渡す。AccessDevice なら LearningPool の各デバイスのユニーク名）</summary>
  [Parameter] public IEnumerable<string> Items { get; set; } = Enumerable.Empty<string>();

  /// <summary>値(code) → 表示文言（例: AccessProject なら プロジェクト管理へのキーを渡して表示名へ変換）</summary>
  [Parameter] public Func<string, string> ToLabel { get; set; } = x => x;

  /// <summary>「以外」指定を出すかどうか（既定は出す: LearningRun.AccessDevice / AccessProject 等の任意性あるフィルタ用）</summary>
  [Parameter] public bool AllowNot { get; set; } = true;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:0.5rem;");

    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "style", "flex:1 1 auto; min-width:0;");
    builder.OpenComponent<NsDropDown<string>>(4);
    builder.AddComponentParameter(5, "Value", Code);
    builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodeChanged));
    builder.AddComponentParameter(7, "Items", Items);
    // ToLabel is wrapped rather than passed directly, so a blank label shows the fallback text.
    builder.AddComponentParameter(8, "ToLabel", (Func<string, string>)LabelOrUnset);
    builder.AddComponentParameter(9, "Label", Label);
    builder.AddComponentParameter(10, "Clearable", true);
    builder.AddComponentParameter(11, "FullWidth", true);
    builder.CloseComponent();
    builder.CloseElement();

    if (AllowNot)
    {
      builder.OpenComponent<MudCheckBox<bool>>(12);
      builder.AddComponentParameter(13, "Value", Not);
      builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnNotChanged));
      builder.AddComponentParameter(15, "Label", "以外");
      builder.AddComponentParameter(16, "Dense", true);
      builder.AddComponentParameter(17, "Color", Color.Primary);
      // Re-evaluated on every render, so the checkbox becomes usable as soon as a Code is chosen.
      builder.AddComponentParameter(18, "Disabled", string.IsNullOrEmpty(Code));
      builder.CloseComponent();
    }

    builder.CloseElement();
  }

  /// <summary>ToLabel が null/空白を返したときのフォールバック文言 "(指定なし)" を補う</summary>
  private string LabelOrUnset(string code)
  {
    // Example: if ToLabel returns "  " for a code, the dropdown shows "(指定なし)"; any other label is
    // returned unchanged.
    var label = ToLabel(code);
    return string.IsNullOrWhiteSpace(label) ? "(指定なし)" : label;
  }

  private async Task OnCodeChanged(string value)
  {
    // Code is updated before the callback, so the new selection renders even when the parent does
    // not bind it back.
    Code = value;
    await CodeChanged.InvokeAsync(value);
    // 「条件を解除（指定しない）」に戻したら以外も戻す（CodeChanged 後に Code が空になる経路は DropDown の Clearable だけだが、明示ガードとして残す）
    if (string.IsNullOrEmpty(value) && Not)
    {
      // Runs only after CodeChanged has completed, so the parent sees the cleared code first and
      // then Not=false. If Not was already false, no second callback is raised.
      Not = false;
      await NotChanged.InvokeAsync(false);
    }
  }

  private async Task OnNotChanged(bool value)
  {
    // Unlike OnCodeChanged, this has no effect on Code.
    Not = value;
    await NotChanged.InvokeAsync(value);
  }
#pragma warning restore CS8618
}
