/*
 * Holds one menu tile's display parameters and passes its click and favorite-toggle actions to the
 * parent, giving DomainId as the callback argument so one parent handler can serve many tiles.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Enums;

namespace Lanletro.Domain.Home.Features.Menu.Components;

public partial class MenuTile
{
    [Parameter] public IconKey IconKey { get; set; }
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string DomainId { get; set; } = "";
    [Parameter] public bool IsFavorite { get; set; }

    /// <summary>
    /// 無効化フラグ。true の場合はクリック・ホバー・お気に入り操作を受け付けず、灰色モノトーンで表示する。
    /// メニュー利用可能状況の取得中や未ログイン時など、メニュー操作を止めたいケースで使用する。
    /// </summary>
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Invoking an EventCallback that no parent assigned completes without doing anything, so a
    /// tile without handlers ignores clicks.
    /// </summary>
    [Parameter] public EventCallback<string> OnClicked { get; set; }
    [Parameter] public EventCallback<string> OnFavoriteToggled { get; set; }

    private async Task HandleClick()
        => await OnClicked.InvokeAsync(DomainId);

    private async Task HandleFavoriteToggle()
        => await OnFavoriteToggled.InvokeAsync(DomainId);
}
