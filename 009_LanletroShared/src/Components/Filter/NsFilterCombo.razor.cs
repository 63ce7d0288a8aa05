/*
 * Wraps a string-coded NsCombo for filter areas, forwarding the caller's parameters and showing
 * "(指定なし)" whenever a code's label comes out blank. BuildRenderTree places the combo in a flex row
 * and hands it LabelOrUnset in place of ToLabel. It also routes the combo's value changes to
 * OnCodeChanged, which stores the new code and then raises CodeChanged to the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Components.Forms;

namespace Lanletro.Shared.Components.Filter;

/// <summary>
/// SearchConditions の閲覧・パターン機能で使うフィルタ専用コンボ。
/// 内包する <see cref="NsCombo{T}"/> の機能は 1:1 で素通しし、
/// 「選択なし」状態（<see cref="Code"/> が null／空）のとき TextField に
/// <c>"(指定なし)"</c> を表示する。
///
/// <para>
/// 通常の入力フォームではこの振る舞いは不要（各フィールドが必須なので常に実値を表示）。
/// フィルタ用途では「未指定」を視認できる必要があるため、フィルタ領域のみで本クラスを使う。
/// </para>
/// </summary>

public class NsFilterCombo : ComponentBase
{
    /// <summary>検索文字列として使用する別表記・索引語の辞書。内包 NsCombo へ素通し。</summary>
    [Parameter] public IReadOnlyDictionary<string, string>? SearchAliases { get; set; }

    /// <summary>ツールチップ。空ならコンポーネント名フォールバック。内包 NsCombo へ素通し。</summary>
    [Parameter] public string? Tooltip { get; set; }

    /// <summary>選択されたコード。null／空のときは未指定扱いで "(指定なし)" を表示。</summary>
    [Parameter] public string? Code { get; set; }

    /// <summary>
    /// Raised with the new code after Code has already been updated locally; pairs with Code for
    /// two-way binding.
    /// </summary>
    [Parameter] public EventCallback<string?> CodeChanged { get; set; }

    /// <summary>コードから表示ラベルへの変換関数。未登録コードは素通しで OK。</summary>
    [Parameter] public Func<string?, string> ToLabel { get; set; } = x => x ?? "";

    /// <summary>内包する <see cref="NsCombo{T}"/> のラベル（空文字で非表示）。</summary>
    [Parameter] public string Label { get; set; } = "";

    /// <summary>ドロップダウンに表示する全コード候補（null を含めると「未指定」項目が自動で出る）。</summary>
    [Parameter] public IEnumerable<string?> Items { get; set; } = Enumerable.Empty<string?>();

    /// <summary>
    /// Sequence numbers are constant per call site so Blazor can diff renders; a new parameter
    /// takes its own number. The inner div's min-width:0 lets the combo shrink inside the flex row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex; align-items:center; gap:0.5rem;");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "flex:1 1 auto; min-width:0;");
        builder.OpenComponent<NsCombo<string?>>(4);
        builder.AddComponentParameter(5, "Value", Code);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string?>(this, OnCodeChanged));
        builder.AddComponentParameter(7, "Items", Items);
        builder.AddComponentParameter(8, "ToLabel", new Func<string?, string>(LabelOrUnset));
        builder.AddComponentParameter(9, "Label", Label);
        builder.AddComponentParameter(10, "SearchAliases", SearchAliases);
        builder.AddComponentParameter(11, "Tooltip", Tooltip);
        // Clearable and FullWidth are fixed here and cannot be changed by callers.
        builder.AddComponentParameter(12, "Clearable", true);
        builder.AddComponentParameter(13, "FullWidth", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task OnCodeChanged(string? value)
    {
        // Code is set before the callback, so this component already holds the new value while the
        // parent handles the event.
        Code = value;
        await CodeChanged.InvokeAsync(value);
    }

    /// <summary>
    /// Any null, empty or whitespace label falls back to "(指定なし)". With the default ToLabel, null
    /// becomes "" and shows "(指定なし)", while "A1" shows "A1". A custom ToLabel that maps a real code
    /// to "" also shows "(指定なし)".
    /// </summary>
    private string LabelOrUnset(string? code)
    {
        var label = ToLabel(code);
        return string.IsNullOrWhiteSpace(label) ? "(指定なし)" : label;
    }
}
