/*
 * Builds the main window's side navigation as a hand-written Blazor render tree: back/forward
 * history buttons, a column of domain buttons with an overflow "その他" menu, a fixed β-version
 * context menu, and a footer with HOME and settings. OnInitialized subscribes to login, history,
 * location, admin-status, office-selection, event-bus, migration-lockout and copy-job events, and
 * DisposeAsync removes the same handlers. Domain entries come from SidebarLayout.BuildEntries, are
 * filtered by the contract's visible domain IDs, and are split into visible and overflow lists
 * using the height reported by a JS resize observer. While a data migration lockout is active,
 * navigation into NextGenDataDomains is sent back to HOME and those domains' sub-windows are
 * closed. Copy-job start, completion and hub-reconnect events open one progress window per JobId,
 * deduplicated by singleInstanceKey.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Domain.DataMigration.Pages;
using Lanletro.Domain.Home.Features.Menu;
using Lanletro.Domain.GALLENO.Pages.SubContents;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.NsMemoConverter.Pages;
using Lanletro.Shared.Abstractions;
using Lanletro.Shared.Helpers;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Context;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using System.Collections.Generic;

namespace Lanletro.Menu.Wpf.Components.MainSideBar;

public class MainSideBar : ComponentBase, IAsyncDisposable
{
    // β版のマスタメニュー（NS次世代｜データ）から起動する次世代型ドメイン。
    // 当該ドメインの利用を中止させる切替中断の対象。
    private static readonly string[] NextGenDataDomains = ["GALLENO", "CMN"];

    // データ変換の開始確認で強調する通知文（事業所権限リセット・
    // 同一お客様番号の全利用者への影響）。
    private static readonly string MigrationImpactNotice =
        "事業所権限はすべて解除されるため、変換後に管理者が設定し直してください。\n" +
        "開いている次世代型の画面はすべて閉じられます。\n" +
        "この操作は、同じお客様番号でご利用中のすべての利用者に影響します。";

    /// <summary>管理者かどうか。true でサイドバー「アカウント管理」を有効化。</summary>
    private bool _isAccountAdmin;

    /// <summary>
    /// Mirrors MigrationCoordinator's lockout state. It is read at init and updated by
    /// OnMigrationLockoutChanged, disables the three next-gen menu items, and makes
    /// OnLocationChanged send next-gen navigation back to HOME.
    /// </summary>
    private bool _migrationLockedOut;
    /// <summary>
    /// Updated only when a lockout becomes active, so after the lockout ends it keeps the last
    /// value. OnLocationChanged uses it to choose between the self and other-user warning text.
    /// </summary>
    private bool _migrationLockedBySelf;
    /// <summary>
    /// Captured in BuildRenderTree for the menu-area div and handed to the JS observer on first
    /// render.
    /// </summary>
    private ElementReference _menuAreaRef;
    /// <summary>
    /// Created on the first render so JS can call OnMenuAreaResized. It is released in DisposeAsync
    /// after the JS side is told to stop.
    /// </summary>
    private DotNetObjectReference<MainSideBar>? _dotNetRef;
    /// <summary>
    /// Stays 0 until JS reports a height. With 0, RecalculateVisibleDomains computes maxVisible =
    /// -1, so it moves every entry into the overflow list.
    /// </summary>
    private double _containerHeight;
    /// <summary>
    /// Re-entry guard so a second click while an office-select request is pending is ignored.
    /// </summary>
    private bool _nextGenGallenoBusy;

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAppSettingsService AppSettingsService { get; set; } = null!;
    [Inject] private INavigationHistory NavigationHistory { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ISubWindowService SubWindowService { get; set; } = null!;
    [Inject] private ILegacySystemService LegacySystem { get; set; } = null!;
    [Inject] private IHomeMenuService HomeMenuService { get; set; } = null!;
    [Inject] private IAdminAuthorizationService AdminAuth { get; set; } = null!;
    [Inject] private IAdminRevocationNotifier AdminNotifier { get; set; } = null!;
    [Inject] private ILogger<MainSideBar> Logger { get; set; } = null!;
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = null!;
    [Inject] private ISelectedGallenoSeqService SelectedGallenoSeq { get; set; } = null!;
    [Inject] private IAppEventBus AppEventBus { get; set; } = null!;
    [Inject] private ISnackbarService Snackbar { get; set; } = null!;
    [Inject] private IMessageBoxService MessageBox { get; set; } = null!;
    [Inject] private IMigrationCoordinator MigrationCoordinator { get; set; } = null!;
    [Inject] private IUsageLog UsageLog { get; set; } = null!;
    [Inject] private IGallenoCopyNotificationCoordinator GallenoCopyNotifications { get; set; } = null!;
    [Inject] private IOfficeService OfficeService { get; set; } = null!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private ILaunchService LaunchService { get; set; } = null!;
    [Inject] private IDomainRegistry DomainRegistry { get; set; } = null!;
    [Inject] private IContentAreaController ContentAreaController { get; set; } = null!;

    [Parameter] public IEnumerable<IDomainModule> _modules { get; set; } = Array.Empty<IDomainModule>();

    /// <summary>「その他」ボタン押下時に溢れドメインの IDomainModule リストを渡すコールバック。</summary>
    [Parameter] public EventCallback<List<IDomainModule>> OnMoreClick { get; set; }

    /// <summary>
    /// Empty when the URI matches no registered BaseRoute, and "HOME" after EjectToHomeAsync. It is
    /// compared with SidebarEntry.Id to highlight the active button.
    /// </summary>
    private string _currentDomainId = "";

    /// <summary>戻るボタンが有効かどうか</summary>
    private bool CanGoBack => AppSettingsService.IsLoggedIn && NavigationHistory.CanGoBack;
    /// <summary>
    /// Like CanGoBack, this is false whenever logged out, whatever the history holds, which
    /// disables the history button.
    /// </summary>
    private bool CanGoForward => AppSettingsService.IsLoggedIn && NavigationHistory.CanGoForward;
    /// <summary>
    /// Both lists are replaced wholesale rather than mutated, and BuildRenderTree and
    /// _overflowMenuItems read them on each render.
    /// </summary>
    private List<SidebarEntry> _visibleDomains = new();
    private List<SidebarEntry> _overflowDomains = new();
    /// <summary>
    /// Null or empty means no contract filter, so every built entry is shown.
    /// </summary>
    private IReadOnlySet<string>? _contractVisibleDomainIds;

    /// <summary>
    /// Replaced by JS-reported values only when they are positive, so the divisor in
    /// RecalculateVisibleDomains never becomes 0 from a report.
    /// </summary>
    private double _itemHeight = 60; // ドメインボタン1つの高さ（概算）

    /// <summary>
    /// Forwards a menu-sourced office-select request. The finally block clears the busy flag even
    /// if the request throws, so the menu item does not stay blocked.
    /// </summary>
    private async Task OpenNextGenOfficeSelectAsync()
    {
        if (_nextGenGallenoBusy)
            return;

        _nextGenGallenoBusy = true;
        try
        {
            await NextGenOfficeSelectRequest.RequestAsync(OfficeSelectSource.Menu);
        }
        finally
        {
            _nextGenGallenoBusy = false;
        }
    }

    // DataMigration メニューが返る前に次クリックが入ると多重フローが走るため、起動中は弾く。
    private bool _dataMigrationBusy;

    /// <summary>
    /// Loads coordinator state, then branches on its phase: idle or finished phases ask for
    /// confirmation before starting, running phases just show the window, and blocked or error
    /// phases only show a message box.
    /// </summary>
    private async Task OnDataMigrationClickAsync()
    {
        if (_dataMigrationBusy)
            return;

        _dataMigrationBusy = true;
        try
        {
            // The click is logged before any state check, so declined or blocked attempts are
            // recorded too.
            UsageLog.MenuClick(MenuClickSource.Menu, "DataMigration");

            // State is only read after EnsureLoadedAsync completes, so the phase switch does not
            // see unloaded state.
            await MigrationCoordinator.EnsureLoadedAsync();
            var st = MigrationCoordinator.State;

            switch (st.Phase)
            {
                case MigrationUiPhase.NotStarted:
                case MigrationUiPhase.PreviouslySucceeded or MigrationUiPhase.Succeeded:
                case MigrationUiPhase.PreviouslyFailed or MigrationUiPhase.Failed:
                case MigrationUiPhase.InterruptedUpload:
                case MigrationUiPhase.Cancelled:
                    // DefaultFocusButton is No, so pressing Enter on the dialog declines the
                    // destructive conversion.
                    var ok = await MessageBox.ConfirmWarning(BuildMigrationConfirm(st), "データ変換",
                        new MessageBoxOptions { DefaultFocusButton = MessageBoxResult.No });
                    if (ok)
                    {
                        // The window is opened only after StartAsync returns. If StartAsync
                        // throws, no window opens and the finally still clears the busy flag.
                        await MigrationCoordinator.StartAsync();
                        OpenMigrationWindow();
                    }
                    else
                    {
                        // A declined start is reported to the coordinator instead of being
                        // silently dropped.
                        await MigrationCoordinator.NotifyStartDeclinedAsync();
                    }
                    break;
                // A conversion already in progress needs no confirmation. The single-instance
                // window is opened or reactivated to show progress.
                case MigrationUiPhase.ServerImporting:
                case MigrationUiPhase.Converting:
                    OpenMigrationWindow();
                    break;
                case MigrationUiPhase.BlockedByOther:
                    await MessageBox.Information(
                        "他の利用者がデータ変換を実行中です。\n完了までお待ちください。", "データ変換");
                    break;
                case MigrationUiPhase.StatusError:
                    await MessageBox.Error(
                        "データ変換の状態を確認できませんでした。\nネットワークやログイン状態をご確認ください。", "エラー");
                    break;
                // Any phase not listed, including values added later, falls back to showing the
                // migration window.
                default:
                    OpenMigrationWindow();
                    break;
            }
        }
        finally
        {
            _dataMigrationBusy = false;
        }
    }

    /// <summary>
    /// Chooses the confirmation text by phase, and every variant appends MigrationImpactNotice. For
    /// example, Succeeded with CompletedAt set prints the completion time as yyyy/MM/dd HH:mm.
    /// NotStarted, Cancelled, and a success without CompletedAt all use the generic default text.
    /// </summary>
    private static string BuildMigrationConfirm(MigrationUiState st)
    {
        switch (st.Phase)
        {
            case MigrationUiPhase.PreviouslyFailed or MigrationUiPhase.Failed:
                return $"前回のデータ変換は失敗しています。再実行しますか？\n次世代型システムの既存データはすべて置き換えられます。\n{MigrationImpactNotice}";
            case MigrationUiPhase.InterruptedUpload:
                return $"前回のデータアップロードが中断しています。最初からやり直しますか？\n次世代型システムの既存データはすべて置き換えられます。\n{MigrationImpactNotice}";
            // The when guard applies to both success phases, so a success with a null CompletedAt
            // falls through to the default message.
            case MigrationUiPhase.PreviouslySucceeded or MigrationUiPhase.Succeeded when st.CompletedAt is { } c:
                return $"前回のデータ変換は {c:yyyy/MM/dd HH:mm} に完了しています。\n" +
                       $"再度変換すると、次世代型システムの既存データはすべて置き換えられます。\n" +
                       $"{MigrationImpactNotice}\nよろしいですか？";
            default:
                return $"現行システムのデータを次世代型システムの形式へ変換します。\n次世代型システムの既存データはすべて置き換えられます。\n{MigrationImpactNotice}\nよろしいですか？";
        }
    }

    /// <summary>
    /// データ変換の切替中断で、当該ドメインのサブウィンドウを閉じる。
    /// 次世代メニュー（NS次世代｜データ）から起動した次世代型ドメイン（NextGenDataDomains）の
    /// Assembly に属するサブウィンドウ、つまりそのドメインのウィンドウだけを閉じる。
    /// β版メニューから起動する他ドメインは Assembly が異なるため対象外になる。
    /// </summary>
    private void CloseNextGenSubWindows()
    {
        // 次世代型ドメインの Assembly 集合を一度だけ構築する（述語は O(1) の HashSet 参照）。
        var nextGenAssemblies = NextGenDataDomains
            .Select(id => DomainRegistry.GetDomain(id)?.GetType().Assembly)
            .OfType<System.Reflection.Assembly>()
            .ToHashSet();

        // When none of the listed domains is registered, the set is empty and no window is closed.
        if (nextGenAssemblies.Count == 0)
            return;

        // The predicate is tested against each open window's type, so only windows whose type
        // comes from a next-gen domain assembly are closed.
        SubWindowService.CloseWindowsWhere(
            type => nextGenAssemblies.Contains(type.Assembly));
    }

    private void OpenMigrationWindow()
    {
        // The fixed singleInstanceKey keeps a single migration window; a second open returns
        // Reactivated and only shows a notice.
        var outcome = SubWindowService.OpenWindow(
            typeof(MigrationPage),
            title: "データ変換",
            width: 480, height: 360,
            singleInstanceKey: "DataMigration");
        // Reactivated means the keyed window already existed. It is brought back and only a
        // snackbar tells the user.
        if (outcome == SubWindowOpenOutcome.Reactivated)
        {
            SnackbarPresets.AlreadyOpen(Snackbar);
        }
    }

    /// <summary>
    /// Marshals onto the component's dispatcher through InvokeAsync before showing a snackbar. The
    /// failure text comes from MsgText.ReasonOrUnexpected applied to n.Error.
    /// </summary>
    private void OnMigrationCompleted(MigrationCompletedNotice n)
    {
        InvokeAsync(() =>
        {
            if (n.Success)
                Snackbar.Success(
                    "データ変換が完了しました。\n事業所権限は解除されています。",
                    options: new() { SnackbarTypeClass = "ns-snackbar-multiline" });
            else
                Snackbar.Error(
                    $"データ変換に失敗しました。\n{MsgText.ReasonOrUnexpected(n.Error)}",
                    options: new() { SnackbarTypeClass = "ns-snackbar-multiline" });
        });
    }

    /// <summary>
    /// Only a snackbar is shown. Lockout and window state are handled by OnMigrationLockoutChanged.
    /// </summary>
    private void OnMigrationCancelled(MigrationCancelledNotice c)
    {
        InvokeAsync(() =>
        {
            Snackbar.Info("データ変換を中止しました。");
        });
    }

    /// <summary>管理者かどうかを取得し、アカウント管理の有効／無効を更新する。例外時は現状のままとする。</summary>
    private async Task RefreshIsAccountAdminAsync()
    {
        // When logged out, no admin check is made. The flag is cleared, and a re-render is
        // requested only if it was set.
        if (!AppSettingsService.IsLoggedIn)
        {
            if (_isAccountAdmin)
            {
                _isAccountAdmin = false;
                await InvokeAsync(StateHasChanged);
            }
            return;
        }

        try
        {
            // A re-render is requested only when the answer differs from the current flag, which
            // avoids redundant renders on repeated refreshes.
            var isAdmin = await AdminAuth.IsAdminAsync();
            if (isAdmin != _isAccountAdmin)
            {
                _isAccountAdmin = isAdmin;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            // On failure the flag keeps its previous value, which stays false unless an earlier
            // check or notification set it.
            Logger.LogWarning(ex, "MainSideBar: IsAdmin チェック失敗。アカウント管理は無効化のままとします。");
        }
    }

    /// <summary>
    /// A pushed admin-status change overwrites the flag directly, without calling AdminAuth.
    /// </summary>
    private void OnAdminStatusChanged(object? sender, AdminStatusChangedEvent e)
    {
        _isAccountAdmin = e.IsAdmin;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>レガシ表示モードと契約に基づいてサイドバーに表示するエントリ列を算出する。</summary>
    private IEnumerable<SidebarEntry> GetSidebarDomains()
    {
        // Builds the full entry list from the domain registry, the legacy system service and the
        // current CustomerId.
        var entries = Lanletro.Menu.Wpf.Definitions.SidebarLayout.BuildEntries(DomainRegistry, LegacySystem,
            AppSettingsService.CustomerId);

        var visibleIds = _contractVisibleDomainIds;
        // A null set (never loaded, failed, or cleared at logout) and an empty set both skip
        // filtering.
        if (visibleIds == null || visibleIds.Count == 0)
            return entries;

        // The filter is deferred, and callers materialise it with ToList at the time of the call.
        return entries.Where(e => visibleIds.Contains(e.Id));
    }

    /// <summary>
    /// Wires every subscription first and then seeds state. The initial domain list is set
    /// directly, before any height is known, and the admin and contract refreshes run without being
    /// awaited.
    /// </summary>
    protected override void OnInitialized()
    {
        // ページ起動（LaunchService）はメインウィンドウの NavigationManager で本体を切り替える。
        ContentAreaController.Initialize(Nav);
        AppSettingsService.LoginStateChanged += OnLoginStateChanged;
        NavigationHistory.HistoryChanged += OnHistoryChanged;
        Nav.LocationChanged += OnLocationChanged;
        AdminNotifier.AdminStatusChanged += OnAdminStatusChanged;
        // This first list is unfiltered by height, so all entries show until JS reports a size or
        // a refresh recalculates.
        _visibleDomains = GetSidebarDomains().ToList();
        // A URI that matches no domain gives an empty ID, so no domain button is highlighted.
        _currentDomainId = ResolveDomainIdFromUri(Nav.Uri) ?? "";
        _ = RefreshIsAccountAdminAsync();

        // 契約情報から、アイコン表示を制御するため非同期でリフレッシュ。
        _ = RefreshContractVisibilityAsync();

        // 事業所選択の変更が反映されたとき、メニュー項目のラベル（SelectedGallenoName）を再描画する。
        ((System.ComponentModel.INotifyPropertyChanged)SelectedGallenoSeq).PropertyChanged += OnSelectedGallenoSeqChanged;

        // データ変換の完了・中止通知
        AppEventBus.Subscribe<MigrationCompletedNotice>(OnMigrationCompleted);
        AppEventBus.Subscribe<MigrationCancelledNotice>(OnMigrationCancelled);

        // データ変換ロック（イベント駆動）
        MigrationCoordinator.LockoutChanged += OnMigrationLockoutChanged;
        // The current lockout is read after subscribing, so a change raised after this point
        // reaches OnMigrationLockoutChanged.
        _migrationLockedOut = MigrationCoordinator.IsLockedOut;

        // ログイン済みで初期化された経路（ハードリロード等）でも、EventBus 購読・状態取得を
        // 行う。LoginStateChanged は購読登録前に発火し得るため OnLoginStateChanged だけに
        // 依存できない。
        if (AppSettingsService.IsLoggedIn)
            MigrationCoordinator.StartMonitoringAsync();

        // JGY複写の全体通知
        GallenoCopyNotifications.Started += OnGallenoCopyStarted;
        GallenoCopyNotifications.Completed += OnGallenoCopyCompleted;
        GallenoCopyNotifications.Reconnected += OnGallenoCopyHubReconnected;

        // ログイン済みで初期化された経路（ハードリロード等）でも、サーバー側のグループ
        // 加入を行う。LoginStateChanged は購読登録前に発火し得るため OnLoginStateChanged だけに
        // 依存できない（データ変換のロック監視と同じ方針）。
        if (AppSettingsService.IsLoggedIn)
        {
            GallenoCopyNotifications.StartMonitoringAsync();
            // Catching up after monitoring starts opens progress windows for jobs that began
            // before this component existed.
            _ = CatchUpActiveGallenoCopyJobsAsync();
        }
    }

    /// <summary>
    /// JGY複写の開始通知（自己/他者とも）で進捗ウィンドウを開く。
    /// IsOwnJob で自己ジョブかを渡し、JobId キーで重複を抑止する。
    /// </summary>
    private void OnGallenoCopyStarted(GallenoCopyStartedEvent e)
    {
        // Opens a progress window for any job, whether started by this user or another. The keyed
        // singleInstanceKey means a repeated Started event for the same JobId does not open a
        // second window.
        InvokeAsync(() =>
        {
            SubWindowService.OpenWindow(
                typeof(GallenoOfficeCopyProgressWindow),
                parameters: new Dictionary<string, object?>
                {
                    ["JobId"] = e.JobId,
                    ["SourceInfo"] = $"{e.SourceCode}　{e.SourceName}",
                    ["TargetCode"] = e.TargetCode,
                    ["TargetName"] = e.TargetName,
                    ["IsOwnJob"] = GallenoCopyNotifications.IsOwnJob(e.JobId)
                },
                title: "事業所複写の進捗",
                width: 480, height: 360,
                singleInstanceKey: $"GallenoOfficeCopyProgress:{e.JobId}");
        });
    }

    /// <summary>ジョブ進捗 SignalR の切断→再接続時。切断中に新規開始したジョブを取りこぼすと進捗ウィンドウが開かないため、進行中ジョブを再取得して補完する。</summary>
    private void OnGallenoCopyHubReconnected()
    {
        // Fire-and-forget. Failures are swallowed inside CatchUpActiveGallenoCopyJobsAsync.
        _ = CatchUpActiveGallenoCopyJobsAsync();
    }

    /// <summary>ハブ再接続時の取りこぼし補完。既存の進捗ウィンドウは singleInstanceKey による重複抑止で再オープンしない。</summary>
    private async Task CatchUpActiveGallenoCopyJobsAsync()
    {
        // Any exception from the active-job query ends the catch-up silently, and no windows are
        // opened.
        IReadOnlyList<OfficeActiveCopyJob> active;
        try
        {
            active = await OfficeService.GetActiveCopyJobsAsync();
        }
        catch
        {
            // ハブ再接続の補完であり失敗しても致命的でない（次の再接続/再読み込みで再試行される）。
            return;
        }

        // The active job IDs are handed to the coordinator before any window opens, so the
        // IsOwnJob calls below run after that update.
        GallenoCopyNotifications.ApplyActiveJobs(active.Select(j => j.JobId));
        // Windows open one at a time on the dispatcher, each awaited. An empty list opens nothing.
        foreach (var job in active)
        {
            await InvokeAsync(() =>
                SubWindowService.OpenWindow(
                    typeof(GallenoOfficeCopyProgressWindow),
                    parameters: new Dictionary<string, object?>
                    {
                        ["JobId"] = job.JobId,
                        ["SourceInfo"] = $"{job.SourceCode}　{job.SourceName}",
                        ["TargetCode"] = job.TargetCode,
                        ["TargetName"] = job.TargetName,
                        ["IsOwnJob"] = GallenoCopyNotifications.IsOwnJob(job.JobId)
                    },
                    title: "事業所複写の進捗",
                    width: 480, height: 360,
                    singleInstanceKey: $"GallenoOfficeCopyProgress:{job.JobId}"));
        }
    }

    /// <summary>
    /// JGY複写の完了通知。
    /// 自分の複写であれば、そのジョブ情報で進捗ウィンドウを開く（JobId キーで重複抑止）。
    /// </summary>
    private void OnGallenoCopyCompleted(GallenoCopyCompletedEvent e)
    {
        // TryTakeOwnJob decides both ownership and the window contents. Completions of other
        // users' jobs open nothing here, and the stored source and target info is used instead of
        // event fields.
        InvokeAsync(() =>
        {
            bool completedMine = GallenoCopyNotifications.TryTakeOwnJob(e.JobId, out var own);

            if (completedMine)
            {
                SubWindowService.OpenWindow(
                    typeof(GallenoOfficeCopyProgressWindow),
                    parameters: new Dictionary<string, object?>
                    {
                        ["JobId"] = e.JobId,
                        ["SourceInfo"] = own.SourceInfo,
                        ["TargetCode"] = own.TargetCode,
                        ["TargetName"] = own.TargetName,
                        ["IsOwnJob"] = true
                    },
                    title: "事業所複写の進捗",
                    width: 480, height: 360,
                    singleInstanceKey: $"GallenoOfficeCopyProgress:{e.JobId}");
            }
        });
    }

    /// <summary>SelectedGallenoSeq の変化を、メニュー項目ラベルの再描画契機とする。</summary>
    private void OnSelectedGallenoSeqChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any property change triggers a re-render, because the NSNEXT item label is rebuilt from
        // SelectedGallenoName on each render.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>契約に基づくサイドバー表示対象ドメインを取得し、サイドバー表示を再構築する。
    /// 取得失敗時は従来動作（全ドメイン表示）にフォールバック。</summary>
    private async Task RefreshContractVisibilityAsync()
    {
        // Any failure sets the contract set to null, which GetSidebarDomains treats as "show all".
        try
        {
            _contractVisibleDomainIds = await HomeMenuService.GetVisibleDomainIdsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "契約によるサイドバー表示制御の取得に失敗しました。全ドメイン表示にフォールバックします。");
            _contractVisibleDomainIds = null;
        }

        _visibleDomains = GetSidebarDomains().ToList();
        // RecalculateVisibleDomains then re-splits both lists using the last known container and
        // item height.
        _overflowDomains = new List<SidebarEntry>();
        RecalculateVisibleDomains();
        await InvokeAsync(StateHasChanged);
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // The new location is resolved to a domain ID, with an empty ID when no route matches.
        var newId = ResolveDomainIdFromUri(e.Location) ?? "";

        // データ変換中にサイドバー以外で次世代画面へ移動した場合は、そこに居座らせない
        // （サイドバー経由だけではロック中でも遷移できてしまう）。
        if (_migrationLockedOut && NextGenDataDomains.Contains(newId))
        {
            // Warning and ejection run together on the dispatcher without being awaited here. The
            // text depends on whether this user started the conversion.
            _ = InvokeAsync(async () =>
            {
                Snackbar.Warning(_migrationLockedBySelf
                    ? "データ変換中のため、次世代型の機能はご利用いただけません。"
                    : "他の利用者がデータ変換を実行しています。\n" +
                      "完了まで次世代型の機能はご利用いただけません。",
                    options: new() { SnackbarTypeClass = "ns-snackbar-multiline" });
                await EjectToHomeAsync();
            });
            // Returns before updating _currentDomainId, because EjectToHomeAsync sets it to HOME.
            return;
        }

        // A re-render is requested only when the active domain actually changes.
        if (newId != _currentDomainId)
        {
            _currentDomainId = newId;
            _ = InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>現在のURLが次世代型ドメイン（NextGenDataDomains）を指している場合、HOMEへ退避する。
    /// 切替中断・他利用者の切替開始で次世代型へ戻さないために用いる。</summary>
    private async Task EjectFromNextGenIfNeededAsync()
    {
        // Does nothing when the current URI matches no domain or a domain outside
        // NextGenDataDomains.
        var domainId = ResolveDomainIdFromUri(Nav.Uri);
        if (domainId != null && NextGenDataDomains.Contains(domainId))
        {
            await EjectToHomeAsync();
        }
    }

    /// <summary>現在ドメインを HOME とし、HOME を起動する。</summary>
    private async Task EjectToHomeAsync()
    {
        // The ID is set before launching, so it already reads HOME while LaunchService runs.
        _currentDomainId = "HOME";
        await LaunchService.LaunchAsync(LaunchTarget.Page("HOME"));
    }

    /// <summary>現在の URI から対象 DomainModule の DomainId を解決する</summary>
    private string? ResolveDomainIdFromUri(string uri)
    {
        // An absolute URI is reduced to its AbsolutePath. A relative one is used as given, and if
        // parsing throws the raw string is used.
        string path;
        try
        {
            path = new Uri(uri, UriKind.RelativeOrAbsolute).IsAbsoluteUri
                ? new Uri(uri).AbsolutePath
                : uri;
        }
        catch
        {
            path = uri;
        }

        // より長い BaseRoute に一致するものを優先
        return DomainRegistry.GetAllDomains()
            .Where(d => !string.IsNullOrEmpty(d.BaseRoute)
                     && (path.Equals(d.BaseRoute, StringComparison.OrdinalIgnoreCase)
                      || path.StartsWith(d.BaseRoute + "/", StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(d => d.BaseRoute.Length)
            .Select(d => d.DomainId)
            .FirstOrDefault();
    }

    /// <summary>
    /// Only page-target entries can be active, so non-page entries never take the active class even
    /// if their IDs match.
    /// </summary>
    private string DomainWrapperClass(SidebarEntry entry)
        => IsActive(entry) ? "domain-btn domain-btn-active" : "domain-btn";

    private string HomeWrapperClass()
        => _currentDomainId == "HOME" ? "domain-btn domain-btn-active" : "domain-btn";

    private string DomainIconColor(SidebarEntry entry)
        => IsActive(entry) ? "#416DBF" : "white";

    private string HomeIconColor()
        => _currentDomainId == "HOME" ? "#416DBF" : "white";

    /// <summary>
    /// Registers the JS resize observer once, on the first render, when the menu-area element
    /// reference is valid.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _dotNetRef = DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("sidebarResize.observe", _dotNetRef, _menuAreaRef);
        }
    }

    /// <summary>JS からコンテナ高さ・ボタン高さを受け取りドメインを再計算する</summary>
    [JSInvokable]
    public void OnMenuAreaResized(double height, double itemHeight)
    {
        _containerHeight = height;
        if (itemHeight > 0) _itemHeight = itemHeight;
        RecalculateVisibleDomains();
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Splits entries by how many buttons fit. For example, height 400 with item 60 gives
    /// floor(6.67) - 1 = 5 slots. Five entries all fit. Eight do not, so 4 are shown and 4
    /// overflow, with one slot held for the "その他" button.
    /// </summary>
    private void RecalculateVisibleDomains()
    {
        var all = GetSidebarDomains().ToList();
        int maxVisible = (int)Math.Floor(_containerHeight / _itemHeight) - 1; // holder -1

        if (maxVisible >= all.Count)
        {
            // 全件表示できる → その他なし
            _visibleDomains = all;
            _overflowDomains = new List<SidebarEntry>();
        }
        else
        {
            // 「その他」ボタンを確保するため1件少なく表示
            int visibleCount = Math.Max(0, maxVisible - 1); // その他ボタンの分-1
            _visibleDomains = all.Take(visibleCount).ToList();
            _overflowDomains = all.Skip(visibleCount).ToList();
        }
    }

    /// <summary>
    /// An expression-bodied property, so the list is rebuilt on every read. The label and the
    /// lockout-based IsEnabled flags therefore reflect the state at render time.
    /// </summary>
    private List<NsContextMenuItemData> _nsnextContextMenuItems => new()
    {
        new NsContextMenuItemData
        {
            // The label text is built from the currently selected office name, so it changes
            // whenever SelectedGallenoSeq changes.
            Text = Lanletro.Shared.OfficeSelect.NextGenOfficeSelectMenuText.MenuLabel(SelectedGallenoSeq.SelectedGallenoName),
            IconKey = IconKey.Office,
            IsEnabled = !_migrationLockedOut,
            OnClick = async () => { await OpenNextGenOfficeSelectAsync(); }
        },
        new NsContextMenuItemData
        {
            Text = "事業所(β版)",
            IconKey = IconKey.Office,
            IsEnabled = !_migrationLockedOut,
            OnClick = async () => {
                await LaunchService.LaunchAsync(LaunchTarget.Page("GALLENO"));
            }
        },
        new NsContextMenuItemData
        {
            Text = "共通情報(β版)",
            IconKey = IconKey.CommonInfo,
            IsEnabled = !_migrationLockedOut,
            OnClick = async () => {
                await LaunchService.LaunchAsync(LaunchTarget.Page("CMN"));
            }
        },
        new NsContextMenuItemData
        {
            Text = "データ変換",
            IconKey = IconKey.DataMigration,
            OnClick = OnDataMigrationClickAsync
        },
    };

    /// <summary>
    /// Also rebuilt on every read, so the account management item follows the current
    /// _isAccountAdmin value.
    /// </summary>
    private List<NsContextMenuItemData> _settingContextMenuItems => new()
    {
        new NsContextMenuItemData
        {
            Text = "システム環境設定",
            IconKey = IconKey.Settings,
            OnClick = async () => {
                // Launches an external application by code, passing the argument string exactly as
                // written.
                await LaunchService.LaunchAsync(LaunchTarget.App("SHXA90", "PRC=,GALLENO=事業所コード,JGYSERCH=0,MENUBN=5,NSYS=OFF"));
            }
        },
        new NsContextMenuItemData
        {
            Text = "事業所等のパスワード設定",
            IconKey = IconKey.Settings,
            OnClick = async () => {
                await LaunchService.LaunchAsync(LaunchTarget.App("SHPW00", "PRC=,GALLENO=事業所コード,JGYSERCH=0,NSYS=OFF"));
            }
        },
        new NsContextMenuItemData
        {
            Text = "アカウント管理",
            IconKey = IconKey.Settings,
            IsEnabled = _isAccountAdmin,
            OnClick = async () => {
                await LaunchService.LaunchAsync(LaunchTarget.Page("AdminUser", string.Empty));
            }
        },
        new NsContextMenuItemData
        {
            Text = "メモデータ移行",
            IconKey = IconKey.Settings,
            OnClick = () => {
                // No singleInstanceKey is given, so each click requests a new window. The lambda
                // returns a completed task to fit the async OnClick signature.
                SubWindowService.OpenWindow(
                    typeof(MemoConverterPage),
                    title: "メモデータ移行",
                    width: 640, height: 360);
                return Task.CompletedTask;
            }
        }
    };

    /// <summary>
    /// Only the SETTING and NSNEXT IDs have menus. Any other ID returns null, and its entry is
    /// rendered as a plain button.
    /// </summary>
    private List<NsContextMenuItemData>? GetContextMenuItems(string domainId) => domainId switch
    {
        "SETTING" => _settingContextMenuItems,
        "NSNEXT"  => _nsnextContextMenuItems,
        _         => null
    };

    private async Task OnEntryClick(SidebarEntry entry)
    {
        await LaunchService.LaunchAsync(entry.Target);
    }

    /// <summary>HOME ボタン：HOME メニュー ページを開く</summary>
    private async Task OnHomeClick()
    {
        await LaunchService.LaunchAsync(LaunchTarget.Page("HOME"));
    }

    /// <summary>
    /// Rebuilt from _overflowDomains on each read, with one item per overflow entry that launches
    /// through OnEntryClick.
    /// </summary>
    private List<NsContextMenuItemData> _overflowMenuItems => _overflowDomains
        .Select(e => new NsContextMenuItemData
        {
            Text = e.DisplayName,
            IconKey = e.IconKey,
            OnClick = async () => {
                await OnEntryClick(e);
            }
        }).ToList();

    /// <summary>その他ボタン：溢れたページ対象ドメインの IDomainModule リストを OnMoreClick で親へ渡す。</summary>
    private async Task OnMoreButtonClick()
    {
        if (OnMoreClick.HasDelegate)
        {
            var overflow = _overflowDomains
                .Where(e => e.IsPageTarget)
                .Select(e => DomainRegistry.GetDomain(e.Id))
                .OfType<IDomainModule>()
                .ToList();

            await OnMoreClick.InvokeAsync(overflow);
        }
    }

    private bool IsActive(SidebarEntry entry)
        => entry.IsPageTarget && entry.Id == _currentDomainId;

    /// <summary>戻るボタン押下時の処理</summary>
    private async Task OnBackClick()
    {
        // A null result means nothing to go back to, and navigation is skipped.
        var location = NavigationHistory.GoBack();
        if (location != null)
            await NavigateToLocation(location);
    }

    /// <summary>前進ボタン押下時の処理</summary>
    private async Task OnForwardClick()
    {
        var location = NavigationHistory.GoForward();
        if (location != null)
            await NavigateToLocation(location);
    }

    /// <summary>
    /// NavigationLocation を受け取ってコンテンツを切り替えるヘルパー。
    /// </summary>
    private async Task NavigateToLocation(NavigationLocation location)
    {
        await ContentAreaController.SwitchDomainAsync(location.DomainId, location.PageKey);
    }

    /// <summary>履歴変更時の再描画ハンドラ</summary>
    private void OnHistoryChanged()
    {
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs on every login state change. It clears contract data on logout, rebuilds the domain
    /// split, re-runs the contract and admin refreshes, then starts or stops migration and copy-job
    /// monitoring to match.
    /// </summary>
    private void OnLoginStateChanged()
    {
        if (!AppSettingsService.IsLoggedIn)
        {
            // ログアウト後は次回 login 前に contractVisibleDomainIds が古い契約状態を残さないよう
            // クリアしておく（次回 login 完了後の RefreshContractVisibilityAsync で更新される）
            _contractVisibleDomainIds = null;
        }

        _visibleDomains = GetSidebarDomains().ToList();
        _overflowDomains = new List<SidebarEntry>();
        RecalculateVisibleDomains();
        _ = InvokeAsync(StateHasChanged);

        // ログイン後の再契約リフレッシュ（契約が存在するケースではログイン時点で
        // 表示が再変更される可能性がある）。
        _ = RefreshContractVisibilityAsync();
        _ = RefreshIsAccountAdminAsync();

        // データ変換の監視・コーディネータ状態取得はログインに連動して行う
        if (AppSettingsService.IsLoggedIn)
            MigrationCoordinator.StartMonitoringAsync();
        else
            MigrationCoordinator.StopMonitoringAsync();

        // JGY複写の全体通知（ハブグループ加入・退出もログインに連動させる）
        if (AppSettingsService.IsLoggedIn)
        {
            GallenoCopyNotifications.StartMonitoringAsync();
            _ = CatchUpActiveGallenoCopyJobsAsync();
        }
        else
            GallenoCopyNotifications.StopMonitoringAsync();
    }

    /// <summary>
    /// Removes exactly the handlers added in OnInitialized, then stops the JS observer and releases
    /// the .NET reference.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        AppSettingsService.LoginStateChanged -= OnLoginStateChanged;
        NavigationHistory.HistoryChanged -= OnHistoryChanged;
        Nav.LocationChanged -= OnLocationChanged;
        AdminNotifier.AdminStatusChanged -= OnAdminStatusChanged;
        ((System.ComponentModel.INotifyPropertyChanged)SelectedGallenoSeq).PropertyChanged -= OnSelectedGallenoSeqChanged;
        AppEventBus.Unsubscribe<MigrationCompletedNotice>(OnMigrationCompleted);
        AppEventBus.Unsubscribe<MigrationCancelledNotice>(OnMigrationCancelled);
        MigrationCoordinator.LockoutChanged -= OnMigrationLockoutChanged;
        GallenoCopyNotifications.Started -= OnGallenoCopyStarted;
        GallenoCopyNotifications.Completed -= OnGallenoCopyCompleted;
        GallenoCopyNotifications.Reconnected -= OnGallenoCopyHubReconnected;
        try
        {   // 切断後の dispose では JS 呼び出しが失敗するため無視する
            await JS.InvokeVoidAsync("sidebarResize.dispose");
        }
        catch (JSDisconnectedException) { }
        // The reference is released after the JS dispose call, so JS is told to stop before the
        // reference goes.
        _dotNetRef?.Dispose();
    }

    /// <summary>データ変換のロック状態に応じてサイドバー（次世代メニュー）を再描画する。</summary>
    /// <param name="evt">遷移状態と操作者本人フラグ</param>
    private void OnMigrationLockoutChanged(MigrationLockoutChanged evt)
    {
        _ = InvokeAsync(async () =>
        {
            _migrationLockedOut = evt.Active;
            if (evt.Active)
                _migrationLockedBySelf = evt.BySelf;
            StateHasChanged();

            if (evt.Active)
            {
                // β版メニューの切替中断：次世代型の表示・編集を中止させる
                await EjectFromNextGenIfNeededAsync();
                NextGenOfficeSelectRequest.RequestCloseActive();
                CloseNextGenSubWindows();
                if (!evt.BySelf)
                    Snackbar.Warning(
                        "他の利用者がデータ変換を開始しました。\n" +
                        "完了まで次世代型の機能はご利用いただけません。",
                        options: new() { SnackbarTypeClass = "ns-snackbar-multiline" });
            }
            else if (!evt.BySelf)
            {
                // 他者の変換終結（結果が分かる場合のみ通知する。本人分は EventBus 通知側が出す）
                if (evt.Success == true)
                    Snackbar.Success(
                        "データ変換が完了しました。\n次世代型のデータが更新されました。",
                        options: new() { SnackbarTypeClass = "ns-snackbar-multiline" });
                else if (evt.Success == false)
                    Snackbar.Error("データ変換に失敗しました。");
            }
        });
    }

    /// <summary>
    /// Sequence numbers are fixed literals. Entries in the foreach reuse 13 to 21 on each
    /// iteration, and child fragments restart at 0 in their own builders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "side-nav");

        // 戻る・進む
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "nav-menu");
        builder.AddContent(4, HistoryButton(!CanGoBack, OnBackClick, IconKey.Back));
        builder.AddContent(5, HistoryButton(!CanGoForward, OnForwardClick, IconKey.Forward));
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "flex-shrink: 0;");
        builder.OpenComponent<NsHorizontalBar>(8);
        builder.AddComponentParameter(9, "BottomMargin", NsRem.FromPx(3));
        builder.CloseComponent();
        builder.CloseElement();

        // ドメインボタン
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "menu-area");
        builder.AddElementReferenceCapture(12, value => _menuAreaRef = value);

        foreach (var entry in _visibleDomains)
        {
            var items = GetContextMenuItems(entry.Id);
            if (items != null)
            {
                builder.OpenComponent<NsContextMenu>(13);
                builder.AddComponentParameter(14, "Items", items);
                builder.AddComponentParameter(15, "MaxHeightRem", 31.25);
                builder.AddComponentParameter(16, "TriggerPivot", ContextMenuTriggerPivot.TopRight);
                builder.AddComponentParameter(17, "MenuAnchor", ContextMenuAnchor.TopLeft);
                builder.AddComponentParameter(18, "OffsetX", 10d);
                builder.AddComponentParameter(19, "OffsetY", 0d);
                // Buttons wrapped in a context menu are drawn 35px wide, and plain domain buttons
                // are drawn 40px wide.
                builder.AddComponentParameter(20, "ChildContent", DomainButton(entry, 35));
                builder.CloseComponent();
            }
            else
            {
                builder.AddContent(21, DomainButton(entry, 40));
            }
        }

        // The overflow menu is rendered only when RecalculateVisibleDomains left entries over.
        if (_overflowDomains.Any())
        {
            builder.OpenComponent<NsContextMenu>(22);
            builder.AddComponentParameter(23, "Items", _overflowMenuItems);
            builder.AddComponentParameter(24, "TriggerPivot", ContextMenuTriggerPivot.TopRight);
            builder.AddComponentParameter(25, "MenuAnchor", ContextMenuAnchor.TopLeft);
            builder.AddComponentParameter(26, "OffsetX", 10d);
            builder.AddComponentParameter(27, "ChildContent", MenuButton("その他", OnMoreButtonClick, IconKey.More));
            builder.CloseComponent();
        }

        // The β menu is always rendered after the domain buttons, so it does not take part in the
        // overflow split.
        builder.OpenComponent<NsContextMenu>(28);
        builder.AddComponentParameter(29, "Items", GetContextMenuItems("NSNEXT"));
        builder.AddComponentParameter(30, "TriggerPivot", ContextMenuTriggerPivot.TopRight);
        builder.AddComponentParameter(31, "MenuAnchor", ContextMenuAnchor.TopLeft);
        builder.AddComponentParameter(32, "OffsetX", 10d);
        // Given no click handler. Its own summary marks it as a context-menu trigger only.
        builder.AddComponentParameter(33, "ChildContent", MenuButton("β版", null, IconKey.NextGen));
        builder.CloseComponent();
        builder.CloseElement();

        // フッター（HOME・設定）
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "side-footer");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", HomeWrapperClass());
        builder.OpenComponent<NsButton>(38);
        builder.AddComponentParameter(39, "DropShadow", false);
        builder.AddComponentParameter(40, "Width", NsRem.FromPx(40));
        builder.AddComponentParameter(41, "Height", NsRem.FromPx(40));
        builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHomeClick));
        // HOME, settings and domain buttons are all disabled while logged out.
        builder.AddComponentParameter(43, "Disabled", !AppSettings.IsLoggedIn);
        builder.AddComponentParameter(44, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<NsIcon>(0);
            icon.AddComponentParameter(1, "IconKey", IconKey.Home);
            icon.AddComponentParameter(2, "Color", HomeIconColor());
            icon.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<NsHorizontalBar>(45);
        builder.CloseComponent();

        builder.OpenComponent<NsContextMenu>(46);
        builder.AddComponentParameter(47, "Items", GetContextMenuItems("SETTING"));
        builder.AddComponentParameter(48, "MaxHeightRem", 31.25);
        builder.AddComponentParameter(49, "TriggerPivot", ContextMenuTriggerPivot.TopRight);
        builder.AddComponentParameter(50, "MenuAnchor", ContextMenuAnchor.TopLeft);
        builder.AddComponentParameter(51, "OffsetX", 10d);
        builder.AddComponentParameter(52, "OffsetY", 0d);
        builder.AddComponentParameter(53, "ChildContent", (RenderFragment)(button =>
        {
            button.OpenComponent<NsButton>(0);
            button.AddComponentParameter(1, "DropShadow", false);
            button.AddComponentParameter(2, "Width", NsRem.FromPx(40));
            button.AddComponentParameter(3, "Height", NsRem.FromPx(40));
            button.AddComponentParameter(4, "Disabled", !AppSettings.IsLoggedIn);
            button.AddComponentParameter(5, "ChildContent", (RenderFragment)(icon =>
            {
                icon.OpenComponent<NsIcon>(0);
                icon.AddComponentParameter(1, "IconKey", IconKey.SystemSettings);
                icon.CloseComponent();
            }));
            button.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>戻る・進むボタンを描画する。</summary>
    private RenderFragment HistoryButton(bool disabled, Func<Task> onClick, IconKey iconKey) => builder =>
    {
        builder.OpenComponent<NsButton>(0);
        builder.AddComponentParameter(1, "DropShadow", false);
        builder.AddComponentParameter(2, "Width", NsRem.FromPx(24));
        builder.AddComponentParameter(3, "Height", NsRem.FromPx(24));
        builder.AddComponentParameter(4, "Disabled", disabled);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(6, "Style",
            "min-width:1.5rem; padding:0.125rem;" + (disabled ? " opacity:0.35; cursor:default;" : ""));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<NsIcon>(0);
            icon.AddComponentParameter(1, "IconKey", iconKey);
            icon.AddComponentParameter(2, "Size", NsRem.FromPx(16));
            icon.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>ドメインのボタンを、選択状態に応じたラッパー付きで描画する。</summary>
    private RenderFragment DomainButton(SidebarEntry entry, double widthPx) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", DomainWrapperClass(entry));
        builder.OpenComponent<NsButton>(2);
        builder.AddComponentParameter(3, "DropShadow", false);
        builder.AddComponentParameter(4, "Annotation", entry.Abbreviation);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEntryClick(entry)));
        builder.AddComponentParameter(6, "Width", NsRem.FromPx(widthPx));
        builder.AddComponentParameter(7, "Disabled", !AppSettings.IsLoggedIn);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<NsIcon>(0);
            icon.AddComponentParameter(1, "IconKey", entry.IconKey);
            icon.AddComponentParameter(2, "Color", DomainIconColor(entry));
            icon.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>メニューを開く注記付きボタンを描画する。onClick が null のときはクリック処理を持たない（コンテキストメニューのトリガー用）。</summary>
    private RenderFragment MenuButton(string annotation, Func<Task>? onClick, IconKey iconKey) => builder =>
    {
        builder.OpenComponent<NsButton>(0);
        builder.AddComponentParameter(1, "DropShadow", false);
        builder.AddComponentParameter(2, "Annotation", annotation);
        if (onClick != null)
            builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(4, "Width", NsRem.FromPx(40));
        builder.AddComponentParameter(5, "Disabled", !AppSettings.IsLoggedIn);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<NsIcon>(0);
            icon.AddComponentParameter(1, "IconKey", iconKey);
            icon.CloseComponent();
        }));
        builder.CloseComponent();
    };
}
