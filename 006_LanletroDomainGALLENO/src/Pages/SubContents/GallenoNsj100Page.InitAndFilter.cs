/*
 * Drives the office master list page: it wires its services, builds the legacy print menu and the
 * record-cursor and shortcut controllers, checks admin status, subscribes to change events and
 * loads the list. All offices are held in _allOffices, and a set of filter fields is combined in
 * MatchesFilter; ApplyFilter rebuilds _displayItems from them. The filter dialog edits a copy of
 * those fields, and only OK or Clear writes them back, re-filters and logs a summary. Master
 * changes, successful copies, admin-status changes and authority changes all reload the list
 * through InvokeAsync, so the work runs on the renderer's context. Closing days and calculation
 * classes are matched through dictionaries keyed by the office SEQ, built from raw rows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Components.ContextMenu;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Galleno;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Enums.NsModal;
using Lanletro.Shared.Export;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.ManualMode;
using Lanletro.Shared.Messages;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;

namespace Lanletro.Domain.GALLENO.Pages.SubContents
{
    // 顧問先マスタ(NSJ100)
    public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Each dependency is resolved by the component container before OnInitialized runs;
        /// default! only suppresses the nullable warning, so none of these may be used from a
        /// constructor.
        /// </summary>
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private INsModalService NsModal { get; set; } = default!;
        [Inject] private IOfficeService OfficeService { get; set; } = default!;
        [Inject] private IPayrollSystemGroupService PayrollSystemGroupService { get; set; } = default!;
        [Inject] private IStaticMasterCache MasterCache { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
        [Inject] private ISubWindowService SubWindow { get; set; } = default!;
        [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
        [Inject] private IOfficeCreateIntent OfficeCreateIntent { get; set; } = default!;
        [Inject] private ILogger<GallenoNsj100Page> Logger { get; set; } = default!;
        [Inject] private IUsageLog UsageLog { get; set; } = default!;
        [Inject] private ILaunchService LaunchService { get; set; } = default!;
        [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = default!;
        [Inject] private IGallenoCopyNotificationCoordinator GallenoCopyNotifications { get; set; } = default!;
        [Inject] private IAdminStatusProvider AdminStatus { get; set; } = default!;
        [Inject] private IManualDisplayMode ManualDisplay { get; set; } = default!;
        [Inject] private INotificationHubClient NotificationHub { get; set; } = default!;
        [Inject] private IOfficeAuthorityHubClient OfficeAuthorityHub { get; set; } = default!;
        [Inject] private ISessionTokenService SessionToken { get; set; } = default!;
        [Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
        [Inject] private IExportService ExportService { get; set; } = default!;

        // 行選択系のモード中か(通常・一括変更以外)
        private bool IsSelectMode =>
            _mode != NsListSelectMode.None && _mode != NsListSelectMode.Bulk;

        /// <summary>
        /// Runs before OnInitializedAsync, so the print menu, the cursor and the shortcut
        /// controllers exist before LoadAsync fills the list.
        /// </summary>
        protected override void OnInitialized()
        {
            // Subscribing here, ahead of the TryConsume check in OnInitializedAsync, covers both
            // cases: a request pending before the page opened is taken there, and later ones
            // arrive through OnOfficeCreateRequested.
            OfficeCreateIntent.CreateRequested += OnOfficeCreateRequested;

            // 旧システムの帳票は確認後に外部アプリを起動する
            NsContextMenuItemData PrintItem(string text, string appId) => new()
            {
                Text = text,
                OnClick = async () =>
                {
                    // Any answer other than Yes, including closing the box, returns without
                    // launching the external app.
                    if (await MsgBox.ShowCustom(LegacyPrintConfirmOptions) != MessageBoxResult.Yes) return;
                    await LaunchService.LaunchAsync(LaunchTarget.App(appId, null));
                },
            };
            // Capacity 5 matches the five entries; each entry pairs a menu label with the app id
            // passed to LaunchService.
            _printMenuItems = new List<NsContextMenuItemData>(5)
            {
                PrintItem("事業所台帳管理", "SHAA02"),
                PrintItem("事業所一覧表", "SHAB01"),
                PrintItem("業務管理一覧表", "SHAB02"),
                PrintItem("社保新規適用事業所調査票", "SHAB03"),
                PrintItem("宛名ラベル印刷", "SHAC01"),
            };

            // InitialKey is a delegate, so it reads _displayItems each time the controller asks,
            // and it yields null while the filtered list is empty.
            _cursor = new NsRecordCursorController(JS, new NsRecordCursorOptions
            {
                ListRootSelector = ListRootSelector,
                GridRootSelector = GridRootSelector,
                ExecButtonSelector = ExecButtonSelector,
                InitialKey = () => _displayItems.FirstOrDefault()?.事業所コード,
                OnActivate = OnRecordActivateAsync,
                OnCheckMove = ApplyRecordCheckMove,
                OnToggle = ApplyRecordToggle,
            });
            // OnListHotkey acts only on filter, new and permission; any other action string,
            // search included, falls through its switch without effect there.
            _shortcuts = new NsListShortcutController(JS, ListRootSelector, ".ns-fkw-collapsible",
                new[] { "search", "filter", "new", "permission" }, OnListHotkey);
        }

        protected override async Task OnInitializedAsync()
        {
            // If a create request is already pending, the new-office window opens with a null
            // argument before the list is loaded.
            if (OfficeCreateIntent.TryConsume())
                await OpenOfficeWindow(null);
            ChangeNotifier.Changed += OnMasterChanged;
            GallenoCopyNotifications.Completed += OnGallenoCopyCompleted;
            // A failed admin check is not fatal: the page falls back to non-admin, logs a warning,
            // shows a snackbar, and still subscribes and loads.
            try
            {
                _isAdmin = await AdminStatus.IsCurrentUserAdminAsync();
            }
            catch (Exception e)
            {
                _isAdmin = false;
                Logger.LogWarning(e, "管理者判定に失敗。非管理者として表示します (一覧の取得と権限のライブ反映は継続)");
                SnackbarPresets.AdminStatusUnavailable(Snackbar);
            }
            // These subscriptions come after _isAdmin is settled, so the demotion check in
            // OnAdminStatusChanged compares against the startup value.
            NotificationHub.OnAdminStatusChanged += OnAdminStatusChanged;
            OfficeAuthorityHub.OnOfficeAuthorityChanged += OnOfficeAuthorityChanged;
            ManualDisplay.Changed += OnManualDisplayChanged;
            // LoadAsync runs last, after every subscription, so a change raised during the first
            // load still schedules its own reload.
            await LoadAsync();
        }

        /// <summary>
        /// The event can be raised off the renderer's context, so the re-render is marshalled
        /// through InvokeAsync.
        /// </summary>
        private void OnManualDisplayChanged()
            => InvokeAsync(StateHasChanged);

        /// <summary>
        /// new is refused unless _mode is None, so a new-office window cannot open during a select
        /// or bulk mode; permission is refused for non-admins, the same guard
        /// OpenPermissionDialogAsync repeats.
        /// </summary>
        private async Task OnListHotkey(string action)
        {
            switch (action)
            {
                case "filter":
                    await OpenFilterDialogAsync();
                    break;
                case "new":
                    if (_mode != NsListSelectMode.None) break;
                    await OpenOfficeWindow(null);
                    break;
                case "permission":
                    if (_isAdmin) await OpenPermissionDialogAsync();
                    break;
            }
        }

        /// <summary>
        /// Every master change triggers a full reload, whatever the message says; the message
        /// argument is not read.
        /// </summary>
        private void OnMasterChanged(string message)
            => InvokeAsync(async () =>
            {
                await LoadAsync();
                StateHasChanged();
            });

        // コピー成功時のみ一覧を再読込
        private void OnGallenoCopyCompleted(GallenoCopyCompletedEvent e)
        {
            if (!e.Success) return;
            // The reload and re-render run through InvokeAsync because the completion event may
            // come from outside the renderer's context.
            InvokeAsync(async () =>
            {
                await LoadAsync();
                StateHasChanged();
            });
        }

        /// <summary>
        /// TryConsume is checked again inside InvokeAsync, so a request already taken by
        /// OnInitializedAsync does not open a second window.
        /// </summary>
        private void OnOfficeCreateRequested()
            => InvokeAsync(async () =>
            {
                if (OfficeCreateIntent.TryConsume())
                {
                    await OpenOfficeWindow(null);
                    StateHasChanged();
                }
            });

        // 顧問先締日マスタ(NSJ102)を正とする。
        // 締日選択肢のSEQ判定と同じ元データ(GetAllAsync)から組み立てて整合させる。
        private void BuildClosingDayMap(
            IReadOnlyList<OfficeClosingDay> rows)
        {
            // The map is rebuilt from scratch on each call, and the SEQ is cast to int. Example:
            // rows (7,"15"), (7,"20"), (7,"15"), (8,"") give {7:{"15","20"}}. The duplicate
            // collapses in the set, and the empty row means office 8 gets no entry.
            // MatchesClosingDay therefore rejects office 8 whenever _close is non-empty.
            _closingDaysByOffice =
                new Dictionary<int, HashSet<string>>();
            foreach (var x in rows)
            {
                if (string.IsNullOrEmpty(x.締日)) continue;
                if (!_closingDaysByOffice.TryGetValue(
                        (int)x.事業所SEQ, out var s))
                {
                    s = new HashSet<string>();
                    _closingDaysByOffice[(int)x.事業所SEQ] = s;
                }
                s.Add(x.締日);
            }
        }

        // 計算区分も同様に NSJ113 の生行から組み立てる
        // (その事業所に有効明細を持つ計算区分)。
        private void BuildCalcClassMap(
            IReadOnlyList<OfficeCalcClassification> rows)
        {
            // Today's date is passed in, so the result is fixed to the day of this call until the
            // next build. The per-office lookup and the dialog's option list come from the same
            // call.
            var m = CalcClassificationMap.Build(rows, DateTime.Today);
            _calcClassByOffice = m.ByOffice;
            _calcOptions = m.Options;
        }

        // ====== フィルタ設定ダイアログ ======
        private int _activeFilterCount =>
            (string.IsNullOrWhiteSpace(_searchText) ? 0 : 1) +
            (string.IsNullOrEmpty(_bizType) ? 0 : 1) +
            (string.IsNullOrEmpty(_kyCalc) ? 0 : 1) +
            (string.IsNullOrEmpty(_payInput) ? 0 : 1) +
            (string.IsNullOrEmpty(_nencho) ? 0 : 1) +
            (string.IsNullOrEmpty(_yukyu) ? 0 : 1) +
            (string.IsNullOrEmpty(_kenpo) ? 0 : 1) +
            (string.IsNullOrEmpty(_konen) ? 0 : 1) +
            (string.IsNullOrEmpty(_kenpoUnion) ? 0 : 1) +
            (string.IsNullOrEmpty(_kikin) ? 0 : 1) +
            (string.IsNullOrEmpty(_close) ? 0 : 1) +
            (string.IsNullOrEmpty(_calc) ? 0 : 1) +
            (NsFilter.DateActive(_kenpoDateOp, _kenpoDateFrom, _kenpoDateTo) ? 1 : 0) +
            (NsFilter.DateActive(_konenDateOp, _konenDateFrom, _konenDateTo) ? 1 : 0);

        // フィルタボタンのホバー。
        // 適用中の条件を日本語で列挙し、最後に検索結果件数を示す。
        // (改行文字で行送りする)
        private string FilterTooltip
        {
            // Lines follow a fixed order, and a describer result of null is skipped. The
            // result-count line is added only when at least one condition line exists, so with no
            // active condition the tooltip is an empty string. Example: search text "abc" plus a
            // kenpo value gives three lines: search, kenpo and the count.
            get
            {
                var p = new List<string>();
                if (!string.IsNullOrWhiteSpace(_searchText))
                    p.Add($"検索({NsFilter.ModeLabel(_searchMode)}): {_searchText}");
                var s1 = NsFilter.DescribeSelect("事業形態", _bizType, false, BizTypeLabel);
                if (s1 is not null) p.Add(s1);
                var s2 = NsFilter.DescribeSelect("給与計算", _kyCalc, false, KyCalcLabel);
                if (s2 is not null) p.Add(s2);
                var s3 = NsFilter.DescribeSelect("賃金入力", _payInput, _payInputNot, PayInputLabel);
                if (s3 is not null) p.Add(s3);
                var s4 = NsFilter.DescribeSelect("年末調整", _nencho, false, NenchoLabel);
                if (s4 is not null) p.Add(s4);
                var s5 = NsFilter.DescribeSelect("有給管理", _yukyu, false, x => PaidLeaveMngLabel(x));
                if (s5 is not null) p.Add(s5);
                var s6 = NsFilter.DescribeSelect("健保適用区分", _kenpo, _kenpoNot, KenpoLabel);
                if (s6 is not null) p.Add(s6);
                var d6 = NsFilter.DescribeDate("健保適用年月日", _kenpoDateOp, _kenpoDateFrom, _kenpoDateTo);
                if (d6 is not null) p.Add(d6);
                // Union and fund names are shown as stored, through an identity label.
                var s7 = NsFilter.DescribeSelect("健康保険組合", _kenpoUnion, false, x => x);
                if (s7 is not null) p.Add(s7);
                var s8 = NsFilter.DescribeSelect("厚年適用区分", _konen, _konenNot, KonenLabel);
                if (s8 is not null) p.Add(s8);
                var d8 = NsFilter.DescribeDate("厚年適用年月日", _konenDateOp, _konenDateFrom, _konenDateTo);
                if (d8 is not null) p.Add(d8);
                var s9 = NsFilter.DescribeSelect("厚年基金団体", _kikin, false, x => x);
                if (s9 is not null) p.Add(s9);
                var s10 = NsFilter.DescribeSelect("計算区分", _calc, false, CalcLabel);
                if (s10 is not null) p.Add(s10);
                var s11 = NsFilter.DescribeSelect("締め日", _close, false, CloseLabel);
                if (s11 is not null) p.Add(s11);
                // The count reads _displayItems, so it reflects the last ApplyFilter call.
                if (p.Count > 0)
                    p.Add($"検索結果: {_displayItems.Count()}件");
                // 改行で項目ごとに段落を分ける。
                return string.Join("\n", p);
            }
        }

        private async Task OpenFilterDialogAsync()
        {
            // The dialog edits this copy, not the page fields, so cancelling leaves the current
            // filter untouched. The search text and mode are not part of the model.
            var model = new GallenoNsj100FilterDialog.FilterResult
            {
                BizType = _bizType,
                KyCalc = _kyCalc,
                PayInput = _payInput,
                PayInputNot = _payInputNot,
                Nencho = _nencho,
                Yukyu = _yukyu,
                Kenpo = _kenpo,
                KenpoNot = _kenpoNot,
                Konen = _konen,
                KonenNot = _konenNot,
                KenpoUnion = _kenpoUnion,
                Kikin = _kikin,
                Close = _close,
                Calc = _calc,
                KenpoDateOp = _kenpoDateOp,
                KenpoDateFrom = _kenpoDateFrom,
                KenpoDateTo = _kenpoDateTo,
                KonenDateOp = _konenDateOp,
                KonenDateFrom = _konenDateFrom,
                KonenDateTo = _konenDateTo,
                KenpoDateJapanese = _kenpoDateJapanese,
                KonenDateJapanese = _konenDateJapanese,
            };
            // The unfiltered _allOffices list is passed. Labels go in as delegates, so the dialog
            // renders the same label text as FilterTooltip and the filter matching.
            var fp = new Dictionary<string, object?>
            {
                ["Offices"] = _allOffices,
                ["Model"] = model,
                ["CloseOptions"] = _closeOptions,
                ["CloseLabel"] = (Func<string, string>)CloseLabel,
                ["CalcOptions"] = _calcOptions,
                ["CalcLabel"] = (Func<string, string>)CalcLabel,
                ["BizTypeLabel"] = (Func<string, string>)BizTypeLabel,
                ["KyCalcLabel"] = (Func<string, string>)KyCalcLabel,
                ["PayInputLabel"] = (Func<string, string>)PayInputLabel,
                ["NenchoLabel"] = (Func<string, string>)NenchoLabel,
                ["YukyuLabel"] = (Func<string, string>)(x => PaidLeaveMngLabel(x)),
                ["KenpoLabel"] = (Func<string, string>)KenpoLabel,
                ["KonenLabel"] = (Func<string, string>)KonenLabel,
            };
            // The awaited result decides the branch below: Ok applies the model, otherwise
            // ShouldClearSearch selects the reset, and anything else leaves the filter as it was.
            var result = await NsModal.ShowAsync<GallenoNsj100FilterDialog>(
                new NsModalOptions
                {
                    Title = "フィルタ設定",
                    // 枠強調だけファイルID色。「検索」OKボタンはシステム色を維持する
                    TitleAccentColor = "#416DBF",
                    TitleHelpKey = "一覧_フィルタ設定",
                    TitleHelpPage = ProgramId,
                    Buttons = NsModalButtons.OkCancel,
                    ConfirmText = "検索",
                    ShowCloseButton = false,
                    BackdropClick = true,
                    EnterNav = true,  // 入力中のEnterは次項目へ移動のみ。閉じるのは「検索」OK
                    LeftButtonCtrlDelete = true,  // Ctrl+Delete は左端ボタン(「クリア」)押下と同等

                    // 日付範囲が不正なら検索させない
                    OnConfirmGuard = async () =>
                    {
                        // When no date checker is attached, HasDateErrorsAsync is null and
                        // confirmation proceeds; when it reports errors, an error snackbar is
                        // shown and the guard returns false.
                        var hasErr = model.HasDateErrorsAsync;
                        if (hasErr is not null && await hasErr())
                        {
                            SnackbarPresets.ErrorInputInvalid(Snackbar);
                            return false;
                        }
                        return true;
                    },
                    OnCancel = () => Task.FromResult(true),
                    // 「クリア」は左寄せ独立ボタン。押すと絞り込みを解除する
                    LeftButtonText = "クリア",
                    OnLeftButton = () =>
                    {
                        // Clear only sets a flag on the model; the flag is read after the dialog
                        // returns, in the branch that runs when the result is not Ok.
                        model.ShouldClearSearch = true;
                        return Task.FromResult(true);
                    },
                }, fp);
            // Every edited field is copied back, including KenpoDateJapanese and
            // KonenDateJapanese; _searchText is left as it is.
            if (result == NsModalResult.Ok)
            {
                _bizType = model.BizType;
                _kyCalc = model.KyCalc;
                _payInput = model.PayInput;
                _payInputNot = model.PayInputNot;
                _nencho = model.Nencho;
                _yukyu = model.Yukyu;
                _kenpo = model.Kenpo;
                _kenpoNot = model.KenpoNot;
                _konen = model.Konen;
                _konenNot = model.KonenNot;
                _kenpoUnion = model.KenpoUnion;
                _kikin = model.Kikin;
                _close = model.Close;
                _calc = model.Calc;
                _kenpoDateOp = model.KenpoDateOp;
                _kenpoDateFrom = model.KenpoDateFrom;
                _kenpoDateTo = model.KenpoDateTo;
                _konenDateOp = model.KonenDateOp;
                _konenDateFrom = model.KonenDateFrom;
                _konenDateTo = model.KonenDateTo;
                _kenpoDateJapanese = model.KenpoDateJapanese;
                _konenDateJapanese = model.KonenDateJapanese;
            }
            else if (model.ShouldClearSearch)
            {
                // The reset also clears the search text and mode, which the dialog does not edit;
                // KenpoDateJapanese and KonenDateJapanese keep their values.
                _searchText = "";
                _searchMode = NsKeywordMode.All;
                _bizType = null;
                _kyCalc = null;
                _payInput = null;
                _payInputNot = false;
                _nencho = null;
                _yukyu = null;
                _kenpo = null;
                _kenpoNot = false;
                _konen = null;
                _konenNot = false;
                _kenpoUnion = null;
                _kikin = null;
                _close = null;
                _calc = null;
                _kenpoDateOp = NsCompareOp.None;
                _kenpoDateFrom = null;
                _kenpoDateTo = null;
                _konenDateOp = NsCompareOp.None;
                _konenDateFrom = null;
                _konenDateTo = null;
            }
            else return;  // Esc/×中止はフィルタを変えない
            // Both OK and Clear reach this point, so the list is re-filtered and re-rendered
            // before any message is shown.
            ApplyFilter();
            StateHasChanged();
            // The message appears only when some condition is active and nothing matches. Example:
            // only _kenpo set gives a count of 1, and zero matching offices show the box. After
            // Clear the count is 0, so no box appears.
            if (_activeFilterCount > 0 && !_displayItems.Any())
                await MsgBox.Information(MsgText.NoFilterMatch("事業所"), "確認", null);
            // 画面のフィルタ条件ログ: 「検索」(OK)確定時。条件が1つもなければ送らない
            var fsum = BuildFilterSummary();
            // After Clear the summary is empty, so nothing is logged on that path.
            if (fsum.Length > 0) UsageLog.FilterApplied(MenuId, fsum);
        }

        // 適用中フィルタ条件をログ用に1行化(「項目=値;項目=値」)。
        private string BuildFilterSummary()
        {
            // Pieces are joined in the fixed order below. Example: _bizType "1", _kenpoNot true
            // and _kikin "X" give "biz=1;kenpoNot=true;kikin=true". The search text is not part of
            // this summary.
            var parts = new List<string>();
            // Null or empty values are omitted, so an inactive select adds nothing.
            void add(string key, string? v) { if (!string.IsNullOrEmpty(v)) parts.Add(key + "=" + v); }
            // Flags are written only when true, as "=true".
            void addIf(string key, bool on) { if (on) parts.Add(key + "=true"); }
            add("biz", _bizType); add("kycalc", _kyCalc);
            add("pay", _payInput); addIf("payNot", _payInputNot);
            add("nencho", _nencho); add("yukyu", _yukyu);
            add("kenpo", _kenpo); addIf("kenpoNot", _kenpoNot);
            add("konen", _konen); addIf("konenNot", _konenNot);
            add("calc", _calc); add("close", _close);
            // Union and fund names are logged only as present, never by their values.
            addIf("kenpoUnion", !string.IsNullOrEmpty(_kenpoUnion));
            addIf("kikin", !string.IsNullOrEmpty(_kikin));
            // A date condition counts as present only when NsFilter.DateActive reports it.
            addIf("kenpoDate", NsFilter.DateActive(_kenpoDateOp, _kenpoDateFrom, _kenpoDateTo));
            addIf("konenDate", NsFilter.DateActive(_konenDateOp, _konenDateFrom, _konenDateTo));
            return string.Join(";", parts);
        }

        // 一括変更モード中はフィルタに加えて変更のある行(Dirty)を常に表示
        private IEnumerable<OfficeDto> DisplayRows => _mode == NsListSelectMode.Bulk
            ? _bulkRows.Where(x => IsDirty(x) || MatchesFilter(x))
            : _displayItems;

        /// <summary>
        /// _searchText is never null after this line. SearchUsed is logged at most once per page
        /// instance, on the first non-blank text.
        /// </summary>
        private void OnSearchTextChanged(string? v)
        {
            _searchText = v ?? string.Empty;
            if (!_searchUsedLogged && !string.IsNullOrWhiteSpace(_searchText))
            {
                _searchUsedLogged = true;
                UsageLog.SearchUsed(MenuId);
            }
            ApplyFilter();
        }

        /// <summary>
        /// All conditions in MatchesFilter are joined with &amp;&amp;, so an office must pass every
        /// one, and evaluation stops at the first failure. ToList takes a snapshot, so later field
        /// changes take effect only at the next ApplyFilter call.
        /// </summary>
        private void ApplyFilter()
            => _displayItems = _allOffices.Where(MatchesFilter).ToList();

        // 取得済みの全事業所をクライアント側で絞り込む。
        private bool MatchesFilter(OfficeDto x) =>
            NsFilter.Keyword(_searchText, _searchMode,
                x.事業所コード, x.事業所名称, x.事業所カナ名, x.事業所略称,
                x.事業所カナ略称, x.法人番号, Pref(x.都道府県コード), x.住所1,
                x.住所2, x.住所カナ1, x.住所カナ2, x.電話番号, x.メモ,
                Pref(x.健保_協会支部コード), Nenkin(x.管轄年金事務所コード))
            && NsFilter.Select(x.事業形態区分, _bizType)
            && NsFilter.Select(x.給与計算有無, _kyCalc)
            && NsFilter.Select(x.賃金入力方法区分, _payInput, _payInputNot)
            && NsFilter.Select(x.所得税_年末調整有無, _nencho)
            && NsFilter.Select(x.有給_有給管理区分, _yukyu)
            && NsFilter.Select(x.健保_保険者区分, _kenpo, _kenpoNot)
            && NsFilter.Select(x.厚年_適用区分, _konen, _konenNot)
            && NsFilter.Select(x.健保組合名称, _kenpoUnion)
            && NsFilter.Select(x.基金団体名称, _kikin)
            && NsFilter.DateYmd(x.健保_適用年月日, _kenpoDateOp, _kenpoDateFrom, _kenpoDateTo)
            && NsFilter.DateYmd(x.厚年_適用年月日, _konenDateOp, _konenDateFrom, _konenDateTo)
            && MatchesClosingDay(x)
            && MatchesCalcClass(x)
            && MatchesContractExpiry(x);

        // 契約満期フィルタ
        private bool MatchesContractExpiry(OfficeDto x)
            => Lanletro.Shared.OfficeSelect.OfficeExpiry.Matches(
                _contractExpiry, x.契約満期);

        // 締日フィルタは事業所SEQ→締日集合のインデックスで判定する
        // (Where内で締日一覧を引き直す重い照合を避ける)
        private bool MatchesClosingDay(OfficeDto x)
            => string.IsNullOrEmpty(_close) ||
               _closingDaysByOffice.TryGetValue(
                   (int)x.事業所SEQ, out var s) && s.Contains(_close);

        // 計算区分も同様に事業所SEQ→計算区分集合のインデックスで判定
        private bool MatchesCalcClass(OfficeDto x)
            => string.IsNullOrEmpty(_calc) ||
               _calcClassByOffice.TryGetValue(
                   (int)x.事業所SEQ, out var s) && s.Contains(_calc);

        // ====== 管理者ステータスのライブ反映 ======
        private void OnAdminStatusChanged(AdminStatusChangedEvent e)
            => InvokeAsync(async () =>
            {
                // demoted is true only for an admin-to-non-admin change; a promotion or an
                // unchanged status keeps the current mode.
                var demoted = _isAdmin && !e.IsAdmin;
                _isAdmin = e.IsAdmin;
                // 管理者→ユーザーへの格下げ時は、選択モードを解除して
                // 表示中のメッセージを閉じる
                if (demoted && _mode != NsListSelectMode.None)
                {
                    // Select and bulk modes are cleared only on demotion, and any open message
                    // boxes are dismissed with them.
                    ResetModeState();
                    // Closes whatever message boxes are still open, since they may belong to the
                    // mode just reset.
                    MsgBox.DismissAll();
                }
                // セッショントークンを強制更新(失敗しても続行)
                try { await SessionToken.RefreshAsync(force: true); }
                catch { }
                // カーソルを一覧先頭へ戻してから再読込
                if (_cursor != null) _cursor.CursorKey = null;
                // The cursor key is cleared before this reload, so no key from the earlier list is
                // kept.
                await LoadAsync();
                StateHasChanged();
            });

        // ====== 権限付与のライブ反映 ======
        // 権限の変更通知で一覧を再読込し、可視/不可視の増減に追従する。
        // 管理者は全行を扱えるので再読込不要。
        private void OnOfficeAuthorityChanged(OfficeAuthorityChangedEvent e)
            => InvokeAsync(async () =>
            {
                // An admin returns here with no mode reset and no reload.
                if (_isAdmin) return;
                // 選択モード中は表示リスト切替で選択状態が崩れるため、
                // まずモードを解除してから再読込
                if (_mode != NsListSelectMode.None)
                {
                    // Unlike the admin-status handler, this reset happens for any active mode,
                    // with no demotion check.
                    ResetModeState();
                    MsgBox.DismissAll();
                }
                // カーソルを一覧先頭へ戻してから再読込
                if (_cursor != null) _cursor.CursorKey = null;
                // The reload refreshes which offices a non-admin can see.
                await LoadAsync();
                StateHasChanged();
            });

        // ===== 権限付与(NSK001)へ =====
        private async Task OpenPermissionDialogAsync()
        {
            // The admin check repeats the hotkey guard, because this method may be reached by
            // other paths.
            if (!_isAdmin) return;
            // Only the first selected office's SEQ is passed, or null when nothing is selected.
            var seq = _selectedItems.FirstOrDefault()?.事業所SEQ;
            await DialogService.ShowGallenoPermissionGallenoListAsync(seq);
        }
    }
}
