/*
 * Renders a collapsible favorites panel and keeps its card order in sync with a drag-and-drop list
 * managed in JavaScript. On initialization it builds id-to-title/icon lookups from the home menu
 * service and the domain registry, then loads favorites from FavoritesService and copies its Items
 * into _items. The panel is drawn only once the lookups are built and at least one favorite
 * exists. A card click launches the matching menu item or domain through LaunchService. Removal
 * goes through FavoritesService, whose OnStateChanged event refreshes _items. OnAfterRenderAsync
 * attaches, re-delays or destroys the SortableJS instance, which reports new orders back through
 * OnSortEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.Home.Features.Menu;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Favorites;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.Home.Features.Favorite.Components;

public class FavoriteWidget : ComponentBase, IAsyncDisposable
{
    private bool _expanded = true;
    /// <summary>
    /// A snapshot of FavoritesService.Items. It is always replaced with a new list and never edited
    /// in place, so the render loop never sees a list changing under it.
    /// </summary>
    private List<FavoriteItem> _items = new();
    /// <summary>
    /// Maps a menu id to its display title and icon. Home menu entries carry their domain's icon.
    /// Entries from other domains get IconKey.Apps and never overwrite an id that is already
    /// present.
    /// </summary>
    private Dictionary<string, (string Title, IconKey IconKey)> _menuLookup = new();
    /// <summary>
    /// Filled in the same steps as _menuLookup. Only ids found here are launched as menu items by
    /// HandleItemClick.
    /// </summary>
    private Dictionary<string, MenuItem> _menuItemLookup = new();
    /// <summary>
    /// Lets a favorite whose id is a domain id resolve to a title and be launched as a domain.
    /// </summary>
    private Dictionary<string, (string Title, IconKey IconKey)> _domainLookup = new();

    // HomeMenuService ロード完了までお気に入りセクション全体を非表示にする
    // （再開直後は ResolveMenuInfo がフォールバック表示になりうるため）
    private bool _lookupReady;

    [Inject] private IUsageLog UsageLog { get; set; } = default!;
    [Inject] private ILogger<FavoriteWidget> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILegacySystemService LegacySystem { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private IArgumentResolver ArgumentResolver { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;
    [Inject] private IDomainMenuService DomainMenuService { get; set; } = default!;
    [Inject] private IDomainRegistry DomainRegistry { get; set; } = default!;
    [Inject] private IHomeMenuService HomeMenuService { get; set; } = default!;
    [Inject] private IFavoritesService FavoritesService { get; set; } = default!;

    // 並び替え方式: true = 即ドラッグ（delay: 0） / false = 長押し（delay: DragHoldDelayMs）
    // 誤操作防止のため、デフォルトは長押し方式。
    private bool _dragMode = false;

    /// <summary>
    /// Updated by the element capture on every render of the dropzone. It is read only when
    /// SortableJS is initialized.
    /// </summary>
    private ElementReference _sortableContainer;

    // 既存の DotNetObjectReference をハンドラから引くため保持（Dispose 時に Dispose する）
    private DotNetObjectReference<FavoriteWidget>? _dotNetRef;
    /// <summary>
    /// Becomes true only after favoriteSortable.init succeeds. It is cleared when the panel hides
    /// or the component is disposed, so a re-shown panel attaches to its new container.
    /// </summary>
    private bool _sortableAttached;
    /// <summary>
    /// The drag mode whose delay was last sent to JavaScript. OnAfterRenderAsync compares it with
    /// _dragMode to decide whether to push a new delay.
    /// </summary>
    private bool _lastAppliedDragMode;

    // 長押し方式のディレイ（ms）。
    private const int DragHoldDelayMs = 500;

    /// <summary>
    /// Yields 0 in drag mode and 500 otherwise, so a card has to be held for half a second before
    /// dragging starts.
    /// </summary>
    private int CurrentDelayMs => _dragMode ? 0 : DragHoldDelayMs;

    // SortableJS インスタンスの識別キー
    // SortableJS 固有（DnD 並び替え機能用）なので widget に残置
    private const string SortableKey = "favorites";

    private const string PanelStyle = """
<style>
    /* 長さ系は rem ベース (1rem = 16px、nsApp.setScale で html font-size が動く)。
       border 幅・border-radius・1px の区切り線厚みは固定 px (縮小ぼやけ + 拡大時の不釣合な太さ回避)。
       色も length 単位ではないため絶対値。 */
    .favorite-panel {
        border: 1px solid lightgray;
        border-radius: 3px;
        background-color: white;
        width: 100%;
        box-sizing: border-box;
        padding: 0.625rem;        /* 10px */
        font-family: "Meiryo", sans-serif;
    }

    .favorite-caption {
        display: flex;
        gap: 0.375rem;            /* 6px */
        padding-left: 0.625rem;   /* 10px */
        align-items: center;
    }

    .caption-title {
        margin: 0;
        font-size: 1rem;          /* 16px */
        font-weight: bold;
        color: #333;
        line-height: 1;
        display: flex;
        align-items: center;
    }

    .favorite-toolbar {
        margin-left: auto;
        display: flex;
        gap: 0.125rem;            /* 2px */
        padding-right: 0.25rem;   /* 4px */
    }

    .favorite-line {
        height: 1px;              /* 区切り線厚みは固定 px */
        background-color: lightgray;
        margin: 0.625rem 0;       /* 10px 0 */
    }

    .favorite-container {
        margin: 0.625rem 0;       /* 10px 0 */
    }

    .favorite-dropzone {
        display: flex;
        flex-wrap: wrap;
        gap: 0.375rem;            /* 6px */
        min-height: 2.1875rem;    /* 35px */
    }

    /* -- SortableJS 用スタイル ここから --
       SortableJS を撤去する際はこのブロックをまとめて削除する */
    .favorite-card-ghost {
        opacity: 0.4;
    }

    .favorite-card-chosen {
        box-shadow: 0 0 0 2px #416DBF;
    }

    .favorite-card-drag {
        opacity: 0.9;
    }

    /* forceFallback + fallbackOnBody のとき body 直下に置かれるクローン要素。
       FavoriteItemCard の :host スタイルを維持しつつ、掴んでいる感を出す */
    .favorite-card-fallback {
        opacity: 0.85;
        box-shadow: 0 4px 10px rgba(0, 0, 0, 0.2);
        pointer-events: none;
    }
    /* -- SortableJS 用スタイル ここまで -- */
</style>
""";

    /// <summary>
    /// The sequence numbers are fixed constants so Blazor's diff can match frames between renders.
    /// Those inside the ChildContent lambdas continue the same numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ロード完了 + 表示対象ありのときだけパネルを描画する
        if (_lookupReady && _items.Count > 0)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "favorite-panel");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "favorite-caption");

            builder.OpenComponent<NsIcon>(4);
            builder.AddComponentParameter(5, "IconKey", IconKey.Favorite);
            builder.AddComponentParameter(6, "Color", "#416DBF");
            builder.AddComponentParameter(7, "Size", "1.375rem");
            builder.CloseComponent();

            builder.AddMarkupContent(8, "<h2 class=\"caption-title\">お気に入り</h2>");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "favorite-toolbar");

            // 並び替えモード切替
            builder.OpenComponent<MudTooltip>(11);
            builder.AddComponentParameter(12, "Text", _dragMode ? "並び替えモード（ON：即ドラッグ）" : "並び替えモード（OFF：長押しで並び替え）");
            builder.AddComponentParameter(13, "Placement", Placement.Top);
            // The lambda closes over _dragMode, so tooltip text, colour and variant are
            // re-evaluated on every render.
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(15);
                content.AddComponentParameter(16, "Icon", Icons.Material.Filled.SwapVert);
                content.AddComponentParameter(17, "Size", Size.Small);
                content.AddComponentParameter(18, "Color", _dragMode ? Color.Primary : Color.Default);
                content.AddComponentParameter(19, "Variant", _dragMode ? Variant.Filled : Variant.Text);
                // The callback is bound to this component, so after ToggleDragMode Blazor
                // re-renders it automatically. That render then runs OnAfterRenderAsync, which
                // pushes the new delay.
                content.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDragMode));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            // 折りたたみ / 展開
            builder.OpenComponent<MudTooltip>(21);
            builder.AddComponentParameter(22, "Text", _expanded ? "折りたたむ" : "展開");
            builder.AddComponentParameter(23, "Placement", Placement.Top);
            builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIconButton>(25);
                content.AddComponentParameter(26, "Icon", _expanded ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
                content.AddComponentParameter(27, "Size", Size.Small);
                content.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpanded));
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(29, "<div class=\"favorite-line\"></div>");

            builder.OpenComponent<MudCollapse>(30);
            builder.AddComponentParameter(31, "Expanded", _expanded);
            builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(33, "div");
                content.AddAttribute(34, "class", "favorite-container");

                content.OpenElement(35, "div");
                content.AddAttribute(36, "class", "favorite-dropzone");
                // The captured element is the node SortableJS is attached to. Its children are the
                // cards being reordered.
                content.AddElementReferenceCapture(37, element => _sortableContainer = element);

                foreach (var item in _items)
                {
                    // Ids missing from both lookups still render, showing the raw id with no icon.
                    var (title, iconKey) = ResolveMenuInfo(item.MenuId);

                    content.OpenComponent<FavoriteItemCard>(38);
                    // Keying by MenuId lets Blazor keep each card tied to its item across reorders
                    // instead of matching by position. Blazor rejects duplicate sibling keys, so
                    // MenuIds in _items must be unique.
                    content.SetKey(item.MenuId);
                    content.AddComponentParameter(39, "MenuId", item.MenuId);
                    content.AddComponentParameter(40, "Title", title);
                    content.AddComponentParameter(41, "IconKey", iconKey);
                    content.AddComponentParameter(42, "IsDragMode", _dragMode);
                    content.AddComponentParameter(43, "OnClicked", EventCallback.Factory.Create<string>(this, HandleItemClick));
                    content.AddComponentParameter(44, "OnRemoved", EventCallback.Factory.Create<string>(this, HandleItemRemove));
                    content.CloseComponent();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // The style block is emitted even while the panel is hidden.
        builder.AddMarkupContent(45, PanelStyle);
    }

    /// <summary>
    /// Runs in a fixed order: subscribe, build lookups, set _lookupReady, load favorites, copy
    /// items. Renders that happen during the awaits see _items still empty unless
    /// OnFavoritesChanged has already filled it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // 状態変更を購読（Pin/Unpin 等は他の Razor から呼ばれるため）
        // Subscribed before the loads below, because Dispose can run while they are awaited.
        FavoritesService.OnStateChanged += OnFavoritesChanged;

        // Home の IHomeMenuService からメニューを読み込み
        var homeMenuDomains = await HomeMenuService.GetMenuDomainsAsync();
        // Home domains are processed first, which gives their titles and icons priority over the
        // registry entries below.
        foreach (var domain in homeMenuDomains)
        {
            // The indexer overwrites, so if a domain id appears twice the later entry wins.
            _domainLookup[domain.DomainId] = (domain.Title, domain.IconKey);

            foreach (var category in domain.Categories)
            {
                foreach (var item in category.Items)
                {
                    _menuLookup[item.MenuId] = (item.Name, domain.IconKey);
                    _menuItemLookup[item.MenuId] = item;
                }
            }
        }

        // 他ドメインのメニューも読み込み
        foreach (var module in DomainRegistry.GetAllDomains())
        {
            // A registry domain adds a fallback entry only when the home menu did not already
            // supply one.
            if (!_domainLookup.ContainsKey(module.DomainId))
            {
                _domainLookup[module.DomainId] = (module.DisplayName, IconKey.Apps);
            }

            var layout = DomainMenuService.GetDomainMenuLayout(module.DomainId);
            foreach (var item in layout)
            {
                // For menu ids, the first entry wins: a home entry is never replaced by another
                // domain's layout.
                if (!_menuLookup.ContainsKey(item.MenuId))
                {
                    _menuLookup[item.MenuId] = (item.Name, IconKey.Apps);
                    _menuItemLookup[item.MenuId] = item;
                }
            }
        }

        // Set before favorites are loaded, so a failed load still leaves the lookups usable.
        _lookupReady = true;

        // サーバ（FavoritesService）から取得
        try
        {
            // A failed load is only logged. _items is then copied from whatever
            // FavoritesService.Items holds.
            await FavoritesService.LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "お気に入り取得に失敗しました");
        }

        _items = FavoritesService.Items.ToList();
    }

    /// <summary>
    /// Lookup order is menu, then domain, then a fallback. For example, an unknown id "abc" yields
    /// ("abc", IconKey.None).
    /// </summary>
    private (string Title, IconKey IconKey) ResolveMenuInfo(string menuId)
    {
        if (_menuLookup.TryGetValue(menuId, out var info))
            return info;
        if (_domainLookup.TryGetValue(menuId, out var domainInfo))
            return domainInfo;
        return (menuId, IconKey.None);
    }

    private async Task HandleItemClick(string menuId)
    {
        // The click is logged before resolution, so it is recorded even for ids that cannot be
        // launched.
        UsageLog.MenuClick(MenuClickSource.Favorites, menuId);

        // 一般ドメインのメニューアイテムならナビゲーション実行
        if (_menuItemLookup.TryGetValue(menuId, out var menuItem))
        {
            try
            {
                var target = LaunchTarget.FromMenuItem(menuItem, ArgumentResolver);
                await LaunchService.LaunchAsync(target);
            }
            catch (Exception ex)
            {
                // Launch failures are logged at debug level only, and nothing is shown to the
                // user.
                Logger.LogDebug("Favorite launch failed: {MenuId}, {Error}", menuId, ex.Message);
            }
            return;
        }

        // ドメイン自体がお気に入りの場合は外部ドメインの起動先を組み立て、
        // 該当しなければドメインのページとして LaunchService に渡す。
        if (_domainLookup.ContainsKey(menuId))
        {
            try
            {
                // When TryBuild returns null, the domain is opened as a page addressed by its id.
                var target = ExternalDomainLaunchTargets.TryBuild(menuId, LegacySystem, AppSettings.CustomerId)
                             ?? LaunchTarget.Page(menuId);
                await LaunchService.LaunchAsync(target);
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Favorite domain switch failed: {MenuId}, {Error}", menuId, ex.Message);
            }
            return;
        }

        // This is reached only when the id is in neither _menuItemLookup nor _domainLookup.
        Logger.LogDebug("Favorite clicked but MenuItem not found: {MenuId}", menuId);
    }

    private void HandleItemRemove(string menuId)
    {
        // _items is not changed here. It is refreshed only when OnFavoritesChanged runs.
        FavoritesService.Remove(menuId);
    }

    // FavoritesService.OnStateChanged 受信時：購読側で UI 再描画
    private void OnFavoritesChanged()
    {
        // InvokeAsync moves the update onto the renderer's context, because the event is raised by
        // code outside this component.
        InvokeAsync(() =>
        {
            _items = FavoritesService.Items.ToList();
            StateHasChanged();
        });
    }

    /// <summary>
    /// After each render this does one of three things: destroy SortableJS if the panel is gone,
    /// initialize it if the panel is present but not yet attached, or update its delay when the
    /// drag mode has changed.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // ロード完了 + 表示対象ありが揃ったタイミングで初めて Sortable を attach する
        // （初回 false のままでは DOM 内に sortable-container がなく、SortableJS の onEnd が
        //   配線できず後から DOM が現れても onEnd が発火しない問題を回避）
        if (!_lookupReady || _items.Count == 0)
        {
            // パネル非表示で container が DOM から外れたら、再表示時に新しい container へ attach し直す
            if (_sortableAttached)
            {
                // The flag is cleared before the JavaScript call, so a failed destroy is not
                // retried on later renders.
                _sortableAttached = false;
                try
                {
                    await JS.InvokeVoidAsync("favoriteSortable.destroy", SortableKey);
                }
                catch (JSDisconnectedException) { }
                catch (Exception ex)
                {
                    Logger.LogDebug("SortableJS destroy on hide failed: {Error}", ex.Message);
                }
            }
            return;
        }

        if (!_sortableAttached)
        {
            // One reference is reused across re-attachments and disposed only in DisposeAsync.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            try
            {
                await JS.InvokeVoidAsync("favoriteSortable.init", _dotNetRef, _sortableContainer, SortableKey, CurrentDelayMs);
                // These are set only on success. After a failure the flag stays false, so the next
                // render tries init again.
                _sortableAttached = true;
                _lastAppliedDragMode = _dragMode;
            }
            catch (JSDisconnectedException) { }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "SortableJS の初期化に失敗しました");
            }
            // Returns without calling setDelay, because init was already given CurrentDelayMs.
            return;
        }

        // モード切替時に SortableJS の delay を差し替え（インスタンス再生成しない）
        if (_lastAppliedDragMode != _dragMode)
        {
            try
            {
                // On failure _lastAppliedDragMode stays stale, so the next render retries
                // setDelay.
                await JS.InvokeVoidAsync("favoriteSortable.setDelay", SortableKey, CurrentDelayMs);
                _lastAppliedDragMode = _dragMode;
            }
            catch (JSDisconnectedException) { }
            catch (Exception ex)
            {
                Logger.LogDebug("SortableJS setDelay failed: {Error}", ex.Message);
            }
        }
    }

    private void ToggleDragMode()
    {
        // Only the flag changes here. The delay is sent from OnAfterRenderAsync after the
        // re-render.
        _dragMode = !_dragMode;
        // OnAfterRenderAsync 末尾で _lastAppliedDragMode と比較し、SortableJS の delay を切替える
        // （UI は ToggleDragMode 直後の再描画で即時反映される）
    }

    /// <summary>
    /// Called from JavaScript when a drag ends, with the MenuIds in the order they now appear in
    /// the DOM.
    /// </summary>
    [JSInvokable]
    public void OnSortEnd(string[] orderedMenuIds)
    {
        Logger.LogDebug("OnSortEnd: {Count} items, [{Ids}]", orderedMenuIds?.Length ?? 0, orderedMenuIds is null ? "" : string.Join(",", orderedMenuIds));

        // 空配列はドロップゾーンが空になるケースのみ（通常ありえない）なので弾く
        if (orderedMenuIds == null || orderedMenuIds.Length == 0) return;

        // 現在の _items から DOM の並び順にリオーダーする
        var lookup = _items.ToDictionary(x => x.MenuId);
        // Ids not found in _items are dropped, as are items whose id is absent from the array. For
        // example, with _items [A,B,C] and ids [B,A,C,X], the result is [B,A,C].
        var reordered = orderedMenuIds
            .Where(id => lookup.ContainsKey(id))
            .Select(id => lookup[id])
            .ToList();

        // 件数が同じで内部配列と同順なら何もしない
        if (reordered.Count == _items.Count &&
            reordered.Select(x => x.MenuId).SequenceEqual(_items.Select(x => x.MenuId)))
        {
            // An unchanged order skips ApplyOrder and the re-render.
            return;
        }

        // _items is replaced before ApplyOrder, so a state-change callback raised by ApplyOrder
        // re-reads the service rather than this list.
        _items = reordered;

        // FavoritesService に並び順を保存（永続化は FavoritesService 内部で）
        FavoritesService.ApplyOrder(_items.Select(x => x.MenuId));

        // The call arrives through JS interop, so the re-render is dispatched through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only the flag flips. MudCollapse picks up the new Expanded value on the re-render that the
    /// event callback triggers.
    /// </summary>
    private void ToggleExpanded() => _expanded = !_expanded;

    /// <summary>
    /// Order matters: first unsubscribe, then destroy the JavaScript instance, then dispose the
    /// .NET reference it holds.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // OnStateChanged 購読を解除（service は他の widget にも使われているため
        // 自分の購読だけ確実に外す）
        FavoritesService.OnStateChanged -= OnFavoritesChanged;

        // JS 側の参照を先に解放（Dispose 後に handler から DotNetRef が引けないように）
        if (_sortableAttached)
        {
            try
            {
                await JS.InvokeVoidAsync("favoriteSortable.destroy", SortableKey);
            }
            catch (JSDisconnectedException) { }
            catch (Exception ex)
            {
                Logger.LogDebug("SortableJS destroy on dispose failed: {Error}", ex.Message);
            }
            // The flag is cleared even when destroy throws.
            _sortableAttached = false;
        }

        // The reference is disposed last, after JavaScript has released its instance.
        _dotNetRef?.Dispose();
    }
}
