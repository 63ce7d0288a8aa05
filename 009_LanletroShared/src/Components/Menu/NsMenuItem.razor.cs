/*
 * Renders one menu entry: a favourite icon inside a tooltip, a two-digit sequence number and the
 * name. Clicking the row either hands the item to OnClickOverride or records usage and launches it
 * through the launch service. Clicking the icon adds the item to favourites or removes it. Hover
 * state is kept locally to show the outline icon. The subscription to the favourites service's
 * change event, made in OnInitialized and removed in Dispose, re-renders the item when favourites
 * change. Menus that BetaMenuPolicy marks as beta cannot be favourited.
 */
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Diagnostics;

namespace Lanletro.Shared.Components.Menu;

/// <summary>
/// メニュー項目コンポーネント
/// </summary>
public class NsMenuItem : ComponentBase, IDisposable
{
    [Inject]
    private IFavoritesService FavoritesService { get; set; } = default!;

    [Inject]
    private ILaunchService LaunchService { get; set; } = default!;

    [Inject]
    private IArgumentResolver ArgumentResolver { get; set; } = default!;

    [Inject]
    private IMessageBoxService MsgBox { get; set; } = default!;

    [Inject]
    private ILogger<NsMenuItem> Logger { get; set; } = default!;

    /// <summary>
    /// 利用カウントログ（IUsageLog）。MenuClick を記録するためだけに注入する。
    /// </summary>
    [Inject]
    private IUsageLog UsageLog { get; set; } = default!;

    /// <summary>
    /// 親から連鎖供給される click 起源。
    /// </summary>
    [CascadingParameter]
    private MenuClickSource ClickSource { get; set; }

    /// <summary>
    /// メニュー項目データ
    /// </summary>
    [Parameter]
    public MenuItem? Item { get; set; }

    /// <summary>
    /// 表示幅（ピクセル単位）。指定された場合、この幅でレンダリング。
    /// </summary>
    [Parameter]
    public double? Width { get; set; }

    /// <summary>
    /// アクティブ表示するか（ns-menu-item--active クラスを付与する）。
    /// </summary>
    [Parameter]
    public bool IsActive { get; set; }

    /// <summary>
    /// 項目押下の差し替え。非 null のときは
    /// ILaunchService 直起動をスキップしてこの呼出に委ねる。
    /// </summary>
    [Parameter]
    public EventCallback<MenuItem>
        OnClickOverride
    { get; set; }

    /// <summary>
    /// アイコンサイズ（デフォルト: 14px）
    /// </summary>
    [Parameter]
    public string IconSize { get; set; } = "0.875rem";

    /// <summary>
    /// アイコン色（デフォルト: 青）
    /// </summary>
    [Parameter]
    public string IconColor { get; set; } = "#416DBF";

    /// <summary>
    /// ホバー時のアイコン色（デフォルト: 白）
    /// </summary>
    [Parameter]
    public string IconColorHover { get; set; } = "#FFFFFF";

    private string WidthStyle
    {
        get
        {
            if (!Width.HasValue)
            {
                return "";
            }

            // For example, Width 120 gives "width: 120px;".
            return $"width: {Width}px;";
        }
    }

    private bool _isHovered = false;

    /// <summary>
    /// Read from FavoritesService.Items on every access, so the icon and tooltip follow the
    /// service's current list.
    /// </summary>
    private bool IsFavorite => Item != null && FavoritesService.Items.Any(x => x.MenuId == Item.MenuId);

    private bool CanFavorite => Item != null && !BetaMenuPolicy.IsBeta(Item.MenuId);

    private string TooltipText => IsFavorite ? "お気に入り解除" : "お気に入り登録";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Item == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-menu-item " + (_isHovered ? "ns-menu-item--hovered" : "") + " " + (IsActive ? "ns-menu-item--active" : ""));
        builder.AddAttribute(2, "style", WidthStyle);
        builder.AddAttribute(3, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseEnterItem));
        builder.AddAttribute(4, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseLeaveItem));
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnItemClickAsync));

        builder.OpenComponent<MudTooltip>(6);
        builder.AddComponentParameter(7, "Text", TooltipText);
        builder.AddComponentParameter(8, "Placement", Placement.Top);
        // The tooltip is switched off for beta menus, whose icon click does nothing.
        builder.AddComponentParameter(9, "Disabled", !CanFavorite);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildIconContent);
        builder.CloseComponent();

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "ns-menu-item-number");
        // D2 pads to two digits: 3 becomes "03", while 12 stays "12".
        builder.AddContent(13, $"{Item.SequenceNumber:D2}");
        builder.CloseElement();

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "ns-menu-item-name");
        // Line breaks in the name are removed so it shows on a single line.
        builder.AddContent(16, Item.Name.Replace("\n", ""));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// お気に入りアイコン部分の描画
    /// </summary>
    private void BuildIconContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-menu-item-icon");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnIconClickAsync));
        // Keeps the icon click from bubbling to the row's onclick, so toggling a favourite does
        // not also launch the program.
        builder.AddEventStopPropagationAttribute(3, "onclick", true);

        // A favourite shows the filled icon, a hovered non-favourite shows the outline icon, and
        // anything else gets an empty box of IconSize so numbers and names stay aligned.
        if (CanFavorite && IsFavorite)
        {
            builder.OpenComponent<NsIcon>(4);
            builder.AddComponentParameter(5, "IconKey", IconKey.FAVORITEFILL);
            builder.AddComponentParameter(6, "Color", IconColor);
            builder.AddComponentParameter(7, "Size", IconSize);
            builder.CloseComponent();
        }
        else if (CanFavorite && _isHovered)
        {
            builder.OpenComponent<NsIcon>(8);
            builder.AddComponentParameter(9, "IconKey", IconKey.Favorite);
            builder.AddComponentParameter(10, "Color", IconColor);
            builder.AddComponentParameter(11, "Size", IconSize);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "width: " + IconSize + "; height: " + IconSize + ";");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void OnMouseEnterItem()
    {
        // The callback is created with this component as receiver, so ComponentBase re-renders
        // after the handler and the hover icon appears or disappears.
        _isHovered = true;
    }

    private void OnMouseLeaveItem()
    {
        _isHovered = false;
    }

    protected override void OnInitialized()
    {
        FavoritesService.OnStateChanged += OnFavoritesStateChanged;
    }

    public void Dispose()
    {
        // Removes the handler added in OnInitialized so the service no longer calls into a
        // disposed component.
        FavoritesService.OnStateChanged -= OnFavoritesStateChanged;
    }

    private async Task OnItemClickAsync()
    {
        if (Item == null)
        {
            return;
        }

        // 差し替えが指定されている場合はそちらへ送る。LaunchService 直起動はスキップ。
        if (OnClickOverride.HasDelegate)
        {
            // With an override, usage logging and the launch are both skipped.
            await OnClickOverride.InvokeAsync(Item);
            return;
        }

        try
        {
            // 利用記録（MenuId のみ渡す）。click 起源は親から連鎖供給される ClickSource。
            UsageLog.MenuClick(ClickSource, Item.MenuId);

            // MenuItem から LaunchTarget に変換
            var targetInput = LaunchTarget.FromMenuItem(Item, ArgumentResolver);
            await LaunchService.LaunchAsync(targetInput);
        }
        catch (NotSupportedException ex)
        {
            // Neither catch rethrows, so a failed launch is only logged. NotSupportedException is
            // reported with the ActionType, and anything else is reported with the MenuId.
            Logger.LogError(ex, "プログラム起動失敗（ActionTypeエラー）：{ActionType}", Item.ActionType);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "プログラム起動失敗（実行エラー）：{MenuId}", Item.MenuId);
        }
    }

    private Task OnIconClickAsync()
    {
        if (Item == null)
        {
            return Task.CompletedTask;
        }

        if (!CanFavorite)
        {
            return Task.CompletedTask;
        }

        // The choice uses IsFavorite as it stands at click time. The icon changes once the service
        // raises OnStateChanged.
        if (IsFavorite)
        {
            FavoritesService.Remove(Item.MenuId);
        }
        else
        {
            FavoritesService.Add(Item.MenuId);
        }

        return Task.CompletedTask;
    }

    private void OnFavoritesStateChanged()
    {
        // InvokeAsync moves the re-render onto the renderer's dispatcher because the event may
        // fire outside it. The returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }
}
