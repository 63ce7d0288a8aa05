using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Helpers;

namespace Lanletro.Domain.GALLENO.Pages.SubContents.CrossDomainFrame
{
    /// <summary>
    /// 事業所別ドメイン画面 (フレーム内) 共通の 2 段ヘッダー。
    /// <para>
    /// 旧フロントの GallenoOfficeCrossDomainHeader を移植。
    /// 1 段目: ドメイン絵文字 + 事業所名 (ホバー Tip) + 「NextGen」チップ、2 段目: パンくず
    /// (ホーム / 現在) + 画面ヘルプアイコン (Shared = Access の hwlp template)。
    /// </para>
    /// </summary>
    public partial class GallenoOfficeCrossDomainHeader : ComponentBase
    {
        /// <summary>
        /// このドメインのアイコン (DomainIconKey.razor の HomeTiles / Pages.razor.cs の
        /// DomainIcons と同じ紐付けを各ドメインの Header 呼び出し側で 1 箇所にまとめて渡す)。
        /// </summary>
        [Parameter, EditorRequired] public IconKey DomainIconKey { get; set; }

        /// <summary>
        /// Shown both as text and as the tooltip, so the full name can still be read when the text
        /// is cut off with an ellipsis.
        /// </summary>
        [Parameter] public string OfficeName { get; set; } = "";

        /// <summary>「NextGen」固定相当のチップ文言 (= 旧フロントの Text-NextGenChip)。</summary>
        [Parameter] public string NextGenChipLabel { get; set; } = "";

        /// <summary>
        /// Shown in both modes, but only as a clickable crumb when ShowCrumbTrail is true.
        /// CurrentLabel is shown only in that mode.
        /// </summary>
        [Parameter] public string DomainHomeLabel { get; set; } = "";
        [Parameter] public string CurrentLabel { get; set; } = "";

        /// <summary>
        /// false なら子画面モードではないため「ホーム > 現在」のパンくずを出さず、
        /// ドメインのホームビュー相当の表示 (= DomainHomeLabel のみ、現在地表示なし) にする
        /// (= 旧フロントの ShowCrumbTrail)。
        /// </summary>
        [Parameter] public bool ShowCrumbTrail { get; set; }

        /// <summary>
        /// Raised only from the crumb button, so it never fires when ShowCrumbTrail is false.
        /// </summary>
        [Parameter] public EventCallback OnGoDomainHome { get; set; }

        /// <summary>画面ヘルプ (「=支援/ドメイン/Page.md」)。空なら NsHelpIcon の既定値。</summary>
        [Parameter] public string? HelpPage { get; set; }
    }
}
