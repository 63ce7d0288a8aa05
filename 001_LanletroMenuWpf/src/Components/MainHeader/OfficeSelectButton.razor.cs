/*
 * Renders a clickable office picker: a div holding an office icon, the selected office's code and
 * name, and a down-arrow marker. The click action is left to the parent through OnClick. The
 * displayed text and its inline style come from OfficeSelectButtonText, so this component only
 * lays out markup and forwards clicks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using Lanletro.Shared.OfficeSelect;

namespace Lanletro.Menu.Wpf.Components.MainHeader;

/// <summary>
/// 営業所選択の「選択ボタン」（アイコン + 選択営業所のコードと名称の表示）。
/// このコンポーネントは表示だけを担い、クリック時の処理は OnClick で親へ委譲する。
/// </summary>
public class OfficeSelectButton : ComponentBase
{
    /// <summary>
    /// 表示幅。
    /// 指定時のみ style="width: ...; min-width: ..." を rem に換算して付ける。未指定ならデザイン標準幅のまま。
    /// </summary>
    [Parameter] public string? Width { get; set; }

    /// <summary>選択中の営業所</summary>
    [Parameter] public GallenoDto? SelectedOffice { get; set; }

    /// <summary>ボタンクリック時の親への委譲。クリック処理は親側で定義する。</summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>呼び出し元が追加で指定できる属性。</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "office-select-btn");
        // With Width set, width and min-width get the same NsRem.PxToRem value, so the box cannot
        // shrink below it. With Width null, the style attribute gets a null value and the
        // stylesheet width applies.
        builder.AddAttribute(2, "style", Width != null ? $"width: {NsRem.PxToRem(Width)}; min-width: {NsRem.PxToRem(Width)}" : null);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Caller-supplied attributes are added after class, style and onclick, so a caller
        // attribute with the same name replaces the one set above.
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        // アイコン
        builder.OpenComponent<NsIcon>(6);
        builder.AddComponentParameter(7, nameof(NsIcon.IconKey), IconKey.Office);
        builder.AddComponentParameter(8, nameof(NsIcon.Color), "#416DBF");
        builder.AddComponentParameter(9, nameof(NsIcon.Size), NsRem.FromPx(30));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n\n    ");

        // テキスト
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "office-select-btn__text");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "office-select-btn__code");
        // The code span and the name span get the same style value from the selected office, so
        // both texts change appearance together.
        builder.AddAttribute(16, "style", OfficeSelectButtonText.TextStyle(SelectedOffice));
        builder.AddContent(18, OfficeSelectButtonText.Code(SelectedOffice));
        builder.CloseElement(); // span
        builder.AddMarkupContent(19, "\n        ");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "office-select-btn__name");
        builder.AddAttribute(22, "style", OfficeSelectButtonText.TextStyle(SelectedOffice));
        builder.AddContent(24, OfficeSelectButtonText.Name(SelectedOffice));
        builder.CloseElement(); // span

        builder.CloseElement(); // office-select-btn__text
        builder.AddMarkupContent(25, "\n\n    ");
        // The arrow is fixed markup with no handler of its own, so a click on it bubbles to the
        // outer div's onclick and still reaches OnClick.
        builder.AddMarkupContent(26, "<span class=\"office-select-btn__arrow\">▼</span>");
        builder.CloseElement(); // office-select-btn
    }
}
