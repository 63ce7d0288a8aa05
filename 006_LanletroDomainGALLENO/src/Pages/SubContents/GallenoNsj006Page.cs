/*
 * Shows the 取引銀行 records of one office in a grid and lets the user open detail windows, edit many
 * rows at once, import and export. The office comes from Ctx when the page runs in a separate
 * window, otherwise from the shared selection service. LoadAsync fetches rows from
 * ITransBankService and overwrites 銀行名 and 支店名 with names looked up through IFinanceInstService.
 * One _mode field drives the toolbar, grid CSS classes, cursor, footer and which clicks open
 * details. Bulk mode edits clones held in _bulkRows, compares them with _bulkOrig, validates and
 * saves the dirty ones, then reloads. Import runs through a modal whose confirm callback maps,
 * canonicalizes, validates, checks bank and branch existence, writes and reloads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.GALLENO.Services.TransBank;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Export;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Context;
using Lanletro.Shared.Definitions;
using Lanletro.Shared.Services.FinanceInst;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Domain.GALLENO.Services;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>取引銀行一覧（NSJ006 / GALLENO_NSJ006）。galleno-list-grid スコープで統一。</summary>
[Route("/galleno/nsj006")]
public partial class GallenoNsj006Page : NsListPageBase<TransBankDto>
{
    // ---------- 固定値 ----------

    /// <summary>起動メニューID。</summary>
    private const string MenuId = "GALLENO_NSJ006";

    /// <summary>Help ファイル名。</summary>
    private const string HelpPage = "NSJ006";

    /// <summary>項目設定の program 値。</summary>
    private const string ProgramId = "NSJ006";

    /// <summary>SPREAD sections。`sp` + 主テーブル名。</summary>
    private const string ListId = "spTransBankMst";

    /// <summary>
    /// These selectors must match the ids rendered in BuildRenderTree: nsj006-grid-host wraps the
    /// grid, nsj006-list-root is the outer div, and nsj006-exec-host wraps the footer's execute or
    /// export button. GridRootSelector is also passed to every nsGrid JS call and to the grid's
    /// sort UI, so renaming an id on only one side breaks those lookups.
    /// </summary>
    protected override string GridRootSelector => "#nsj006-grid-host";
    /// <summary>
    /// Matches the id given to the outermost div inside the domain frame.
    /// </summary>
    protected override string ListRootSelector => "#nsj006-list-root";
    /// <summary>
    /// Only the Export and default footer branches render an element with this id, so the selector
    /// finds nothing in None or Bulk mode.
    /// </summary>
    protected override string ExecButtonSelector => "#nsj006-exec-host button";

    /// <summary>
    /// Injected properties are assigned by Blazor before any lifecycle method runs, which is why
    /// they can start as null! and are used without null checks.
    /// </summary>
    [Inject] private ISnackbarService Snackbar { get; set; } = null!;
    [Inject] private ISubWindowService SubWindow { get; set; } = null!;
    /// <summary>
    /// Supplies the list, the bulk save and the import write for the selected office.
    /// </summary>
    [Inject] private ITransBankService TransBank { get; set; } = null!;

    /// <summary>金融機関名の解決。</summary>
    [Inject] private IFinanceInstService FinanceInst { get; set; } = null!;
    /// <summary>
    /// Source of the office when Ctx is null; its PropertyChanged event is subscribed in
    /// OnListInitializedAsync and removed in DisposeCoreAsync.
    /// </summary>
    [Inject] private ISelectedGallenoSeqService SelectedGalleno { get; set; } = null!;
    /// <summary>
    /// Passed to the warning shown by LoadAsync when no office is selected.
    /// </summary>
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = null!;
    /// <summary>
    /// Its Changed event reloads the list and shows the message it carries; the handler is removed
    /// on dispose.
    /// </summary>
    [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = null!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = null!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private ILogger<GallenoNsj006Page> Logger { get; set; } = null!;
    /// <summary>
    /// Receives the save action record after a successful bulk save and is passed to the no-office
    /// warning.
    /// </summary>
    [Inject] private IUsageLog UsageLog { get; set; } = null!;
    /// <summary>
    /// Turns the uploaded file data into TransBankImportRowDto rows according to the user's column
    /// bindings.
    /// </summary>
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = null!;
    /// <summary>
    /// Hosts the import mapping dialog opened from the toolbar.
    /// </summary>
    [Inject] private INsModalService NsModal { get; set; } = null!;

    /// <summary>
    /// Filled by the component reference capture during render, so it is null until the grid has
    /// rendered once; the Export footer reads its InnerGrid through ?. for that reason.
    /// </summary>
    private NsSpreadDataGrid<TransBankDto>? _spread;
    /// <summary>
    /// Created lazily the first time bulk mode starts so JS can call OnBulkSaveRequested; it is
    /// reused for later bulk sessions and disposed only in DisposeCoreAsync.
    /// </summary>
    private DotNetObjectReference<GallenoNsj006Page>? _selfRef;

    /// <summary>
    /// Rows as loaded, with resolved names. Normal display, bulk cloning, RecordSegment and the
    /// import existing-key set all read this list, and LoadAsync replaces it as a whole.
    /// </summary>
    private List<TransBankDto> _rows = new();

    /// <summary>
    /// Working copies edited by the grid while in bulk mode; outside bulk mode ResetBulk keeps it
    /// empty.
    /// </summary>
    private List<TransBankDto> _bulkRows = new();
    /// <summary>
    /// Snapshots keyed by 取引銀行SEQ that IsDirty compares against; a row whose key is missing here
    /// never counts as dirty.
    /// </summary>
    private Dictionary<TransBankSeq, TransBankDto> _bulkOrig = new();
    /// <summary>
    /// Integer forms of 取引銀行SEQ for rows that failed the last bulk validation; BulkRowClass reads
    /// it and OnBulkCellChanged removes a row once it is edited again.
    /// </summary>
    private HashSet<int> _bulkErrorSeqs = new();

    /// <summary>
    /// Must match the id of the bulk footer's save button host; initBulkNav receives it.
    /// </summary>
    private const string BulkSaveSelector = "#nsj006-bulk-save-host button";

    /// <summary>
    /// None is plain browsing. Any other value disables the new button, the Enter activation and
    /// double-click opening, and shows the mode footer.
    /// </summary>
    private NsListSelectMode _mode = NsListSelectMode.None;

    /// <summary>
    /// Remembers whether initBulkNav has run, so the after-render hook initializes key navigation
    /// once per bulk session and disposes it once when the mode changes away.
    /// </summary>
    private bool _bulkNavInited;

    /// <summary>一括保存エラー時の先頭エラーセルへのフォーカス移動。</summary>
    private bool _focusFirstErrorPending;

    /// <summary>一括保存成功後に先頭セルへフォーカス。</summary>
    private bool _focusFirstCellPending;

    // ---------- Ctx + SubWindow ----------

    /// <summary>
    /// Ctx あり（別窓）は OfficeSeq を、Ctx なし（デフォルト窓）は SelectedGalleno 起点。
    /// </summary>
    private GallenoSeq? EffectiveSeq => Ctx is { } ctx
        ? ctx.OfficeSeq
        : SelectedGalleno.SelectedGallenoSeq is { } seq ? GallenoSeq.FromRaw(seq) : null;

    /// <summary>事業所名（Ctx 優先）。</summary>
    private string? EffectiveName => Ctx?.OfficeName ?? SelectedGalleno.SelectedGallenoName;

    /// <summary>サブウィンドウタイトル中段「{事業所コード} {事業所名称}」用。</summary>
    private string? OfficeSegment => SubWindowTitle.Office(Ctx, SelectedGalleno);

    /// <summary>
    /// サブウィンドウタイトルの下段「{取引銀行コード} {銀行名} {支店名}」。
    /// </summary>
    private string? RecordSegment(int? seq)
    {
        // A new record has no sequence, so the title gets no record segment.
        if (seq is null) return null;
        // Searches _rows rather than the filtered rows, so a record hidden by the keyword filter
        // still gets its title; an unknown sequence yields null.
        var dto = _rows.FirstOrDefault(r => (int)r.取引銀行SEQ == seq);
        return dto is not null
            ? SubWindowTitle.Entity(dto.取引銀行コード, dto.銀行名, dto.支店名)
            : null;
    }

    /// <summary>預金種別名（Definitions.DepositType 名称辞書）。</summary>
    private static string? DepositLabel(string? code) => DepositType.Label(code);

    /// <summary>
    /// Built once from DepositType.All and shared by every render as the option list of the 預金種別
    /// select column; DepositLabel turns each code into its display text.
    /// </summary>
    private static readonly IReadOnlyList<string> _depositCodes =
        DepositType.All.Select(x => x.Code).ToList();

    /// <summary>
    /// Bulk and None are not select modes, so the root div's data-cursor-select attribute is "1"
    /// only for Import, Export and Print.
    /// </summary>
    protected override bool IsSelectMode =>
        _mode is NsListSelectMode.Import or NsListSelectMode.Export or NsListSelectMode.Print;

    /// <summary>
    /// The record cursor is switched off while bulk editing and on in every other mode.
    /// </summary>
    protected override bool CursorEnabled => _mode != NsListSelectMode.Bulk;

    /// <summary>
    /// Returns the CSS class list for the grid.
    /// </summary>
    private string GridClass
    {
        get
        {
            // Example: None gives "galleno-list-grid ns-grid-sortui galleno-hide-select", Bulk
            // gives the same plus " galleno-mode-bulk", and Export gives only the two base
            // classes.
            var cls = "galleno-list-grid ns-grid-sortui";
            if (_mode == NsListSelectMode.None || _mode == NsListSelectMode.Bulk)
                cls += " galleno-hide-select";
            if (_mode == NsListSelectMode.Bulk)
                cls += " galleno-mode-bulk";
            return cls;
        }
    }

    /// <summary>
    /// Subscribes to both events before the first load; DisposeCoreAsync removes exactly these two
    /// handlers.
    /// </summary>
    protected override async Task OnListInitializedAsync()
    {
        // Only changes of SelectedGallenoSeq reach the reload; the handler filters other
        // properties.
        SelectedGalleno.PropertyChanged += OnSelectedGallenoChanged;
        // マスタ変更通知で再読込。
        ChangeNotifier.Changed += OnMasterChanged;
        await LoadAsync();
    }

    /// <summary>
    /// Reacts to mode transitions after each render rather than to the mode switch itself, because
    /// the grid has to be in the DOM before JS can attach key navigation to it.
    /// </summary>
    protected override async Task OnListAfterRenderAsync(bool firstRender)
    {
        // 一括編集モード中のみ JS 側のキーナビゲーションを有効化。
        if (_mode == NsListSelectMode.Bulk && !_bulkNavInited)
        {
            // The flag is set before the await, so an after-render pass that runs while the JS
            // call is pending sees it set and does not call initBulkNav a second time.
            _bulkNavInited = true;
            // The same reference is kept across bulk sessions; creating a new one each time would
            // leave earlier ones undisposed.
            _selfRef ??= DotNetObjectReference.Create(this);
            // JS receives the grid root to attach keys to, the .NET reference used to call
            // OnBulkSaveRequested, and the save button selector.
            await JS.InvokeVoidAsync("nsGrid.initBulkNav", GridRootSelector, _selfRef, BulkSaveSelector);
        }
        else if (_mode != NsListSelectMode.Bulk && _bulkNavInited)
        {
            // Cleared before the call, so a JS failure still leaves the page ready to initialize
            // again the next time bulk mode starts.
            _bulkNavInited = false;
            // Any JS error is swallowed so leaving bulk mode always finishes its render cycle.
            try { await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector); }
            catch { }
        }
    }

    /// <summary>
    /// Consumes the one-shot flags set by OnBulkSave once the cursor has settled after the render
    /// those flags caused.
    /// </summary>
    protected override async Task OnListAfterCursorSyncAsync(bool firstRender)
    {
        // 一括保存エラー時のフォーカス制御（Blazor → JS）
        if (_focusFirstErrorPending)
        {
            // The flag is cleared before the JS call, so a failing call is not retried on every
            // later render.
            _focusFirstErrorPending = false;
            // The true argument asks JS to focus the first error cell.
            try { await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, true); }
            catch { }
        }

        // 一括保存成功後に先頭セルへフォーカス
        if (_focusFirstCellPending)
        {
            _focusFirstCellPending = false;
            // The false argument asks JS to focus the first cell after a successful save.
            try { await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, false); }
            catch { }
        }
    }

    /// <summary>
    /// Removes both event handlers so the services no longer call into this page, then tears down
    /// JS key navigation even if it was never started, ignoring JS errors.
    /// </summary>
    protected override async ValueTask DisposeCoreAsync()
    {
        SelectedGalleno.PropertyChanged -= OnSelectedGallenoChanged;
        ChangeNotifier.Changed -= OnMasterChanged;
        try { await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector); }
        catch { }
        // Disposed after the JS teardown so the navigation code is detached before the .NET
        // reference it holds goes away.
        _selfRef?.Dispose();
    }

    /// <summary>
    /// Ignored in a separate window, which stays on its own office, and for property names other
    /// than SelectedGallenoSeq.
    /// </summary>
    private void OnSelectedGallenoChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (Ctx is not null) return; // 別窓（Ctx あり）は選択事業所の変更に追従しない。
        if (e.PropertyName != nameof(ISelectedGallenoSeqService.SelectedGallenoSeq)) return;
        // The event can arrive outside the renderer's context, so the work is marshalled through
        // InvokeAsync; the returned task is discarded on purpose.
        _ = InvokeAsync(async () =>
        {
            // Drops any bulk edits without asking, because they belong to the previous office, and
            // this must happen before LoadAsync brings in the new rows.
            ResetMode();
            await LoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// The reload is handed to the base class's ReloadFromExternalChangeAsync with LoadAsync as the
    /// loader; a null or empty message reloads silently.
    /// </summary>
    private void OnMasterChanged(string message)
    {
        _ = InvokeAsync(async () =>
        {
            await ReloadFromExternalChangeAsync(LoadAsync);
            if (!string.IsNullOrEmpty(message))
                Snackbar.Success(message);
            StateHasChanged();
        });
    }

    /// <summary>初期ロード。銀行名・支店名は IFinanceInstService で解決する。</summary>
    private async Task LoadAsync()
    {
        // With no office the list is emptied and a warning shown, and _loading is never set for
        // that case.
        var seq = EffectiveSeq;
        if (seq == null)
        {
            _rows = new();
            Snackbar.WarnNextGenOfficeNotSelected(NextGenOfficeSelectRequest, UsageLog, MenuId);
            return;
        }
        // The finally block resets _loading even when the fetch or a name lookup throws; in that
        // case _rows keeps its previous contents because the assignment below is not reached.
        _loading = true;
        try
        {
            var rows = (await TransBank.GetListAsync(seq.Value)).ToList();
            // 銀行名・支店名をローカル解決器で上書き。
            var zeCodes = rows.Select(r => r.全銀コード).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            // A pair is looked up only when both the code and the branch code are present; rows
            // missing either get an empty 支店名 below.
            var zeBranchPairs = rows
                .Where(r => !string.IsNullOrEmpty(r.全銀コード) && !string.IsNullOrEmpty(r.全銀支店コード))
                .Select(r => (r.全銀コード, r.全銀支店コード)).Distinct().ToList();
            // Both lookups start before either is awaited, so they run together; Task.WhenAll
            // rethrows the first failure.
            var bankTask = FinanceInst.GetBankNamesAsync(zeCodes, false);
            var branchTask = FinanceInst.GetBranchNamesAsync(zeBranchPairs, false);
            await Task.WhenAll(bankTask, branchTask);
            // Both tasks have already completed here, so awaiting them only unwraps the results.
            var banks = await bankTask;
            var branches = await branchTask;
            foreach (var r in rows)
            {
                // Names from the master overwrite whatever the service returned. A code the master
                // does not know, or a missing one, becomes "" rather than keeping the old name.
                r.銀行名 = (banks.TryGetValue(r.全銀コード ?? "", out var bn) ? bn : null) ?? "";
                // The branch key joins the two codes with a hyphen, e.g. 全銀コード "0005" and 全銀支店コード
                // "001" give "0005-001"; the import preview builds the same key, so both depend on
                // GetBranchNamesAsync using this format.
                r.支店名 = (branches.TryGetValue($"{r.全銀コード}-{r.全銀支店コード}", out var zn) ? zn : null) ?? "";
            }
            // The whole list is swapped only after every name has been set, so a render never
            // shows half-resolved rows.
            _rows = rows;
            // Selections refer to DTO instances from the old list, so they are cleared with it.
            _selectedItems = new();
            _cursor?.RequestInitialCursor();
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Looks up in DisplayRows, so a key belonging to a row hidden by the filter returns null; the
    /// key is compared in the same string form RowKeyOf produces.
    /// </summary>
    protected override TransBankDto? FindByKey(string key) =>
        string.IsNullOrEmpty(key) ? null : DisplayRows.FirstOrDefault(r => r.取引銀行SEQ.ToString() == key);

    /// <summary>詳細への受け渡しは Seq のみ。</summary>
    protected override Task OnRecordActivateAsync(string key)
    {
        // Activation opens details only in browse mode, matching the double-click rule in
        // OnRowClick.
        if (_mode != NsListSelectMode.None) return Task.CompletedTask;
        var row = FindByKey(key);
        // An unknown key silently does nothing.
        if (row is not null) OpenDetail((int)row.取引銀行SEQ);
        return Task.CompletedTask;
    }

    /// <summary>新規作成ホットキー（選択モード以外では不活性）。</summary>
    protected override Task OnListHotkey(string action)
    {
        // Any action other than "new", or any active mode, is ignored.
        if (action == "new" && _mode == NsListSelectMode.None)
            OpenDetail(null);
        return Task.CompletedTask;
    }

    // ---------- 絞り込み（対象列: 取引銀行コード・全銀コード・銀行名・全銀支店コード・支店名・FB会社コード） ----------

    private bool MatchesFilter(TransBankDto x) =>
        NsFilter.Keyword(_searchText, _searchMode,
            TransBankValidation.CanonicalizeCode(x.取引銀行コード), x.全銀コード, x.銀行名, x.全銀支店コード, x.支店名, x.FB会社コード);

    /// <summary>
    /// In bulk mode a dirty row stays visible even when it no longer matches the keyword: editing
    /// FB会社コード away from the search text does not hide the row being edited. Outside bulk mode only
    /// matching rows from _rows are shown.
    /// </summary>
    private IEnumerable<TransBankDto> DisplayRows =>
        _mode == NsListSelectMode.Bulk
            ? _bulkRows.Where(x => IsDirty(x) || MatchesFilter(x))
            : _rows.Where(MatchesFilter);

    /// <summary>
    /// The key is the string form of 取引銀行SEQ; FindByKey compares against the same form.
    /// </summary>
    protected override string RowKeyOf(TransBankDto row) => row.取引銀行SEQ.ToString();
    /// <summary>
    /// The cursor walks the same filtered set the grid shows.
    /// </summary>
    protected override IEnumerable<TransBankDto> CursorRows => DisplayRows;

    /// <summary>
    /// A cleared search box stores an empty string rather than null.
    /// </summary>
    private void OnSearchChanged(string? value) => _searchText = value ?? string.Empty;

    private void OnRowClick(DataGridRowClickEventArgs<TransBankDto> e)
    {
        if (_mode != NsListSelectMode.None) return;
        // Only a double click, where Detail is 2, opens the detail window; single clicks fall
        // through.
        if (e.MouseEventArgs.Detail == 2)
            OpenDetail((int)e.Item.取引銀行SEQ);
    }

    /// <summary>サブウィンドウで取引銀行詳細を開く。Seq==null は新規作成。</summary>
    private void OpenDetail(int? seq)
    {
        // Every detail window is tied to an office, so without one only a warning is shown.
        var sel = EffectiveSeq;
        if (sel is null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        // A null sequence is sent as 0, the value the detail page receives for a new record.
        var componentParams = new Dictionary<string, object?>
        {
            ["Seq"] = seq ?? 0,
        };
        // Only the separate-window path passes the office explicitly; the default window leaves
        // the detail page to use its own source.
        if (Ctx is not null)
        {
            // Ctx 経路: 別窓へ親の事業所 Seq（EffectiveSeq==OfficeSeq）を受け渡し。
            componentParams["OfficeSeqOverride"] = sel.Value.Value;
        }
        // Ctx 経路のみ事業所タイトルを渡す。
        if (Ctx is not null && OfficeSegment is { } officeSeg)
            componentParams["OfficeTitleSegment"] = officeSeg;

        // 識別キー。Ctx 経路のみ OfficeSeq を含める。
        var baseKey = Ctx is not null ? $"galleno-nsj006-{Ctx.OfficeSeq.Value}" : "galleno-nsj006";

        // The window key decides reuse, so a second open of the same record reactivates the
        // existing window and shows the already-open notice. WindowId is passed only when it holds
        // a non-empty Guid, otherwise null.
        if (SubWindow.OpenWindow(
            typeof(GallenoNsj006DetailPage),
            null,
            componentParams,
            SubWindowTitle.Detail("取引銀行詳細", OfficeSegment, RecordSegment(seq)),
            null,
            baseKey + "-" + (seq?.ToString() ?? "new"),
            null,
            null,
            false,
            WindowId == Guid.Empty ? null : WindowId,
            800,
            720) is SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(Snackbar);
    }

    /// <summary>モード切替（一括編集の未保存変更は破棄確認）。</summary>
    private async Task ToggleMode(NsListSelectMode mode)
    {
        // Confirmation is asked only when leaving bulk mode for a different mode while edits are
        // pending; declining keeps everything as it was.
        if (_mode == NsListSelectMode.Bulk && _mode != mode &&
            HasBulkDirty() && !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            return;
        // Bulk state is cleared before every switch, so entering bulk mode always starts from
        // fresh clones.
        ResetBulk();
        // Clicking the active mode again returns to None.
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = new();
        if (_mode == NsListSelectMode.Bulk)
            EnterBulk();
    }

    /// <summary>モードを抜ける。一括編集の未保存変更は破棄確認。</summary>
    private async Task CancelMode()
    {
        // Declining the discard prompt keeps bulk mode and its edits.
        if (_mode == NsListSelectMode.Bulk && HasBulkDirty() &&
            !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            return;
        _mode = NsListSelectMode.None;
        _selectedItems = new();
        ResetBulk();
    }

    /// <summary>実行（未実装の通知）。</summary>
    private void ExecuteMode()
    {
        // Does nothing with no rows selected; the default footer's execute button is disabled in
        // that case too.
        if (_selectedItems.Count == 0) return;
        Stub(ModeLabel(_mode));
    }

    /// <summary>モードラベル。</summary>
    private static string ModeLabel(NsListSelectMode mode) => mode switch
    {
        NsListSelectMode.Import => "インポート",
        NsListSelectMode.Print => "印刷",
        _ => "",
    };

    /// <summary>
    /// Returns to browse mode without asking about bulk edits; the selected-office handler relies
    /// on this.
    /// </summary>
    private void ResetMode()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new();
        ResetBulk();
    }

    // ---------- 一括編集モード ----------

    /// <summary>一括編集開始（行と原本を複製）。</summary>
    private void EnterBulk()
    {
        // Rows and originals come from two separate Clone calls per row, and IsDirty relies on
        // grid edits to _bulkRows not reaching _bulkOrig or _rows.
        _bulkRows = _rows.Select(r => r.Clone()).ToList();
        // ToDictionary throws if two loaded rows share a 取引銀行SEQ.
        _bulkOrig = _rows.ToDictionary(r => r.取引銀行SEQ, r => r.Clone());
        // A new session starts with no error marks.
        _bulkErrorSeqs = new();
    }

    /// <summary>一括編集状態のクリア。</summary>
    private void ResetBulk()
    {
        // Fresh empty instances replace the old ones rather than clearing them in place.
        _bulkRows = new();
        _bulkOrig = new();
        _bulkErrorSeqs = new();
    }

    /// <summary>編集可能項目のいずれかが原本と異なるか。</summary>
    private bool IsDirty(TransBankDto item) =>
        _bulkOrig.TryGetValue(item.取引銀行SEQ, out var orig) && (
        item.預金種別 != orig.預金種別 ||
        item.口座番号 != orig.口座番号 ||
        item.口座名義 != orig.口座名義 ||
        item.口座名義カナ != orig.口座名義カナ ||
        item.FB会社コード != orig.FB会社コード);

    /// <summary>未保存の一括編集があるか。</summary>
    protected override bool HasUncommittedBulkEdit => HasBulkDirty();

    /// <summary>
    /// Reports false outside bulk mode, so the base class and the mode switches see no pending
    /// edits there.
    /// </summary>
    private bool HasBulkDirty() => _mode == NsListSelectMode.Bulk && _bulkRows.Any(IsDirty);

    private void OnBulkCellChanged(TransBankDto item)
    {
        // Editing a row clears its error mark until the next save validates it again, and
        // StateHasChanged lets BulkRowClass restyle it.
        _bulkErrorSeqs.Remove((int)item.取引銀行SEQ);
        StateHasChanged();
    }

    /// <summary>行クラス（エラー行 / 変更あり行）。</summary>
    private string BulkRowClass(TransBankDto item, int index)
    {
        // An error mark takes precedence over the dirty mark; outside bulk mode no class is added.
        if (_mode != NsListSelectMode.Bulk) return "";
        if (_bulkErrorSeqs.Contains((int)item.取引銀行SEQ)) return "nsj-bulk-error";
        if (IsDirty(item)) return "nsj-bulk-dirty";
        return "";
    }

    // ---------- 一括保存 ----------

    /// <summary>JS 側（Enter）からの一括保存要求。</summary>
    [JSInvokable]
    public Task OnBulkSaveRequested() => OnBulkSave();

    /// <summary>一括保存。</summary>
    private async Task OnBulkSave()
    {
        // JS can call this after the page has left bulk mode, so the request is ignored then.
        if (_mode != NsListSelectMode.Bulk) return;
        var seq = EffectiveSeq;
        if (seq is null) { Snackbar.Warning("事業所が選択されていません。"); return; }

        // Only changed rows are validated and sent.
        var dirty = _bulkRows.Where(IsDirty).ToList();
        if (dirty.Count == 0) { SnackbarPresets.NoChanges(Snackbar); return; }

        // Error marks are rebuilt from scratch on every save attempt.
        _bulkErrorSeqs = new();
        foreach (var r in dirty)
        {
            // The ?? chain stops at the first failing check for each row; only whether a message
            // exists is used, and the message text is not shown.
            var err = TransBankValidation.ValidateDepositType(r.預金種別)
                ?? TransBankValidation.ValidateAccountNo(r.口座番号)
                ?? TransBankValidation.ValidateAccountName(r.口座名義)
                ?? TransBankValidation.ValidateAccountKana(r.口座名義カナ)
                ?? TransBankValidation.ValidateFbCorpCode(r.FB会社コード);
            if (err is not null) _bulkErrorSeqs.Add((int)r.取引銀行SEQ);
        }
        // Any invalid row stops the save before the confirm dialog; the focus flag is picked up by
        // OnListAfterCursorSyncAsync after the re-render.
        if (_bulkErrorSeqs.Count > 0)
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            // エラー時はダイアログ表示しない、先頭エラーセルへフォーカス
            _focusFirstErrorPending = true;
            StateHasChanged();
            return;
        }

        // The confirm dialog shows how many rows will be saved; cancelling keeps the edits.
        if (!await MsgBoxPresets.ConfirmSave(MsgBox, dirty.Count)) return;

        // Values are normalised before sending: the account number through CanonicalizeAccountNo
        // and the three text fields trimmed.
        var items = dirty.Select(r => new BulkTransBankItem
        {
            取引銀行SEQ = r.取引銀行SEQ,
            預金種別 = r.預金種別,
            口座番号 = TransBankValidation.CanonicalizeAccountNo(r.口座番号),
            口座名義 = r.口座名義.Trim(),
            口座名義カナ = r.口座名義カナ.Trim(),
            FB会社コード = r.FB会社コード.Trim(),
        }).ToList();

        int saved;
        try
        {
            // Returns how many items the service actually saved.
            saved = await TransBank.SaveBulkAsync(seq.Value, items);
        }
        catch (Exception)
        {
            // On failure the bulk state is left as it was, so the user can retry the save.
            SnackbarPresets.ErrorBulkSaveFailed(Snackbar);
            return;
        }
        // The action is logged only after the service call succeeded.
        UsageLog.PageAction(MenuId, PageActionKind.Save); // 保存操作の識別ログ。
        // Example: 5 items with 3 saved gives 2 skipped and the saved-with-skips message; 0 saved
        // gives the all-deleted message; saved equal to or above the item count gives the plain
        // saved message.
        var skipped = items.Count - saved;
        if (skipped <= 0)
            SnackbarPresets.Saved(Snackbar, saved);
        else if (saved > 0)
            SnackbarPresets.SavedWithSkips(Snackbar, saved, skipped);
        else
            SnackbarPresets.NothingSavedAllDeleted(Snackbar);

        // The reload must come before EnterBulk because EnterBulk clones _rows; in the other order
        // the originals would still hold the pre-save values and every saved row would look dirty.
        await LoadAsync();             // 再読込
        EnterBulk();                   // 一括編集を再開
        // Focus moves to the first cell after the render that shows the reloaded rows.
        _focusFirstCellPending = true;
        StateHasChanged();
    }

    // ---------- インポート ----------

    private List<ImportMasterTable> TransBankMasterTables => [
        new("取引銀行マスタ", "取引銀行マスタ", TransBankImportFields)
        {
            // Each preview column shows a name computed from another field of the imported rows
            // through the given resolver.
            PreviewColumns =
            [
                new ImportPreviewColumn("銀行名", "全銀コード", ResolveImportBankNamesAsync),
                new ImportPreviewColumn("支店名", "全銀支店コード", ResolveImportBranchNamesAsync),
            ],
        },
    ];

    /// <summary>プレビュー列: 全銀コードから銀行名を解決。</summary>
    private async Task<IReadOnlyList<string>> ResolveImportBankNamesAsync(IReadOnlyList<IReadOnlyDictionary<string, string>> rows)
    {
        // One canonical code per input row, in row order, so the result lines up with the preview
        // rows.
        var codes = rows.Select(r => TransBankValidation.CanonicalizeZenginCode(r.GetValueOrDefault("全銀コード"))).ToList();
        // Only distinct non-empty codes are looked up.
        var names = await FinanceInst.GetBankNamesAsync(codes.Where(c => !string.IsNullOrEmpty(c)).Distinct(), true);
        var result = new List<string>();
        // An empty code shows an empty string; a code missing from the lookup gets the
        // dictionary's default value.
        result.AddRange(codes.Select(c => string.IsNullOrEmpty(c) ? "" : names.GetValueOrDefault(c)));
        return result;
    }

    /// <summary>プレビュー列: 全銀コード・全銀支店コードから支店名を解決。</summary>
    private async Task<IReadOnlyList<string>> ResolveImportBranchNamesAsync(IReadOnlyList<IReadOnlyDictionary<string, string>> rows)
    {
        // Both parts are canonicalized the same way the confirmed import later canonicalizes them.
        var pairs = rows.Select(r => (
            TransBankValidation.CanonicalizeZenginCode(r.GetValueOrDefault("全銀コード")),
            TransBankValidation.CanonicalizeBranchCode(r.GetValueOrDefault("全銀支店コード")))).ToList();
        // Only pairs with both parts present are looked up.
        var names = await FinanceInst.GetBranchNamesAsync(pairs.Where(p => !string.IsNullOrEmpty(p.Item1) && !string.IsNullOrEmpty(p.Item2)).Distinct(), true);
        var result = new List<string>();
        // Uses the same "{code}-{branch}" key that LoadAsync uses for branch names.
        result.AddRange(pairs.Select(p => string.IsNullOrEmpty(p.Item1) || string.IsNullOrEmpty(p.Item2) ? "" : names.GetValueOrDefault($"{p.Item1}-{p.Item2}")));
        return result;
    }

    /// <summary>ツールバーのモード切替。インポートは即モーダルを開き、閉じたら選択モードへ戻す。</summary>
    private async Task ToggleModeAsync(NsListSelectMode mode)
    {
        // Import is never kept as a mode: the modal is awaited and the page returns to None once
        // it closes.
        if (mode == NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = NsListSelectMode.None;
            return;
        }
        // Clicking the active mode again returns to None, and any selection is cleared.
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = new();
    }

    /// <summary>エクスポート完了で選択モードへ戻す。</summary>
    private void OnExportCompleted()
    {
        // After an export finishes the page drops back to browse mode with no selection.
        _mode = NsListSelectMode.None;
        _selectedItems = new();
    }

    /// <summary>既存レコードのキー集合（新規 / 更新の判定用）。</summary>
    private IReadOnlySet<string> ExistingImportKeys() =>
        ImportRowClassifier.BuildExistingKeys<TransBankDto>(
            TransBankImportFields, ImportKeyFieldIds, _rows, r => r.取引銀行コード);

    /// <summary>インポートモーダルを開く。</summary>
    private async Task OpenImportModalAsync()
    {
        // The same bridge instance goes to the modal's OnCancel and to the dialog as CloseGuard,
        // connecting the modal's close button to the dialog.
        var closeGuard = new NsModalDelegationBridge();
        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 取引銀行マスタ",
                ShowCloseButton = true,
                DialogFullCreated = true,
                ShowFooter = false,
                Width = "90vw",
                Height = "90vh",
                Icon = IconKey.Import,
                OnCancel = closeGuard.RequestCancelAsync,
            },
            new Dictionary<string, object>
            {
                ["CloseGuard"] = closeGuard,
                ["MasterTables"] = TransBankMasterTables,
                ["KeyFieldIds"] = ImportKeyFieldIds,
                ["ExistingKeys"] = ExistingImportKeys(),
                ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleTransBankImportConfirmedAsync),
            });
    }

    /// <summary>インポート確定時の検証と取込。</summary>
    private async Task HandleTransBankImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // Without an office nothing is mapped or written.
        var seq = EffectiveSeq;
        if (seq is null) { Snackbar.Warning("事業所が選択されていません。"); return; }
        try
        {
            var importErrors = new List<ImportError>();
            // Mapping problems are collected into importErrors instead of stopping the import; a
            // missing table key in BindPerTable throws and lands in the outer catch.
            var rows = ImportMapper.Map<TransBankImportRowDto>(
                args.FileData,
                args.BindPerTable["取引銀行マスタ"],
                args.ChoicesPerTable.GetValueOrDefault("取引銀行マスタ"),
                args.LinkPerTable.GetValueOrDefault("取引銀行マスタ"),
                importErrors);
            // Codes are canonicalized before validation and the existence lookups, so both see the
            // same form the import writes; empty values are left untouched.
            foreach (var r in rows)
            {
                if (!string.IsNullOrEmpty(r.取引銀行コード)) r.取引銀行コード = TransBankValidation.CanonicalizeCode(r.取引銀行コード);
                if (!string.IsNullOrEmpty(r.全銀コード)) r.全銀コード = TransBankValidation.CanonicalizeZenginCode(r.全銀コード);
                if (!string.IsNullOrEmpty(r.全銀支店コード)) r.全銀支店コード = TransBankValidation.CanonicalizeBranchCode(r.全銀支店コード);
            }
            // File row numbers, parallel to rows, used to report errors against the user's file.
            var rowNumbers = args.FileData.DataRowNumbers();
            // The ordinal set of bound field ids goes both to row validation and to ImportAsync.
            var boundFieldIds = args.BindPerTable["取引銀行マスタ"].Keys.ToHashSet(StringComparer.Ordinal);
            // Mapping and field errors are merged and sorted by row number.
            var errors = importErrors.Concat(ValidateTransBankImportRows(rows, rowNumbers, boundFieldIds))
                .OrderBy(e => e.Row).ToList();

            // 金融機関存在検査: エラーのない行のみ対象。
            // 解決失敗（取得例外）時は保存を止める。
            IReadOnlyDictionary<string, string> bankNames;
            IReadOnlyDictionary<string, string> branchNames;
            // Only codes and pairs chosen by ImportZenginCodesToVerify and
            // ImportBranchPairsToVerify are looked up, which take the current errors into account.
            try
            {
                bankNames = await FinanceInst.GetBankNamesAsync(TransBankValidation.ImportZenginCodesToVerify(rows, rowNumbers, errors), true);
                branchNames = await FinanceInst.GetBranchNamesAsync(TransBankValidation.ImportBranchPairsToVerify(rows, rowNumbers, errors), true);
            }
            catch (Exception ex)
            {
                // A lookup failure stops the import: the dialog is told validation failed with no
                // row errors and an error box explains why.
                Logger.LogWarning(ex, "取引銀行インポート: 金融機関マスタの参照に失敗したため中止");
                args.ReportValidationFailed(Array.Empty<ImportError>());
                await MsgBox.Error(TransBankValidation.FinanceInstLookupFailedMessage, "エラー");
                return;
            }

            // Existence errors are appended and the whole list is sorted by row again.
            errors = errors
                .Concat(TransBankValidation.ValidateImportExistence(rows, rowNumbers, errors, bankNames, branchNames))
                .OrderBy(e => e.Row).ToList();
            // Any error at all blocks the write; the dialog receives the list and a message box
            // shows it.
            if (errors.Count > 0)
            {
                args.ReportValidationFailed(errors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(
                    MsgBox, errors, Logger, "Galleno.Nsj006.TransBankImport");
                return;
            }

            // Rows are written with DuplicateHandling.Overwrite, then ReloadAndNotifyAsync
            // receives the result and calls LoadAsync to refresh the list.
            await ImportNotifier.ReloadAndNotifyAsync(
                await TransBank.ImportAsync(rows, seq.Value, DuplicateHandling.Overwrite, [.. boundFieldIds]),
                LoadAsync, Snackbar, MsgBox, Logger, "Galleno.Nsj006.TransBankImport", "取引銀行", rowNumbers);
        }
        catch (Exception ex) { SnackbarPresets.ErrorImportFailed(Snackbar, ex); }
    }

    /// <summary>行単位の項目検証。</summary>
    private static List<ImportError> ValidateTransBankImportRows(IReadOnlyList<TransBankImportRowDto> rows, IReadOnlyList<int> rowNumbers, IReadOnlySet<string>? boundFieldIds = null)
        => ImportRowValidator.Validate(TransBankImportFields, rows, rowNumbers, boundFieldIds)
            .OrderBy(e => e.Row).ToList();

    /// <summary>取引銀行マスタのインポート項目。</summary>
    private static readonly List<ImportMasterField> TransBankImportFields = ImportFieldRules.Bind(
        TransBankValidation.ValidateImportField,
        new ImportMasterField { Id = "取引銀行コード", Label = "取引銀行コード", BindingRequirement = ImportBindingRequirement.Required, KeyCanonicalizer = TransBankValidation.CanonicalizeCode },
        new ImportMasterField { Id = "全銀コード", Label = "全銀コード", BindingRequirement = ImportBindingRequirement.Optional },
        new ImportMasterField { Id = "全銀支店コード", Label = "全銀支店コード", BindingRequirement = ImportBindingRequirement.Optional },
        new ImportMasterField { Id = "預金種別", Label = "預金種別", IsKubun = true, KubunCodeKey = "deposit_type", BindingRequirement = ImportBindingRequirement.Optional },
        new ImportMasterField { Id = "口座番号", Label = "口座番号", BindingRequirement = ImportBindingRequirement.Optional },
        new ImportMasterField { Id = "口座名義", Label = "口座名義", BindingRequirement = ImportBindingRequirement.Optional, IsConcat = true },
        new ImportMasterField { Id = "口座名義カナ", Label = "口座名義カナ", BindingRequirement = ImportBindingRequirement.Optional, IsConcat = true },
        new ImportMasterField { Id = "FB会社コード", Label = "FB会社コード" });

    /// <summary>既存キー判定に用いる項目。</summary>
    private static readonly IReadOnlyList<string> ImportKeyFieldIds = new[] { "取引銀行コード" };

    private void Stub(string label) => Snackbar.Info(MsgText.NotImplemented(label));

    // ---------- Render ----------

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The whole page renders inside the GALLENO domain frame, with this menu marked active.
        __builder.OpenComponent<DomainFrameShell>(0);
        __builder.AddComponentParameter(1, "DomainId", "GALLENO");
        __builder.AddComponentParameter(2, "ActiveMenuId", MenuId);
        __builder.AddComponentParameter(3, "Embedded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Embedded));
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
        {
            // The root div carries the id behind ListRootSelector and exposes IsSelectMode to the
            // page as data-cursor-select.
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "id", "nsj006-list-root");
            __builder2.AddAttribute(7, "class", "nsj006-root");
            __builder2.AddAttribute(8, "data-cursor-select", IsSelectMode ? "1" : "0");
            __builder2.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");
            __builder2.AddAttribute(10, "b-cec9qbpmrp");

            __builder2.OpenComponent<NsToolbarBands>(11);
            __builder2.AddAttribute(12, "ActionsBand", (RenderFragment)((__builder3) =>
            {
                __builder3.AddMarkupContent(13, "<div style=\"flex:1 1 auto;\" b-cec9qbpmrp></div>\r\n                ");
                // The mode buttons come from ModeDefs and every click goes through
                // ToggleModeAsync, which handles Import as a one-shot modal.
                __builder3.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(14);
                __builder3.AddComponentParameter(15, "Modes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<NsModeDefinition<NsListSelectMode>>>(ModeDefs));
                __builder3.AddComponentParameter(16, "ActiveMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_mode));
                __builder3.AddComponentParameter(17, "OnModeClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<NsListSelectMode>(this, async m => await ToggleModeAsync(m))));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(18, "\r\n                ");
                __builder3.OpenComponent<NsButton>(19);
                __builder3.AddComponentParameter(20, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant.Filled));
                __builder3.AddComponentParameter(21, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color.Primary));
                __builder3.AddComponentParameter(22, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(MudBlazor.ButtonType.Button));
                // New is disabled whenever any mode is active, the same rule OnListHotkey applies.
                __builder3.AddComponentParameter(23, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_mode != NsListSelectMode.None));
                __builder3.AddComponentParameter(24, "CollapsibleLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                __builder3.AddComponentParameter(25, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("新規作成"));
                __builder3.AddComponentParameter(26, "IconKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(IconKey.Add));
                __builder3.AddComponentParameter(27, "IconColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("#FFFFFF"));
                // Clicking New opens the detail window with no sequence, i.e. a new record.
                __builder3.AddComponentParameter(28, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(null))));
                __builder3.CloseComponent();
            }));
            __builder2.AddAttribute(29, "FilterBand", (RenderFragment)((__builder3) =>
            {
                // The keyword box binds _searchText and _searchMode; DisplayRows reads both on the
                // next render.
                __builder3.OpenComponent<NsFilterKeyword>(30);
                __builder3.AddComponentParameter(31, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_searchText));
                __builder3.AddComponentParameter(32, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string?>(this, (string? v) => OnSearchChanged(v))));
                __builder3.AddComponentParameter(33, "Mode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_searchMode));
                __builder3.AddComponentParameter(34, "ModeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<NsKeywordMode>(this, (NsKeywordMode m) => _searchMode = m)));
                __builder3.AddComponentParameter(35, "Collapsible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                __builder3.AddComponentParameter(36, "MaxWidth", "24rem");
                __builder3.AddComponentParameter(37, "Placeholder", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("検索"));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(38, "\r\n                <div style=\"flex:1 1 auto;\" b-cec9qbpmrp></div>\r\n                ");
                // The item settings button works on the ProgramId and ListId constants and reports
                // column order changes to the base class's OnAppliedOrderChanged.
                __builder3.OpenComponent<NsSpreadItemSettingButton>(39);
                __builder3.AddComponentParameter(40, "ProgramId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ProgramId));
                __builder3.AddComponentParameter(41, "ListId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ListId));
                __builder3.AddComponentParameter(42, "Catalog", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_catalog));
                __builder3.AddComponentParameter(43, "OnAppliedOrderChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<IReadOnlyList<string>>(this, (IReadOnlyList<string> o) => OnAppliedOrderChanged(o))));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(44, "\r\n\r\n        ");
            __builder2.OpenElement(45, "div");
            // The id matches GridRootSelector, and tabindex 0 makes the host focusable for
            // keyboard navigation.
            __builder2.AddAttribute(46, "id", "nsj006-grid-host");
            __builder2.AddAttribute(47, "tabindex", "0");
            __builder2.AddAttribute(48, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");
            __builder2.AddAttribute(49, "b-cec9qbpmrp");
            // The grid shows DisplayRows, with BulkEdit switched on only in bulk mode.
            __builder2.OpenComponent<NsSpreadDataGrid<TransBankDto>>(50);
            __builder2.AddComponentParameter(51, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(DisplayRows));
            __builder2.AddComponentParameter(52, "Order", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_columnOrder));
            __builder2.AddComponentParameter(53, "RecordCursor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(54, "RowKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new Func<TransBankDto, string?>(RowKeyOf)));
            __builder2.AddComponentParameter(55, "SortUiHostSelector", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(GridRootSelector));
            __builder2.AddComponentParameter(56, "MultiSelection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            // Row clicks do not select rows; selection comes only from the grid's own selection
            // controls.
            __builder2.AddComponentParameter(57, "SelectOnRowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(false));
            __builder2.AddComponentParameter(58, "OnColumnsCollected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<TransBankDto>>>(this, base.OnColumnsCollected)));
            __builder2.AddComponentParameter(59, "BulkEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_mode == NsListSelectMode.Bulk));
            __builder2.AddComponentParameter(60, "OnBulkCellChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TransBankDto>(this, (TransBankDto item) => OnBulkCellChanged(item))));
            __builder2.AddComponentParameter(61, "FixedHeader", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder2.AddComponentParameter(62, "Height", "100%");
            __builder2.AddComponentParameter(63, "SortMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(SortMode.Multiple));
            __builder2.AddComponentParameter(64, "ShowColumnOptions", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(false));
            __builder2.AddComponentParameter(65, "ColumnResizeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ResizeMode.Container));
            __builder2.AddComponentParameter(66, "Class", GridClass);
            // BulkRowClass marks error and dirty rows while bulk editing.
            __builder2.AddComponentParameter(67, "RowClassFunc", new Func<TransBankDto, int, string>(BulkRowClass));
            __builder2.AddComponentParameter(68, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_loading));
            __builder2.AddComponentParameter(69, "LoadingProgressColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color.Primary));
            __builder2.AddComponentParameter(70, "RowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DataGridRowClickEventArgs<TransBankDto>>(this, OnRowClick)));
            __builder2.AddComponentParameter(71, "SelectedItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_selectedItems));
            // Selection changes from the grid are written straight back to _selectedItems.
            __builder2.AddComponentParameter(72, "SelectedItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<HashSet<TransBankDto>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _selectedItems = __value, _selectedItems))));
            __builder2.AddAttribute(73, "ColumnDefinitions", (RenderFragment)((__builder3) =>
            {
                // The code is displayed canonicalized but Set writes the raw value; it is editable
                // only on new rows, so existing rows keep their code in bulk mode.
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(74);
                __builder3.AddComponentParameter(75, "ItemId", "TB0001");
                __builder3.AddComponentParameter(76, "Title", "取引銀行コード");
                __builder3.AddComponentParameter(77, "FieldName", "取引銀行コード");
                __builder3.AddComponentParameter(78, "Get", new Func<TransBankDto, string?>(r => TransBankValidation.CanonicalizeCode(r.取引銀行コード)));
                __builder3.AddComponentParameter(79, "Set", new Action<TransBankDto, string?>((r, v) => r.取引銀行コード = v));
                __builder3.AddComponentParameter(80, "Align", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(NsGridAlign.Center));
                __builder3.AddComponentParameter(81, "CssClass", "galleno-col-code");
                __builder3.AddComponentParameter(82, "IsStatic", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                __builder3.AddComponentParameter(83, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ImeMode.Disabled));
                __builder3.AddComponentParameter(84, "HelpKey", "取引銀行_取引銀行コード");
                __builder3.AddComponentParameter(85, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(HelpPage));
                __builder3.AddComponentParameter(86, "EditableWhen", new Func<NsGridEditContext<TransBankDto>, bool>(ctx => ctx.IsNew));
                __builder3.AddComponentParameter(87, "SortBy", new Func<TransBankDto, object?>(x => TransBankValidation.CodeSortKey(x.取引銀行コード)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(88, "\r\n\r\n                    ");
                // 全銀コード, 銀行名, 全銀支店コード and 支店名 are never editable here; the two names come from the
                // lookup in LoadAsync.
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(89);
                __builder3.AddComponentParameter(90, "ItemId", "TB0002");
                __builder3.AddComponentParameter(91, "Title", "全銀コード");
                __builder3.AddComponentParameter(92, "FieldName", "全銀コード");
                __builder3.AddComponentParameter(93, "Get", new Func<TransBankDto, string?>(r => r.全銀コード));
                __builder3.AddComponentParameter(94, "Align", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(NsGridAlign.Center));
                __builder3.AddComponentParameter(95, "CssClass", "galleno-col-zengin");
                __builder3.AddComponentParameter(96, "HelpKey", "取引銀行_全銀コード");
                __builder3.AddComponentParameter(97, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(HelpPage));
                __builder3.AddComponentParameter(98, "EditableWhen", new Func<NsGridEditContext<TransBankDto>, bool>(_ => false));
                __builder3.AddComponentParameter(99, "SortBy", new Func<TransBankDto, object?>(x => NsSortKeys.NaturalCode(x.全銀コード)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(100, "\r\n\r\n                    ");
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(101);
                __builder3.AddComponentParameter(102, "ItemId", "TB0003");
                __builder3.AddComponentParameter(103, "Title", "銀行名");
                __builder3.AddComponentParameter(104, "FieldName", "銀行名");
                __builder3.AddComponentParameter(105, "Get", new Func<TransBankDto, string?>(r => r.銀行名));
                __builder3.AddComponentParameter(106, "CssClass", "galleno-col-bank");
                __builder3.AddComponentParameter(107, "EditableWhen", new Func<NsGridEditContext<TransBankDto>, bool>(_ => false));
                __builder3.AddComponentParameter(108, "SortBy", new Func<TransBankDto, object?>(x => x.銀行名));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(109, "\r\n\r\n                    ");
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(110);
                __builder3.AddComponentParameter(111, "ItemId", "TB0004");
                __builder3.AddComponentParameter(112, "Title", "全銀支店コード");
                __builder3.AddComponentParameter(113, "FieldName", "全銀支店コード");
                __builder3.AddComponentParameter(114, "Get", new Func<TransBankDto, string?>(r => r.全銀支店コード));
                __builder3.AddComponentParameter(115, "Align", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(NsGridAlign.Center));
                __builder3.AddComponentParameter(116, "CssClass", "galleno-col-zbranch");
                __builder3.AddComponentParameter(117, "HelpKey", "取引銀行_支店コード");
                __builder3.AddComponentParameter(118, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(HelpPage));
                __builder3.AddComponentParameter(119, "EditableWhen", new Func<NsGridEditContext<TransBankDto>, bool>(_ => false));
                __builder3.AddComponentParameter(120, "SortBy", new Func<TransBankDto, object?>(x => NsSortKeys.NaturalCode(x.全銀支店コード)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(121, "\r\n\r\n                    ");
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(122);
                __builder3.AddComponentParameter(123, "ItemId", "TB0005");
                __builder3.AddComponentParameter(124, "Title", "支店名");
                __builder3.AddComponentParameter(125, "FieldName", "支店名");
                __builder3.AddComponentParameter(126, "Get", new Func<TransBankDto, string?>(r => r.支店名));
                __builder3.AddComponentParameter(127, "CssClass", "galleno-col-branch");
                __builder3.AddComponentParameter(128, "EditableWhen", new Func<NsGridEditContext<TransBankDto>, bool>(_ => false));
                __builder3.AddComponentParameter(129, "SortBy", new Func<TransBankDto, object?>(x => x.支店名));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(130, "\r\n\r\n                    ");
                // The deposit type is edited as a select over _depositCodes but sorted by 預金種別名
                // rather than by code.
                __builder3.OpenComponent<NsGridSelectColumn<TransBankDto>>(131);
                __builder3.AddComponentParameter(132, "ItemId", "TB0006");
                __builder3.AddComponentParameter(133, "Title", "預金種別");
                __builder3.AddComponentParameter(134, "FieldName", "預金種別");
                __builder3.AddComponentParameter(135, "Get", new Func<TransBankDto, string?>(r => r.預金種別));
                __builder3.AddComponentParameter(136, "Set", new Action<TransBankDto, string?>((r, v) => r.預金種別 = v));
                __builder3.AddComponentParameter(137, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_depositCodes));
                __builder3.AddComponentParameter(138, "ToLabel", (Func<string?, string?>)DepositLabel);
                __builder3.AddComponentParameter(139, "CssClass", "galleno-col-deposit");
                __builder3.AddComponentParameter(140, "SortBy", new Func<TransBankDto, object?>(x => x.預金種別名));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(141, "\r\n\r\n                    ");
                // The five editable columns, 預金種別, 口座番号, 口座名義, 口座名義カナ and FB会社コード, are exactly the
                // fields IsDirty compares and OnBulkSave sends; adding an editable column means
                // updating both.
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(142);
                __builder3.AddComponentParameter(143, "ItemId", "TB0007");
                __builder3.AddComponentParameter(144, "Title", "口座番号");
                __builder3.AddComponentParameter(145, "FieldName", "口座番号");
                __builder3.AddComponentParameter(146, "Get", new Func<TransBankDto, string?>(r => r.口座番号));
                __builder3.AddComponentParameter(147, "Set", new Action<TransBankDto, string?>((r, v) => r.口座番号 = v));
                __builder3.AddComponentParameter(148, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(7));
                __builder3.AddComponentParameter(149, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ImeMode.Disabled));
                __builder3.AddComponentParameter(150, "CssClass", "galleno-col-accno");
                __builder3.AddComponentParameter(151, "SortBy", new Func<TransBankDto, object?>(x => x.口座番号));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(152, "\r\n\r\n                    ");
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(153);
                __builder3.AddComponentParameter(154, "ItemId", "TB0008");
                __builder3.AddComponentParameter(155, "Title", "口座名義");
                __builder3.AddComponentParameter(156, "FieldName", "口座名義");
                __builder3.AddComponentParameter(157, "Get", new Func<TransBankDto, string?>(r => r.口座名義));
                __builder3.AddComponentParameter(158, "Set", new Action<TransBankDto, string?>((r, v) => r.口座名義 = v));
                __builder3.AddComponentParameter(159, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(60));
                // The 60-character limit of 口座名義 is counted in bytes rather than characters.
                __builder3.AddComponentParameter(160, "LengthMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(NsTextLengthMode.Bytes));
                __builder3.AddComponentParameter(161, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ImeMode.On));
                __builder3.AddComponentParameter(162, "CssClass", "galleno-col-accname");
                __builder3.AddComponentParameter(163, "SortBy", new Func<TransBankDto, object?>(x => x.口座名義));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(164, "\r\n\r\n                    ");
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(165);
                __builder3.AddComponentParameter(166, "ItemId", "TB0009");
                __builder3.AddComponentParameter(167, "Title", "口座名義カナ");
                __builder3.AddComponentParameter(168, "FieldName", "口座名義カナ");
                __builder3.AddComponentParameter(169, "Get", new Func<TransBankDto, string?>(r => r.口座名義カナ));
                __builder3.AddComponentParameter(170, "Set", new Action<TransBankDto, string?>((r, v) => r.口座名義カナ = v));
                __builder3.AddComponentParameter(171, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(30));
                __builder3.AddComponentParameter(172, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ImeMode.Katakana));
                __builder3.AddComponentParameter(173, "CssClass", "galleno-col-accnamekana");
                __builder3.AddComponentParameter(174, "SortBy", new Func<TransBankDto, object?>(x => x.口座名義カナ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(175, "\r\n\r\n                    ");
                __builder3.OpenComponent<NsGridTextColumn<TransBankDto>>(176);
                __builder3.AddComponentParameter(177, "ItemId", "TB0010");
                __builder3.AddComponentParameter(178, "Title", "FB会社コード");
                __builder3.AddComponentParameter(179, "FieldName", "FB会社コード");
                __builder3.AddComponentParameter(180, "Get", new Func<TransBankDto, string?>(r => r.FB会社コード));
                __builder3.AddComponentParameter(181, "Set", new Action<TransBankDto, string?>((r, v) => r.FB会社コード = v));
                __builder3.AddComponentParameter(182, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(10));
                __builder3.AddComponentParameter(183, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ImeMode.Disabled));
                __builder3.AddComponentParameter(184, "Align", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(NsGridAlign.Center));
                __builder3.AddComponentParameter(185, "CssClass", "galleno-col-fbco");
                __builder3.AddComponentParameter(186, "HelpKey", "取引銀行_FB会社コード");
                __builder3.AddComponentParameter(187, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(HelpPage));
                __builder3.AddComponentParameter(188, "SortBy", new Func<TransBankDto, object?>(x => x.FB会社コード));
                __builder3.CloseComponent();
            }));
            // Captures the grid so the Export footer can pass its InnerGrid to the export button.
            __builder2.AddComponentReferenceCapture(189, __value => _spread = (NsSpreadDataGrid<TransBankDto>)__value);
            __builder2.CloseComponent();
            __builder2.CloseElement();

            // The footer exists only while a mode is active, and its cancel goes through
            // CancelMode so pending bulk edits are confirmed.
            if (_mode != NsListSelectMode.None)
            {
                __builder2.OpenComponent<NsModeFooter>(190);
                __builder2.AddComponentParameter(191, "OnCancel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, CancelMode)));
                __builder2.AddAttribute(192, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    switch (_mode)
                    {
                        case NsListSelectMode.Bulk:
                        {
                            // This host id must match BulkSaveSelector, which JS key navigation
                            // uses to find the save button.
                            __builder3.OpenElement(193, "div");
                            __builder3.AddAttribute(194, "id", "nsj006-bulk-save-host");
                            __builder3.AddAttribute(195, "b-cec9qbpmrp");
                            __builder3.OpenComponent<NsButton>(196);
                            __builder3.AddComponentParameter(197, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant.Filled));
                            __builder3.AddComponentParameter(198, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color.Primary));
                            __builder3.AddComponentParameter(199, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(MudBlazor.ButtonType.Button));
                            __builder3.AddComponentParameter(200, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, OnBulkSave)));
                            __builder3.AddAttribute(201, "ChildContent", (RenderFragment)((__builder4) =>
                            {
                                __builder4.AddMarkupContent(202, "\r\n                                保存する\r\n                            ");
                            }));
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
                            break;
                        }
                        case NsListSelectMode.Export:
                        {
                            // The export button receives the inner grid, the current selection,
                            // and the collected columns in the applied order.
                            __builder3.OpenElement(203, "div");
                            __builder3.AddAttribute(204, "id", "nsj006-exec-host");
                            __builder3.AddAttribute(205, "b-cec9qbpmrp");
                            __builder3.OpenComponent<GridExportButton<TransBankDto>>(206);
                            __builder3.AddComponentParameter(207, "Grid", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_spread?.InnerGrid));
                            __builder3.AddComponentParameter(208, "SelectedItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_selectedItems));
                            __builder3.AddComponentParameter(209, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_columns));
                            __builder3.AddComponentParameter(210, "Order", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_columnOrder));
                            __builder3.AddComponentParameter(211, "FileName", "取引銀行一覧");
                            __builder3.AddComponentParameter(212, "ButtonText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("実行"));
                            __builder3.AddComponentParameter(213, "OnExported", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnExportCompleted)));
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
                            break;
                        }
                        default:
                        {
                            // Print and any other mode get an execute button that stays disabled
                            // until at least one row is selected.
                            __builder3.OpenElement(214, "div");
                            __builder3.AddAttribute(215, "id", "nsj006-exec-host");
                            __builder3.AddAttribute(216, "b-cec9qbpmrp");
                            __builder3.OpenComponent<NsButton>(217);
                            __builder3.AddComponentParameter(218, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant.Filled));
                            __builder3.AddComponentParameter(219, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color.Primary));
                            __builder3.AddComponentParameter(220, "ButtonType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(MudBlazor.ButtonType.Button));
                            __builder3.AddComponentParameter(221, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_selectedItems.Count == 0));
                            __builder3.AddComponentParameter(222, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode)));
                            __builder3.AddAttribute(223, "ChildContent", (RenderFragment)((__builder4) =>
                            {
                                __builder4.AddMarkupContent(224, "\r\n                                実行\r\n                            ");
                            }));
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
                            break;
                        }
                    }
                }));
                __builder2.CloseComponent();
            }

            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
