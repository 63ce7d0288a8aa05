/*
 * Renders the footer row of a master-screen modal: a fixed outlined Cancel button that invokes
 * `OnCancel`, followed by whatever `ChildContent` the caller supplies. The caller's buttons always
 * appear after Cancel inside the same div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Components.Forms;
using MudBlazor;

namespace Lanletro.Shared.Components.Toolbar;

/// <summary>
/// マスター画面モーダルの下端フッター。
/// 左端に キャンセル を固定し、本体（画面ごとに変わるボタン群）は
/// <see cref="ChildContent"/> で受ける。
/// </summary>
public class NsModeFooter : ComponentBase
{
    [Parameter] public EventCallback OnCancel { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-mode-footer");

        builder.OpenComponent<NsButton>(2);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Color", Color.Default);
        builder.AddComponentParameter(5, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        // The nested fragment builds its own frames, so sequence 8 there does not clash with this
        // method's numbering.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, "キャンセル")));
        builder.CloseComponent();

        // When `ChildContent` is null, only the Cancel button is rendered.
        builder.AddContent(9, ChildContent);
        builder.CloseElement();
    }
}
