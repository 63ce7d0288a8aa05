/*
 * Renders a narrow left rail as a nav element: a row of back and forward arrow buttons, a
 * horizontal divider, then a vertical stack of two domain-switch tiles, followed by an inline
 * style block. The parent supplies the current domain, whether back and forward are possible, and
 * the icon keys. It receives every click through the four EventCallback parameters, since the rail
 * keeps no navigation state of its own. Each render recomputes the highlighted tile from
 * CurrentDomainId, so changing that parameter is enough to move the highlight.
 */
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.CrossDomainFrame;

/// <summary>
/// 左の縦一文字レール。戻る / 進む + 水平バー + ドメイン切替(縦に 2 つ積む)。
///
/// 構造は Shared.Components.MainHedders.MainSideBar の左ナビ (.nav-button) と同じ:
///   NsButton(DropShadow=false) を直接置き、ボタン全体がクリック領域になる。
///   ラッパー .jgycd-domain-btn は CSS フック(センタリングと選択中の強調)のためだけ。
///
/// ドメイン切替の中身は NsButton Annotation + NsIcon。icon のみだとドメインの区別がつかない/
/// 現在地がわからないため、ラベルを併記し現在ドメインはアイコン・ラベル・背景タイルで
/// 「今の列スコープはここ」を示す(Slack のワークスペース列と同じ構造)。
/// NsButton 戻る/進む は `.jgycd-rail-nav .mud-button-root` 規則で背景・枠・影を透明化し、
/// 操作ボタンとして目立たない見た目に揃える。
/// </summary>
public class GallenoOfficeCrossDomainRail : ComponentBase
{
    /// <summary>
    /// The arrow icons always use ActiveColor. The domain icons switch between these two colours
    /// depending on which one matches CurrentDomainId.
    /// </summary>
    private const string ActiveColor = "#416DBF";
    private const string InactiveColor = "#757575";

    /// <summary>
    /// Emitted as a plain style element, so its selectors apply document-wide and can reach the
    /// .mud-button-root and .annotation-text elements rendered inside NsButton. The !important
    /// flags are what let these rules beat NsButton's own.
    /// </summary>
    private const string RailStyle = """
<style>
    /* ── ドメインレール (icon + ラベルでメイン窓 MainSideBar と同型。配色はメインと差別化) ── */
    .jgycd-rail {
        flex: 0 0 4.25rem; border-right: 1px solid var(--mud-palette-table-lines, rgba(0,0,0,0.12));
        display: flex; flex-direction: column; min-height: 0;
    }
    .jgycd-rail-nav {
        display: flex; flex-direction: row; justify-content: center; align-items: center;
        gap: 2px; padding: 6px 0; flex-shrink: 0;
    }
    .jgycd-rail-bar { flex-shrink: 0; }
    .jgycd-rail-domains {
        flex: 1 1 auto; display: flex; flex-direction: column; align-items: stretch; gap: 2px;
        padding: 6px 4px; overflow-y: auto; min-height: 0;
    }
    /* icon + ラベルの縦積みドメインボタン (中身は NsButton + Annotation。メイン窓 MainSideBar の
       .domain-btn ラッパと同じ手)。選択はアイコン色 + ラベル色 + タイル背景で表現。 */
    .jgycd-domain-btn { display: flex; justify-content: center; }
    /* ラベル色。#424242 は白地で 9.7:1 (旧 text-secondary は 4.3:1 で AA 未達)。
       NsButton scoped の `::deep .annotation-text{color:white}` と同特異度なので !important で確実に勝たせる
       (AnnotationColor では制御できない。MudText は Color.Default / Color.Inherit のとき色クラスを出さないため、
       Inherit にしても白のまま残る。MudBlazor 8.15 で実測)。 */
    .jgycd-domain-btn .annotation-text { color: #424242 !important; }
    /* 選択中はプライマリ青 + 太字 (caption の font-weight は MudBlazor が変数で直接指定するため継承では効かない)。 */
    .jgycd-domain-btn.active .annotation-text { color: var(--mud-palette-primary) !important; font-weight: 600; }
    /* 選択中タイル (40px 幅の NsButton 本体)。!important なので NsButton のホバー色規則にも勝つ。 */
    .jgycd-domain-btn.active .mud-button-root { background-color: #E3F2FD !important; }
    /* レール内 NsButton (戻る/進む) は背景・枠・影を透明化。 */
    .jgycd-rail-nav .mud-button-root {
        background-color: transparent !important; border: none !important; box-shadow: none !important;
    }
</style>
""";

    [Parameter, EditorRequired] public IconKey OfficeIconKey { get; set; }
    [Parameter, EditorRequired] public IconKey CmnIconKey { get; set; }
    /// <summary>
    /// Both default to false, so until the parent sets them the back and forward buttons render
    /// disabled and dimmed.
    /// </summary>
    [Parameter] public bool CanBack { get; set; }
    [Parameter] public bool CanForward { get; set; }
    /// <summary>「戻る」ボタン押下時のコールバック。</summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>「進む」ボタン押下時のコールバック。</summary>
    [Parameter] public EventCallback OnForward { get; set; }
    /// <summary>事業所ドメイン設定ボタン押下時のコールバック。</summary>
    [Parameter] public EventCallback OnGoOfficeHome { get; set; }
    /// <summary>共通情報ドメイン設定ボタン押下時のコールバック。</summary>
    [Parameter] public EventCallback OnGoCmnHome { get; set; }
    /// <summary>現在のドメイン ID。NsIcon/ラベルの強調表示に用いる。</summary>
    [Parameter, EditorRequired] public string CurrentDomainId { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Exact, case-sensitive comparison: only "GALLENO" highlights the office tile and only
        // "CMN" the common-information tile. Any other value, including the empty default, leaves
        // both unhighlighted, and the two flags can never both be true.
        bool officeActive = CurrentDomainId == "GALLENO";
        bool cmnActive = CurrentDomainId == "CMN";

        // Sequence numbers are fixed literals tied to each source position so the renderer's diff
        // can match elements across renders. They must not be computed at runtime, and new entries
        // should get numbers not already used in this builder.
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "jgycd-rail");

        // 戻る / 進む
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "jgycd-rail-nav");

        builder.OpenComponent<NsButton>(4);
        builder.AddComponentParameter(5, "DropShadow", false);
        builder.AddComponentParameter(6, "Width", NsRem.FromPx(28d));
        builder.AddComponentParameter(7, "Height", NsRem.FromPx(28d));
        // Disabled and the opacity style move together. With CanBack false the button gets
        // Disabled=true and "opacity:0.35;"; with it true it gets Disabled=false and an empty
        // style, so the arrow looks faded only when it cannot be pressed.
        builder.AddComponentParameter(8, "Disabled", !CanBack);
        // Create<MouseEventArgs> wraps the parameterless OnBack as an
        // EventCallback<MouseEventArgs> for OnClick. If the parent left OnBack unset, invoking it
        // does nothing.
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddComponentParameter(10, "Style", CanBack ? "" : "opacity:0.35;");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<NsIcon>(12);
            child.AddComponentParameter(13, "IconKey", IconKey.ArrowBack);
            child.AddComponentParameter(14, "Color", ActiveColor);
            child.AddComponentParameter(15, "Size", NsRem.FromPx(16d));
            child.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n        ");

        builder.OpenComponent<NsButton>(17);
        builder.AddComponentParameter(18, "DropShadow", false);
        builder.AddComponentParameter(19, "Width", NsRem.FromPx(28d));
        builder.AddComponentParameter(20, "Height", NsRem.FromPx(28d));
        // Mirrors the back button, with CanForward driving both Disabled and the 0.35 opacity.
        builder.AddComponentParameter(21, "Disabled", !CanForward);
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnForward));
        builder.AddComponentParameter(23, "Style", CanForward ? "" : "opacity:0.35;");
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<NsIcon>(25);
            child.AddComponentParameter(26, "IconKey", IconKey.ArrowForward);
            child.AddComponentParameter(27, "Color", ActiveColor);
            child.AddComponentParameter(28, "Size", NsRem.FromPx(16d));
            child.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n\r\n    ");

        // 水平バー
        builder.OpenElement(30, "div");
        // The flex-shrink:0 wrapper keeps the divider at full height even when the rail is too
        // short for its contents.
        builder.AddAttribute(31, "class", "jgycd-rail-bar");
        builder.OpenComponent<NsHorizontalBar>(32);
        builder.AddComponentParameter(33, "BottomMargin", NsRem.FromPx(3d));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n\r\n    ");

        // ドメイン切替
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "jgycd-rail-domains");

        builder.OpenElement(37, "div");
        // For the current domain the class becomes "jgycd-domain-btn active", which switches on
        // the tile background and the blue bold label rules in RailStyle. Otherwise only the base
        // .jgycd-domain-btn rules apply.
        builder.AddAttribute(38, "class", "jgycd-domain-btn " + (officeActive ? "active" : ""));
        builder.OpenComponent<NsButton>(39);
        // Text variant without shadow keeps the tile flat, and ButtonType.Button asks for a plain
        // button rather than a submit button.
        builder.AddComponentParameter(40, "Variant", Variant.Text);
        builder.AddComponentParameter(41, "DropShadow", false);
        builder.AddComponentParameter(42, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(43, "Width", NsRem.FromPx(40d));
        builder.AddComponentParameter(44, "Annotation", "事業所");
        builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoOfficeHome));
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<NsIcon>(47);
            child.AddComponentParameter(48, "IconKey", OfficeIconKey);
            // Only the icon of the current domain uses ActiveColor. For example, with
            // CurrentDomainId "CMN" this office icon gets InactiveColor while the tile below gets
            // ActiveColor.
            child.AddComponentParameter(49, "Color", officeActive ? ActiveColor : InactiveColor);
            child.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n        ");

        builder.OpenElement(51, "div");
        // Same structure as the office tile, keyed on cmnActive and wired to OnGoCmnHome. Both
        // tiles are rendered whatever the current domain is.
        builder.AddAttribute(52, "class", "jgycd-domain-btn " + (cmnActive ? "active" : ""));
        builder.OpenComponent<NsButton>(53);
        builder.AddComponentParameter(54, "Variant", Variant.Text);
        builder.AddComponentParameter(55, "DropShadow", false);
        builder.AddComponentParameter(56, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(57, "Width", NsRem.FromPx(40d));
        builder.AddComponentParameter(58, "Annotation", "共通情報");
        builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoCmnHome));
        builder.AddAttribute(60, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenComponent<NsIcon>(61);
            child.AddComponentParameter(62, "IconKey", CmnIconKey);
            child.AddComponentParameter(63, "Color", cmnActive ? ActiveColor : InactiveColor);
            child.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the domain stack and then the nav opened at the top, so the style block below
        // becomes a sibling of the nav rather than a child.
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(64, "\r\n\r\n");
        // Appended as raw markup on every render. Because it belongs to this component's output,
        // its global rules disappear when the rail is removed from the page.
        builder.AddMarkupContent(65, RailStyle);
    }
}
