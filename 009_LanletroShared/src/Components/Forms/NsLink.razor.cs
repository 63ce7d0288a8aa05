/*
 * Renders a text-variant MudButton and restyles it as an underlined inline link, using the style
 * block emitted next to it, with a red colour on hover, focus and active. The label comes from
 * ChildContent or Text, and clicks go to the parent's OnClick. OnParametersSet rejects a
 * ChildContent together with a non-blank Text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// クリック可能なインラインリンク（<c>button</c>要素描画）。
/// 青＋下線の伝統的リンクスタイルで、ホバー時は赤字になる。
/// <para>NsTextBox のバリデーションエラーテキスト等、リンクではないinline文脈では本コンポーネントは使わない（NsErrorTextを使う）。</para>
/// </summary>
public class NsLink : ComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// <summary>呼側固有の追加クラス（任意チューニング用）。本体は <c>.ns-link</c> で抽象する。</summary>
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// The ns-link class is always present because the style rules select on it. Example: Class
    /// "bold" gives "ns-link bold", while a null or whitespace Class gives just "ns-link".
    /// </summary>
    private string? CombinedClass => string.IsNullOrWhiteSpace(Class) ? "ns-link" : $"ns-link {Class}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "Color", Color.Default);
        builder.AddComponentParameter(3, "DropShadow", false);
        builder.AddComponentParameter(4, "Disabled", Disabled);
        builder.AddComponentParameter(5, "Class", CombinedClass);
        builder.AddComponentParameter(6, "Style", Style);
        // Hands the parent's click callback to the button, with this component as the receiver.
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(childBuilder =>
        {
            // ChildContent takes precedence, and the return keeps Text from also being written.
            if (ChildContent is not null)
            {
                childBuilder.AddContent(9, ChildContent);
                return;
            }

            // With neither ChildContent nor a non-empty Text, the button renders with an empty
            // label.
            if (!string.IsNullOrEmpty(Text))
                childBuilder.AddContent(10, Text);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n\r\n\r\n");
        // Emitted with every instance. Each rule pairs ns-link with mud-button-root and uses
        // !important to override MudBlazor's button padding, casing, sizing and colours. A
        // disabled link keeps its link colour and underline at half opacity.
        builder.AddMarkupContent(12, "<style>\r\n    /* MudButton (Text variant) をインラインリンクとして再スタイルする。\r\n       MudBlazor 既定の uppercase / padding / min-width / inline-flex 改行ボックス挙動を打ち消し、\r\n       色 + 下線 + hover 赤 を付与する。 */\r\n    .ns-link.mud-button-root {\r\n        display: inline-block;\r\n        vertical-align: baseline;\r\n        min-width: 0 !important;\r\n        height: auto !important;\r\n        padding: 0 !important;\r\n        margin: 0 !important;\r\n        background-color: transparent !important;\r\n        box-shadow: none !important;\r\n        text-transform: none !important;\r\n        font: inherit !important;\r\n        line-height: inherit !important;\r\n        color: #0000ee !important;\r\n        text-decoration: underline;\r\n        cursor: pointer;\r\n        letter-spacing: normal;\r\n    }\r\n\r\n    .ns-link.mud-button-root:hover,\r\n    .ns-link.mud-button-root:focus,\r\n    .ns-link.mud-button-root:active {\r\n        background-color: transparent !important;\r\n        color: #ff0000 !important;\r\n        text-decoration: underline;\r\n        box-shadow: none !important;\r\n    }\r\n\r\n    .ns-link.mud-button-root .mud-button-label {\r\n        margin: 0 !important;\r\n        padding: 0 !important;\r\n        color: inherit !important;\r\n        font: inherit !important;\r\n        line-height: inherit !important;\r\n    }\r\n\r\n    .ns-link.mud-button-root.mud-button-disabled,\r\n    .ns-link.mud-button-root:disabled,\r\n    .ns-link.mud-button-root[aria-disabled=\"true\"] {\r\n        opacity: 0.5;\r\n        cursor: default;\r\n        color: #0000ee !important;\r\n        text-decoration: underline;\r\n    }\r\n</style>");
    }

    protected override void OnParametersSet()
    {
        // A whitespace-only Text is allowed alongside ChildContent, because this check uses
        // IsNullOrWhiteSpace. The exception is raised on every parameter update with both set, so
        // the component cannot render in that state.
        if (ChildContent is not null && !string.IsNullOrWhiteSpace(Text))
            throw new InvalidOperationException("NsLink: ChildContent と Text は同時に指定できません。");
    }
}
