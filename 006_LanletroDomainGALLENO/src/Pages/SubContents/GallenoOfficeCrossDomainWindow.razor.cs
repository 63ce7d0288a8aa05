/*
 * Runs a sub-window that edits one office, or a new office when no Office parameter is supplied,
 * and lets the user open other domains' pages inside the same window. Edits live in _work and are
 * detected by comparing its JSON with _baselineJson, the snapshot taken at each load or save;
 * OfficeService loads, saves and deletes, and each success refreshes that snapshot. Navigation is
 * an in-window history of Loc entries with a current index, and each user-driven move first passes
 * through ConfirmLeaveDetailAsync. A reload flagged while away runs when the office page is shown
 * again. Admin and office-authority events can close the window once the user loses access to the
 * office.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.GALLENO.Messages;
using Lanletro.Domain.GALLENO.Pages.SubContents.CrossDomainFrame;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Help;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.DomainMenu;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Startup;
using Lanletro.Shared.SubWindows;
using Lanletro.Shared.ValueObjects;
using System.Reflection;
using System.Text.Json;
using MessageBoxOptions = Lanletro.Shared.Models.MessageBoxOptions;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 窓モードの「事業所詳細」サブウィンドウ。
///
/// <para>メイン窓の事業所詳細枠を、単独サブウィンドウ用に派生した画面。<c>WindowId</c> で閉じる確認を受けるため
/// <c>ISubWindowCloseHandler</c> を実装する。</para>
///
/// <para>取得/保存/削除は <see cref="OfficeService"/> を使う:</para>
/// <list type="bullet">
///   <item>参照: <c>GetDetailAsync(seq)</c> (1事業所 + ロケーション)</item>
///   <item>保存: <c>SaveDetailAsync(work, baseline, 仮ロケーション, 更新ロケーション, 削除ロケーション)</c> (新規/既存共通)</item>
///   <item>削除: <c>DeleteAsync(seq)</c></item>
/// </list>
///
/// <para>編集状態は <see cref="_work"/> と取得時スナップショット <see cref="_baselineJson"/> の比較で判定する。
/// 左のドメインレール/サイドメニューから他ドメインのページを窓内遷移で開き、窓内履歴で戻る/進むができる。</para>
/// </summary>
[SubWindowMinSize(1030, 525)]
public class GallenoOfficeCrossDomainWindow : ComponentBase, IEmbeddedPageHost, ISubWindowCloseHandler, IAsyncDisposable
{
    [Inject] private ILogger<GallenoOfficeCrossDomainWindow> Logger { get; set; } = default!;
    [Inject] private IUsageLog UsageLog { get; set; } = default!;
    [Inject] private IAppEventBus EventBus { get; set; } = default!;
    /// <summary>
    /// Returns the office SEQs granted to the current user, which decide whether the window stays
    /// open after an admin or authority change, and receives the grant and revoke lists when the
    /// permission stash is applied.
    /// </summary>
    [Inject] private IGallenoAuthorityClient AuthorityClient { get; set; } = default!;
    /// <summary>事業所権限変更の通知を購読する受信側サービス。閉じる時に解除。</summary>
    [Inject] private IOfficeAuthorityHubClient OfficeAuthorityHub { get; set; } = default!;
    /// <summary>管理者状態変更の通知を購読する受信側サービス。閉じる時に解除する。</summary>
    [Inject] private INotificationHubClient NotificationHub { get; set; } = default!;
    /// <summary>選択中事業所の橋渡し。保存成功後と削除後の同期で使う。</summary>
    [Inject] private ISelectedGallenoSeqService SelectedGallenoSeq { get; set; } = default!;
    /// <summary>
    /// Queried once during initialization; later admin changes arrive through NotificationHub.
    /// </summary>
    [Inject] private IAdminStatusProvider AdminStatus { get; set; } = default!;
    /// <summary>事業所一覧の起動後にメイン窓を前面へ出す。</summary>
    [Inject] private IMainWindowActivator MainWindowActivator { get; set; } = default!;
    /// <summary>
    /// Used together with LaunchService only for the office-list menu row, which is launched
    /// outside this window.
    /// </summary>
    [Inject] private IArgumentResolver ArgumentResolver { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;
    /// <summary>
    /// Registers and clears the nsNavKeyHook handler, and is handed to the error-focus controller.
    /// </summary>
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;
    /// <summary>保存・削除成功時のグリッド再取得通知サービス。</summary>
    [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = default!;
    /// <summary>汎用モーダル (事業所複写ダイアログ用)。</summary>
    [Inject] private INsModalService NsModal { get; set; } = default!;
    /// <summary>
    /// Opens the permission editor from OpenPermissionAsync.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;

    // ── サービス ──
    [Inject] private IOfficeService OfficeService { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    /// <summary>
    /// Every call passes WindowId: close-handler registration, title and single-instance key
    /// updates, and closing.
    /// </summary>
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    // 窓内のレール/サイドメニュー/ドメイン別ページ解決で参照する。
    [Inject] private IDomainRegistry DomainRegistry { get; set; } = default!;
    /// <summary>
    /// Supplies the side-menu layout for whichever domain the current history entry belongs to.
    /// </summary>
    [Inject] private IDomainMenuService MenuService { get; set; } = default!;

    // ── 事業所編集ファサード/判定（メイン窓と同じ正規型を直接共有する）──
    private OfficeDetailWork _work = OfficeDetailWorkMapper.NewWork();
    /// <summary>
    /// JSON of _work as it was last loaded or saved. When a fresh serialization of _work equals it,
    /// nothing has been edited. It is replaced in OnInitialized before any comparison, so its empty
    /// starting value is never compared.
    /// </summary>
    private string _baselineJson = "";
    /// <summary>
    /// True when the window opened without an Office. PromoteNewToExisting clears it after the
    /// first successful save, and it disables the side menu, copying, deleting and master-page
    /// links.
    /// </summary>
    private bool _isNew;
    /// <summary>
    /// Set when an embedded page asks for a reload, or when edits to a saved office are discarded.
    /// ReloadOfficeHomeIfPendingAsync consumes it only once the office page is the current entry.
    /// </summary>
    private bool _officeReloadPending;
    /// <summary>
    /// Raised while a leave or discard confirmation is showing, so a second request arriving
    /// meanwhile is answered "stay" instead of opening another dialog.
    /// </summary>
    private bool _discardConfirmInFlight;
    /// <summary>
    /// Gates the permission dialog and makes OnOfficeAuthorityChanged skip its access check.
    /// </summary>
    private bool _isAdmin;
    /// <summary>
    /// Pending permission choices per user: true grants, false revokes. Null or empty means none.
    /// It is applied only after a successful save, and is dropped when admin rights are lost or
    /// edits are reverted.
    /// </summary>
    private Dictionary<UserId, bool>? _permStash;
    /// <summary>
    /// True while the permission dialog is open; the admin-loss warning snackbar is suppressed
    /// during that time.
    /// </summary>
    private bool _permModalOpen;

    /// <summary>
    /// Set by reference capture when the detail form renders. Before the office page has rendered
    /// it is null, and the checks here then treat the form-side state as absent.
    /// </summary>
    private GallenoOfficeDetailForm? _form;
    /// <summary>
    /// Holds the embedded page's host. Its Instance is tested for IEmbeddedLeaveGuard before
    /// leaving or closing.
    /// </summary>
    private DynamicComponent? _pageComponent;
    /// <summary>
    /// Created in OnInitialized, so the null-forgiving uses elsewhere rely on initialization having
    /// run.
    /// </summary>
    private FirstErrorFocusController? _errorFocus;
    /// <summary>
    /// Mirrors the section the form reports as expanded, so the side menu can highlight it.
    /// </summary>
    private GallenoOfficeDetailForm.OfficeSection _activeSection;
    /// <summary>
    /// A section chosen from the side menu while another page was showing. It is passed to the form
    /// as InitialSection and cleared when the form applies it or when the move back to the office
    /// page does not happen.
    /// </summary>
    private GallenoOfficeDetailForm.OfficeSection? _pendingSection;
    /// <summary>
    /// Created once on first render and handed to the key hook; DisposeAsync releases it.
    /// </summary>
    private DotNetObjectReference<GallenoOfficeCrossDomainWindow>? _selfRef;

    /// <summary>
    /// Raised when the admin lookup throws. It produces a warning only if the office load itself
    /// succeeded.
    /// </summary>
    private bool _adminCheckFailed;
    /// <summary>
    /// Blocks a second delete while one is in progress.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Drives the full-screen NsLoading overlay together with _processingMessage.
    /// </summary>
    private bool _processing;
    private string _processingMessage = "";
    private const string LoadingMessage = "読み込み中...";
    /// <summary>
    /// False until OnInitializedAsync finishes. It is passed to the form as Loaded, and
    /// CanCloseAsync uses it to decide whether to skip the close confirmation.
    /// </summary>
    private bool _initialLoadDone;
    /// <summary>
    /// Raised by a failed detail load. It blocks saving and makes the next render show the failure
    /// dialog.
    /// </summary>
    private bool _loadFailed;
    /// <summary>
    /// Makes OnAfterRenderAsync show the failure dialog only once; later retries are driven from
    /// inside the dialog itself or from its snackbar.
    /// </summary>
    private bool _loadFailureDialogShown;
    /// <summary>
    /// The sticky snackbar left when the user picks "do nothing". It is dismissed on a successful
    /// load or on dispose.
    /// </summary>
    private ISnackbarHandle? _loadFailureSnackbar;

    // ── フレーム部 (レール/サイドメニュー/履歴/ドメイン別ページホスト) ──
    /// <summary>事業所一覧メニューのメニューID。</summary>
    private const string OfficeListMenuId = "GALLENO_NSJ100";

    // ── 窓内履歴。[戻る/進む] で移動元へ戻る。 ──
    private readonly List<Loc> _history = new();
    /// <summary>
    /// Starts at -1 with an empty list. OnInitialized pushes the first entry, so Current is only
    /// valid after that first Push.
    /// </summary>
    private int _index = -1;
    private Loc Current => _history[_index];
    /// <summary>
    /// Example: history [OfficeHome, Page] with index 1 gives CanBack true and CanForward false;
    /// after GoBack the index is 0, so CanBack is false and CanForward is true.
    /// </summary>
    private bool CanBack => _index > 0;
    private bool CanForward => _index < _history.Count - 1;
    /// <summary>
    /// Decides the rail highlight, the side-menu items, the header icon and label, and whether
    /// section anchors are shown.
    /// </summary>
    private string CurrentDomainId => Current.DomainId;
    /// <summary>領域見出し (共通情報=共通情報 / それ以外=事業所詳細)。</summary>
    private string DomainHomeLabel => CurrentDomainId == "CMN" ? "共通情報" : "事業所詳細";

    /// <summary>フレーム側サイドメニュー開閉 (全幅⇄折りたたみ。実体の出し入れは GallenoOfficeCrossDomainSideMenu が担う) の共有状態。</summary>
    private readonly SideMenuCollapseState _navState = new();
    /// <summary>
    /// Collapse state lives in the shared SideMenuCollapseState, which the side menu reads and
    /// SyncNavDomain updates on every move.
    /// </summary>
    private bool NavCollapsed => _navState.IsCollapsed;
    private void ToggleNav() => _navState.Toggle();

    /// <summary>新規作成ウィンドウの表示名。</summary>
    public const string NewOfficeDisplayName = "新規作成中の事業所";

    /// <summary>同一インスタンスキー (二重起動防止): 事業所単位。新規は共有キー。</summary>
    public const string SingleInstanceKeyForNew = "galleno-office-xd-new";
    /// <summary>
    /// One key per office SEQ, so a second request for the same office finds this window. New
    /// windows share SingleInstanceKeyForNew until PromoteNewToExisting switches to this key.
    /// </summary>
    public static string SingleInstanceKeyFor(GallenoSeq gallenoSeq) => $"galleno-office-xd-{gallenoSeq}";

    /// <summary>詳細モード時に親から受け取る事業所。null なら新規作成。</summary>
    [Parameter] public OfficeDto? Office { get; set; }

    /// <summary>サブウィンドウ自身のID (<see cref="ISubWindowService"/> 経由で供給される)。</summary>
    [CascadingParameter] private Guid WindowId { get; set; }

    /// <summary>権限スタッシュ (未保存の権限変更) があるか。</summary>
    private bool HasPermStash => _permStash is { Count: > 0 };

    /// <summary>ヘッダに出す事業所名 (名称 → コード → 未設定表示の順)。</summary>
    private string OfficeName
    {
        get
        {
            // A new window keeps showing the fixed new-office caption even after a name is typed.
            if (_isNew) return NewOfficeDisplayName;
            // Falls back in order, for example a blank name with code "A1" shows "A1", and blank
            // name and code show the unset placeholder.
            if (!string.IsNullOrWhiteSpace(_work.Basic.事業所名称)) return _work.Basic.事業所名称!;
            if (!string.IsNullOrWhiteSpace(_work.Basic.事業所コード)) return _work.Basic.事業所コード!;
            return "(名称未設定)";
        }
    }

    /// <summary>
    /// Both lookups fall back when the registry lacks the id: the name becomes the raw id, and the
    /// icon becomes the default IconKey.
    /// </summary>
    private string DomainName(string id) => DomainRegistry.GetDomain(id)?.DisplayName ?? id;
    private IconKey DomainIcon(string id) => DomainRegistry.GetDomain(id)?.IconKey ?? default;

    // 埋込ページからの事業所詳細再取得要求の受け皿。次に事業所詳細へ戻った時に再取得する。
    public void RequestOfficeDetailReload()
    {
        // Only a saved office can be fetched again, so requests for a new office are ignored. The
        // flag waits until the office page is current again.
        if (_work.事業所SEQ.IsPersisted())
        {
            _officeReloadPending = true;
        }
    }

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        // A missing Office means a new office. An existing office first shows the list DTO's data,
        // and OnInitializedAsync then replaces it with the full detail.
        _isNew = Office is null;
        _work = Office is null ? OfficeDetailWorkMapper.NewWork() : OfficeDetailWorkMapper.FromOfficeDto(Office);
        // The snapshot is taken at once, so anything compared before the load finishes sees no
        // edits.
        _baselineJson = JsonSerializer.Serialize(_work);
        // The first history entry; Push also syncs the side menu and publishes the page view.
        Push(new Loc { Kind = LocKind.OfficeHome, DomainId = "GALLENO", Label = "事業所詳細" }); // 詳細ウィンドウの起点
        // Makes the window service consult CanCloseAsync before closing this window; DisposeAsync
        // undoes it.
        SubWindow.RegisterCloseHandler(WindowId, this);
        // 管理者状態変更はサーバからの通知で受ける。
        NotificationHub.OnAdminStatusChanged += OnAdminStatusChanged;
        // Both subscriptions are removed in DisposeAsync; their handlers marshal back onto the
        // renderer with InvokeAsync.
        OfficeAuthorityHub.OnOfficeAuthorityChanged += OnOfficeAuthorityChanged;
        _errorFocus = new FirstErrorFocusController(JS, 250);
    }

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        // 読み込み中オーバーレイを表示する。
        _processing = true;
        _processingMessage = LoadingMessage;
        // 事業所詳細と管理権限判定を並行取得する。
        var adminTask = TryIsCurrentUserAdminAsync();
        try
        {
            // 初回取得の失敗は再取得 (<c>_loadFailed</c> →
            // <see cref="ShowInitialLoadFailureDialogAsync"/>) で回復する。
            if (Office is not null)
            {
                // Failure does not throw here. It sets _loadFailed, and the retry dialog appears
                // after render.
                await TryLoadOfficeDetailAsync();
            }

            var isAdmin = await adminTask;
            _isAdmin = isAdmin;
            // 管理者判定の失敗を黙殺しない。読込失敗時は専用ダイアログに譲り、正常時だけ警告する。
            if (_adminCheckFailed && !_loadFailed)
            {
                // When the load also failed, the load-failure dialog takes precedence and this
                // warning is skipped.
                SnackbarPresets.AdminStatusUnavailable(Snackbar);
            }
        }
        finally
        {
            // The finally block clears the overlay and unlocks the form even if awaiting throws.
            _processing = false;
            _initialLoadDone = true; // 初期取得完了 → 保存等を解放し操作可能に
        }
    }

    /// <summary>管理者判定。失敗時は非管理者として続行し、<see cref="_adminCheckFailed"/> を立てる。</summary>
    private async Task<bool> TryIsCurrentUserAdminAsync()
    {
        try
        {
            // Any exception counts as "not admin", so the window stays usable with admin features
            // hidden.
            return await AdminStatus.IsCurrentUserAdminAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            _adminCheckFailed = true;
            Logger.LogWarning(ex, "管理者判定に失敗。非管理者として続行します。");
            return false;
        }
    }

    /// <inheritdoc/>
    /// <remarks>
    /// 読込失敗は再起動なしの<b>再取得</b>で回復する。初回 render は <c>NsDialogHost</c> が
    /// まだ無く <c>MsgBox.ShowCustom</c> が `Dialog service not properly initialized` で
    /// 落ちるため、1 回だけ予約して <c>firstRender</c> の後に出す (<c>_loadFailureDialogShown</c>)。
    /// </remarks>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // キーフック参照を一回だけ登録する。
            _selfRef ??= Microsoft.JSInterop.DotNetObjectReference.Create(this);
            // A failing registration is ignored, leaving the back and forward keys unhooked but
            // the window working.
            try { await JS.InvokeVoidAsync("nsNavKeyHook.setNavHandler", _selfRef); }
            catch { /* 既に登録済み等は無視 */ }
        }
        // Shown only after a render, because the dialog host does not exist during the first
        // render; the flag keeps this to a single automatic showing.
        if (_loadFailed && !_loadFailureDialogShown)
        {
            _loadFailureDialogShown = true;
            await ShowInitialLoadFailureDialogAsync();
        }
        // 入力不備で保存を弾いた後、画面上の最初の入力不備へカーソルを移す。
        if (_form is not null)
        {
            // Runs after every render, so a focus request made during validation is served once
            // the form has re-rendered with its errors; the field passed is the first error in
            // display order, or null.
            await _errorFocus!.FocusIfRequestedAsync(_form.FormRoot, OfficeValidation.FirstErrorFieldInDisplayOrder(_form.FieldErrors.Current)?.ToString());
        }
    }

    /// <summary>初回取得失敗ダイアログ (再取得 / 閉じる / なにもしない)。</summary>
    private async Task ShowInitialLoadFailureDialogAsync()
    {
        // Yes retries the load and No closes the window. Escape and backdrop are enabled; any
        // result other than Yes with an Office, or No, leads to the "do nothing" branch.
        var options = new MessageBoxOptions
        {
            Type = MessageBoxType.ConfirmYesNoCancel,
            IconType = MessageBoxIconType.Error,
            Title = "事業所詳細の取得に失敗しました",
            Message = new MarkupString("事業所詳細の取得に失敗しました。一覧の情報で表示しています。"),
            YesButtonText = "再取得",
            NoButtonText = "閉じる",
            CancelButtonText = "なにもしない",
            DefaultFocusButton = MessageBoxResult.Yes,
            CloseOnEscapeKey = true,
            BackdropClick = true,
        };
        var result = await MsgBox.ShowCustom(options);
        // A Yes with no Office, as in a new window, also falls through to the final branch.
        if (result == MessageBoxResult.Yes && Office is not null)
        {
            _processing = true;
            _processingMessage = LoadingMessage;
            // Renders once so the overlay is visible while the request is awaited.
            await InvokeAsync(StateHasChanged);
            bool loaded;
            try
            {
                loaded = await TryLoadOfficeDetailAsync();
            }
            finally
            {
                _processing = false;
            }
            if (loaded)
            {
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                // A failed retry reopens the same dialog, so the user keeps choosing until the
                // load succeeds, the window closes, or "do nothing" is picked.
                await ShowInitialLoadFailureDialogAsync();
            }
        }
        else if (result == MessageBoxResult.No)
        {
            CloseSelf();
        }
        else
        {
            // 何もしない場合は、クリックで再取得ダイアログへ戻れる通知を残す。
            _loadFailureSnackbar?.Dismiss();
            // Dismissing the previous snackbar first keeps at most one of them. RequireInteraction
            // keeps it up, and clicking it reopens this dialog.
            _loadFailureSnackbar = Snackbar.ShowDismissible(
                "事業所詳細を取得できていません。クリックして再取得できます。",
                Severity.Error,
                null,
                null,
                new NsSnackbarOptions
                {
                    RequireInteraction = true,
                    ShowCloseIcon = false,
                    OnClick = _ => InvokeAsync(ShowInitialLoadFailureDialogAsync),
                });
        }
    }

    /// <summary>事業所詳細を取得する。成功でスナップショットを更新し失敗状態を解除する。</summary>
    private async Task<bool> TryLoadOfficeDetailAsync()
    {
        // New windows have nothing to load; they return false without touching _loadFailed.
        if (Office is null) return false;
        try
        {
            // The fetched detail replaces _work entirely. The snapshot is taken from the same
            // object, so right after a load there are no edits.
            _work = await OfficeService.GetDetailAsync(Office.事業所SEQ);
            _baselineJson = JsonSerializer.Serialize(_work);
            _loadFailed = false;
            _loadFailureSnackbar?.Dismiss();
            _loadFailureSnackbar = null;
            return true;
        }
        catch (Exception)
        {
            // _work keeps the list-based data, so the form still shows something; saving stays
            // blocked while this flag is set.
            _loadFailed = true;
            return false;
        }
    }

    /// <summary>JS のキーフック (戻る/進むキー) から呼ばれる。</summary>
    [JSInvokable]
    public Task OnNavKey(string keyName)
    {
        // The call comes from the key hook through JS interop, so it is marshalled onto the
        // renderer. The explicit render is needed because GoBack and GoForward do not render by
        // themselves.
        return InvokeAsync(async () =>
        {
            if (keyName == "Back") await GoBack();
            else if (keyName == "Forward") await GoForward();
            StateHasChanged();
        });
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // The hook is cleared first; a failure, for example when the circuit is already gone, is
        // ignored so the remaining cleanup still runs.
        try { await JS.InvokeVoidAsync("nsNavKeyHook.clearNavHandler"); }
        catch { /* 回線切断後等は無視 */ }
        NotificationHub.OnAdminStatusChanged -= OnAdminStatusChanged;
        OfficeAuthorityHub.OnOfficeAuthorityChanged -= OnOfficeAuthorityChanged;
        _loadFailureSnackbar?.Dismiss();
        _selfRef?.Dispose();
        // Removes the close handler registered in OnInitialized, keyed by the same WindowId.
        SubWindow.UnregisterCloseHandler(WindowId);
    }

    // 管理者状態 (AdminStatusChangedEvent) の受信。失効時は権限を再確認し、権限が無ければ窓を閉じる。
    private void OnAdminStatusChanged(AdminStatusChangedEvent e)
    {
        InvokeAsync(async () =>
        {
            // 失効した時だけサーバ再チェックする。対象事業所の権限を持たなければ閉じ、
            // 持っていれば管理権限だけ失効として表示を続ける。付与の通知は再チェック不要。
            var revoked = _isAdmin && !e.IsAdmin;
            _isAdmin = e.IsAdmin;
            if (!e.IsAdmin) _permStash = null; // 管理属性失効 → 権限スタッシュごと消す
            // New offices are not checked because they have no saved SEQ that could appear in the
            // granted list.
            if (revoked && !_isNew)
            {
                bool stillAuthorized;
                // Access remains only if the freshly fetched granted SEQ list still contains this
                // office.
                try { stillAuthorized = (await AuthorityClient.GetMyGrantedGallenoSeqsAsync(CancellationToken.None)).Contains(_work.事業所SEQ); }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "管理者失効後の権限確認に失敗。安全側に倒して事業所詳細ウィンドウを閉じます Seq={Seq}", _work.事業所SEQ);
                    // When the lookup fails, access is treated as lost and the window closes.
                    stillAuthorized = false;
                }
                if (!stillAuthorized) { CloseSelf(); return; }
            }
            // 権限編集モーダル中は通知を抑制する。
            if (!e.IsAdmin && !_permModalOpen) Snackbar.Warning("管理権限が変更されました。");
            StateHasChanged();
        });
    }
    private void OnOfficeAuthorityChanged(OfficeAuthorityChangedEvent e)
    {
        InvokeAsync(async () =>
        {
            // Admins keep access regardless of per-office grants, and new offices have nothing to
            // check.
            if (_isAdmin || _isNew) return;
            bool stillAuthorized;
            try { stillAuthorized = (await AuthorityClient.GetMyGrantedGallenoSeqsAsync(CancellationToken.None)).Contains(_work.事業所SEQ); }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "事業所権限変更後の権限確認に失敗。安全側に倒して事業所詳細ウィンドウを閉じます Seq={Seq}", _work.事業所SEQ);
                stillAuthorized = false;
            }
            if (!stillAuthorized) { CloseSelf(); return; }
            // Access is still held, so the window stays and only re-renders.
            StateHasChanged(); // 他者変更は再取得なしで画面へ反映
        });
    }

    /// <summary>権限編集ダイアログを開き、結果を権限スタッシュへ保持する (保存時に一括反映)。</summary>
    private async Task OpenPermissionAsync()
    {
        // Non-admins cannot open the dialog even if the button is reached.
        if (!_isAdmin) return;
        _permModalOpen = true;
        try
        {
            // A new office passes no code. The current stash is passed in, so earlier unsaved
            // choices reappear in the dialog.
            var result = await DialogService.ShowGallenoPermissionGallenoDetailAsync(_work.事業所SEQ, _isNew ? null : _work.Basic.事業所コード, OfficeName, _permStash);
            // A null result leaves the stash as it was; an empty result clears it; otherwise a
            // copy of the result is kept.
            if (result is not null)
            {
                _permStash = result.Count == 0 ? null : new Dictionary<UserId, bool>(result);
            }
        }
        finally
        {
            _permModalOpen = false;
        }
        StateHasChanged();
    }

    /// <summary>権限スタッシュを一括反映する。失敗時はスタッシュを保持して再試行可能にする。</summary>
    private async Task ApplyPermissionStashAsync(GallenoSeq gallenoSeq, bool wasNew)
    {
        // Anything applied here comes from the stash only; with an empty stash nothing is sent.
        var desired = HasPermStash ? _permStash : null;
        if (desired is null || desired.Count == 0)
        {
            Logger.LogInformation("事業所権限 反映なし Seq={Seq} wasNew={WasNew} (スタッシュ空。作成者シードはサーバ側)", gallenoSeq, wasNew);
            return;
        }
        // Example: stash {U1: true, U2: false} gives adds [(U1, seq)] and removes [(U2, seq)],
        // sent together in one call.
        var adds = desired.Where(kv => kv.Value).Select(kv => new GallenoAuthorityKey(kv.Key, gallenoSeq)).ToList();
        var removes = desired.Where(kv => !kv.Value).Select(kv => new GallenoAuthorityKey(kv.Key, gallenoSeq)).ToList();
        Logger.LogInformation("事業所権限 一括反映 開始 Seq={Seq} source=stash adds={Adds} removes={Removes}", gallenoSeq, adds.Count, removes.Count);
        try
        {
            await AuthorityClient.ApplyAsync(adds, removes, CancellationToken.None);
            // Cleared only after the server accepts both lists.
            _permStash = null;
            Logger.LogInformation("事業所権限 一括反映 成功 Seq={Seq} adds={Adds} removes={Removes}", gallenoSeq, adds.Count, removes.Count);
        }
        catch (Exception ex)
        {
            // On failure the same choices stay in the stash, so the next save sends them again.
            _permStash = desired;
            Logger.LogError(ex, "事業所権限 一括反映 失敗 Seq={Seq} (スタッシュ保持・再試行可)", gallenoSeq);
            Snackbar.Error(MsgText.SaveFailedFor("事業所権限") + "\nもう一度保存をお試しください。", null, new NsSnackbarOptions { SnackbarTypeClass = "ns-snackbar-multiline" });
        }
    }

    // フレーム部 — 窓内履歴/ドメイン別メニュー/ナビ

    /// <summary>窓内履歴エントリの種別。</summary>
    private enum LocKind { OfficeHome, CmnEmpty, Page }

    /// <summary>窓内履歴の1エントリ (移動先)。</summary>
    private sealed class Loc
    {
        public LocKind Kind { get; init; }
        public string DomainId { get; init; } = "GALLENO";
        /// <summary>
        /// Null for the two home entries; CurrentHelpMenu then substitutes the office-list id or
        /// {DomainId}_ENTRY.
        /// </summary>
        public string? MenuId { get; init; }
        public string Label { get; init; } = "";
        /// <summary>Page の場合のみ: 解決済みのページコンポーネント型。</summary>
        public Type? PageType { get; init; }
    }

    private void Push(Loc loc)
    {
        // Pushing after going back drops the forward entries. Example: [A, B, C] at index 0, push
        // D, gives [A, D] at index 1.
        if (_index < _history.Count - 1) _history.RemoveRange(_index + 1, _history.Count - _index - 1);
        _history.Add(loc);
        _index = _history.Count - 1;
        // Every history change goes through SyncNavDomain so the side menu and the page-view event
        // follow the new entry.
        SyncNavDomain();
    }

    /// <summary>左矢印 = 1つ戻る (前段画面へ / データは保持したまま)。</summary>
    private async Task GoBack()
    {
        if (!CanBack) return;
        // If the user declines, the index does not move. If they accept on the office page, edits
        // are reverted to the snapshot.
        if (!await ConfirmLeaveDetailAsync()) return; // 編集中は破棄確認 (やり直し可)
        _index--;
        SyncNavDomain();
        // Arriving at the office page runs any reload that was flagged while away.
        await ReloadOfficeHomeIfPendingAsync();
    }

    /// <summary>Esc 用: 戻る手段がある時は戻る、無ければ事業所詳細初期画面へ移動する。</summary>
    public async Task LeaveCurrentPageAsync()
    {
        // With no earlier entry, Escape moves to the office page. If that is already current,
        // GoOfficeHome does nothing.
        if (CanBack) await GoBack();
        else await GoOfficeHome();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>右矢印 = 戻った後に一つ先へ (やり直し)。</summary>
    private async Task GoForward()
    {
        if (!CanForward) return;
        // Same confirmation as GoBack; a declined confirmation leaves the index unchanged.
        if (!await ConfirmLeaveDetailAsync()) return;
        _index++;
        SyncNavDomain();
        await ReloadOfficeHomeIfPendingAsync();
    }

    private void SyncNavDomain()
    {
        // Lets the shared collapse state react to a change of domain before the page view is
        // published.
        _navState.SyncDomain(CurrentDomainId);
        // 現在地ページを通知する (ヘルプ・ドメイン追従用)。
        PublishPageView();
    }

    /// <summary>事業所詳細初期画面へ移動する。</summary>
    private async Task GoOfficeHome()
    {
        // Already on the office page: nothing to confirm and nothing is pushed.
        if (Current.Kind == LocKind.OfficeHome) return;
        if (!await ConfirmLeaveDetailAsync()) return;
        Push(new Loc { Kind = LocKind.OfficeHome, DomainId = "GALLENO", Label = "事業所詳細" });
        await ReloadOfficeHomeIfPendingAsync();
    }

    /// <summary>共通情報初期画面 (空のページ) へ移動する。</summary>
    private async Task GoCmnHome()
    {
        // Does not reload the office, since the common-info home shows only an empty placeholder.
        if (Current.Kind == LocKind.CmnEmpty) return;
        if (!await ConfirmLeaveDetailAsync()) return;
        Push(new Loc { Kind = LocKind.CmnEmpty, DomainId = "CMN", Label = "共通情報" });
    }

    /// <summary>ヘッダの見出しクリック: 現在ドメインの初期画面へ移動する。</summary>
    private async Task GoCurrentDomainHome()
    {
        // Only "CMN" has its own home; every other domain leads to the office page.
        if (CurrentDomainId == "CMN") await GoCmnHome();
        else await GoOfficeHome();
    }

    /// <summary>現在ドメインのサイドメニュー項目。</summary>
    private IEnumerable<MenuItem> CurrentMenuItems()
    {
        // A domain without a layout yields an empty menu instead of null.
        IEnumerable<MenuItem>? items = MenuService.GetDomainMenuLayout(CurrentDomainId);
        return items ?? Enumerable.Empty<MenuItem>();
    }

    /// <summary>ヘルプボタンが見る現在のドメイン/メニュー。
    /// 事業所詳細=一覧メニューID / 共通情報初期=<c>{DomainId}_ENTRY</c> /
    /// ページ=現在地MenuId (無ければ <c>{DomainId}_ENTRY</c>)。</summary>
    private (string DomainId, string MenuId) CurrentHelpMenu => Current.Kind switch
    {
        LocKind.OfficeHome => (Current.DomainId, OfficeListMenuId),
        LocKind.CmnEmpty => (Current.DomainId, $"{Current.DomainId}_ENTRY"),
        _ => (Current.DomainId, string.IsNullOrEmpty(Current.MenuId) ? $"{Current.DomainId}_ENTRY" : Current.MenuId!),
    };

    /// <summary>ヘルプボタンが要求する短形式ページID。</summary>
    private string CurrentHelpPageId => HelpService.StripDomain(CurrentHelpMenu.MenuId);

    /// <summary>現在地の <c>(DomainId, MenuId)</c> を <see cref="PageViewChangedEvent"/> で通知する。</summary>
    private void PublishPageView()
    {
        // Reuses the help tuple, so help and the published page view always name the same domain
        // and menu.
        var (domainId, menuId) = CurrentHelpMenu;
        EventBus.Publish(new PageViewChangedEvent(domainId, menuId));
    }

    /// <summary>ヘッダのドメインチップに出す現在ドメインの表示名。</summary>
    private string NextGenChipLabel => DomainName(CurrentDomainId);
    /// <summary>
    /// Section anchors in the side menu are only offered while the office domain is current.
    /// </summary>
    private bool IsOfficeDomain => CurrentDomainId == "GALLENO";

    /// <summary>サイドメニューのセクションアンカーから詳細画面の節へ遷移する。
    /// 詳細ページではその場で移動し、他ページでは詳細へ戻ってから移動する。</summary>
    private async Task GoToSection(GallenoOfficeDetailForm.OfficeSection section)
    {
        if (Current.Kind == LocKind.OfficeHome)
        {
            // On the office page the form scrolls directly; without a form there is nothing to
            // scroll.
            if (_form is not null) await _form.GoToSectionAsync(section, true);
            return;
        }
        // Stored before navigating so the form, rendered by GoOfficeHome, can open this section as
        // its initial one.
        _pendingSection = section;
        await GoOfficeHome(); // 未編集なら即戻り、編集中は破棄確認
        // 破棄確認で留まった等で戻れなかったら予約を捨て、次回の遷移へ残さない。
        if (Current.Kind != LocKind.OfficeHome) _pendingSection = null;
    }

    /// <summary>事業所フォームの [事前設定へ] 入口: 対象マスター画面をウィンドウ内遷移で開く。</summary>
    private async Task OpenGiveSettingAsync(string masterKey)
    {
        // A new office cannot open master pages from the form.
        if (_isNew) return;
        // Unknown keys resolve to null and produce a warning instead of navigation.
        var target = MasterListPageFor(masterKey);
        if (target is null)
        {
            Snackbar.Warning("画面を開けませんでした。");
            return;
        }
        // Confirmation comes after the lookup, so an unknown key never triggers a discard prompt.
        if (!await ConfirmLeaveDetailAsync()) return; // 編集中は移動確認
        // All master pages belong to the GALLENO domain, so DomainId is set to GALLENO here whatever the
        // current domain is.
        Push(new Loc { Kind = LocKind.Page, DomainId = "GALLENO", MenuId = target.Value.MenuId, Label = target.Value.Label, PageType = target.Value.PageType });
    }

    /// <summary>マスター種別 → 対象マスター画面 (メニューID / 画面名 / ページ型)。</summary>
    private static (string MenuId, string Label, Type PageType)? MasterListPageFor(string masterKey) => masterKey switch
    {
        "SystemGroup" => ("GALLENO_NSA001", "体系グループ", typeof(GallenoNsa001Page)),
        "JobPost" => ("GALLENO_NSJ009", "職位コード", typeof(GallenoNsj009Page)),
        "Qualification" => ("GALLENO_NSJ010", "資格コード", typeof(GallenoNsj010Page)),
        "Housing" => ("GALLENO_NSJ011", "住居コード", typeof(GallenoNsj011Page)),
        _ => null,
    };

    /// <summary>事業所フォームが初期表示セクションを適用した時に予約を消す。</summary>
    private void OnFormInitialSectionApplied()
    {
        // Clearing the reservation keeps later renders from passing the same section as
        // InitialSection again.
        _pendingSection = null;
    }

    /// <summary>事業所フォームの展開セクション変化をサイドメニューの強調 (<see cref="_activeSection"/>) へ転記する。</summary>
    private void OnFormActiveSection(GallenoOfficeDetailForm.OfficeSection section)
    {
        // Skips a render when the form reports the section that is already highlighted.
        if (_activeSection == section) return;
        _activeSection = section;
        StateHasChanged();
    }

    // ルート→画面型の解決結果 (見つからなかった null も含む) をプロセス内でキャッシュする。
    private static readonly Dictionary<string, Type?> _routeTypeCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>起動対象ルート → ページコンポーネント型の解決
    /// (@page ルートテンプレートの完全一致で全ドメインアセンブリから探す)。</summary>
    private Type? ResolvePageType(string route)
    {
        // Hits include cached nulls, so a route that matched nothing is not scanned again; keys
        // ignore case.
        if (_routeTypeCache.TryGetValue(route, out var cached)) return cached;
        Type? found = null;
        foreach (var asm in DomainRegistry.GetDomainAssemblies())
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t is not null).ToArray()!; }
            foreach (var type in types)
            {
                if (type is null || !typeof(IComponent).IsAssignableFrom(type)) continue;
                // Matches a component whose route template equals the route, ignoring case; the
                // first match in registry order wins.
                if (type.GetCustomAttributes<RouteAttribute>().Any(a => string.Equals(a.Template, route, StringComparison.OrdinalIgnoreCase)))
                {
                    found = type;
                    break;
                }
            }
            if (found is not null) break;
        }
        // Misses are cached too, so a later successful match for the same route is not looked for
        // again in this process.
        _routeTypeCache[route] = found;
        return found;
    }

    /// <summary>サイドメニューのメニュー項目クリック → その画面をウィンドウ内遷移で開く。
    /// 編集中は移動確認し、窓内履歴へ push する。新規作成時は無効。
    /// <b>「事業所一覧」行 (<see cref="OfficeListMenuId"/>) だけは起動サービスで起動し、メイン窓を前面へ出す。</b></summary>
    private async Task OnMenuClick(MenuItem item)
    {
        // New offices cannot leave the detail, so menu clicks are ignored and the menu renders
        // disabled.
        if (_isNew) return;   // 新規作成時は無効
        UsageLog.MenuClick(MenuClickSource.SideMenu, item.MenuId);
        // The office-list row is launched through the launch service and the main window is
        // brought forward; history is not touched.
        if (item.MenuId == OfficeListMenuId) // 一覧行は起動サービスから起動
        {
            await LaunchService.LaunchAsync(LaunchTarget.FromMenuItem(item, ArgumentResolver));
            MainWindowActivator.Activate();
            return;
        }
        // メニュー行の DomainId/Destination からページ型を解決し、窓内で直接開く。
        var domain = DomainRegistry.GetDomain(item.DomainId);
        if (domain is null) { Snackbar.Warning("画面を開けませんでした。"); return; }
        // The route is the domain's BaseRoute, a slash, then the item's Destination, and must
        // equal a page's route template to resolve.
        var route = domain.BaseRoute + "/" + item.Destination;
        var pageType = ResolvePageType(route);
        if (pageType is null) { Snackbar.Warning("画面を開けませんでした。"); return; }
        // Checked only after the page type resolved, so a failing lookup never prompts about
        // discarding edits.
        if (!await ConfirmLeaveDetailAsync()) return; // 編集中は移動確認 (破棄して移動はしない)
        // Line breaks in the menu name are removed so the breadcrumb label stays on one line.
        Push(new Loc { Kind = LocKind.Page, DomainId = item.DomainId, MenuId = item.MenuId, Label = item.Name.Replace("\n", ""), PageType = pageType });
    }

    /// <summary>埋込ページへ流す事業所コンテキスト。</summary>
    private OfficeWindowContext OfficeContext => new(_work.事業所SEQ, _work.Basic.事業所名称 ?? "", _work.Basic.事業所コード ?? "");

    // ── 保存 / 削除 / 複写 / 閉じる ──

    private async Task OnSave()
    {
        if (_isNew)
        {
            // Validation runs before the dialog, so input errors are reported without asking how
            // to save.
            if (!await ValidateBasicFieldsAsync()) return;
            var choice = await MsgBox.ShowCustom(new MessageBoxOptions
            {
                Type = MessageBoxType.Custom,
                IconType = MessageBoxIconType.Help,
                Title = "保存",
                Message = new MarkupString("新規作成した事業所を保存します。<br>保存後の動作を選んでください。"),
                YesButtonText = "保存して継続",
                NoButtonText = "保存して閉じる",
                CancelButtonText = "キャンセル",
                CloseOnEscapeKey = true,
                BackdropClick = true,
                DefaultFocusButton = MessageBoxResult.Yes,
            });
            // Cancel stops before any request. Yes keeps the window open, and No closes it after a
            // successful save.
            if (choice == MessageBoxResult.Cancel) return;
            if (!await SaveDetailCoreAsync()) return;
            // Runs only after a successful save, so a failed first save leaves the window in new
            // mode with the shared key.
            PromoteNewToExisting();
            if (choice == MessageBoxResult.No)
            {
                CloseSelf();
                return;
            }
            StateHasChanged();
            return;
        }

        // Existing offices validate first and then reject a save with no differences and no
        // pending side effects.
        if (!await ValidateBasicFieldsAsync()) return;
        if (!HasUnsentChanges())
        {
            SnackbarPresets.NoChanges(Snackbar);
            return;
        }
        // Declining the confirmation leaves everything unsaved and unchanged.
        if (!await ConfirmSaveExistingAsync()) return;
        await SaveDetailCoreAsync();
    }

    /// <summary>既存事業所の保存確認。事業所コードが変わる時は警告付きで確認する。</summary>
    private Task<bool> ConfirmSaveExistingAsync()
    {
        var baselineCode = BaselineOfficeCode();
        var currentCode = _work.Basic.事業所コード;
        // A changed office code gets a warning confirmation that shows old and new codes, with the
        // default focus on No.
        if (!IsOfficeCodeChanged(baselineCode, currentCode))
        {
            return MsgBox.Confirm("保存します。よろしいですか？", "確認");
        }
        return MsgBox.ConfirmWarning(GallenoMsgText.ConfirmSaveOfficeCodeChanged(baselineCode, currentCode), "確認", new MessageBoxOptions { DefaultFocusButton = MessageBoxResult.No });
    }

    /// <summary>事業所コードが変わったか。両方が数値コードなら数値で比較し、それ以外は前後空白を除いた文字列で比較する。</summary>
    private static bool IsOfficeCodeChanged(string? baselineCode, string? currentCode)
    {
        // When both codes are valid GallenoCode values with an int ToNumber, the numbers decide,
        // so two codes differing only in form but sharing a number count as unchanged.
        if (GallenoCode.TryCreate(baselineCode, out var baseline) && GallenoCode.TryCreate(currentCode, out var current)
            && baseline.ToNumber() is int baselineNumber && current.ToNumber() is int currentNumber)
        {
            return baselineNumber != currentNumber;
        }
        // Otherwise a trimmed, case-sensitive compare is used: " A1 " and "A1" are equal, and null
        // equals "".
        return !string.Equals((baselineCode ?? "").Trim(), (currentCode ?? "").Trim(), StringComparison.Ordinal);
    }

    /// <summary>
    /// The baseline code is read back from the snapshot rather than kept in a field of its own.
    /// </summary>
    private string? BaselineOfficeCode() => JsonSerializer.Deserialize<OfficeDetailWork>(_baselineJson)?.Basic.事業所コード;

    /// <summary>利用者による未保存の編集があるか (閉じる・移動時の破棄確認用)。</summary>
    private bool HasUnsavedUserEdits() => IsWorkEditedByUser() || HasPendingSideEffects();

    /// <summary>送信すべき変更があるか (保存時の変更なし判定用)。</summary>
    private bool HasUnsentChanges() => JsonSerializer.Serialize(_work) != _baselineJson || HasPendingSideEffects();

    /// <summary>
    /// Location changes staged in the form, an inline edit still open, and a permission stash all
    /// count as unsaved even when _work matches the snapshot.
    /// </summary>
    private bool HasPendingSideEffects()
        => (_form?.HasStagedLocationChanges ?? false) || (_form?.HasOpenInlineEdit ?? false) || HasPermStash;

    /// <summary>スナップショットとの差分が、候補参照の正規化だけでは消えない利用者編集かを判定する。</summary>
    private bool IsWorkEditedByUser()
    {
        var json = JsonSerializer.Serialize(_work);
        // Identical JSON short-circuits. Otherwise both sides are canonicalized, so differences
        // caused only by candidate-reference normalization are not treated as edits.
        if (json == _baselineJson) return false;
        return CanonicalizedJson(json) != CanonicalizedJson(_baselineJson);
    }

    private string CanonicalizedJson(string json)
    {
        // Without a form nothing can canonicalize, so the raw JSON is compared as it is.
        if (_form is null || string.IsNullOrEmpty(json)) return json;
        var work = JsonSerializer.Deserialize<OfficeDetailWork>(json);
        if (work is null) return json;
        _form.CanonicalizeCandidateRefs(work);
        return JsonSerializer.Serialize(work);
    }

    /// <summary>現在地を離れてよいか確認する。ページは埋込ページの離脱確認に、事業所詳細は破棄確認に委ねる。</summary>
    private async Task<bool> ConfirmLeaveDetailAsync()
    {
        if (Current.Kind == LocKind.Page)
        {
            // A page without a leave guard can be left freely; otherwise the page decides, one
            // dialog at a time.
            if (_pageComponent?.Instance is not IEmbeddedLeaveGuard guard) return true;
            return await RunExclusiveConfirmAsync(guard.ConfirmLeaveAsync);
        }
        // The common-info placeholder holds no edits, so it can always be left.
        if (Current.Kind != LocKind.OfficeHome) return true;
        if (!HasUnsavedUserEdits()) return true;
        return await RunExclusiveConfirmAsync(async () =>
        {
            if (!await MsgBox.ConfirmWarning("編集中の内容は破棄されます。よろしいですか？", "警告")) return false;
            // Accepting discards _work and the permission stash by restoring the snapshot.
            RevertDetailToBaseline();
            if (_work.事業所SEQ.IsPersisted())
            {
                // A saved office is fetched again when its page next shows, so it reflects the
                // server rather than the old snapshot.
                _officeReloadPending = true;
            }
            return true;
        });
    }

    /// <summary>確認ダイアログの二重表示を防ぐ。表示中の再要求は「離れない」扱い。</summary>
    private async Task<bool> RunExclusiveConfirmAsync(Func<Task<bool>> confirm)
    {
        // A second request while a dialog is open returns false at once, which callers treat as
        // staying put.
        if (_discardConfirmInFlight) return false;
        _discardConfirmInFlight = true;
        try
        {
            return await confirm();
        }
        finally
        {
            // The flag is cleared in finally, so a confirm that throws does not block every later
            // confirmation.
            _discardConfirmInFlight = false;
        }
    }

    /// <summary>再取得が予約されていて事業所詳細にいる時だけ、事業所詳細を再取得する。</summary>
    private async Task ReloadOfficeHomeIfPendingAsync()
    {
        // Does nothing unless a reload is flagged and the office page is current. The flag is
        // cleared first, so a failed reload is not retried automatically.
        if (!_officeReloadPending || Current.Kind != LocKind.OfficeHome) return;
        _officeReloadPending = false;
        // A new office has nothing on the server to reload.
        if (_work.IsNew) return;
        _processing = true;
        _processingMessage = LoadingMessage;
        await InvokeAsync(StateHasChanged);
        try
        {
            // On success both _work and the snapshot are replaced; on failure the current contents
            // and the snapshot stay as they were.
            _work = await OfficeService.GetDetailAsync(_work.事業所SEQ);
            _baselineJson = JsonSerializer.Serialize(_work);
        }
        catch (Exception)
        {
            Snackbar.Warning("事業所詳細の再取得に失敗しました。表示中の内容を保持します。");
        }
        finally
        {
            _processing = false;
        }
    }

    private void RevertDetailToBaseline()
    {
        // A snapshot that deserializes to null falls back to a fresh new-office work object.
        _work = JsonSerializer.Deserialize<OfficeDetailWork>(_baselineJson) ?? OfficeDetailWorkMapper.NewWork();
        _permStash = null;
    }

    /// <summary>保存前の入力検証。不備があれば通知し、最初の不備へフォーカスを予約する。</summary>
    private async Task<bool> ValidateBasicFieldsAsync()
    {
        // Pending inline edits must flush into _work first; a refused flush stops saving without
        // any message here.
        if (_form is not null && !await _form.FlushInlineEditsAsync()) return false;
        if (_form is not null && await _form.HasIncompleteDatesAsync())
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            return false;
        }
        if (_form is not null)
        {
            // Replaces all field errors with a full validation of _work, using context the form
            // supplies.
            _form.FieldErrors.Replace(OfficeValidation.ValidateAllDetailed(_work, _form.BuildValidationContext()));
        }
        _form?.SyncRequiredDropdownHighlights();
        // Staged location deletions are checked only when field validation passed, so at most one
        // kind of problem is reported.
        var locationDeleteError = _form?.FieldErrors.HasErrors != true ? _form?.ValidateStagedLocationDeletes() : null;
        if (_form?.FieldErrors.HasErrors ?? false)
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            // Field errors also open the section of the first error and schedule focus for after
            // the next render.
            await RequestErrorFocusAsync();
            return false;
        }
        if (locationDeleteError is not null)
        {
            Snackbar.Warning(locationDeleteError);
            return false;
        }
        return true;
    }

    /// <summary>事業所詳細を保存し、保存後の内容を再取得してスナップショットを更新する。</summary>
    private async Task<bool> SaveDetailCoreAsync()
    {
        // While the initial load has failed, _work holds only list data, so saving is refused.
        if (_loadFailed)
        {
            await MsgBox.Error("事業所詳細の取得に失敗したため保存できません。ウィンドウを開き直してから操作してください。", "エラー");
            return false;
        }
        if (!string.IsNullOrEmpty(_work.Basic.処理コード))
        {
            // The process code is canonicalized in place on _work, so the canonical value also
            // shows in the form.
            _work.Basic.処理コード = OfficeValidation.CanonicalizeProcessCode(_work.Basic.処理コード);
        }
        // The form's visibility labels normalize a copy for sending; without a form _work is sent
        // as it is.
        var toSave = _form is null ? _work : OfficeVisibilityNormalizer.NormalizeForSave(_work, _form.VisibilityLabels, true);
        _processing = true;
        _processingMessage = "保存中...";
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                IReadOnlyList<LocationDto> provisional = _form?.ProvisionalLocations ?? Array.Empty<LocationDto>();
                IReadOnlyList<LocationDto> updates = _form?.ExistingLocationUpdates ?? Array.Empty<LocationDto>();
                IReadOnlyList<int> deletes = _form?.ExistingLocationDeletes ?? Array.Empty<int>();
                var wasNew = _work.IsNew;
                // A new office sends no baseline; an existing office sends the deserialized
                // snapshot next to the edited copy.
                var baseline = wasNew ? null : JsonSerializer.Deserialize<OfficeDetailWork>(_baselineJson);
                var result = await OfficeService.SaveDetailAsync(toSave, baseline, provisional, updates, deletes);
                var savedSeq = result.事業所SEQ;
                _processingMessage = LoadingMessage;
                try
                {
                    // After saving, the office is fetched by the SEQ the server returned, so new
                    // offices receive their assigned SEQ and server-side values.
                    _work = await OfficeService.GetDetailAsync(savedSeq);
                }
                catch
                {
                    // 再取得に失敗しても保存は成功しているので、採番済みSEQだけ反映して続行する。
                    _work.事業所SEQ = savedSeq;
                }
                // The snapshot is taken after the refetch, so the saved state no longer counts as
                // edited.
                _baselineJson = JsonSerializer.Serialize(_work);
                SelectedOfficeSync.ApplySavedOffice(SelectedGallenoSeq, savedSeq.Value, _work.Basic.事業所コード, _work.Basic.事業所名称);
                UpdateOwnWindowTitle();
                SnackbarPresets.SavedFor(Snackbar, "事業所詳細");
                if (result.Restored.Count > 0)
                {
                    // Restored entries are listed one per line: office entries show only their
                    // label, other lists show label and count.
                    var detail = string.Join("<br>", result.Restored.Select(r => r.List == "Office" ? r.Label : $"{r.Label}: {r.Count}件"));
                    await MsgBox.Information("他の利用者により削除されていた内容を復元して保存しました。", "確認", new MessageBoxOptions { Detail = new MarkupString(detail) });
                }
                // Permissions are applied after the office save, using the SEQ the save returned,
                // which a new office needs.
                await ApplyPermissionStashAsync(savedSeq, wasNew);
                // Notifies listeners with a null argument that office data changed, after both the
                // office save and the permission apply.
                ChangeNotifier.NotifyChanged(null);
                return true;
            }
            catch (OfficeSaveDuplicateCodesException ex)
            {
                var rouhoCodes = ex.RouhoCodes;
                var locationCodes = ex.LocationCodes;
                // The form receives both duplicate lists so it can mark the rows involved.
                _form?.SetDuplicateCodes(rouhoCodes, locationCodes);
                SnackbarPresets.ErrorInputInvalid(Snackbar);
                if (rouhoCodes.Count > 0)
                {
                    if (_form is not null)
                    {
                        await _form.ScrollToFirstRouhoErrorAsync();
                        // 画面上に同じコードの行が2つ未満なら、重複相手は他の利用者の登録分。
                        if (rouhoCodes.Any(c => _form.CountActiveRouhoRowsWithCode(c) < 2))
                        {
                            await MsgBox.Error("他の利用者が登録した労働保険とコードが重複しています。再読み込みして内容を確認してください。", "エラー");
                        }
                    }
                }
                else if (locationCodes.Count > 0 && _form is not null)
                {
                    // With only location duplicates, the view scrolls to the labour-insurance
                    // section.
                    await _form.ScrollToRouhoSectionAsync();
                }
                return false;
            }
            catch (OfficeSaveConcurrencyException ex)
            {
                SnackbarPresets.ErrorSaveFailed(Snackbar);
                await MsgBox.Error(ex.Message, "エラー");
                return false;
            }
            catch (OfficeSaveOfficeCodeDuplicateException)
            {
                // A duplicate office code replaces all field errors with the single code error,
                // then focus moves to it.
                _form?.FieldErrors.Replace(new Dictionary<OfficeDetailField, IReadOnlyList<string>>
                {
                    [OfficeDetailField.Code] = new List<string> { OfficeValidation.CodeDuplicateMessage },
                });
                SnackbarPresets.ErrorInputInvalid(Snackbar);
                await RequestErrorFocusAsync();
                return false;
            }
            catch (OfficeSaveException ex)
            {
                await MsgBox.Error(ex.Message, "エラー");
                return false;
            }
            catch (Exception)
            {
                SnackbarPresets.ErrorSaveFailed(Snackbar);
                return false;
            }
        }
        finally
        {
            // Every outcome, successful or failed, clears the overlay here.
            _processing = false;
        }
    }

    /// <summary>新規保存後、既存事業所の窓として扱う (タイトル・同一インスタンスキーを更新)。</summary>
    private void PromoteNewToExisting()
    {
        _isNew = false;
        UpdateOwnWindowTitle();
        // Swapping the single-instance key stops a later "new office" request from finding this
        // now-saved window.
        SubWindow.UpdateSingleInstanceKey(WindowId, SingleInstanceKeyFor(_work.事業所SEQ));
    }

    private void UpdateOwnWindowTitle()
    {
        // The title is built from the current code and name, so saves that change them update the
        // title.
        SubWindow.UpdateWindowTitle(WindowId, SubWindowTitle.Detail("事業所詳細", null, SubWindowTitle.Entity(_work.Basic.事業所コード, _work.Basic.事業所名称)));
    }

    /// <summary>最初の入力不備のセクションを開き、描画後のフォーカスを予約する。</summary>
    private async Task RequestErrorFocusAsync()
    {
        if (_form is null)
        {
            // Without a form no section can be opened, so focus is requested with false.
            _errorFocus!.Request(false);
            return;
        }
        var field = OfficeValidation.FirstErrorFieldInDisplayOrder(_form.FieldErrors.Current);
        // With no error field found, the basic section is used as the target.
        var section = field is null ? GallenoOfficeDetailForm.OfficeSection.Basic : GallenoOfficeDetailForm.SectionOf(field.Value);
        var wasExpanded = _form.IsSectionExpanded(section);
        if (!wasExpanded)
        {
            await _form.GoToSectionAsync(section, false);
        }
        // True is passed when the section had to be expanded first, so the controller can allow
        // for that before focusing.
        _errorFocus!.Request(!wasExpanded);
    }

    private async Task OnDelete()
    {
        if (_busy) return;
        // Both flags are checked: a window can still be new before promotion even after _work got
        // a SEQ.
        if (_isNew || _work.IsNew)
        {
            Snackbar.Warning("保存してから削除してください。");
            return;
        }
        _busy = true;
        try
        {
            // Declining returns early; finally still clears the busy flag.
            if (!await MsgBoxPresets.ConfirmDelete(MsgBox, "事業所")) return;
            _processing = true;
            _processingMessage = "削除中...";
            // Renders so the overlay shows while the delete request runs.
            await InvokeAsync(StateHasChanged);
            await OfficeService.DeleteAsync(_work.事業所SEQ);
            SnackbarPresets.Deleted(Snackbar);
            ChangeNotifier.NotifyChanged(null);
            // If the deleted office is the selected one, the selection is cleared before the
            // window closes.
            if (SelectedGallenoSeq.SelectedGallenoSeq == _work.事業所SEQ.Value)
            {
                SelectedGallenoSeq.SetSelectedGallenoSeq(null, null, null);
            }
            CloseSelf();
        }
        catch (OfficeSaveException ex)
        {
            await MsgBox.Error(ex.Message, "エラー");
        }
        catch (Exception)
        {
            SnackbarPresets.ErrorDeleteFailed(Snackbar);
        }
        finally
        {
            _processing = false;
            _busy = false;
        }
    }

    private async Task OnCopy()
    {
        if (_isNew)
        {
            Snackbar.Warning("保存してから複写してください。");
            return;
        }
        // The bridge lets a backdrop click ask the copy dialog to close itself instead of closing
        // the modal directly.
        var bridge = new NsModalDelegationBridge();
        var options = new NsModalOptions
        {
            Title = "事業所複写",
            TitleAccentColor = "#416DBF",
            ShowFooter = false,
            ShowCloseButton = false,
            DialogFullCreated = true,
            Width = "36rem",
            Height = "80vh",
            OnBackdropClick = bridge.RequestCloseAsync,
        };
        // Source values come from _work, so unsaved edits to code and names are passed to the copy
        // dialog as well.
        await NsModal.ShowAsync<GallenoOfficeCopyDialog>(options, new Dictionary<string, object>
        {
            ["SourceSeq"] = _work.事業所SEQ,
            ["Source事業所コード"] = _work.Basic.事業所コード!,
            ["Source事業所名称"] = _work.Basic.事業所名称!,
            ["Source事業所カナ名"] = _work.Basic.事業所カナ名!,
            ["Source事業所略称"] = _work.Basic.事業所略称!,
            ["Source事業所カナ略称"] = _work.Basic.事業所カナ略称!,
            ["CloseBridge"] = bridge,
        });
    }

    private async Task OnCancel()
    {
        // Uses the same checks as a close requested by the window service.
        if (await CanCloseAsync())
        {
            CloseSelf();
        }
    }

    private void CloseSelf()
    {
        // Closing goes through the window service; its cleanup includes DisposeAsync, which
        // unregisters this window.
        SubWindow.CloseWindow(WindowId);
    }

    /// <inheritdoc/>
    public async Task<bool> CanCloseAsync()
    {
        // During the initial load on the office page, the close guard can allow closing without
        // any prompt.
        if (Current.Kind == LocKind.OfficeHome && NsCloseGuard.SkipConfirmWhileLoading(!_initialLoadDone)) return true;
        if (_form?.HasOpenModal ?? false)
        {
            // An open modal inside the form is asked to close first, and the window stays open for
            // now.
            await _form.RequestCloseOpenModalAsync();
            return false;
        }
        if (Current.Kind == LocKind.Page)
        {
            if (_pageComponent?.Instance is not IEmbeddedLeaveGuard guard) return true;
            // Embedded pages decide through their leave guard; pages without one close freely.
            return await RunExclusiveConfirmAsync(guard.ConfirmLeaveAsync);
        }
        if (!HasUnsavedUserEdits()) return true;
        // Unlike navigation, declining here changes nothing and accepting does not revert, since
        // the window then closes.
        return await RunExclusiveConfirmAsync(() => MsgBox.ConfirmWarning("編集中の内容は破棄されます。よろしいですか？", "警告"));
    }

    // ── 画面構成 ──

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed for each call site so the renderer can match frames between
        // renders; each switch case below uses its own range.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "jgycd-root");
        builder.AddAttribute(2, "style", "position:relative;");

        builder.OpenComponent<NsLoading>(3);
        // The overlay is always in the tree and is shown or hidden only through Visible.
        builder.AddComponentParameter(4, "Visible", _processing);
        builder.AddComponentParameter(5, "Message", _processingMessage);
        builder.AddComponentParameter(6, "Appearance", NsLoadingAppearance.Fullscreen);
        builder.CloseComponent();

        builder.OpenComponent<GallenoOfficeCrossDomainHeader>(8);
        builder.AddComponentParameter(9, "DomainIconKey", DomainIcon(CurrentDomainId));
        builder.AddComponentParameter(10, "OfficeName", OfficeName);
        builder.AddComponentParameter(11, "NextGenChipLabel", NextGenChipLabel);
        // The breadcrumb trail appears only for embedded pages; the home entries show only the
        // domain label.
        builder.AddComponentParameter(12, "ShowCrumbTrail", Current.Kind == LocKind.Page);
        builder.AddComponentParameter(13, "DomainHomeLabel", DomainHomeLabel);
        builder.AddComponentParameter(14, "CurrentLabel", Current.Label);
        builder.AddComponentParameter(15, "HelpPage", CurrentHelpPageId);
        builder.AddComponentParameter(16, "OnGoDomainHome", EventCallback.Factory.Create(this, GoCurrentDomainHome));
        builder.CloseComponent();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "jgycd-body");

        builder.OpenComponent<GallenoOfficeCrossDomainRail>(20);
        builder.AddComponentParameter(21, "CurrentDomainId", CurrentDomainId);
        builder.AddComponentParameter(22, "OfficeIconKey", DomainIcon("GALLENO"));
        builder.AddComponentParameter(23, "CmnIconKey", DomainIcon("CMN"));
        builder.AddComponentParameter(24, "CanBack", CanBack);
        builder.AddComponentParameter(25, "CanForward", CanForward);
        builder.AddComponentParameter(26, "OnBack", EventCallback.Factory.Create(this, GoBack));
        builder.AddComponentParameter(27, "OnForward", EventCallback.Factory.Create(this, GoForward));
        builder.AddComponentParameter(28, "OnGoOfficeHome", EventCallback.Factory.Create(this, GoOfficeHome));
        builder.AddComponentParameter(29, "OnGoCmnHome", EventCallback.Factory.Create(this, GoCmnHome));
        builder.CloseComponent();

        builder.OpenComponent<GallenoOfficeCrossDomainSideMenu>(31);
        builder.AddComponentParameter(32, "Collapsed", NavCollapsed);
        builder.AddComponentParameter(33, "OnToggle", EventCallback.Factory.Create(this, ToggleNav));
        builder.AddComponentParameter(34, "ShowSectionAnchors", IsOfficeDomain);
        // The section highlight applies only on the office page; elsewhere null clears it.
        builder.AddComponentParameter(35, "ActiveSection", Current.Kind == LocKind.OfficeHome ? (GallenoOfficeDetailForm.OfficeSection?)_activeSection : null);
        builder.AddComponentParameter(36, "OnSectionClick", EventCallback.Factory.Create<GallenoOfficeDetailForm.OfficeSection>(this, GoToSection));
        builder.AddComponentParameter(37, "MenuItems", CurrentMenuItems());
        // Marks the active menu row only while an embedded page is showing.
        builder.AddComponentParameter(38, "ActiveMenuId", Current.Kind == LocKind.Page ? Current.MenuId : null);
        builder.AddComponentParameter(39, "OnMenuItemClick", EventCallback.Factory.Create<MenuItem>(this, OnMenuClick));
        builder.AddComponentParameter(40, "MenuItemsDisabled", _isNew);
        builder.CloseComponent();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "jgycd-content");
        // The content area follows Current.Kind: the detail form, an embedded page, or the
        // placeholder.
        switch (Current.Kind)
        {
            case LocKind.OfficeHome:
                builder.OpenComponent<GallenoOfficeDetailForm>(44);
                builder.AddComponentParameter(45, "Work", _work);
                builder.AddComponentParameter(46, "IsNew", _isNew);
                builder.AddComponentParameter(47, "Loaded", _initialLoadDone);
                builder.AddComponentParameter(48, "OnSave", EventCallback.Factory.Create(this, OnSave));
                builder.AddComponentParameter(49, "OnDelete", EventCallback.Factory.Create(this, OnDelete));
                builder.AddComponentParameter(50, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
                builder.AddComponentParameter(51, "OnCopy", EventCallback.Factory.Create(this, OnCopy));
                builder.AddComponentParameter(52, "OwnerWindowId", WindowId);
                builder.AddComponentParameter(53, "IsAdmin", _isAdmin);
                builder.AddComponentParameter(54, "HasPermissionStash", HasPermStash);
                builder.AddComponentParameter(55, "OnOpenPermission", EventCallback.Factory.Create(this, OpenPermissionAsync));
                builder.AddComponentParameter(56, "OnOpenGiveSetting", EventCallback.Factory.Create<string>(this, OpenGiveSettingAsync));
                builder.AddComponentParameter(57, "OnActiveSectionChanged", EventCallback.Factory.Create<GallenoOfficeDetailForm.OfficeSection>(this, OnFormActiveSection));
                // Carries the side-menu section reservation until the form reports it as applied.
                builder.AddComponentParameter(58, "InitialSection", _pendingSection);
                builder.AddComponentParameter(59, "OnInitialSectionApplied", EventCallback.Factory.Create(this, OnFormInitialSectionApplied));
                // Captures the form instance that every _form call in this class goes through.
                builder.AddComponentReferenceCapture(60, value => _form = (GallenoOfficeDetailForm)value);
                builder.CloseComponent();
                break;
            case LocKind.Page:
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "jgycd-page-host");
                // Embedded pages receive the office context and this window as IEmbeddedPageHost
                // through cascading values; the host value is fixed and does not change.
                builder.OpenComponent<CascadingValue<OfficeWindowContext>>(63);
                builder.AddComponentParameter(64, "Value", OfficeContext);
                builder.AddComponentParameter(65, "ChildContent", (RenderFragment)(contextBuilder =>
                {
                    contextBuilder.OpenComponent<CascadingValue<IEmbeddedPageHost>>(66);
                    contextBuilder.AddComponentParameter(67, "Value", this);
                    contextBuilder.AddComponentParameter(68, "IsFixed", true);
                    contextBuilder.AddComponentParameter(69, "ChildContent", (RenderFragment)(hostBuilder =>
                    {
                        hostBuilder.OpenComponent<DynamicComponent>(70);
                        // The page type comes from the current history entry, so going back or
                        // forward swaps which component the DynamicComponent renders.
                        hostBuilder.AddComponentParameter(71, "Type", Current.PageType);
                        hostBuilder.AddComponentReferenceCapture(72, value => _pageComponent = (DynamicComponent)value);
                        hostBuilder.CloseComponent();
                    }));
                    contextBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                break;
            case LocKind.CmnEmpty:
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "jgycd-empty");
                builder.AddContent(75, "左メニューから項目を選択してください。");
                builder.CloseElement();
                break;
        }
        // Closes, in order, the content area, the body and the root element.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The layout styles are emitted as markup on each render; header, rail and side-menu
        // styles live in their own components.
        builder.AddMarkupContent(77, "<style>\r\n    .jgycd-root { display: flex; flex-direction: column; height: 100vh; overflow: hidden; position: relative; }\r\n\r\n    /* ★ 2段ヘッダの CSS は CrossDomainFrame/GallenoOfficeCrossDomainHeader.razor へ移した (枠と一緒に移設)。 */\r\n\r\n    /* ── 本体 ── */\r\n    .jgycd-body { flex: 1 1 auto; display: flex; min-height: 0; }\r\n\r\n    /* ★ ドメインレールの CSS は CrossDomainFrame/GallenoOfficeCrossDomainRail.razor へ移した (枠と一緒に移設)。 */\r\n\r\n    /* ★ ドメイン別メニュー (開閉トグル / アンカー / カテゴリ○ドット + popover) の CSS は\r\n       CrossDomainFrame/GallenoOfficeCrossDomainSideMenu.razor へ移した (枠と一緒に移設)。 */\r\n\r\n    /* コンテンツ */\r\n    .jgycd-content { flex: 1 1 auto; min-width: 0; min-height: 0; display: flex; flex-direction: column; }\r\n    /* 次世代ページ埋め込みホスト。メイン窓の .domain-frame-content (padding:0.5rem・overflow:auto) と余白/スクロールを揃える。 */\r\n    .jgycd-page-host { flex: 1 1 auto; min-width: 0; min-height: 0; overflow: auto; padding: 0.5rem; }\r\n    .jgycd-empty {\r\n        flex: 1 1 auto; display: flex; align-items: center; justify-content: center;\r\n        color: var(--mud-palette-text-secondary); font-size: 0.95rem;\r\n    }\r\n</style>");
    }
}
