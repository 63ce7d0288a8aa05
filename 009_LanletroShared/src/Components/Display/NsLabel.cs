/*
 * Wraps MudText to show either a Text string or caller-supplied ChildContent. BackColor and Bold
 * are folded into the Style string when the component is first initialised. Each parameter update
 * checks that ChildContent and non-blank Text are not both given. The render then picks
 * ChildContent first and falls back to Text.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;

using MudBlazor;
using MudBlazor.Extensions;
using System.Text.Json;
using Microsoft.Extensions.Localization;
using System.Net.Http.Json;

namespace Lanletro.Shared.Components.Display;

/// <summary>
/// テキストを表示するコンポーネント
/// </summary>
public class NsLabel : ComponentBase
{

    /// <summary>
    /// 文字色
    /// <para>CS版の処理update_label_color()で実装</para>
    /// </summary>
    [Parameter]
    public Color Color { get; set; }

    /// <summary>
    /// 背景色
    /// <para>CS版の処理update_label_color()で実装</para>
    /// </summary>
    [Parameter]
    public string BackColor { get; set; }

    /// <summary>
    /// 太字
    /// <para>CS版の処理Apply_property_to_component()で実装</para>
    /// </summary>
    [Parameter]
    public bool Bold { get; set; }

    /// <summary>
    /// テキストを設定
    /// </summary>
    [Parameter]
    public string Text { get; set; } = "";

    /// <summary>
    /// MudBlazor TypoText Typo
    /// </summary>
    [Parameter]
    public Typo Typo { get; set; } = Typo.body1;

    /// <summary>
    /// Style
    /// </summary>
    [Parameter]
    public string Style { get; set; }

    /// <summary>
    /// Class
    /// </summary>
    [Parameter]
    public string Class { get; set; }

    /// <summary>
    /// 子コンポーネントコンテンツ。
    /// テキストを直接指定することは禁止で、Textプロパティを使ってください。
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Style設定
    /// </summary>
    protected override void OnInitialized()
    {
        // 背景色を指定
        if (!string.IsNullOrEmpty(BackColor))
        {
            // For example, Style null and BackColor "#eee" yield " background-color: #eee;",
            // because concatenating onto null behaves as an empty string. This runs only once, in
            // OnInitialized.
            Style += " background-color: " + BackColor + ";";
        }

        // 太字を指定
        if (Bold)
        {
            // Appended after any background colour, so a label with both set gets both
            // declarations in that order.
            Style += " font-weight: Bold;";
        }
    }

    /// <summary>
    /// パラメータが更新された際の処理
    /// </summary>
    protected override void OnParametersSet()
    {
        // ChildContent と Text の同時指定は構築エラー
        if (ChildContent != null && !string.IsNullOrWhiteSpace(Text))
        {
            // Whitespace-only Text counts as absent, so ChildContent together with Text "  "
            // passes this check.
            throw new InvalidOperationException($"{nameof(NsLabel)}: ChildContent と Text は同時に指定できません。");
        }
    }

    /// <summary>
    /// 表示する
    /// </summary>
    /// <param name="__builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Color, Class, Typo and the combined Style all go straight to MudText. The label adds no
        // element of its own.
        __builder.OpenComponent<MudText>(0);
        __builder.AddComponentParameter(1, "Typo", Typo);
        __builder.AddComponentParameter(2, "Class", Class);
        __builder.AddComponentParameter(3, "Style", Style);
        __builder.AddComponentParameter(4, "Color", Color);
        __builder.AddAttribute(5, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // ChildContent wins when present. If neither is set, or Text is blank or whitespace,
            // MudText is rendered with no content.
            if (ChildContent != null)
            {
                __builder2.AddContent(6, ChildContent);
            }
            else if (!string.IsNullOrWhiteSpace(Text))
            {
                __builder2.AddContent(7, Text);
            }
        }));
        __builder.CloseComponent();
    }
}
