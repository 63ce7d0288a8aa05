/*
 * Renders a notice category as a small inline tag: a span whose CSS class and Japanese label are
 * both picked from the Category parameter, followed by a style block that defines those classes.
 * Category values outside the mapped set get the info styling and an empty label. Each rendered
 * tag emits its own copy of the style block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Notice.Components;

/// <summary>
/// <see cref="NoticeCategory"/> に応じた色分け付きのカテゴリタグ。
/// </summary>
public class NoticeTag : ComponentBase
{
    /// <summary>
    /// Emitted as raw markup after every span. The four routine categories share a grey look, while
    /// important and bug set the border colour to their background so the border blends in.
    /// </summary>
    private const string TagStyle =
        "<style>\r\n" +
        "    /* 長さ系は基本 rem ベース (1rem = 16px)。border 幅・border-radius は固定 px (縮小時のぼやけ・\r\n" +
        "       拡大時の不釣合な太さを避ける)。色も length 単位ではないため絶対値。 */\r\n" +
        "    .notice-tag {\r\n" +
        "        border: 1px solid lightgray;\r\n" +
        "        border-radius: 3px;\r\n" +
        "        padding: 0 0.3125rem;     /* 0 5px */\r\n" +
        "        font-family: \"Meiryo\", sans-serif;\r\n" +
        "        font-size: 0.75rem;       /* 12px */\r\n" +
        "        white-space: nowrap;\r\n" +
        "        text-overflow: ellipsis;\r\n" +
        "    }\r\n" +
        "\r\n" +
        "    .notice-tag.tag-info,\r\n" +
        "    .notice-tag.tag-update,\r\n" +
        "    .notice-tag.tag-maintenance,\r\n" +
        "    .notice-tag.tag-bugfixed {\r\n" +
        "        background-color: #F0F0F0;\r\n" +
        "        color: black;\r\n" +
        "    }\r\n" +
        "\r\n" +
        "    .notice-tag.tag-important {\r\n" +
        "        background-color: #DA696B;\r\n" +
        "        color: white;\r\n" +
        "        border-color: #DA696B;\r\n" +
        "    }\r\n" +
        "\r\n" +
        "    .notice-tag.tag-bug {\r\n" +
        "        background-color: red;\r\n" +
        "        color: white;\r\n" +
        "        border-color: red;\r\n" +
        "    }\r\n" +
        "</style>";

    [Parameter]
    public NoticeCategory Category { get; set; }

    /// <summary>
    /// For example, Bug gives "tag-bug", so the span's class becomes "notice-tag tag-bug", which
    /// matches the red rule in TagStyle.
    /// </summary>
    private string CategoryClass => Category switch
    {
        NoticeCategory.Info => "tag-info",
        NoticeCategory.Important => "tag-important",
        NoticeCategory.Maintenance => "tag-maintenance",
        NoticeCategory.Update => "tag-update",
        NoticeCategory.Bug => "tag-bug",
        NoticeCategory.BugFixed => "tag-bugfixed",
        _ => "tag-info",
    };

    /// <summary>
    /// An unmapped value yields "", so the span is still styled but shows no text.
    /// </summary>
    private string CategoryLabel => Category switch
    {
        NoticeCategory.Info => "お知らせ",
        NoticeCategory.Important => "重要なお知らせ",
        NoticeCategory.Maintenance => "メンテナンス",
        NoticeCategory.Update => "システムアップデート",
        NoticeCategory.Bug => "不具合",
        NoticeCategory.BugFixed => "不具合解消",
        _ => "",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0–4 must stay constant per source position for Blazor's render diffing;
        // keep them fixed and increasing when editing.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "notice-tag " + CategoryClass);
        builder.AddContent(2, CategoryLabel);
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n\r\n");
        // AddMarkupContent inserts the string unescaped, so the browser treats it as a real style
        // element.
        builder.AddMarkupContent(4, TagStyle);
    }
}
