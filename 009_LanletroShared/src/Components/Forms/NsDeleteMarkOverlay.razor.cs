/*
 * Draws a grey translucent layer over its positioned parent with a centred notice while Visible is
 * true, and nothing otherwise. The notice says input is blocked until restore and that the
 * deletion is confirmed by saving the scope named by SaveScopeName.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 削除マーク中表示オーバーレイ.
/// 親要素に position:relative 前提で position:absolute 配置する。<br />
/// Screen 側の利用例:
/// <code>
/// &lt;div Style="position:relative"&gt;
///     &lt;NsForm&gt;＜入力欄＞&lt;/NsForm&gt;
///     &lt;NsDeleteMarkOverlay Visible="@(_deleteMark == "1")" SaveScopeName="事業所" /&gt;
/// &lt;/div&gt;
/// </code>
/// </summary>
public class NsDeleteMarkOverlay : ComponentBase
{
    [Parameter] public bool Visible { get; set; }

    /// <summary>保存スコープ名（既定「事業所」）。確定案内の文言に差し込む。</summary>
    [Parameter] public string SaveScopeName { get; set; } = "事業所";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened renders an empty component, so hiding the overlay
        // removes it from the DOM rather than styling it away.
        if (!Visible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-delete-mark-overlay");
        // inset:0 stretches the layer over the whole parent and z-index:5 lifts it above ordinary
        // content, so pointer input over the covered fields lands on the layer instead.
        builder.AddAttribute(2, "style",
            "position:absolute; inset:0; background:rgba(60,60,60,0.35); " +
            "display:flex; align-items:center; justify-content:center; z-index:5; cursor:not-allowed;");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style",
            "background:rgba(255,255,255,0.92); padding:0.75rem 1.25rem; border-radius:0.375rem; max-width:24rem; text-align:center;");

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.body2);
        builder.AddComponentParameter(7, "Color", Color.Error);
        builder.AddComponentParameter(8, "Style", "font-weight:600;");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
        {
            // Markup content is emitted as raw HTML to keep the line break, while the other pieces
            // are added as encoded text.
            b.AddMarkupContent(10, "削除マーク中です。<br>「");
            b.AddContent(11, "復元");
            b.AddContent(12, "」を押すまで入力できません。");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(13);
        builder.AddComponentParameter(14, "Typo", Typo.caption);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(16, "「OK」→ ");
            // The scope name is added as text, so any markup in it is shown literally.
            b.AddContent(17, SaveScopeName);
            b.AddContent(18, "の「");
            b.AddContent(19, "保存");
            b.AddContent(20, "」で削除が確定します。");
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
