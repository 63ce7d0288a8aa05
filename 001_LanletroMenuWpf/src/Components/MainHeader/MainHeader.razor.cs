/*
 * Renders the application's top header as a hand-built render tree: a logo and, for a logged-in
 * user, an office selector, a layout-size dropdown, notice/memo/favourites/support buttons and the
 * user info. OnInitialized subscribes to settings, favourites, notices, manual-display, office and
 * hub-notification events, and Dispose removes each of those subscriptions. Most handlers only
 * queue a re-render through InvokeAsync. OnInitializedAsync first builds the menu, icon and domain
 * lookups, which the favourites menu reads to turn stored IDs into labelled, launchable items, and
 * then loads favourites and notices for the user in the "oid" claim. After the first render, a JS
 * shortcut hook calls back into OnGlobalShortcut to open either office-select dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.Home.Features.Memo;
using Lanletro.Domain.Home.Features.Memo.Components;
using Lanletro.Domain.Home.Features.Menu;
using Lanletro.Domain.Home.Features.Notice;
using Lanletro.Domain.Home.Features.Notice.Components;
using Lanletro.Menu.Wpf.Definitions;
using Lanletro.Menu.Wpf.LayoutSize;
using Lanletro.Menu.Wpf.Models;
using Lanletro.Menu.Wpf.OfficeSelect;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Context;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Notices;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.ManualMode;

namespace Lanletro.Menu.Wpf.Components.MainHeader;

/// <summary>
/// メインヘッダー（ロゴ・事業所選択・レイアウトサイズ・お知らせ/メモ/お気に入り/サポート・ログインユーザー表示）。
/// </summary>
public class MainHeader : ComponentBase, IDisposable
{
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private IAppSettingsInitializer AppSettingsInitializer { get; set; } = null!;
    [Inject] private INotificationHubClient NotificationHub { get; set; } = null!;
    [Inject] private IAppLifecycleService Lifecycle { get; set; } = null!;
    [Inject] private Lanletro.Shared.Services.MessageBox.IMessageBoxService MsgBox { get; set; } = null!;
    [Inject] private ILayoutSizeService LayoutSizeService { get; set; } = null!;
    [Inject] private IOfficeSelectService OfficeSelectService { get; set; } = null!;
    [Inject] private INextGenOfficeSelectService NextGenOfficeSelectService { get; set; } = null!;
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = null!;
    [Inject] private ICurrentGallenoService CurrentGalleno { get; set; } = null!;
    [Inject] private IFavoritesService FavoritesService { get; set; } = null!;
    [Inject] private IHomeMenuService HomeMenuService { get; set; } = null!;
    [Inject] private IDomainRegistry DomainRegistry { get; set; } = null!;
    [Inject] private IDomainMenuService DomainMenuService { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;
    [Inject] private INoticesService NoticesService { get; set; } = null!;
    [Inject] private NoticeThemeOptions NoticeTheme { get; set; } = null!;
    [Inject] private IManualDisplayMode ManualDisplay { get; set; } = null!;
    [Inject] private IArgumentResolver ArgumentResolver { get; set; } = null!;
    [Inject] private Lanletro.Shared.Navigation.ILaunchService LaunchService { get; set; } = null!;
    [Inject] private ILogger<MainHeader> Logger { get; set; } = null!;
    [Inject] private IUsageLog UsageLog { get; set; } = null!;
    [Inject] private ISnackbarService SnkBar { get; set; } = null!;
    [Inject] private INsModalService NsModal { get; set; } = null!;

    [Inject] private IDialogService DialogService { get; set; } = null!;

    [Inject] private IJSRuntime JS { get; set; } = null!;

    // ---- グローバルショートカットキー (Alt+J/Alt+Shift+J) ----
    // JS の nsGrid.initGlobalShortcuts / disposeGlobalShortcuts と組み合わせて使う。
    private DotNetObjectReference<MainHeader>? _selfRef;
    /// <summary>
    /// Registration key passed to both nsGrid.initGlobalShortcuts and
    /// nsGrid.disposeGlobalShortcuts, so the same value must be used in both calls for the handlers
    /// to be removed.
    /// </summary>
    private const string GlobalShortcutKey = "main-header";
    /// <summary>
    /// Caps the badge text at two digits: 7 unread gives "7", 99 gives "99", and 100 or more gives
    /// "99+". The badge is only made visible when the count is above zero, so zero or negative
    /// counts are never shown.
    /// </summary>
    private string UnreadBadgeContent => NoticesService.UnreadCount < 100
        ? NoticesService.UnreadCount.ToString()
        : "99+";

    /// <summary>
    /// Menu ID to MenuItem map used by BuildMenuItemData. It starts empty and is replaced as a
    /// whole by BuildMenuLookupAsync, so until that finishes every favourite falls through to the
    /// plain-ID fallback.
    /// </summary>
    private Dictionary<string, MenuItem> _menuItemLookup = [];

    /// <summary>
    /// メニュー ID → アイコンキーの逆引きマップ
    /// お気に入りメニューには所属ドメインの IconKey を使う。
    /// </summary>
    private Dictionary<string, IconKey> _menuIconLookup = [];

    /// <summary>
    /// ドメイン ID → (表示名, IconKey) ペア
    /// お気に入りに登録されたドメインIDを表示名・アイコンキーに変換する
    /// </summary>
    private Dictionary<string, (string Title, IconKey IconKey)> _domainLookup = [];

    /// <summary>
    /// Read on every render and in each load and shortcut path, so the header always reflects the
    /// current login state rather than a cached copy.
    /// </summary>
    private bool IsLoggedIn => AppSettings.IsLoggedIn;
    /// <summary>
    /// Office shown on OfficeSelectButton. It is written by both the legacy dialog and
    /// OnCurrentGallenoChanged, and whichever runs last wins.
    /// </summary>
    private GallenoDto? _selectedOffice;

    /// <summary>
    /// Subscribes synchronously, before any await in OnInitializedAsync, so that changes raised
    /// during the initial loads still trigger a re-render.
    /// </summary>
    protected override void OnInitialized()
    {
        AppSettings.LoginStateChanged += OnLoginStateChanged;
        AppSettings.PropertyChanged += OnAppSettingsChanged;
        FavoritesService.OnStateChanged += OnFavoritesChanged;
        CurrentGalleno.PropertyChanged += OnCurrentGallenoChanged;
        NoticesService.OnStateChanged += OnNoticesChanged;
        ManualDisplay.Changed += OnManualDisplayChanged;
        NotificationHub.OnNotificationReceived += OnNotificationReceived;
        // Next-Gen 事業所選択の要求は、ヘッダと同じ NextGenOfficeSelectService.SelectAsync に委譲する。
        NextGenOfficeSelectRequest.Handler = NextGenOfficeSelectService.SelectAsync;

        // Snackbar をヘッダの下に表示する
        SnkBar.SetScreenPosition("ns-snackbar-below-header");
    }

    /// <summary>
    /// The order matters: the lookups are built before favourites are loaded, so the first
    /// favourites render can already resolve names and icons.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BuildMenuLookupAsync();
        await LoadFavoritesAsync();
        await LoadNoticesAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS interop is only set up once, after the element exists in the page; later renders skip
        // it.
        if (!firstRender) return;

        // Reuses an existing reference if one exists, so only one DotNetObjectReference is ever
        // handed to JS and the one disposed in Dispose is the same one.
        _selfRef ??= DotNetObjectReference.Create(this);
        // グローバルショートカット:
        // Alt+J で従来サービス、Alt+Shift+J で Next-Gen サービスを開く。
        await JS.InvokeVoidAsync("nsGrid.initGlobalShortcuts", GlobalShortcutKey, _selfRef,
            new
            {
                shortcuts = new[]
                {
                    new { shiftKey = false, key = "j", action = "office-select" },
                    new { shiftKey = true, key = "j", action = "office-select-nextgen" },
                }
            });
    }

    /// <summary>
    /// JS（initGlobalShortcuts）から呼ばれる。
    /// </summary>
    [JSInvokable]
    public async Task OnGlobalShortcut(string action)
    {
        // Shortcuts are ignored while logged out, matching the header, which hides the office
        // selector in that state.
        if (!IsLoggedIn) return;
        if (action == "office-select")
            await OpenOfficeSelectDialog();
        else if (action == "office-select-nextgen")
            await OpenNextGenOfficeSelectDialog();
        // Re-renders through the dispatcher because this method is entered from JS. This also
        // picks up a _selectedOffice set by the legacy dialog. An unknown action skips both
        // dialogs but still re-renders.
        await InvokeAsync(StateHasChanged);
    }

    private async Task OpenNextGenOfficeSelectDialog()
        => await NextGenOfficeSelectService.SelectAsync();

    /// <summary>
    /// Builds the menu, icon and domain maps in local dictionaries and only assigns them to the
    /// fields once everything has succeeded. If any step throws, the warning is logged and the
    /// previous maps stay in place, which are empty on first load.
    /// </summary>
    private async Task BuildMenuLookupAsync()
    {
        try
        {
            var domains = await HomeMenuService.GetMenuDomainsAsync();
            var menuLookup = new Dictionary<string, MenuItem>();
            var iconLookup = new Dictionary<string, IconKey>();
            var domainLookup = new Dictionary<string, (string Title, IconKey IconKey)>();

            foreach (var domain in domains)
            {
                // Indexer assignment, so a DomainId that appears twice keeps the title and icon of
                // the last occurrence.
                domainLookup[domain.DomainId] = (domain.Title, domain.IconKey);

                foreach (var cat in domain.Categories)
                {
                    foreach (var item in cat.Items)
                    {
                        // A MenuId found under two domains is overwritten here too, so both its
                        // item and its icon come from the last domain that lists it.
                        menuLookup[item.MenuId] = item;
                        iconLookup[item.MenuId] = domain.IconKey;
                    }
                }
            }

            // インポート済みドメインの MenuLayout もフォールバックとしてマージ
            foreach (var module in DomainRegistry.GetAllDomains())
            {
                // Registry domains are only a fallback: a domain already known from
                // HomeMenuService keeps its title and icon, and only unknown ones are added with
                // IconKey.AppDefault.
                if (!domainLookup.ContainsKey(module.DomainId))
                    domainLookup[module.DomainId] = (module.DisplayName, IconKey.AppDefault);

                foreach (var item in DomainMenuService.GetDomainMenuLayout(module.DomainId))
                {
                    // Same fallback rule for menu items. For example, an item "A" already taken
                    // from the home menu keeps its domain icon, while an item "B" known only from
                    // the registry layout gets AppDefault.
                    if (!menuLookup.ContainsKey(item.MenuId))
                    {
                        menuLookup[item.MenuId] = item;
                        iconLookup[item.MenuId] = IconKey.AppDefault;
                    }
                }
            }

            _menuItemLookup = menuLookup;
            _menuIconLookup = iconLookup;
            _domainLookup = domainLookup;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "メニュードメイン取得に失敗しました");
        }
    }

    /// <summary>
    /// Returns without loading when logged out or when the claims have no non-empty "oid". Failures
    /// are logged as warnings and never reach the caller, so initialisation and login handling keep
    /// going.
    /// </summary>
    private async Task LoadFavoritesAsync()
    {
        if (!IsLoggedIn) return;
        try
        {
            var claims = await AuthService.GetClaimsAsync();
            if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
                await FavoritesService.LoadAsync(UserId.FromRaw(oid), forceRefresh: false);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お気に入り取得に失敗しました");
        }
    }

    /// <summary>
    /// Recomputed on every access from FavoritesService.Items, so each read reflects the current
    /// favourites and lookups. BuildHeaderButtons reads it twice per render.
    /// </summary>
    private List<NsContextMenuItemData> _favoritesMenuItems => FavoritesService.Items.Select(fav =>
    {
        return BuildMenuItemData(fav.MenuId);
    }).ToList();

    /// <summary>
    /// Resolves a favourite ID in a fixed order: first as a menu item, then as a domain ID, and
    /// otherwise as an unresolved entry whose label is the raw ID. An ID present in both maps is
    /// therefore treated as a menu item.
    /// </summary>
    private NsContextMenuItemData BuildMenuItemData(string menuId)
    {
        // The lambda captures this menuItem, so a later rebuild of the lookups does not change an
        // item already handed to the context menu until the list is rebuilt on the next render.
        if (_menuItemLookup.TryGetValue(menuId, out var menuItem))
        {
            // メニュー項目：所属ドメインのアイコンを使う。
            var iconKey = _menuIconLookup.TryGetValue(menuId, out var lookupIcon) ? lookupIcon : IconKey.None;
            return new NsContextMenuItemData
            {
                Text = menuItem.Name,
                IconKey = iconKey,
                OnClick = () => LaunchMenuItemAsync(menuItem)
            };
        }

        if (_domainLookup.TryGetValue(menuId, out var domain))
        {
            // ドメイン：ドメインのアイコンを使う。
            return new NsContextMenuItemData
            {
                Text = domain.Title,
                IconKey = domain.IconKey,
                OnClick = () => LaunchDomainAsync(menuId)
            };
        }

        // Unknown IDs stay visible and clickable, but clicking only writes a debug log and
        // completes, so a stale favourite neither throws nor launches anything.
        return new NsContextMenuItemData
        {
            Text = menuId,
            IconKey = IconKey.None,
            OnClick = () =>
            {
                Logger.LogDebug("Favorite clicked but MenuItem not found: {MenuId}", menuId);
                return Task.CompletedTask;
            }
        };
    }

    /// <summary>
    /// The usage click is recorded before launching, so it is logged even when building the target
    /// or launching fails. Launch errors are only logged as warnings and are not shown to the user.
    /// </summary>
    private async Task LaunchMenuItemAsync(MenuItem menuItem)
    {
        // メニュークリックログ記録。
        UsageLog.MenuClick(MenuClickSource.Favorites, menuItem.MenuId);
        try
        {
            // お気に入りクリック = メニュー項目起動。
            var target = LaunchTarget.FromMenuItem(menuItem, ArgumentResolver);
            await LaunchService.LaunchAsync(target);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Favorite launch failed: {MenuId}", menuItem.MenuId);
        }
    }

    /// <summary>
    /// Same pattern as LaunchMenuItemAsync, but it opens the domain's page by ID with an empty
    /// argument string instead of resolving a menu item.
    /// </summary>
    private async Task LaunchDomainAsync(string domainId)
    {
        // メニュークリックログ記録。
        UsageLog.MenuClick(MenuClickSource.Favorites, domainId);
        try
        {
            // お気に入りクリック = ドメインページ起動。引数は渡さない。
            await LaunchService.LaunchAsync(LaunchTarget.Page(domainId, ""));
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Favorite domain switch failed: {DomainId}", domainId);
        }
    }

    /// <summary>
    /// These events may be raised off the renderer's context, so each handler marshals
    /// StateHasChanged through InvokeAsync and does not await it.
    /// </summary>
    private void OnFavoritesChanged() => InvokeAsync(StateHasChanged);
    private void OnNoticesChanged() => InvokeAsync(StateHasChanged);
    private void OnManualDisplayChanged() => InvokeAsync(StateHasChanged);

    private void OnCurrentGallenoChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // CurrentGalleno overrides any office set by OpenOfficeSelectDialog.
        _selectedOffice = CurrentGalleno.CurrentGalleno;
        InvokeAsync(StateHasChanged);
    }

    private void OnAppSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only CurrentScale changes are handled; every other settings property is ignored here.
        if (e.PropertyName != nameof(IAppSettingsService.CurrentScale)) return;

        // Matches by tolerance rather than equality, so a scale of 1.1000001 still selects a
        // preset whose scale is 1.1. If no preset matches, the dropdown keeps its previous value.
        var matchingPreset = LayoutSizePresets.All.FirstOrDefault(p => Math.Abs(p.scale - AppSettings.CurrentScale) < 0.001);
        // Assigns the backing field, not SelectedPreset, so an externally changed scale updates
        // the dropdown without re-applying the scale, showing the snackbar or saving. A change
        // made through SelectedPreset finds its preset already selected and does nothing here.
        if (matchingPreset != null && matchingPreset != _selectedPreset)
        {
            _selectedPreset = matchingPreset;
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Same claim lookup as LoadFavoritesAsync, but for notices, using forceRefresh: false so an
    /// initial load or a login can reuse data the service already holds.
    /// </summary>
    private async Task LoadNoticesAsync()
    {
        if (!IsLoggedIn) return;
        try
        {
            var claims = await AuthService.GetClaimsAsync();
            if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
                await NoticesService.LoadAsync(UserId.FromRaw(oid), forceRefresh: false);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お知らせ初期ロードに失敗しました");
        }
    }

    private void OnNotificationReceived()
    {
        // The hub event can fire outside the renderer, so the reload runs inside InvokeAsync. The
        // returned task is discarded, which is why errors are caught and logged inside the lambda.
        _ = InvokeAsync(async () =>
        {
            if (!IsLoggedIn) return;
            try
            {
                var claims = await AuthService.GetClaimsAsync();
                if (claims.TryGetValue("oid", out var oid) && !string.IsNullOrEmpty(oid))
                    await NoticesService.LoadAsync(UserId.FromRaw(oid), forceRefresh: true);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "SignalR 受信後のお知らせ再ロードに失敗しました");
            }
        });
    }

    /// <summary>
    /// Opens the notice list in the shared modal service. Unread count and badge updates arrive
    /// through NoticesService events rather than from this call.
    /// </summary>
    private async Task HandleNoticeClick()
    {
        await NsModal.ShowAsync<NoticeList>(NoticeListModalOptions.Create());
    }

    private async Task HandleMemoClick()
    {
        await NsModal.ShowAsync<MemoListPage>(MemoListModalOptions.Create());
    }

    /// <summary>
    /// Built anew on each access, like _favoritesMenuItems. The first four entries open fixed
    /// external URLs and the last starts a named external application.
    /// </summary>
    private List<NsContextMenuItemData> _supportMenuItems => new()
    {
        new NsContextMenuItemData
        {
            Text = "ヘルプ",
            OnClick = () => LaunchSupportUrl("https://faq.support-portal.example/?utm_source=ec-site&utm_medium=referral&utm_campaign=system")
        },
        new NsContextMenuItemData
        {
            Text = "お問い合わせ",
            OnClick = () => LaunchSupportUrl("https://faq.support-portal.example/contact?utm_source=ec-site&utm_medium=referral&utm_campaign=system")
        },
        new NsContextMenuItemData
        {
            Text = "マニュアル",
            OnClick = () => LaunchSupportUrl("https://user-portal.example/manual/")
        },
        new NsContextMenuItemData
        {
            Text = "ユーザー専用サイト",
            OnClick = () => LaunchSupportUrl("https://user-portal.example/")
        },
        new NsContextMenuItemData
        {
            Text = "リモートサポートサービス",
            OnClick = LaunchRemoteSupportService
        }
    };

    private Task LaunchSupportUrl(string url)
        => LaunchService.LaunchAsync(LaunchTarget.Url(url));

    /// <summary>
    /// Launches an external app by name through the same LaunchService as the URL entries, so
    /// launch handling is the same for every support entry.
    /// </summary>
    private Task LaunchRemoteSupportService()
        => LaunchService.LaunchAsync(LaunchTarget.App("TeamViewerQS"));

    /// <summary>
    /// Runs both reloads in sequence on the dispatcher, then re-renders so that the header switches
    /// between its logged-in and logged-out layouts. After a logout both loads return immediately
    /// and only the re-render has an effect.
    /// </summary>
    private void OnLoginStateChanged()
    {
        _ = InvokeAsync(async () =>
        {
            await LoadFavoritesAsync();
            await LoadNoticesAsync();
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        AppSettings.LoginStateChanged -= OnLoginStateChanged;
        FavoritesService.OnStateChanged -= OnFavoritesChanged;
        NoticesService.OnStateChanged -= OnNoticesChanged;
        ManualDisplay.Changed -= OnManualDisplayChanged;
        NotificationHub.OnNotificationReceived -= OnNotificationReceived;
        CurrentGalleno.PropertyChanged -= OnCurrentGallenoChanged;
        AppSettings.PropertyChanged -= OnAppSettingsChanged;
        // Clears the Next-Gen request handler set in OnInitialized, so requests made after the
        // header is gone are no longer routed to this component's service call.
        NextGenOfficeSelectRequest.Handler = null;
        SnkBar.ClearScreenPosition();
        
        // The call is fire-and-forget and any synchronous failure, such as after the JS connection
        // has gone, is swallowed so that Dispose itself does not throw. The shortcut is
        // unregistered before the .NET reference is disposed.
        try { _ = JS.InvokeVoidAsync("nsGrid.disposeGlobalShortcuts", GlobalShortcutKey); }
        catch { /* 切断後の呼び出しは無視 */ }
        _selfRef?.Dispose();
    }

    // ---- 画面構成 ----

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per call site, as Blazor's diffing requires. The
        // conditional blocks use distinct ranges (9–23, 24–32, 33–34) so that toggling login state
        // does not reuse a number for a different element.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "main-header");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "header-row-left");
        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "src", "_content/Lanletro.Shared/images/logo/logo_oblebex.png");
        // The clickable style is only applied when logged in, matching HandleLogoClick, which
        // ignores clicks while logged out.
        builder.AddAttribute(6, "class", IsLoggedIn ? "top-logo top-logo-clickable" : "top-logo");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogoClick));
        builder.CloseElement();
        builder.OpenComponent<NsVerticalBar>(8);
        builder.CloseComponent();
        if (IsLoggedIn)
        {
            builder.OpenComponent<OfficeSelectButton>(9);
            builder.AddComponentParameter(10, "SelectedOffice", _selectedOffice);
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, OpenOfficeSelectDialog));
            builder.AddComponentParameter(12, "Width", "250px");
            builder.CloseComponent();
            builder.OpenComponent<NsVerticalBar>(13);
            builder.CloseComponent();
            builder.OpenComponent<NsDropDown<LayoutSizePreset>>(14);
            builder.AddComponentParameter(15, "Items", LayoutSizePresets.All);
            builder.AddComponentParameter(16, "ToLabel", new Func<LayoutSizePreset, string>(x => x.Label));
            builder.AddComponentParameter(17, "ToFontSize", new Func<LayoutSizePreset, double>(x => x.scale));
            builder.AddComponentParameter(18, "Label", "レイアウトサイズ");
            builder.AddComponentParameter(19, "Style", "margin-right: 10px");
            builder.AddComponentParameter(20, "Width", NsRem.FromPx(140));
            builder.AddComponentParameter(21, "Height", NsRem.FromPx(40));
            // Bound through the SelectedPreset property, so a choice in the dropdown runs the
            // setter's apply, notify and save steps.
            builder.AddComponentParameter(22, "Value", SelectedPreset);
            builder.AddComponentParameter(23, "ValueChanged",
                EventCallback.Factory.Create<LayoutSizePreset>(this, value => SelectedPreset = value));
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (IsLoggedIn)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "header-row-right");
            builder.OpenComponent<MudStack>(26);
            builder.AddComponentParameter(27, "Row", true);
            builder.AddComponentParameter(28, "Justify", (Justify?)Justify.FlexEnd);
            builder.AddComponentParameter(29, "Style", "flex: 1;");
            builder.AddAttribute(30, "ChildContent", (RenderFragment)BuildHeaderButtons);
            builder.CloseComponent();
            builder.OpenComponent<NsVerticalBar>(31);
            builder.CloseComponent();
            builder.OpenComponent<UserLoginInfo>(32);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // When logged out, a spacer and a bar take the place of the right-hand button row and
            // the user info.
            builder.OpenComponent<MudSpacer>(33);
            builder.CloseComponent();
            builder.OpenComponent<NsVerticalBar>(34);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// 右側の操作ボタン列（お知らせ・メモ・お気に入り・サポート）。
    /// </summary>
    private void BuildHeaderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBadge>(0);
        builder.AddComponentParameter(1, "Content", UnreadBadgeContent);
        builder.AddComponentParameter(2, "Color", Color.Error);
        builder.AddComponentParameter(3, "Style", "--notice-badge-bg: " + NoticeTheme.UnreadBadgeColor);
        builder.AddComponentParameter(4, "Overlap", true);
        // The badge is shown only when manual display mode does not hide it, read status is
        // available and at least one notice is unread. The Content text alone never controls
        // visibility.
        builder.AddComponentParameter(5, "Visible",
            !ManualDisplay.HideNoticeBadge && NoticesService.IsReadStatusAvailable && NoticesService.UnreadCount > 0);
        builder.AddComponentParameter(6, "Origin", Origin.TopRight);
        builder.AddComponentParameter(7, "BadgeClass", "notice-unread-badge");
        builder.AddAttribute(8, "ChildContent", HeaderButton("お知らせ", IconKey.Notice, HandleNoticeClick));
        builder.CloseComponent();

        builder.AddContent(9, HeaderButton("メモ", IconKey.Memo, HandleMemoClick));

        // With no favourites, a plain button without a context menu is rendered, so clicking
        // "お気に入り" does nothing at all.
        if (_favoritesMenuItems.Count > 0)
        {
            builder.OpenComponent<NsContextMenu>(10);
            builder.AddComponentParameter(11, "Items", _favoritesMenuItems);
            builder.AddComponentParameter(12, "MaxHeightRem", 21.125);
            builder.AddComponentParameter(13, "TriggerPivot", ContextMenuTriggerPivot.BottomLeft);
            builder.AddComponentParameter(14, "MenuAnchor", ContextMenuAnchor.TopLeft);
            builder.AddAttribute(15, "ChildContent", HeaderButton("お気に入り", IconKey.Favorite, null));
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(16, HeaderButton("お気に入り", IconKey.Favorite, null));
        }

        builder.OpenComponent<NsContextMenu>(17);
        builder.AddComponentParameter(18, "Items", _supportMenuItems);
        builder.AddComponentParameter(19, "MaxHeightRem", 12.5);
        builder.AddComponentParameter(20, "TriggerPivot", ContextMenuTriggerPivot.BottomLeft);
        builder.AddComponentParameter(21, "MenuAnchor", ContextMenuAnchor.TopLeft);
        builder.AddAttribute(22, "ChildContent", HeaderButton("サポート", IconKey.Support, null));
        builder.CloseComponent();
    }

    /// <summary>
    /// アイコン付きの操作ボタン。onClick が null のときはクリック処理を持たない（コンテキストメニューのトリガー用）。
    /// </summary>
    private RenderFragment HeaderButton(string annotation, IconKey iconKey, Func<Task>? onClick) => builder =>
    {
        // Sequence numbers restart at 0 because each RenderFragment has its own builder scope. The
        // icon fragment continues from 7 inside its own builder.
        builder.OpenComponent<NsButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "AnnotationColor", Color.Primary);
        builder.AddComponentParameter(3, "Width", NsRem.FromPx(50));
        builder.AddComponentParameter(4, "Annotation", annotation);
        if (onClick != null)
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(iconBuilder =>
        {
            iconBuilder.OpenComponent<NsIcon>(7);
            iconBuilder.AddComponentParameter(8, "IconKey", iconKey);
            iconBuilder.AddComponentParameter(9, "Color", "#416DBF");
            iconBuilder.AddComponentParameter(10, "Size", NsRem.FromPx(24));
            iconBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Goes to the "HOME" page with an empty argument string, through the same launcher used for
    /// favourites.
    /// </summary>
    private async Task HandleLogoClick()
    {
        if (!IsLoggedIn) return;
        await LaunchService.LaunchAsync(LaunchTarget.Page("HOME", ""));
    }

    // ---- レイアウトサイズ ----

    /// <summary>
    /// 現在選択中のプリセット。set 時に副作用として
    /// - AppSettings.ChangeScale でスケールを更新
    /// - Snackbar で保存を通知
    /// - LayoutSizeService.SaveAsync でユーザーごとに保存
    /// を行う。
    /// </summary>
    public LayoutSizePreset SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            // The setter only acts on a real change, so assigning the current preset again does
            // not re-apply the scale, show the snackbar or save.
            if (_selectedPreset != value)
            {
                _selectedPreset = value;
                OnPresetChanged();
            }
        }
    }
    /// <summary>
    /// The default is the fourth entry of LayoutSizePresets.All. It is replaced by
    /// OnAppSettingsChanged only when a later CurrentScale change matches a preset.
    /// </summary>
    private LayoutSizePreset _selectedPreset = LayoutSizePresets.All[3];

    /// <summary>
    /// Applies the scale first, then shows the snackbar, then queues the save. The snackbar appears
    /// before the save has run, and the save is not awaited.
    /// </summary>
    private void OnPresetChanged()
    {
        AppSettings.ChangeScale(_selectedPreset.scale);
        SnkBar.Normal(
            "レイアウトサイズを保存しました。",
                        """<rect fill="none" height="24" width="24"/><path d="M12,7V3H2v18h20V7H12z M10,19H4v-2h6V19z M10,15H4v-2h6V15z M10,11H4V9h6V11z M10,7H4V5h6V7z M20,19h-8V9h8V19z M18,11h-4v2 h4V11z M18,15h-4v2h4V15z"/>"""
        );
        // The save runs through InvokeAsync and its task is discarded, so the setter returns at
        // once and the dropdown is not blocked on storage.
        _ = InvokeAsync(SaveLayoutSizeAsync);
    }

    private async Task SaveLayoutSizeAsync()
    {
        // The preset's StoredValue is what gets saved, so reordering the presets keeps the meaning
        // of values already stored.
        // The save is keyed by AppSettings.UserId, not the "oid" claim used for favourites and
        // notices.
        await LayoutSizeService.SaveAsync(AppSettings.UserId, _selectedPreset.StoredValue);
    }

    // ---- 操作ボタン ----

    private async Task OpenOfficeSelectDialog()
    {
        // A null result, such as a cancelled dialog, keeps the current office. Callers re-render
        // afterwards: either the EventCallback from the button or OnGlobalShortcut's
        // StateHasChanged.
        var selected = await OfficeSelectService.SelectAsync(LegacyOfficeSelectSource.Header);
        if (selected != null) _selectedOffice = selected;
    }
}
