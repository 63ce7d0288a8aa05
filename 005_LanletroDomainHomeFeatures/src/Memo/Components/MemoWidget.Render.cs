/*
 * Builds the memo panel's markup by hand: a caption row (memo icon, today's date, title, new-memo
 * and more buttons), a divider, the list of memo groups over a loading overlay, and a style
 * element. The data comes from fields set in the other part of the class: _memoGroups and the four
 * date labels. ManualDisplay.HideMemoItems decides whether the list is drawn and whether the
 * masked labels are shown. Clicks go to HandleMemoClick, HandleNewMemo and HandleMoreClick. The
 * caption helpers and BuildIcon write into the caller's builder with hard-coded sequence numbers,
 * so each number must stay unique and unchanged. The stylesheet switches the caption to a compact
 * form when the panel is narrower than 22rem.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;

namespace Lanletro.Domain.Home.Features.Memo.Components;

public partial class MemoWidget : ComponentBase
{
    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders. The
    /// caption helpers and BuildIcon draw on the same range, so any new frame needs a number not
    /// already used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This outer div is also the CSS container named memo-panel, whose width the container
        // query below measures.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "memo-panel");

        // キャプション
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "memo-caption");
        // The caption helpers use sequence numbers 4–23 and 25–61, which is why the next literal
        // jumps to 62.
        BuildCaptionLeft(builder);
        BuildCaptionRight(builder);
        builder.CloseElement();

        builder.AddMarkupContent(62, "<div class=\"memo-line\"></div>");

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "memo-container");
        // The list is skipped while groups are still loading (null) and while the hide-memos mode
        // is on. In that mode the container stays empty, but the caption still renders, with
        // masked date labels.
        if (_memoGroups != null && !ManualDisplay.HideMemoItems)
        {
            // Every MemoListLabelBlock reuses sequence numbers 65–67. With no @key, the renderer
            // matches the blocks by position between renders.
            foreach (var group in _memoGroups)
            {
                builder.OpenComponent<MemoListLabelBlock>(65);
                builder.AddComponentParameter(66, "Group", group);
                // The callback is created with this widget as its receiver, so Blazor re-renders
                // the widget after HandleMemoClick runs.
                builder.AddComponentParameter(67, "OnMemoClicked",
                    EventCallback.Factory.Create<MemoItem>(this, HandleMemoClick));
                builder.CloseComponent();
            }
        }
        // The spinner is always in the tree and is toggled by Visible. Visible is true only until
        // the first fetch assigns _memoGroups, and later refetches replace the list without
        // setting it back to null, so the spinner does not return.
        builder.OpenComponent<NsLoading>(68);
        builder.AddComponentParameter(69, "Visible", _memoGroups == null);
        builder.AddComponentParameter(70, "Size", (Size?)Size.Medium);
        builder.AddComponentParameter(71, "Message", "読み込み中...");
        builder.AddComponentParameter(72, "ScrimOpacity", (double?)0d);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The stylesheet is emitted as three consecutive pieces that join into one: PanelStyle,
        // then the container query header as text, then ContainerQueryStyle. ContainerQueryStyle
        // opens with that rule's brace and ends by closing it, so reordering or dropping any piece
        // breaks the CSS.
        builder.OpenElement(74, "style");
        builder.AddMarkupContent(75, PanelStyle);
        builder.AddContent(76, "@container memo-panel (max-width: 22rem)");
        builder.AddMarkupContent(77, ContainerQueryStyle);
        builder.CloseElement();
    }

    private void BuildCaptionLeft(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "caption-left");
        // BuildIcon uses sequence numbers 6–9 here, hence the jump to 11.
        BuildIcon(builder, 6, IconKey.Memo, "1.375rem");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "caption-text");

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "today-label");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "today-label-full");
        // Both date spans are always rendered, and the CSS shows one of them depending on panel
        // width. The hide-memos flag is read on every render, so a toggle takes effect at the next
        // re-render.
        builder.AddContent(17, ManualDisplay.HideMemoItems ? _todayLabelFullMasked : _todayLabelFull);
        builder.CloseElement();
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "today-label-compact");
        builder.AddContent(21, ManualDisplay.HideMemoItems ? _todayLabelCompactMasked : _todayLabelCompact);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(23, "<span class=\"memo-label\">1週間分のメモ</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCaptionRight(RenderTreeBuilder builder)
    {
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "caption-right");

        // Each tooltip wraps its button in a ChildContent fragment. The numbers inside these
        // fragments are still kept distinct from the rest of the file.
        builder.OpenComponent<MudTooltip>(27);
        builder.AddComponentParameter(28, "Text", "新規メモ");
        builder.AddComponentParameter(29, "Placement", Placement.Top);
        builder.AddComponentParameter(30, "ChildContent", (RenderFragment)(button =>
        {
            button.OpenComponent<NsButton>(31);
            button.AddComponentParameter(32, "Variant", Variant.Text);
            button.AddComponentParameter(33, "DropShadow", false);
            // 38.5px is 2.40625rem at 16px per rem, the same size that the inline Style forces.
            // The !important rules there override the button's default minimum width and padding
            // so the button stays square.
            button.AddComponentParameter(34, "Width", NsRem.FromPx(38.5));
            button.AddComponentParameter(35, "Height", NsRem.FromPx(38.5));
            button.AddComponentParameter(36, "Style", "border: 1px solid lightgray; width: 2.40625rem !important; height: 2.40625rem !important; min-width: 0 !important; padding: 0 !important;");
            // The parameterless handler is wrapped as a MouseEventArgs callback, so the event
            // argument is dropped.
            button.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNewMemo));
            button.AddComponentParameter(38, "TestId", "memo-new");
            button.AddComponentParameter(39, "ChildContent", (RenderFragment)(content =>
                BuildIcon(content, 40, IconKey.NewMemoIcon, "1.125rem")));
            button.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTooltip>(45);
        builder.AddComponentParameter(46, "Text", "もっと見る");
        builder.AddComponentParameter(47, "Placement", Placement.Top);
        builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(button =>
        {
            button.OpenComponent<NsButton>(49);
            button.AddComponentParameter(50, "Variant", Variant.Text);
            button.AddComponentParameter(51, "DropShadow", false);
            // The narrow-width rule targets this class to shrink the button to the same square as
            // the new-memo button. No Width is given, so at other widths the button sizes to its
            // label plus arrow.
            button.AddComponentParameter(52, "Class", "more-button");
            button.AddComponentParameter(53, "Height", NsRem.FromPx(38.5));
            button.AddComponentParameter(54, "Style", "border: 1px solid lightgray; height: 2.40625rem !important;");
            button.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMoreClick));
            button.AddComponentParameter(56, "ChildContent", (RenderFragment)(content =>
            {
                // This label is hidden when the panel is at most 22rem wide, leaving only the
                // arrow icon; the tooltip still carries the text.
                content.AddMarkupContent(57, "<span class=\"more-label\">もっと見る</span>");
                BuildIcon(content, 58, IconKey.ArrowIconRight, "1.125rem");
            }));
            button.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Adds an NsIcon in a fixed colour using four consecutive sequence numbers starting at
    /// sequence. Callers must leave that whole range free.
    /// </summary>
    private static void BuildIcon(RenderTreeBuilder builder, int sequence, IconKey iconKey, string size)
    {
        builder.OpenComponent<NsIcon>(sequence);
        builder.AddComponentParameter(sequence + 1, "IconKey", iconKey);
        builder.AddComponentParameter(sequence + 2, "Color", "#416DBF");
        builder.AddComponentParameter(sequence + 3, "Size", size);
        builder.CloseComponent();
    }

    /// <summary>
    /// This string stops before the container query. The at-rule header and ContainerQueryStyle are
    /// appended after it at render time. The raw literal keeps line breaks, and the indentation up
    /// to the closing quotes is trimmed from each line.
    /// </summary>
    private const string PanelStyle = """

    /* 長さ系は rem ベース (1rem = 16px、nsApp.setScale で html font-size が動く)。
       border 幅・border-radius・1px の区切り線厚みは固定 px (縮小ぼやけ + 拡大時の不釣合な太さ回避)。
       色は length 単位ではないため絶対値。
       他のウィジェット (Notice / Favorite / Menu) と書式を統一 (旧 @(NsRem.FromPx(N)) サーバ側変換から
       直接 rem リテラルへ。最終 CSS は同じ)。 */
    .memo-panel {
        display: flex;
        flex-direction: column;
        border: 1px solid lightgray;
        border-radius: 3px;
        background-color: white;
        width: 100%;
        height: 100%;
        min-height: 0;
        box-sizing: border-box;
        padding: 0.625rem;        /* 10px */
        font-family: "Meiryo", sans-serif;
        /* 自身を container query のコンテナにする。
           パネル幅に応じて caption-right の もっと見る ラベルを切り替える (下記の at-container 参照)。 */
        container-type: inline-size;
        container-name: memo-panel;
    }

    .memo-caption {
        display: flex;
        justify-content: space-between;
        align-items: center;
        flex-wrap: nowrap;
    }

    .caption-left {
        display: flex;
        align-items: center;
        gap: 0.375rem;            /* 6px */
        padding-left: 0.625rem;   /* 10px */
        min-width: 0;
    }

    /* メモアイコン (NsIcon が描画する .icon-mask) はフレックス子要素のため flex-shrink:1 既定だと、
       行幅が足りないとき width:1.375rem の指定値以下に圧縮されて視覚的に小さくなる。
       flex-shrink:0 で固定し、絶対に縮まないことを保証する。
       スコープ: caption-left 直下に限定して、本コンポーネント外の icon-mask に波及させない。 */
    .caption-left > .icon-mask {
        flex-shrink: 0;
    }

    .caption-text {
        display: flex;
        flex-direction: column;
        min-width: 0;
    }

    .today-label {
        font-size: 0.875rem;      /* 14px */
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    /* 通常時は full 表記 (例: 2026年05月09日(土)) を表示、compact 表記 (2026/05/09(土)) を隠す。
       狭幅の container query 内で表示反転させる (下記 at-container 参照)。 */
    .today-label-compact {
        display: none;
    }

    .memo-label {
        font-size: 1rem;          /* 16px */
        font-weight: bold;
        color: #333;
        white-space: nowrap;
    }

    .caption-right {
        display: flex;
        gap: 0.3125rem;           /* 5px */
        align-items: center;
        flex-shrink: 0;
    }

    .more-label {
        font-size: 0.875rem;      /* 14px */
        color: #416DBF;
        margin-right: 0.1875rem;  /* 3px */
    }

    .memo-line {
        height: 1px;              /* 区切り線厚みは固定 px */
        background-color: lightgray;
        margin: 0.375rem 0;       /* 6px 0 */
    }

    .memo-container {
        display: flex;
        flex-direction: column;
        flex: 1;
        min-height: 0;
        overflow-y: auto;
        /* 取得中スピナー (NsLoading) の inset:0 基準。旧 .memo-loading は NsLoading へ移行済み。 */
        position: relative;
    }

    /* パネル幅が狭くなり caption-left (アイコン + 日付 + 「1週間分のメモ」) と caption-right の
       もっと見るボタンが衝突する閾値で、もっと見るラベル「もっと見る」を非表示にしてボタンを
       「＞」だけのアイコン状態に縮める。これで右側に余裕ができ、caption-left の icon-mask が
       フレックス圧縮で小さくなる現象 (flex-shrink:1 の既定動作) が起きなくなる。
       ボタン自体は残るので操作性は不変。Tooltip の「もっと見る」がそのまま意味を補う。
       閾値 22rem は scale=1 換算 352px。html font-size がスケール変更で動くと閾値も比例して動く
       (rem ベース) ため、表示サイズプリセットを切り替えてもコンテンツ幅と閾値が同じ比で連動する。

       at-rule ヘッダーを Razor 式で文字列出力しているのは Razor パーサー回避のため。
       container query は at-rule 名の後ろに丸括弧 max-width 条件が続く形で、Razor がこの
       丸括弧を C# メソッド呼び出しとして解釈しようとしビルドが落ちる (container という名前が
       存在しないというエラーで Lanletro.Domain.Home 全体が失敗)。
       paren を持たない at-rule なら二重 at で素通しできるが、container は丸括弧があるため
       Razor 式経由で生文字列として埋め込んでいる。 */

    """;

    /// <summary>
    /// Starts with the opening brace of the at-container rule written just before it, so the nested
    /// rules apply only while the memo-panel container is at most 22rem wide. The last brace closes
    /// that rule.
    /// </summary>
    private const string ContainerQueryStyle = """
     {
        /* container query 内のセレクタは memo-panel の子孫だけに適用されるため、
           .memo-caption の prefix は不要 (NoticeWidget 等の別パネル配下の .more-label には波及しない)。 */
        .more-label {
            display: none;
        }
        /* もっと見るラベル切替と同じ閾値で日付表記も full→compact に入れ替える。
           1 ブロックに集約しているので閾値変更時はここ 1 箇所をいじれば全部追従する。 */
        .today-label-full {
            display: none;
        }
        .today-label-compact {
            display: inline;
        }
        /* ラベルが消えた もっと見るボタンを正方形 (新規メモボタンと同サイズ) に縮める。
           MudButton の既定 min-width:64px / padding:em ベース が !important で効いているので、
           こちらも !important で上書きする (新規メモボタンの inline style と同方針)。 */
        .more-button {
            width: 2.40625rem !important;
            min-width: 0 !important;
            padding: 0 !important;
        }
    }

    """;
}
