/*
 * Parameters for a page header with a title, an icon, three optional content areas, a transparency
 * flag and help settings. Help is shown only when both a help key and a title are non-empty.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Components.Help;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using MudBlazor;

namespace Lanletro.Shared.Components.Display;

public partial class NsPageHeader : ComponentBase
{
    [Parameter] public string Title { get; set; } = "";                // タイトル文字列
    [Parameter] public IconKey Icon { get; set; } = IconKey.None;      // Icon
    [Parameter] public RenderFragment? LeftContent { get; set; }       // 左エリアに置くエレメント
    [Parameter] public RenderFragment? MidContent { get; set; }        // 中央エリアに置くエレメント
    [Parameter] public RenderFragment? RightContent { get; set; }      // 右エリアに置くエレメント
    [Parameter] public bool Transparent { get; set; }                  // 背景透過
    [Parameter] public string? HelpKey { get; set; }                   // ヘルプアイコン表示用キー
    [Parameter] public string? HelpPage { get; set; }                  // ヘルプ表示ページ（省略時は現在ページ）

    public const string ScreenHelpKey = "画面ヘルプ";

    /// <summary>
    /// A null HelpKey becomes an empty string, so this value is never null.
    /// </summary>
    private string HelpKeyValue => HelpKey ?? "";
    /// <summary>
    /// For example, HelpKey "a" with Title "" gives false, and both non-empty gives true.
    /// </summary>
    private bool ShowHelp => !string.IsNullOrEmpty(HelpKey) && !string.IsNullOrEmpty(Title);
}
