/*
 * Builds the account-management page by hand in BuildRenderTree: a header with a usage count and
 * an office-permission button, a keyword search box, a multi-select grid with per-row admin,
 * two-factor and office-permission controls, and a footer of bulk actions. On initialization it
 * checks admin rights and sends non-admins home; otherwise it subscribes to the notifier's events
 * and loads the rows and the account limit in parallel. JS controllers for the row cursor, the
 * hotkeys and the sort UI are created up front, initialized after the first render and synced on
 * every render. Actions share _selectedItems, _busy and the progress fields: each confirms, runs
 * through RunBulk, RunGallenoBulk or its own delete flow, patches rows in place and clears the
 * selection. Two-factor changes are also broadcast, and other open pages apply them through
 * ApplyDiff.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.AdminUser.Components;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Icon;
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Galleno;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;
using System.Net;
using System.Text;

namespace Lanletro.Domain.AdminUser.Pages;

/// <summary>
/// ユーザー一覧画面 (アカウント管理)。
///
/// 構成:
///   ヘッダー  : ページタイトル + 利用状況 + 事業所権限設定
///   ツールバー: 検索 (左) + スペーサー
///   グリッド  : 一覧 (ヘッダーにチェックボックス) + 行カーソル + 行操作 (管理者 / 二段階認証 / 個別事業所権限設定)
///   フッター  : 一括操作 (管理者解除 / 二段階認証 / 紐付け解除 / アカウント削除 / 事業所権限付与・解除) + サポート (PDF / 更新)
///
/// グリッドは列チェック + 行カーソル (矢印キー / Enter) で操作し、MultiSelection でチェックで選択した
/// 対象に対してフッターの一括操作を実行する。
/// </summary>
[Route("/adminuser")]
public class UserListPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Injected after construction, so none of these services can be used in field initializers.
    /// Each is first touched in OnInitializedAsync or later.
    /// </summary>
    [Inject] private IAdminUserListService List { get; set; } = default!;
    [Inject] private IAdminAuthorizationService AdminAuth { get; set; } = default!;
    [Inject] private IMfaSettingService Mfa { get; set; } = default!;
    [Inject] private IUserDeleteService Delete { get; set; } = default!;
    [Inject] private IPcRegistrationService Pc { get; set; } = default!;
    /// <summary>
    /// Its grant and revoke calls return an int, which RunGallenoBulk shows as the updated count
    /// rather than an AdminActionResult.
    /// </summary>
    [Inject] private IGallenoAuthorityClient GallenoAuthority { get; set; } = default!;
    /// <summary>
    /// Used in both directions: this page subscribes to UserListChanged and BulkDeleteProgress, and
    /// it broadcasts its own two-factor changes. DisposeAsync must detach both handlers.
    /// </summary>
    [Inject] private IAdminRevocationNotifier Notifier { get; set; } = default!;
    [Inject] private IDialogService Dialogs { get; set; } = default!;
    [Inject] private ITwoFactorPrompt TwoFactorPrompt { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ILogger<UserListPage> Logger { get; set; } = default!;
    [Inject] private IUsageLog UsageLog { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Filled by the reference capture at the end of the grid's render. It stays null until the
    /// first render and is read only by OnSortClearRequested.
    /// </summary>
    private NsSpreadDataGrid<AdminUserListItem>? _spread;
    /// <summary>
    /// Created once on the first render and handed to the JS sort UI so that it can call
    /// OnSortClearRequested. It is released in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<UserListPage>? _selfRef;

    // グリッドルート (DOM id)。グリッドを置く div の id と一致させる。
    private const string GridRootSelector = "#userlist-grid-host";
    // JS 側の行カーソル / ホットキーを初期化する一覧ペイン (ページ全体を包む div) のルート
    private const string ListRootSelector = "#userlist-list-root";

    // 管理者用メニュー操作説明書 (PDF)
    private const string ManualPdfUrl = "https://manuals.example/admin-menu-manual.pdf";

    // ボタン / 列アイコンの SVG グリフ
    private const string OfficeGlyph = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><path d=\"M12,7V3H2v18h20V7H12z M6,19H4v-2h2V19z M6,15H4v-2h2V15z M6,11H4V9h2V11z M6,7H4V5h2V7z M10,19H8v-2h2V19z M10,15H8v-2h2 V15z M10,11H8V9h2V11z M10,7H8V5h2V7z M20,19h-8v-2h2v-2h-2v-2h2v-2h-2V9h8V19z M18,11h-2v2h2V11z M18,15h-2v2h2V15z\"/></g>";
    /// <summary>
    /// Chosen per row in the admin column: AdminOnGlyph when IsAdmin is true, AdminOffGlyph
    /// otherwise.
    /// </summary>
    private const string AdminOnGlyph = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string AdminOffGlyph = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,2C6.47,2,2,6.47,2,12c0,5.53,4.47,10,10,10s10-4.47,10-10C22,6.47,17.53,2,12,2z M12,20c-4.42,0-8-3.58-8-8 c0-4.42,3.58-8,8-8s8,3.58,8,8C20,16.42,16.42,20,12,20z\"/></g>";
    /// <summary>
    /// LockGlyph and LockOpenGlyph serve both the two-factor cell (enabled or disabled) and the
    /// footer's bulk ON and OFF buttons.
    /// </summary>
    private const string LockGlyph = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";
    private const string LockOpenGlyph = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 17c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm6-9h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6h1.9c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm0 12H6V10h12v10z\"/>";
    /// <summary>
    /// These glyphs are passed only to AddBulkButton, one per matching footer button.
    /// </summary>
    private const string RevokeAdminGlyph = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22.27 21.73l-3.54-3.55L5.78 5.23 2.27 1.72 1 2.99 3.01 5H3v6c0 5.55 3.84 10.74 9 12 2.16-.53 4.08-1.76 5.6-3.41L21 23l1.27-1.27zM13 9.92l6.67 6.67C20.51 14.87 21 12.96 21 11V5l-9-4-5.48 2.44L11 7.92l2 2z\"/>";
    private const string LinkOffGlyph = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 7h-4v1.9h4c1.71 0 3.1 1.39 3.1 3.1 0 1.43-.98 2.63-2.31 2.98l1.46 1.46C20.88 15.61 22 13.95 22 12c0-2.76-2.24-5-5-5zm-1 4h-2.19l2 2H16zM2 4.27l3.11 3.11C3.29 8.12 2 9.91 2 12c0 2.76 2.24 5 5 5h4v-1.9H7c-1.71 0-3.1-1.39-3.1-3.1 0-1.59 1.21-2.9 2.76-3.07L8.73 11H8v2h2.73L13 15.27V17h1.73l4.01 4L20 19.74 3.27 3 2 4.27z\"/><path d=\"M0 24V0\" fill=\"none\"/>";
    private const string PersonRemoveGlyph = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,8c0-2.21-1.79-4-4-4S6,5.79,6,8s1.79,4,4,4S14,10.21,14,8z M17,10v2h6v-2H17z M2,18v2h16v-2c0-2.66-5.33-4-8-4 S2,15.34,2,18z\"/></g>";
    private const string AddOfficeGlyph = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12,7V3H2v18h14v-2h-4v-2h2v-2h-2v-2h2v-2h-2V9h8v6h2V7H12z M6,19H4v-2h2V19z M6,15H4v-2h2V15z M6,11H4V9h2V11z M6,7H4V5h2 V7z M10,19H8v-2h2V19z M10,15H8v-2h2V15z M10,11H8V9h2V11z M10,7H8V5h2V7z M24,19v2h-2v2h-2v-2h-2v-2h2v-2h2v2H24z M18,11h-2v2h2 V11z M18,15h-2v2h2V15z\"/></g>";
    private const string RevokeOfficeGlyph = "<path d=\"M0 0h24v24H0V0zm0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M8 5h2v2h-.9L12 9.9V9h8v8.9l2 2V7H12V3H5.1L8 5.9zm8 6h2v2h-2zM1.3 1.8L.1 3.1 2 5v16h16l3 3 1.3-1.3-21-20.9zM6 19H4v-2h2v2zm0-4H4v-2h2v2zm0-4H4V9h2v2zm4 8H8v-2h2v2zm0-4H8v-2h2v2zm2 4v-2h2l2 2h-4z\"/>";
    /// <summary>
    /// Shared by the bulk buttons and the support buttons so that every footer icon has the same
    /// color.
    /// </summary>
    private const string FooterIconColor = "#416DBF";

    // 行カーソル / チェック操作を委譲する JS コントローラ (record-cursor.mjs)。
    private NsRecordCursorController? _cursor;
    // 一覧ペイン単位のホットキー (Alt+S 検索 / Alt+P 事業所権限設定) コントローラ (list-shortcut.mjs)
    private NsListShortcutController? _shortcuts;
    // グリッド行（AdminUserListItem）— ツールバー検索でフィルタした表示用リストを FilteredRows で公開
    private List<AdminUserListItem> _rows = new();
    // 現在選択中の行（マルチ選択、FilteredRows の部分集合。フィルタ中の選択も維持する）
    private HashSet<AdminUserListItem> _selectedItems = new();
    // ツールバー検索語（display_name / mail / 紐付け対象 部分一致）と検索区分（AND/OR）
    private string _searchText = string.Empty;
    /// <summary>
    /// Passed to NsFilter.Keyword together with _searchText. NsFilterKeyword's ModeChanged callback
    /// replaces it, and FilteredRows picks the new value up on the next render.
    /// </summary>
    private NsKeywordMode _searchMode = NsKeywordMode.All;
    // 取得済み: 利用状況「アカウント上限」
    private int _accountLimit;
    // ローディング (初回取得 / 更新 中)
    private bool _loading = true;
    /// <summary>
    /// Set by every runner while an operation is in flight and reset in its finally block. Render
    /// code uses it to disable buttons, which stops a second action from starting mid-operation.
    /// </summary>
    private bool _busy;
    // 一括操作でモーダルオーバーレイに表示する文言 (null = 非表示)
    private string? _progressMessage;
    /// <summary>
    /// The count and label are set only by BulkDeleteAccount and OnBulkDeleteProgress. The other
    /// runners leave them null, so their overlay shows the message alone.
    /// </summary>
    private int? _progressTotal;
    private int? _progressCurrent;
    private string? _progressTargetLabel;
    // 一括削除中 (BulkDeleteProgress を受理する)
    private bool _isBulkDeleting;

    /// <summary>ツールバー検索で表示中の一覧 (display_name / mail / 紐付け対象 部分一致)。</summary>
    private List<AdminUserListItem> FilteredRows => string.IsNullOrWhiteSpace(_searchText)
        ? _rows
        // 行カーソル / チェック操作で選択した行はツールバー検索中でも一括操作の対象として残す
        : _rows.Where(r => _selectedItems.Contains(r)
            || NsFilter.Keyword(_searchText, _searchMode, r.DisplayName, r.Mail, r.MachineName)).ToList();

    // 選択対象があるか (一括操作ツールバーの活性化判定)
    private bool _hasSelection => _selectedItems.Count > 0;

    // ヘッダーの「事業所権限設定」ボタン (全員対象)
    private async Task OpenGallenoPermissionAsync()
        => await GallenoPermissionDialogExtensions.ShowGallenoPermissionUserModeAsync(Dialogs, null);

    // 行の TemplateColumn から呼ぶ「個別の事業所権限設定」ボタン (その行の 1 ユーザー)
    private async Task OpenGallenoPermissionForUserAsync(AdminUserListItem item)
        => await GallenoPermissionDialogExtensions.ShowGallenoPermissionSingleUserAsync(Dialogs, item.UserId);

    /// <summary>
    /// The JS controllers are created before the admin check. OnAfterRenderAsync and DisposeAsync
    /// therefore find them non-null even when the check sends the user home.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The cursor script receives both root selectors, and they must match the ids emitted in
        // BuildRenderTree. Check and toggle callbacks come back to this component keyed by UserId.
        _cursor = new NsRecordCursorController(JS, new NsRecordCursorOptions
        {
            ListRootSelector = ListRootSelector,
            GridRootSelector = GridRootSelector,
            ExecButtonSelector = null, // 実行 (Alt+3) は未使用
            InitialKey = () =>
            {
                // Because this is a lambda, it reads FilteredRows each time it is invoked, so it
                // follows the current search. An empty list returns null.
                var first = FilteredRows.FirstOrDefault();
                return first == null ? null : (string)first.UserId;
            },
            SuppressFocus = false,
            // 行カーソル / チェック変更 + 再描画をまとめて実行 (チェックは UserId キーで指定)。
            OnCheckMove = ApplyRecordCheckMove,
            OnToggle = ApplyRecordToggle
        });
        // 一覧ペイン単位のホットキー (Alt+S 検索 / Alt+P 事業所権限設定) は list-shortcut.mjs に委譲する
        _shortcuts = new NsListShortcutController(JS, ListRootSelector, ".userlist-toolbar",
            new[] { "search", "permission" }, OnListHotkey);

        // Non-admins get a message and are sent to the home page. The return skips the event
        // subscriptions and the load, so _loading stays true and the grid keeps its loading
        // overlay.
        if (!await AdminAuth.IsAdminAsync())
        {
            await MsgBox.Information("管理者権限が必要なため、ホーム画面に戻ります。", "管理者権限の確認");
            await LaunchService.LaunchReplacingCurrentAsync(LaunchTarget.Page("HOME", string.Empty));
            return;
        }
        // 他の管理者画面との UI 同期: 一覧変更通知が届いたら、
        // 全件再取得せず列値を局所更新できるだけしてから StateHasChanged で反映する。
        Notifier.UserListChanged += OnUserListChanged;
        // Subscribed for the page's whole life. OnBulkDeleteProgress ignores events unless this
        // page's own bulk delete is running.
        Notifier.BulkDeleteProgress += OnBulkDeleteProgress;
        // Runs after the handlers are attached, so change events arriving during the load are
        // handled too.
        await ReloadAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The DOM elements named by GridRootSelector and ListRootSelector exist only once the
        // first render has produced them. JS initialization therefore waits for firstRender.
        if (firstRender)
        {
            // The ??= keeps one reference per component. DisposeAsync releases that same
            // reference.
            _selfRef ??= DotNetObjectReference.Create(this);
            // グリッドのソート UI を初期化 (列ソート解除は OnSortClearRequested で受ける)
            await JS.InvokeVoidAsync("nsGrid.initSortUi", GridRootSelector, _selfRef);
            // 一覧ペインのホットキー (Alt+S / Alt+P) コントローラは初回描画後に初期化する
            if (_shortcuts != null)
                await _shortcuts.InitAsync();
        }

        // OnInitialized で生成したコントローラを再レンダーのたびに同期する
        if (_cursor != null)
        {
            // Runs after every render, passing the loading flag so the cursor script can
            // resynchronize with the new rows, selection and cursor key.
            await _cursor.SyncAsync(want: true, loading: _loading);
        }
    }

    /// <summary>ソート UI (JS) から呼ばれる。指定された列のソートを解除する。</summary>
    [JSInvokable]
    public async Task OnSortClearRequested(int index, string title)
    {
        // A request that arrives before the grid reference is captured is ignored.
        var grid = _spread?.InnerGrid;
        if (grid is null) return;
        var cols = grid.RenderedColumns;
        // An out-of-range index from JS is dropped instead of throwing.
        if (cols is null || index < 0 || index >= cols.Count) return;
        var target = cols[index];
        // index ズレ防御: RenderedColumns の並び順と画面上の列順が
        // 一致しないケースがあるため、ヘッダー title の一致で正解列を引き直す
        if (!string.Equals(target.Title, title, StringComparison.Ordinal))
        {
            // If the title at the given index differs, the first column with the same title wins.
            // Example: index 1 arrives with title "メール" but cols[1] is "表示名", so the Mail column
            // is used. If no title matches, the index-based column is kept.
            target = cols.FirstOrDefault(c => string.Equals(c.Title, title, StringComparison.Ordinal)) ?? target;
        }
        var propertyName = target.PropertyName;
        // A column without a property name cannot be addressed by RemoveSortAsync, so the request
        // ends without changing any sort.
        if (string.IsNullOrEmpty(propertyName)) return;
        // 対象列のソートだけを解除する
        await grid.RemoveSortAsync(propertyName!);
    }

    /// <summary>UserId から現在表示中の行を引く (rowId ↔ 行の対応)。</summary>
    private AdminUserListItem? FindByKey(string? key)
        => string.IsNullOrEmpty(key) ? null : FilteredRows.FirstOrDefault(r => r.UserId.Value == key);

    /// <summary>行カーソル JS からスペースキー押下で呼ばれる。カーソル行のチェックを反転する。</summary>
    private void ApplyRecordToggle(string key)
    {
        // FindByKey searches FilteredRows only, so a key for a row hidden by the search does
        // nothing.
        var rec = FindByKey(key);
        if (rec == null) return;
        // Copy-on-write: a new set replaces the field, so the grid's SelectedItems parameter
        // receives a different instance on the next render instead of the same one mutated.
        var set = new HashSet<AdminUserListItem>(_selectedItems);
        // Remove returns false when the row was not selected, and then the row is added. Example:
        // selected {A}, toggle B gives {A, B}; toggle A gives {B}.
        if (!set.Remove(rec)) set.Add(rec);
        _selectedItems = set;
        StateHasChanged();
    }

    /// <summary>行カーソル JS からチェックを伴う行カーソル移動で呼ばれる。
    /// 対象行を選択に含めつつ行カーソル + 再描画を行う。</summary>
    private void ApplyRecordCheckMove(string checkKey, string cursorKey, bool focusExec)
    {
        // Check-move only adds to the selection and never removes. A row that is already checked
        // is left alone, and no new set is made for it.
        var rec = FindByKey(checkKey);
        if (rec != null && !_selectedItems.Contains(rec))
            _selectedItems = new HashSet<AdminUserListItem>(_selectedItems) { rec };
        // The cursor moves to cursorKey even when the check key matched no visible row.
        if (_cursor != null) _cursor.CursorKey = cursorKey;
        StateHasChanged();
    }

    /// <summary>一覧ペインからのホットキー (アカウント管理: Alt+S 検索 / Alt+P 事業所権限設定)
    /// 発火時の動作。検索はフォーカス移動のみのため、本ハンドラは「事業所権限設定」専用。</summary>
    private Task OnListHotkey(string action)
        => action == "permission" ? OpenGallenoPermissionAsync() : Task.CompletedTask;

    // 他の管理者が行の変更を保存し fan-out で届いた時の処理。
    // Reload は全件取得で重いため、局所更新で済ませられる変更種類は対象列だけを書き換える
    // (管理者指定 / 二段階認証 / 紐付け列の更新、削除行の除去 → ReloadAsync 不要)。
    // 未知の変更種類は ReloadAsync にフォールバック。
    // 顧客IDが異なるイベントは受け取らない。
    private void OnUserListChanged(object? sender, UserListChangedEvent evt)
    {
        // An empty local CustomerId accepts every event. Otherwise the IDs must match ordinally.
        // Example: local "C1" and event "c1" differ, so the event is skipped.
        if (!string.IsNullOrEmpty((string)AppSettings.CustomerId)
            && !string.Equals((string)AppSettings.CustomerId, (string)evt.CustomerId, StringComparison.Ordinal))
        {
            return; // 別テナント宛 → スキップ
        }
        Logger.LogDebug("UserListChanged 受信: Kind={Kind} Affected={Count}", evt.ChangeKind, evt.AffectedUserIds.Count);
        // The notifier may raise the event outside the renderer's context. InvokeAsync marshals
        // the update onto the component's dispatcher before rows change or a render is requested.
        InvokeAsync(async () =>
        {
            // A change kind that ApplyDiff does not handle falls back to a full reload, which also
            // clears the selection and resets the cursor.
            if (!ApplyDiff(evt))
            {
                Logger.LogDebug("UserListChanged: 未知 ChangeKind={Kind} → ReloadAsync 実行", evt.ChangeKind);
                await ReloadAsync();
            }
            // Renders after either path, because the in-place patches in ApplyDiff do not trigger
            // a render by themselves.
            StateHasChanged();
        });
    }

    /// <summary>局所更新が対応できる変更種類は差分適用して true、対応できない場合は false (フル Reload へ委譲)。</summary>
    private bool ApplyDiff(UserListChangedEvent evt)
    {
        // The set gives constant-time membership checks for each row. Duplicate IDs in the event
        // collapse into one entry.
        var affected = new HashSet<UserId>(evt.AffectedUserIds);
        switch (evt.ChangeKind)
        {
            case "AdminGranted":
                // The patches mutate the shared row objects. Rows in _selectedItems are the same
                // instances, so they stay selected and show the new values.
                foreach (var r in _rows.Where(r => affected.Contains(r.UserId))) r.IsAdmin = true;
                break;
            case "AdminRevoked":
                foreach (var r in _rows.Where(r => affected.Contains(r.UserId))) r.IsAdmin = false;
                break;
            case "TwoFactorEnabled":
                foreach (var r in _rows.Where(r => affected.Contains(r.UserId))) r.IsMfaEnabled = true;
                break;
            case "TwoFactorDisabled":
                foreach (var r in _rows.Where(r => affected.Contains(r.UserId))) r.IsMfaEnabled = false;
                break;
            case "PcUnlinked":
                // A null machine name renders as an empty cell through the column's ??
                // string.Empty.
                foreach (var r in _rows.Where(r => affected.Contains(r.UserId))) r.MachineName = null;
                break;
            case "AccountDeleted":
                // Deleted rows leave both the list and the selection, so a later bulk action
                // cannot target them.
                _rows = _rows.Where(r => !affected.Contains(r.UserId)).ToList();
                if (_selectedItems.Count > 0)
                    _selectedItems = _selectedItems.Where(s => !affected.Contains(s.UserId)).ToHashSet();
                break;
            default:
                // Unknown kinds change nothing and return false, which leaves the reload to
                // OnUserListChanged.
                return false;
        }
        return true;
    }

    /// <summary>
    /// Handlers are detached first, so no notifier event reaches the page while the JS resources
    /// are being released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Notifier.UserListChanged -= OnUserListChanged;
        Notifier.BulkDeleteProgress -= OnBulkDeleteProgress;
        // The JS call can throw while the circuit is closing. The exception is swallowed so that
        // the cursor, the shortcuts and _selfRef are still disposed.
        try
        {
            await JS.InvokeVoidAsync("nsGrid.disposeSortUi", GridRootSelector);
        }
        catch { /* circuit closing */ }
        // Either controller can be null only if disposal happens before OnInitializedAsync has
        // created it.
        if (_cursor != null) await _cursor.DisposeAsync();
        if (_shortcuts != null) await _shortcuts.DisposeAsync();
        _selfRef?.Dispose();
    }

    /// <summary>
    /// Progress events are raised for each deleted account. This handler only copies them into the
    /// overlay fields.
    /// </summary>
    private void OnBulkDeleteProgress(object? sender, BulkDeleteProgressEvent evt)
    {
        // 一括削除中のみ反映（単体削除系には発火しない）
        if (!_isBulkDeleting) return;
        // Marshalled onto the component's dispatcher, for the same reason as OnUserListChanged.
        InvokeAsync(() =>
        {
            _progressTotal = evt.Total;
            _progressCurrent = evt.Index;
            // A blank display name falls back to the target's user ID. Example: DisplayName " "
            // and TargetUserId "u42" show "u42".
            _progressTargetLabel = !string.IsNullOrWhiteSpace(evt.DisplayName) ? evt.DisplayName : evt.TargetUserId;
            StateHasChanged();
        });
    }

    // アカウント取得 ＋ 利用状況「アカウント上限」(アカウント管理の利用状況表示用)。
    // 一覧取得と上限取得は独立しているため並列に実行する (体感の待ち時間を短縮)。
    private async Task ReloadAsync()
    {
        // Disables the header and footer buttons and drives the loading overlay until the finally
        // block clears it.
        _loading = true;
        try
        {
            // Both calls start before either is awaited, so they run concurrently. WhenAll
            // rethrows the first failure into the catch below.
            var listTask = List.GetUserListAsync();
            var limitTask = List.GetAccountLimitAsync();
            await Task.WhenAll(listTask, limitTask);
            // Reading Result is safe here because WhenAll has already completed both tasks
            // successfully.
            _rows = listTask.Result.ToList();
            _accountLimit = limitTask.Result;
            // Every reload starts with an empty selection.
            _selectedItems = new HashSet<AdminUserListItem>();
            // Asks the cursor script to re-place the cursor, which uses InitialKey and so lands on
            // the first visible row.
            _cursor?.RequestInitialCursor();
        }
        catch (Exception ex)
        {
            // On failure the previous rows, limit and selection are left as they were, and only a
            // snackbar and a log entry report it.
            Logger.LogError(ex, "ユーザー一覧の取得に失敗");
            SnackbarPresets.ErrorLoadFailedFor(Snackbar, "ユーザー一覧");
        }
        finally { _loading = false; }
    }

  // ---- 一括操作 ----

  private async Task BulkRevokeAdmin()
  {
        // Checked before the empty-selection test. A selection that contains the user's own
        // account is rejected with a warning.
        if (_selectedItems.Any(u => u.IsOwn))
        {
            await MsgBox.Warning("自身は管理者解除対象に含められません。選択を見直してください。", "警告");
            return;
        }
        // Snapshots the selection, so later changes to _selectedItems do not affect this
        // operation, its audit or its local patch.
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;
        if (!await ConfirmBulk("一括 管理者解除", "選択したアカウントの管理者権限を解除します。", targets, MessageBoxType.Warning)) return;
        // RunBulk returns true only when the service reports Success. On failure or exception the
        // rows and selection stay unchanged.
        if (await RunBulk(
                () => AdminAuth.RevokeAdminAsync(targets.Select(t => t.UserId)),
                "管理者権限を解除しました。",
                $"管理者権限を解除中... (対象: {targets.Count} 件)",
                AccountActionKind.RevokeAdmin,
                targets))
        {
            // The local patch avoids a full reload. Clearing the selection stops the same accounts
            // from being revoked twice.
            foreach (var t in targets) t.IsAdmin = false;
            _selectedItems = new HashSet<AdminUserListItem>();
  }
  }

  private async Task BulkEnableMfa()
  {
        // Unlike the admin and delete actions, the own account may be included.
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;
        if (!await ConfirmBulk("一括 二段階認証 ON", "選択したアカウントの二段階認証を有効化します。", targets)) return;
        if (await RunBulk(
                () => Mfa.EnableMfaAsync(targets.Select(t => t.UserId)),
                "二段階認証を有効化しました。",
                $"二段階認証を有効化中... (対象: {targets.Count} 件)",
                AccountActionKind.EnableMfa,
                targets))
        {
            foreach (var t in targets) t.IsMfaEnabled = true;
            _selectedItems = new HashSet<AdminUserListItem>();
            // The broadcast comes after the local patch. Its failure is only logged, so the
            // success snackbar already shown stands.
            await BroadcastListChangedAsync("TwoFactorEnabled", targets.Select(t => t.UserId));
        }
  }

  private async Task BulkDisableMfa()
  {
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;
        if (!await ConfirmBulk("一括 二段階認証 OFF", "選択したアカウントの二段階認証を無効化します。", targets)) return;
        if (await RunBulk(
                () => Mfa.DisableMfaAsync(targets.Select(t => t.UserId)),
                "二段階認証を無効化しました。",
                $"二段階認証を無効化中... (対象: {targets.Count} 件)",
                AccountActionKind.DisableMfa,
                targets))
        {
            foreach (var t in targets) t.IsMfaEnabled = false;
            _selectedItems = new HashSet<AdminUserListItem>();
            await BroadcastListChangedAsync("TwoFactorDisabled", targets.Select(t => t.UserId));
        }
  }

  /// <summary>
  /// Unlinks the PC registration for every selected account and, on success, blanks their
  /// machine-name column.
  /// </summary>
  private async Task BulkRemoveLink()
  {
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;
        if (!await ConfirmBulk("一括 紐付け解除", "選択したアカウントの PC 紐付けを解除します。", targets)) return;
        if (await RunBulk(
                () => Pc.RemovePcRegistrationAsync(targets.Select(t => t.UserId)),
                "紐付けを解除しました。",
                $"PC 紐付けを解除中... (対象: {targets.Count} 件)",
                AccountActionKind.RemovePcRegistration,
                targets))
        {
            // Setting MachineName to null mirrors the PcUnlinked branch of ApplyDiff.
            foreach (var t in targets) t.MachineName = null;
            _selectedItems = new HashSet<AdminUserListItem>();
  }
  }

  /// <summary>
  /// Unlike the other bulk actions, this one runs its own flow: a server-side safety check,
  /// confirmation, a two-factor prompt, per-account progress and partial-success handling.
  /// </summary>
  private async Task BulkDeleteAccount()
  {
        if (_selectedItems.Any(u => u.IsOwn))
        {
            await MsgBox.Warning("自身は削除対象に含められません。選択を見直してください。", "警告");
            return;
        }
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;

        // Set before the first await so that the buttons are disabled during the safety check. The
        // finally block resets it even on early returns.
        _busy = true;
        try
        {
            // 最後の管理者ガード: 対象全員を削除した結果、管理者がゼロになる場合は実行しない
            var targetIds = targets.Select(t => t.UserId).ToList();
            // Deletion is refused when the server-side check rejects the set, for example when it
            // would remove the last administrator.
            if (!await Delete.CanRemoveUsersSafelyAsync(targetIds))
            {
                Snackbar.Error("この削除操作は許可されていません（最後の管理者を含む等）。");
                return;
            }

            // The confirmation comes after the safety check, so the user is never asked to confirm
            // a set that would be refused.
            if (!await ConfirmBulk("一括 アカウント削除", "選択したアカウントを削除します。\nアカウントを削除しても利用可能上限が減ることはありません。",
                                   targets, MessageBoxType.Error, "削除")) return;
            // The prompt is shown without a cancel option. A false result ends the delete before
            // anything is queued.
            if (!await TwoFactorPrompt.ShowAsync(AppSettings.UserId!, allowCancel: false)) return;

            // 一括削除モード ON（BulkDeleteProgress を受理）
            _isBulkDeleting = true;
            // The overlay starts at 0 of N with no label. Progress events then fill in Current and
            // the label. Example: 4 targets show 0/4.
            _progressMessage = "アカウントを削除中...";
            _progressTotal = targetIds.Count;
            _progressCurrent = 0;
            _progressTargetLabel = null;

            // 一括削除 (自分自身は事前に対象から除外済み)。
            var result = await Delete.QueueDeleteAsync(targetIds,
                                           AppSettings.UserId.RequiredValue("AppSettings.UserId"));
            // Success is counted per result. Example: 5 results with 3 succeeded gives successIds
            // of 3 and failCount of 2, which takes the partial branch.
            var successIds = result.Results.Where(r => r.Succeeded).Select(r => r.UserId).ToHashSet();
            var failCount = result.Results.Count - successIds.Count;

            // 成功した行のみ一覧から除去（失敗行は残す）
            if (successIds.Count > 0)
                _rows = _rows.Where(r => !successIds.Contains(r.UserId)).ToList();

            // There are three outcomes: all succeeded, none succeeded, or mixed. Each leaves the
            // selection differently.
            if (failCount == 0)
            {
                // On full success every target is gone from the list, so the whole selection is
                // cleared.
                _selectedItems = new HashSet<AdminUserListItem>();
                Snackbar.Success($"アカウントを削除しました。(対象: {successIds.Count}件)");
            }
            else if (successIds.Count == 0)
            {
                // When nothing succeeded, both the rows and the selection stay as they were, so
                // the user can retry.
                Snackbar.Error($"アカウント削除に失敗しました。(失敗: {failCount}件)");
            }
            else
            {
                // In the mixed case, only the accounts that failed stay selected, ready for a
                // retry.
                _selectedItems = _selectedItems.Where(s => !successIds.Contains(s.UserId)).ToHashSet();
                Snackbar.Warning($"アカウント削除に一部失敗しました。(成功: {successIds.Count}件 失敗: {failCount}件)");
            }
            // The audit always counts every target. It is marked as a success only when nothing
            // failed.
            LogAccountAudit(AccountActionKind.DeleteAccount, targets, failCount == 0);
   }
   catch (Exception ex)
   {
            // An exception leaves _rows unchanged and writes no audit entry.
            Logger.LogError(ex, "削除処理でエラー");
            SnackbarPresets.ErrorDeleteFailed(Snackbar);
   }
   finally
   {
     // Clears the busy flag, the bulk-delete mode and all progress fields together. This hides the
     // overlay and stops further progress events from being accepted.
     _busy = false;
            _isBulkDeleting = false;
            _progressMessage = null;
            _progressTotal = null;
            _progressCurrent = null;
            _progressTargetLabel = null;
   }
  }

  // 一括 : 全事業所権限付与 / 解除。対象が管理者でも実行できる。

  private async Task BulkGrantAllOffices()
  {
        // These two actions may include administrators and the user's own account. They only add a
        // note to the message when an admin is selected.
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;
        var msg = "選択したアカウントに、すべての事業所の権限を付与します。";
        // The note is appended only when at least one target is an admin.
        if (targets.Any(t => t.IsAdmin)) msg += "\n※ 管理者は全事業所を閲覧できるため、本設定は不要です。";
        if (!await ConfirmBulk("一括 事業所権限 付与", msg, targets, MessageBoxType.Warning, "付与")) return;
        // RunGallenoBulk returns nothing. It clears the selection itself on success and leaves the
        // rows untouched, because the grid has no office-permission column.
        await RunGallenoBulk(
            () => GallenoAuthority.GrantAllOfficesAsync(targets.Select(t => t.UserId).ToList()),
            "事業所権限を付与しました。",
            $"事業所権限を付与中... (対象: {targets.Count} 件)",
            AccountActionKind.GrantAllOffices,
            targets);
    }

    private async Task BulkRevokeAllOffices()
  {
        var targets = _selectedItems.ToList();
        if (targets.Count == 0) return;
        var msg = "選択したアカウントから、すべての事業所の権限を解除します。";
        if (targets.Any(t => t.IsAdmin)) msg += "\n※ 管理者は全事業所を閲覧できるため、解除しても閲覧範囲は変わりません。";
        // The revoke variant uses the Error box style, which ConfirmBulk maps to the error icon.
        if (!await ConfirmBulk("一括 事業所権限 解除", msg, targets, MessageBoxType.Error, "解除")) return;
        await RunGallenoBulk(
            () => GallenoAuthority.RevokeAllOfficesAsync(targets.Select(t => t.UserId).ToList()),
            "事業所権限を解除しました。",
            $"事業所権限を解除中... (対象: {targets.Count} 件)",
            AccountActionKind.RevokeAllOffices,
            targets);
    }

  /// <summary>
  /// Like RunBulk, but the operation returns only an updated count. Any exception counts as a
  /// failure.
  /// </summary>
  private async Task RunGallenoBulk(
      Func<Task<int>> op,
      string successMessage,
      string progressMessage,
      AccountActionKind auditAction,
      IReadOnlyList<AdminUserListItem>? auditTargets)
  {
    // Showing the overlay and disabling the buttons happen before the first await, so the render
    // triggered by the click's await already shows them.
    _busy = true;
    _progressMessage = progressMessage;
    try
    {
        // The returned count is shown as is. It can differ from the number of targets.
        var updated = await op();
        Snackbar.Success($"{successMessage}（更新: {updated} 件）");
        LogAccountAudit(auditAction, auditTargets, true);
        // The selection is cleared only on success. On failure it stays, so the action can be
        // retried.
        _selectedItems = new HashSet<AdminUserListItem>();
    }
    catch (Exception ex)
    {
        Logger.LogError(ex, "事業所権限の一括操作でエラー");
        Snackbar.Error("処理でエラーが発生しました。");
        // Failures are also written to the usage log with the full target list.
        LogAccountAudit(auditAction, auditTargets, false);
    }
    finally
    {
        _busy = false;
        _progressMessage = null;
    }
  }

  // ---- 行操作 (1 アカウント) ----

  private async Task ToggleAdminSingle(AdminUserListItem item)
  {
        // The user's own admin rights cannot be revoked. Granting them to one's own non-admin
        // account is allowed, and the grid cell is disabled for the same case.
        if (item.IsAdmin && item.IsOwn)
        {
            await MsgBox.Warning("自分自身の管理者権限は解除できません。", "警告");
            return;
        }
        // The current IsAdmin value picks the direction: true revokes, false grants.
        if (item.IsAdmin)
        {
            if (!await ConfirmBulk("管理者解除", $"{item.DisplayName} の管理者権限を解除します。", new[] { item },
                                   MessageBoxType.Warning, "実行")) return;
            // The row flips only when RunBulk reports success. No change event is broadcast for
            // admin changes.
            if (await RunBulk(() => AdminAuth.RevokeAdminAsync(new[] { item.UserId }), "管理者権限を解除しました。", "管理者権限を解除中...",
                AccountActionKind.RevokeAdmin, new[] { item })) item.IsAdmin = false;
            return;
        }
        // The grant path mirrors the revoke path with the grant service call and the grant audit
        // action.
        if (!await ConfirmBulk("管理者付与", $"{item.DisplayName} に管理者権限を付与します。", new[] { item },
                               MessageBoxType.Warning, "実行")) return;
        if (await RunBulk(() => AdminAuth.GrantAdminAsync(new[] { item.UserId }), "管理者権限を付与しました。", "管理者権限を付与中...",
            AccountActionKind.GrantAdmin, new[] { item })) item.IsAdmin = true;
  }

  /// <summary>行の二段階認証 ON/OFF。成功時に対象行の列値を更新する。</summary>
  private async Task ToggleMfaSingle(AdminUserListItem item)
  {
        // A null state means the two-factor setting is unknown for this row. Nothing is done, and
        // the cell shows "-" with no button.
        if (!item.IsMfaEnabled.HasValue) return;
        var newValue = !item.IsMfaEnabled.Value;
        // The enable or disable call is chosen from the negated current value. Example:
        // IsMfaEnabled false gives newValue true, and EnableMfaAsync runs.
        Func<Task<AdminActionResult>> op = newValue
            ? () => Mfa.EnableMfaAsync(new[] { item.UserId })
            : () => Mfa.DisableMfaAsync(new[] { item.UserId });
        var successMessage = newValue ? "二段階認証を有効化しました。" : "二段階認証を無効化しました。";
        var progressMessage = newValue ? "二段階認証を有効化中..." : "二段階認証を無効化中...";
        var auditAction = newValue ? AccountActionKind.EnableMfa : AccountActionKind.DisableMfa;
        if (await RunBulk(op, successMessage, progressMessage, auditAction, new[] { item }))
        {
            item.IsMfaEnabled = newValue;
            // The broadcast kind matches the strings that ApplyDiff handles, so other pages patch
            // the row without reloading.
            await BroadcastListChangedAsync(newValue ? "TwoFactorEnabled" : "TwoFactorDisabled", new[] { item.UserId });
        }
  }

  // ---- ヘルパー ----

  /// <summary>行の差分変更を接続中の他の管理者画面へ fan-out する。
  /// 本処理は成功済みで、通知は付加的な効果 → 失敗してもユーザー操作の成功表示は維持し警告ログのみ出す。</summary>
  private async Task BroadcastListChangedAsync(string changeKind, IEnumerable<UserId> userIds)
  {
        try
        {
            // The event carries this tenant's CustomerId, which receivers compare in
            // OnUserListChanged. The timestamp is in UTC.
            await Notifier.BroadcastUserListChangedAsync(new UserListChangedEvent(
                CustomerId: AppSettings.CustomerId,
                ChangedAt: DateTime.UtcNow,
                ChangeKind: changeKind,
                AffectedUserIds: userIds.ToList()));
        }
        catch (Exception ex)
        {
            // A broadcast failure is logged as a warning only. The local change and its success
            // snackbar stand.
            Logger.LogWarning(ex, "UserListChanged の fan-out に失敗 ChangeKind={Kind}", changeKind);
        }
    }

  /// <summary>
  /// Shows a message box listing the targets and returns true only when the confirm button was
  /// chosen.
  /// </summary>
  private async Task<bool> ConfirmBulk(string title, string message, IReadOnlyList<AdminUserListItem> targets,
                                       MessageBoxType messageBoxType = MessageBoxType.Warning, string confirmLabel = "実行")
  {
    // 対象明細は「表示名 | メール」を 1 行ずつ表示する。
    var opts = new Lanletro.Shared.Models.MessageBoxOptions
    {
        Type = messageBoxType,
        IconType = messageBoxType == MessageBoxType.Error ? MessageBoxIconType.Error : MessageBoxIconType.Warning,
        Title = title,
        Message = Lanletro.Shared.Messages.MsgMarkup.FromText(message),
        Detail = BuildTargetDetail(targets),
        YesButtonText = confirmLabel,
        CancelButtonText = "キャンセル",
        DefaultFocusButton = MessageBoxResult.Cancel,
    };
    // Any result other than Yes, including a dismissal, counts as cancel. Focus starts on Cancel.
    return await MsgBox.ShowCustom(opts) == MessageBoxResult.Yes;
  }

  /// <summary>
  /// Builds one "name | mail" line per target as raw HTML for the message box detail area.
  /// </summary>
  private static MarkupString BuildTargetDetail(IReadOnlyList<AdminUserListItem> targets)
  {
        // A null or empty list yields empty markup, so the box shows no detail.
        if (targets == null || targets.Count == 0) return new MarkupString(string.Empty);
        var sb = new StringBuilder();
        foreach (var t in targets)
        {
            // The values are HTML-encoded because MarkupString is emitted unescaped. Example: a
            // name of "<b>" becomes "&lt;b&gt;" and shows as text.
            sb.Append("<div>")
              .Append(WebUtility.HtmlEncode(t.DisplayName))
              .Append(" | ")
              .Append(WebUtility.HtmlEncode(t.Mail))
              .Append("</div>");
        }
        return new MarkupString(sb.ToString());
  }

  /// <summary>
  /// 単体操作 + 一括操作の汎用ランナー。auditAction 指定時は成否に応じた監査ログを記録する。
  /// </summary>
  private async Task<bool> RunBulk(
      Func<Task<AdminActionResult>> op,
      string successMessage,
      string? progressMessage = null,
      AccountActionKind? auditAction = null,
      IReadOnlyList<AdminUserListItem>? auditTargets = null)
  {
    // Shared by the bulk and single-row actions. _busy and _progressMessage are set before
    // awaiting and always cleared in finally.
    _busy = true;
    _progressMessage = progressMessage;
    try
    {
        // An exception from the operation goes to the catch block. A failed result goes to the
        // error branch.
        var result = await op();
        if (result.Success)
        {
            // The snackbar shows the service's AffectedCount, which can differ from the number of
            // targets.
            Snackbar.Success($"{successMessage}（対象: {result.AffectedCount}）");
            if (auditAction.HasValue)
                LogAccountAudit(auditAction.Value, auditTargets, true);
            return true;
        }
        // The service's own error message is shown when present, otherwise a generic one.
        Snackbar.Error(result.ErrorMessage ?? "処理に失敗しました。");
        if (auditAction.HasValue)
            LogAccountAudit(auditAction.Value, auditTargets, false);
        return false;
    }
    catch (Exception ex)
    {
        // An exception is reported the same way as a failed result, and the audit is marked Failed
        // when an action kind is given.
        Logger.LogError(ex, "一括操作でエラー");
        Snackbar.Error("処理でエラーが発生しました。");
        if (auditAction.HasValue)
            LogAccountAudit(auditAction.Value, auditTargets, false);
        return false;
    }
    finally
    {
        // Runs on every path, so the overlay disappears and the buttons are re-enabled.
        _busy = false;
        _progressMessage = null;
    }
  }

  /// <summary>アカウント操作を利用ログに記録し、対象 UserId をデバッグログに出す。</summary>
  private void LogAccountAudit(
      AccountActionKind action,
      IReadOnlyList<AdminUserListItem>? targets,
      bool success)
  {
    // The usage log gets only the action, the count and the outcome. A null target list counts as
    // 0.
    UsageLog.AccountAction(
        action,
        count: targets?.Count ?? 0,
        outcome: success ? ActionOutcome.Success : ActionOutcome.Failed);
    // User IDs go to the debug log only, and only when there is at least one target.
    if (targets != null && targets.Count > 0)
        Logger.LogDebug("アカウント操作の対象 UserId: {UserIds}", string.Join(",", targets.Select(t => t.UserId)));
  }

  /// <summary>
  /// Opens the manual URL through LaunchService. The method returns void, so the launch is not
  /// awaited here.
  /// </summary>
  private void OpenPdfAsync(MouseEventArgs args)
      => LaunchService.LaunchAsync(LaunchTarget.Url(ManualPdfUrl));

    // ---- 画面レイアウト ----

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The guard is rendered first, outside the page's root div.
        builder.OpenComponent<AdminRevokedGuard>(0);
        builder.CloseComponent();

        // The id must equal ListRootSelector without its '#', because the cursor and shortcut
        // scripts look up the root by that selector.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "id", "userlist-list-root");
        builder.AddAttribute(3, "class", "userlist-page");
        builder.AddAttribute(4, "data-cursor-select", "1");

        // ヘッダー: ページタイトル + 利用状況 + 事業所権限設定
        builder.OpenComponent<NsPageHeader>(5);
        builder.AddComponentParameter(6, "Title", "アカウント管理");
        builder.AddComponentParameter(7, "Icon", IconKey.Account);
        // The header's right side holds the usage text, a spacer and the all-users
        // office-permission button.
        builder.AddAttribute(8, "RightContent", (RenderFragment)(header =>
        {
            header.OpenElement(9, "div");
            header.AddAttribute(10, "class", "userlist-header-right");
            header.OpenComponent<MudText>(11);
            header.AddComponentParameter(12, "Typo", Typo.body2);
            header.AddComponentParameter(13, "Color", Color.Secondary);
            // Usage counts every loaded row, not only the filtered ones. Example: 12 rows and a
            // limit of 20 show 12/20 while the search shows 3.
            header.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                text.AddContent(15, $"アカウント利用状況: {_rows.Count}/{_accountLimit}")));
            header.CloseComponent();
            header.AddMarkupContent(16, "<div class=\"userlist-header-spacer\"></div>");
            header.OpenComponent<NsButton>(17);
            header.AddComponentParameter(18, "Text", "事業所権限設定");
            header.AddComponentParameter(19, "Glyph", OfficeGlyph);
            header.AddComponentParameter(20, "IconColor", "#FFFFFF");
            header.AddComponentParameter(21, "ButtonType", ButtonType.Button);
            // The button is disabled during both loading and operations.
            header.AddComponentParameter(22, "Disabled", _busy || _loading);
            header.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenGallenoPermissionAsync));
            header.CloseComponent();
            header.CloseElement();
        }));
        builder.CloseComponent();

        // ツールバー: 検索
        builder.OpenElement(24, "div");
        // This class matches the toolbar selector given to NsListShortcutController.
        builder.AddAttribute(25, "class", "userlist-toolbar");
        builder.OpenComponent<NsFilterKeyword>(26);
        builder.AddComponentParameter(27, "Value", _searchText);
        // A null value is stored as empty, which makes FilteredRows return all rows.
        builder.AddComponentParameter(28, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => _searchText = v ?? string.Empty));
        builder.AddComponentParameter(29, "Mode", _searchMode);
        builder.AddComponentParameter(30, "ModeChanged",
            EventCallback.Factory.Create<NsKeywordMode>(this, m => _searchMode = m));
        builder.AddComponentParameter(31, "MaxWidth", "24rem");
        builder.AddComponentParameter(32, "Placeholder", "検索");
        builder.CloseComponent();
        builder.AddMarkupContent(33, "<div class=\"userlist-toolbar-spacer\"></div>");
        builder.CloseElement();

        // グリッド
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "userlist-grid-area");
        // This id must match GridRootSelector. The cursor controller and the JS sort UI both find
        // the grid by it.
        builder.AddAttribute(36, "id", "userlist-grid-host");
        // The tab index makes the host focusable, so arrow keys, Enter and Space reach the cursor
        // script.
        builder.AddAttribute(37, "tabindex", "0");
        builder.AddAttribute(38, "style", "outline:none;");

        builder.OpenComponent<NsLoading>(39);
        // Shown while _loading is true, including after a failed admin check, when nothing ever
        // clears it.
        builder.AddComponentParameter(40, "Visible", _loading);
        builder.AddComponentParameter(41, "Message", "読み込み中...");
        builder.AddComponentParameter(42, "MessageColor", Color.Default);
        builder.AddComponentParameter(43, "ScrimOpacity", (double?)0.7);
        builder.CloseComponent();

        builder.OpenComponent<NsSpreadDataGrid<AdminUserListItem>>(44);
        // FilteredRows is evaluated on every render. While a search is active it builds a new list
        // each time.
        builder.AddComponentParameter(45, "Items", (IEnumerable<AdminUserListItem>)FilteredRows);
        builder.AddComponentParameter(46, "MultiSelection", true);
        // A row click does not select the row. Selection changes come from the checkboxes and the
        // cursor script's callbacks.
        builder.AddComponentParameter(47, "SelectOnRowClick", false);
        builder.AddComponentParameter(48, "RecordCursor", true);
        // The row key is the UserId string, the same key FindByKey matches when the cursor script
        // calls back.
        builder.AddComponentParameter(49, "RowKey", (Func<AdminUserListItem, string>)(r => (string)r.UserId));
        builder.AddComponentParameter(50, "Hover", true);
        builder.AddComponentParameter(51, "Dense", true);
        builder.AddComponentParameter(52, "Striped", true);
        builder.AddComponentParameter(53, "SortMode", SortMode.Multiple);
        builder.AddComponentParameter(54, "ShowColumnOptions", false);
        builder.AddComponentParameter(55, "FixedHeader", true);
        builder.AddComponentParameter(56, "Height", "100%");
        builder.AddComponentParameter(57, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(58, "Class", "userlist-grid ns-grid-sortui");
        // The selection is bound both ways: the grid gets the current set and replaces the field
        // when its checkboxes change.
        builder.AddComponentParameter(59, "SelectedItems", _selectedItems);
        // The grid's set is stored as is. Later cursor toggles copy it before changing it.
        builder.AddComponentParameter(60, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<AdminUserListItem>>(this, items => _selectedItems = items));
        builder.AddAttribute(61, "ColumnDefinitions", (RenderFragment)(columns =>
        {
            AddTextColumn(columns, 62, "AU0001", "表示名", "DisplayName", r => r.DisplayName, x => x.DisplayName);
            AddTextColumn(columns, 63, "AU0002", "メール", "Mail", r => r.Mail, x => x.Mail);
            // A null MachineName displays as empty. The sort key uses the raw value.
            AddTextColumn(columns, 64, "AU0003", "紐付け対象", "MachineName", r => r.MachineName ?? string.Empty, x => x.MachineName!);
        }));
        builder.AddAttribute(65, "TrailingColumns", (RenderFragment)(columns =>
        {
            // 管理者 (行ごとの付与 / 解除)
            columns.OpenComponent<TemplateColumn<AdminUserListItem>>(66);
            columns.AddComponentParameter(67, "Title", "管理者");
            columns.AddComponentParameter(68, "Sortable", (bool?)true);
            // Sorting groups by the boolean, with false before true in ascending order.
            columns.AddComponentParameter(69, "SortBy", (Func<AdminUserListItem, object>)(x => x.IsAdmin));
            columns.AddComponentParameter(70, "Resizable", (bool?)true);
            columns.AddAttribute(71, "CellTemplate", (RenderFragment<CellContext<AdminUserListItem>>)(context => cell =>
            {
                cell.OpenComponent<MudIconButton>(72);
                cell.AddComponentParameter(73, "Icon", context.Item.IsAdmin ? AdminOnGlyph : AdminOffGlyph);
                cell.AddComponentParameter(74, "Color", context.Item.IsAdmin ? Color.Primary : Color.Default);
                cell.AddComponentParameter(75, "Size", Size.Small);
                // && binds tighter than ||. This is _busy or (own and admin). Example: the own
                // account that is not an admin is enabled when not busy.
                cell.AddComponentParameter(76, "Disabled", _busy || context.Item.IsOwn && context.Item.IsAdmin);
                cell.AddComponentParameter(77, "aria-label", "管理者切替");
                cell.AddComponentParameter(78, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAdminSingle(context.Item)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // 二段階認証 (行ごとの ON / OFF、未取得は "-")
            columns.OpenComponent<TemplateColumn<AdminUserListItem>>(79);
            columns.AddComponentParameter(80, "Title", "二段階認証");
            columns.AddComponentParameter(81, "Sortable", (bool?)true);
            // An unknown state sorts together with disabled.
            columns.AddComponentParameter(82, "SortBy", (Func<AdminUserListItem, object>)(x => x.IsMfaEnabled ?? false));
            columns.AddComponentParameter(83, "Resizable", (bool?)true);
            columns.AddAttribute(84, "CellTemplate", (RenderFragment<CellContext<AdminUserListItem>>)(context => cell =>
            {
                // A null state renders a dash and returns before any button is built, so
                // ToggleMfaSingle is not reachable for that row.
                if (!context.Item.IsMfaEnabled.HasValue)
                {
                    cell.OpenComponent<MudText>(85);
                    cell.AddComponentParameter(86, "Typo", Typo.body2);
                    cell.AddComponentParameter(87, "Color", Color.Default);
                    cell.AddComponentParameter(88, "aria-label", "二段階認証未取得");
                    cell.AddAttribute(89, "ChildContent", (RenderFragment)(text => text.AddContent(90, "-")));
                    cell.CloseComponent();
                    return;
                }
                var enabled = context.Item.IsMfaEnabled ?? false;
                cell.OpenComponent<MudIconButton>(91);
                cell.AddComponentParameter(92, "Icon", enabled ? LockGlyph : LockOpenGlyph);
                cell.AddComponentParameter(93, "Color", enabled ? Color.Success : Color.Default);
                cell.AddComponentParameter(94, "Size", Size.Small);
                // Unlike the office-permission button, this one ignores _loading and is disabled
                // only while busy.
                cell.AddComponentParameter(95, "Disabled", _busy);
                cell.AddComponentParameter(96, "aria-label", "二段階認証切替");
                cell.AddComponentParameter(97, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleMfaSingle(context.Item)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            // 個別事業所権限設定
            columns.OpenComponent<TemplateColumn<AdminUserListItem>>(98);
            columns.AddComponentParameter(99, "Title", "個別事業所権限設定");
            columns.AddComponentParameter(100, "Sortable", (bool?)false);
            columns.AddComponentParameter(101, "Resizable", (bool?)true);
            columns.AddAttribute(102, "CellTemplate", (RenderFragment<CellContext<AdminUserListItem>>)(context => cell =>
            {
                cell.OpenComponent<MudTooltip>(103);
                cell.AddComponentParameter(104, "Text", "このアカウントの事業所権限を設定");
                cell.AddComponentParameter(105, "Placement", Placement.Right);
                cell.AddAttribute(106, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenComponent<NsButton>(107);
                    tip.AddComponentParameter(108, "Color", Color.Primary);
                    tip.AddComponentParameter(109, "ButtonType", ButtonType.Button);
                    // The per-row office button is disabled during both operations and loading,
                    // like the header's button.
                    tip.AddComponentParameter(110, "Disabled", _busy || _loading);
                    tip.AddComponentParameter(111, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenGallenoPermissionForUserAsync(context.Item)));
                    tip.AddAttribute(112, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<NsIcon>(113);
                        content.AddComponentParameter(114, "Glyph", OfficeGlyph);
                        content.AddComponentParameter(115, "Color", "#FFFFFF");
                        content.CloseComponent();
                    }));
                    tip.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        // Captures the grid instance on render so that OnSortClearRequested can reach InnerGrid.
        builder.AddComponentReferenceCapture(116, grid => _spread = (NsSpreadDataGrid<AdminUserListItem>)grid);
        builder.CloseComponent();
        builder.CloseElement();

        // フッター: 一括操作 + サポート
        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "userlist-footer");
        builder.AddMarkupContent(119, "<div class=\"userlist-bulk-heading\">一括操作</div>");
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "userlist-bulk-row");
        // Every bulk button shares the selection, busy and loading rules in AddBulkButton. Each
        // handler also returns early on an empty selection.
        AddBulkButton(builder, 122, "管理者解除", "管理者解除", RevokeAdminGlyph, BulkRevokeAdmin);
        AddBulkButton(builder, 123, "二段階認証ON", "二段階認証ON", LockGlyph, BulkEnableMfa);
        AddBulkButton(builder, 124, "二段階認証OFF", "二段階認証OFF", LockOpenGlyph, BulkDisableMfa);
        AddBulkButton(builder, 125, "紐付け解除", "紐付け解除", LinkOffGlyph, BulkRemoveLink);
        AddBulkButton(builder, 126, "アカウント削除", "アカウント削除", PersonRemoveGlyph, BulkDeleteAccount);
        builder.AddMarkupContent(127, "<span class=\"userlist-bulk-sep\"></span>");
        // A separator splits the account actions from the office-permission actions.
        AddBulkButton(builder, 128, "全事業所の権限を付与", "事業所権限付与", AddOfficeGlyph, BulkGrantAllOffices);
        AddBulkButton(builder, 129, "全事業所の権限を解除", "事業所権限解除", RevokeOfficeGlyph, BulkRevokeAllOffices);
        builder.AddMarkupContent(130, "<div class=\"userlist-footer-spacer\"></div>");
        AddSupportButton(builder, 131, "管理者用メニュー操作説明書を開く", IconKey.Manual,
            EventCallback.Factory.Create<MouseEventArgs>(this, OpenPdfAsync));
        // The refresh button calls ReloadAsync directly. It reloads rows and the limit and clears
        // the selection.
        AddSupportButton(builder, 132, "更新", IconKey.Refresh,
            EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.CloseElement();
        builder.CloseElement();

        // Closes the root div. The progress overlay below sits outside the list root.
        builder.CloseElement();

        // The overlay is visible whenever _progressMessage is non-null. Current, Total and
        // TargetLabel are filled only during a bulk delete.
        builder.OpenComponent<NsProgressOverlay>(133);
        builder.AddComponentParameter(134, "Visible", _progressMessage != null);
        builder.AddComponentParameter(135, "Message", _progressMessage);
        builder.AddComponentParameter(136, "Current", _progressCurrent);
        builder.AddComponentParameter(137, "Total", _progressTotal);
        builder.AddComponentParameter(138, "TargetLabel", _progressTargetLabel);
        builder.CloseComponent();
    }

    // 表示専用のテキスト列 (編集不可)
    private static void AddTextColumn(RenderTreeBuilder builder, int sequence, string itemId, string title, string fieldName,
                                      Func<AdminUserListItem, string> get, Func<AdminUserListItem, object> sortBy)
    {
        // A region scopes the sequence numbers inside it. The helper can therefore be called once
        // per column with the same inner numbers 0 to 6.
        builder.OpenRegion(sequence);
        builder.OpenComponent<NsGridTextColumn<AdminUserListItem>>(0);
        builder.AddComponentParameter(1, "ItemId", itemId);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "FieldName", fieldName);
        builder.AddComponentParameter(4, "Get", get);
        // No cell in these columns is ever editable, whatever the edit context.
        builder.AddComponentParameter(5, "EditableWhen", (Func<NsGridEditContext<AdminUserListItem>, bool>)(_ => false));
        builder.AddComponentParameter(6, "SortBy", sortBy);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // フッターの一括操作ボタン (選択がない / 処理中は無効)
    private void AddBulkButton(RenderTreeBuilder builder, int sequence, string tooltip, string label, string glyph, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddComponentParameter(2, "Placement", Placement.Right);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<NsButton>(4);
            tip.AddComponentParameter(5, "Variant", Variant.Outlined);
            tip.AddComponentParameter(6, "Color", Color.Default);
            tip.AddComponentParameter(7, "ButtonType", ButtonType.Button);
            // Bulk buttons need a selection and no running operation or load.
            tip.AddComponentParameter(8, "Disabled", !_hasSelection || _busy || _loading);
            tip.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tip.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(11, "span");
                content.AddAttribute(12, "class", "userlist-bulk-btn");
                content.OpenComponent<NsIcon>(13);
                content.AddComponentParameter(14, "Glyph", glyph);
                content.AddComponentParameter(15, "Color", FooterIconColor);
                content.AddComponentParameter(16, "Size", "1.125rem");
                content.CloseComponent();
                content.OpenElement(17, "span");
                content.AddAttribute(18, "class", "userlist-bulk-label");
                content.AddContent(19, label);
                content.CloseElement();
                content.CloseElement();
            }));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // フッターのサポートボタン (説明書 / 更新。処理中は無効)
    private void AddSupportButton(RenderTreeBuilder builder, int sequence, string tooltip, IconKey icon, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddComponentParameter(2, "Placement", Placement.Right);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<NsButton>(4);
            tip.AddComponentParameter(5, "Variant", Variant.Outlined);
            tip.AddComponentParameter(6, "Color", Color.Default);
            tip.AddComponentParameter(7, "ButtonType", ButtonType.Button);
            // Support buttons ignore the selection and are disabled only while busy or loading.
            tip.AddComponentParameter(8, "Disabled", _busy || _loading);
            tip.AddComponentParameter(9, "OnClick", onClick);
            tip.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<NsIcon>(11);
                content.AddComponentParameter(12, "IconKey", icon);
                content.AddComponentParameter(13, "Color", FooterIconColor);
                content.CloseComponent();
            }));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
