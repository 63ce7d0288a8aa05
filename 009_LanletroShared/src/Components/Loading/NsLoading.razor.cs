using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Lanletro.Shared.Components.Loading;

public partial class NsLoading : ComponentBase
{
    /// <summary>
    /// true でスピナーを表示する。パフォーマンス重視のため、マークアップは常時描画せず条件描画。
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>メッセージ文言。null 以外なら表示。</summary>
    [Parameter]
    public string? Message { get; set; }

    /// <summary>見た目。</summary>
    /// <remarks>
    /// <para>
    /// レイアウトで使い分け:
    /// </para>
    /// <list type="bullet">
    /// <item><description><see cref="NsLoadingAppearance.Fullscreen"/>: <c>BasicLayout</c> ルート用（画面覆い）</description></item>
    /// <item><description><see cref="NsLoadingAppearance.Card"/>: <c>EmptyLayout</c> / <c>CenterLayout</c> 用（中央カード・装飾なし）</description></item>
    /// <item><description><see cref="NsLoadingAppearance.Branded"/>: ログイン画面用（ロゴ・背景装飾・丸角）</description></item>
    /// <item><description><see cref="NsLoadingAppearance.Inline"/>: ボタン内などの部分的（背景なし）</description></item>
    /// </list>
    /// </remarks>
    [Parameter]
    public NsLoadingAppearance Appearance { get; set; }

    /// <summary>
    /// 隠す対象の本体コンテンツ。
    /// <list type="bullet">
    /// <item><description><see cref="NsLoadingAppearance.Fullscreen"/> で指定すると従来どおりラップした div で覆う</description></item>
    /// <item><description><see cref="NsLoadingAppearance.Card"/> / <see cref="NsLoadingAppearance.Branded"/> で指定する場合は、親レイアウトで <c>position: relative</c> を満たすこと（description を参照）</description></item>
    /// </list>
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>ChildContent を inert でブロックするか（Fullscreen でフォーカス移動を避けるなら true）。</summary>
    [Parameter]
    public bool BlockInput { get; set; } = false;

    /// <summary>ラッパー用クラス（主に Fullscreen モードで使用）</summary>
    [Parameter]
    public string? ContentClass { get; set; }

    /// <summary>ラッパー用スタイル（主に Fullscreen モードで使用）</summary>
    [Parameter]
    public string? ContentStyle { get; set; }

    /// <summary>スピナーサイズ。指定しない場合は見た目ごとの既定値（Card/Branded は Medium、その他は Large）。</summary>
    [Parameter]
    public Size? Size { get; set; }

    /// <summary>スピナー色</summary>
    [Parameter]
    public MudBlazor.Color SpinnerColor { get; set; } = MudBlazor.Color.Primary;

    /// <summary>メッセージ色</summary>
    [Parameter]
    public MudBlazor.Color MessageColor { get; set; } = MudBlazor.Color.Inherit;

    /// <summary>メッセージ文字装飾用の style ディレクティブ群（CSS文字列）</summary>
    [Parameter]
    public string? MessageStyle { get; set; }

    /// <summary>オーバーレイの背景透過 (0.0 ~ 1.0)</summary>
    [Parameter]
    public double? ScrimOpacity { get; set; }

    /// <summary>オーバーレイの z-index。※ html/body が overflow:hidden のとき超えても見えないので注意。</summary>
    [Parameter]
    public int? ZIndex { get; set; }

    /// <summary>
    /// Card / Branded 時にオーバーレイをビューポート全体に広げ、中央寄せで重ねる。
    /// ルート直下に置くとオーバーレイがページ全体に乗る場合に true を検討（装飾的。フォーカストラップなどの挙動は変わらない）。
    /// </summary>
    [Parameter]
    public bool CoverWindow { get; set; }

    // ------------------------------------------------------------
    // 内部用
    // ------------------------------------------------------------

    private string ModifierClass
    {
        // Builds the modifier classes for the overlay root. Any appearance without its own case,
        // including the default enum value, falls back to the inline style.
        get
        {
            var appearanceClass = Appearance switch
            {
                NsLoadingAppearance.Card => "ns-loading--card",
                NsLoadingAppearance.Branded => "ns-loading--branded",
                NsLoadingAppearance.Fullscreen => "ns-loading--fullscreen",
                _ => "ns-loading--inline",
            };
            // The cover-window class is added on top of the appearance class and never replaces
            // it, so the appearance styling still applies.
            return CoverWindow ? $"{appearanceClass} ns-loading--cover-window" : appearanceClass;
        }
    }

    /// <summary>
    /// Card and Branded share the card markup, and the default spinner size follows from this, so
    /// the two must stay in step.
    /// </summary>
    private bool UseCard => Appearance is NsLoadingAppearance.Card or NsLoadingAppearance.Branded;
    private bool ShowLogo => Appearance == NsLoadingAppearance.Branded;

    /// <summary>
    /// An explicit Size always wins. Otherwise card layouts get Medium and Fullscreen or Inline get
    /// Large.
    /// </summary>
    private Size EffectiveSpinnerSize => Size ?? (UseCard ? MudBlazor.Size.Medium : MudBlazor.Size.Large);

    private string? OverlayStyle
    {
        get
        {
            // Returning null keeps the style attribute off the element, so the stylesheet alone
            // controls the scrim and stacking.
            if (ScrimOpacity is null && ZIndex is null)
                return null;

            var parts = new List<string>();
            if (ScrimOpacity is { } opacity)
                parts.Add($"background:rgba(255,255,255,{opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)})");
            if (ZIndex is { } z)
                parts.Add($"z-index:{z}");

            // For example, opacity 0.8 and z-index 1500 give
            // "background:rgba(255,255,255,0.8);z-index:1500".
            return string.Join(";", parts);
        }
    }
}
