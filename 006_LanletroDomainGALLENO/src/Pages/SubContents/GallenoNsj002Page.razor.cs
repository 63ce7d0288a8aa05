/*
 * Lists the annual prescribed-work records (所定労働) of one office in a spreadsheet grid. From that
 * list the user can open a detail sub-window, rename rows in bulk, export selected rows, or import
 * rows from a file. LoadAsync fills _rows, and DisplayRows hands the grid either filtered _rows
 * or, in bulk mode, the cloned _bulkRows, so every render draws from one of those two lists. The
 * value in _mode decides which toolbar state, footer, row classes and keyboard actions apply, and
 * leaving bulk mode with changed names asks for confirmation first. Office-selection changes and
 * master-change notifications re-run LoadAsync on the render context, while imports pass through
 * mapping, code canonicalizing, offset derivation, gap filling and validation before
 * Syotei.ImportAsync is called.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Syotei;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Export;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;
using Microsoft.JSInterop;
using MudBlazor;

using System.Collections.Generic;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>年間所定労働の一覧画面。
/// 事業所選択の変更で一覧を読み直し、詳細ウィンドウ・一括編集・インポート/エクスポートを提供する。</summary>
[Route("/galleno/nsj002")]
public class GallenoNsj002Page : NsListPageBase<SyoteiDto>
{
    /// <summary>
    /// Menu id used in three places: as the frame's active menu, for the usage log on save, and for
    /// the no-office warning in LoadAsync.
    /// </summary>
    private const string MenuId = "GALLENO_NSJ002";
    /// <summary>
    /// Help page key passed to each column that has a HelpKey, so column help opens on this
    /// screen's page.
    /// </summary>
    private const string HelpPage = "NSJ002";
    /// <summary>
    /// Program and list ids used only by the spread item-setting button to load and store this
    /// list's column settings.
    /// </summary>
    private const string ProgramId = "NSJ002";
    private const string ListId    = "spSyoteiMst";
    /// <summary>
    /// Filled by the component reference capture on each render, so it is null until the grid first
    /// renders; the export footer reads its InnerGrid.
    /// </summary>
    private NsSpreadDataGrid<SyoteiDto>? _spread;

    // ─── 一括編集用の JS 連携 ───
    // JS から保存要求を受けるため、自身を DotNetObjectReference で渡す。
    private DotNetObjectReference<GallenoNsj002Page>? _selfRef;
    /// <summary>
    /// Passed to nsGrid.initBulkNav together with _selfRef; a save triggered there comes back
    /// through OnBulkSaveRequested.
    /// </summary>
    private const string BulkSaveSelector = "#nsj002-bulk-save-host button";

    /// <summary>
    /// None is the plain list; every other value switches toolbar, footer and grid behaviour, and
    /// choosing the active mode again returns to None.
    /// </summary>
    private Lanletro.Shared.Components.Toolbar.NsListSelectMode _mode = Lanletro.Shared.Components.Toolbar.NsListSelectMode.None;

    /// <summary>
    /// Only Import and Export are offered as toolbar toggles; the array is static and shared by
    /// every page instance.
    /// </summary>
    private static readonly IReadOnlyList<NsModeDefinition<NsListSelectMode>> ModeDefs = new[]
    {
        new NsModeDefinition<NsListSelectMode>(NsListSelectMode.Import, "インポート", IconKey.Import),
        new NsModeDefinition<NsListSelectMode>(NsListSelectMode.Export, "エクスポート", IconKey.Export),
    };

    // 年/月 列はエクスポート対象外
    private const string YearMonthItemId = "SY0009";

    /// <summary>
    /// Records whether initBulkNav has run, so the after-render hook calls init once on entering
    /// bulk mode and dispose once on leaving it.
    /// </summary>
    private bool _bulkNavInited;
    /// <summary>
    /// Both flags are set before a StateHasChanged and consumed after the next cursor sync, so
    /// focusing happens only once the re-rendered cells exist.
    /// </summary>
    private bool _focusFirstErrorPending;
    private bool _focusFirstCellPending;

    /// <summary>
    /// Last loaded list; it also drives the 99-row capacity check, new-code suggestion, window
    /// titles and existing import keys.
    /// </summary>
    private List<SyoteiDto> _rows = new();
    /// <summary>
    /// Bulk mode edits clones in _bulkRows, compares them with the untouched clones in _bulkOrig
    /// keyed by SEQ, and marks failed rows in _bulkErrorSeqs.
    /// </summary>
    private List<SyoteiDto> _bulkRows = new();
    private Dictionary<SyoteiSeq, SyoteiDto> _bulkOrig = new();
    private HashSet<int> _bulkErrorSeqs = new();

    [Inject] private ISnackbarService            Snackbar        { get; set; } = default!;
    [Inject] private ISubWindowService           SubWindow       { get; set; } = default!;
    [Inject] private ISyoteiService              Syotei          { get; set; } = default!;
    [Inject] private IStaticMasterCache          MasterCache     { get; set; } = default!;
    [Inject] private ISelectedGallenoSeqService      SelectedGalleno     { get; set; } = default!;
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = default!;
    [Inject] private IGallenoMasterChangeNotifier    ChangeNotifier  { get; set; } = default!;
    [Inject] private IMessageBoxService           MsgBox          { get; set; } = default!;
    [Inject] private IAppSettingsService          AppSettings     { get; set; } = default!;
    [Inject] private ILogger<GallenoNsj002Page>       Logger          { get; set; } = default!;
    [Inject] private IUsageLog                   UsageLog        { get; set; } = default!;
    [Inject] private IImportBindingMapper        ImportMapper    { get; set; } = default!;
    [Inject] private INsModalService             NsModal         { get; set; } = default!;

    /// <summary>
    /// Ctx takes precedence whenever it is set; otherwise the globally selected raw int is
    /// converted, and null here makes LoadAsync clear the list and warn.
    /// </summary>
    private GallenoSeq? EffectiveSeq => Ctx is not null
        ? Ctx.OfficeSeq
        : SelectedGalleno.SelectedGallenoSeq is int raw ? GallenoSeq.FromRaw(raw) : null;

    /// <summary>
    /// Name follows the same precedence as EffectiveSeq: Ctx first, then the globally selected
    /// office.
    /// </summary>
    private string? EffectiveName => Ctx?.OfficeName ?? SelectedGalleno.SelectedGallenoName;

    private string OfficeSegment
        => Lanletro.Shared.Navigation.SubWindowTitle.Office(Ctx, SelectedGalleno);

    /// <summary>行の SEQ から詳細ウィンドウのタイトル用「コード 名称」を作る。
    /// 新規(seq=null)や一覧に行が無いときは null。</summary>
    private string? RecordSegment(int? seq)
    {
        // A null seq means a new record, which gets no record part in the title.
        if (seq is null) return null;
        // Searches _rows rather than DisplayRows, so a row hidden by the keyword filter still gets
        // its code and name in the title.
        var r = _rows.FirstOrDefault(
            r => r.所定労働SEQ.Value == seq.Value);
        return r is null
            ? null
            : Lanletro.Shared.Navigation.SubWindowTitle.Entity(r.所定労働コード, r.所定労働名称);
    }

    /// <summary>
    /// The three selectors must match the ids written in BuildListRoot: nsj002-grid-host,
    /// nsj002-list-root and nsj002-exec-host.
    /// </summary>
    protected override string? GridRootSelector => "#nsj002-grid-host";

    protected override string? ListRootSelector => "#nsj002-list-root";

    protected override string? ExecButtonSelector => "#nsj002-exec-host button";

    /// <summary>
    /// None and Bulk count as non-select modes; the result is also rendered as data-cursor-select
    /// on the list root.
    /// </summary>
    protected override bool IsSelectMode => _mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Import
                                       || _mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Export
                                       || _mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Invoice;

    /// <summary>
    /// Record cursor handling is switched off while bulk editing.
    /// </summary>
    protected override bool CursorEnabled => _mode != Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk;

    /// <summary>カーソル対象は表示中の行。</summary>
    protected override IEnumerable<SyoteiDto> CursorRows => DisplayRows;

    /// <summary>
    /// The key is the SEQ in string form; FindByKey compares against the same ToString output, so
    /// the two must stay in step.
    /// </summary>
    protected override string? RowKeyOf(SyoteiDto row)
        => row.所定労働SEQ.ToString();


    /// <summary>
    /// With 99 or more loaded rows the new button is disabled, its capacity tooltip appears and the
    /// "new" hotkey is ignored.
    /// </summary>
    private bool IsAtCapacity => _rows.Count >= 99;

    /// <summary>
    /// Drops the year/month column (SY0009) from export; the remaining columns keep their collected
    /// order.
    /// </summary>
    private IReadOnlyList<NsGridColumn<SyoteiDto>> ExportColumns =>
        _columns.Where(c => c.ItemId != YearMonthItemId).ToList();

    // 通常モードと一括編集モードでは選択列を隠し、一括編集モードでは galleno-mode-bulk を加える。
    private string GridClass {
        get {
            // Example: in Bulk the result is "galleno-list-grid ns-grid-sortui galleno-hide-select
            // galleno-mode-bulk"; in Export only the first two classes remain.
            var c = "galleno-list-grid ns-grid-sortui";
            if (_mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.None
                || _mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk) c += " galleno-hide-select";
            if (_mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk) c += " galleno-mode-bulk";
            return c;
        }
    }

    protected override async Task OnListInitializedAsync()
    {
        // Handlers are attached before the first load and detached in DisposeCoreAsync.
        SelectedGalleno.PropertyChanged += OnSelectedGallenoChanged;
        ChangeNotifier.Changed += OnMasterChanged;
        await LoadAsync();
    }

    protected override async Task OnListAfterRenderAsync(bool firstRender)
    {
        // モードに応じて JS の一括編集初期化/解除を呼ぶ
        if (_mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk && !_bulkNavInited)
        {
            // The flag is set before the awaited call, so a render that completes during the await
            // does not start a second init.
            _bulkNavInited = true;
            // One reference is created and reused across bulk sessions; it is disposed only with
            // the page.
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initBulkNav", GridRootSelector, _selfRef, BulkSaveSelector);
        }
        else if (_mode != Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk && _bulkNavInited)
        {
            // Clearing the flag first means a failing dispose is not retried on later renders.
            _bulkNavInited = false;
            try { await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector); }
            catch { /* 画面遷移中の競合は無視 */ }
        }
    }

    protected override async Task OnListAfterCursorSyncAsync(bool firstRender)
    {
        // Error focus runs before first-cell focus; each flag is cleared before its call, so a
        // thrown call is not repeated on the next sync.
        if (_focusFirstErrorPending)
        {
            _focusFirstErrorPending = false;
            // The true argument is used for the first-error request after a failed validation.
            try { await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, true); }
            catch { }
        }
        if (_focusFirstCellPending)
        {
            _focusFirstCellPending = false;
            // The false argument is used after a successful bulk save, when the grid is rebuilt
            // from fresh clones.
            try { await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, false); }
            catch { }
        }
    }

    protected override async ValueTask DisposeCoreAsync()
    {
        // Detaching stops the shared services from calling into a disposed component.
        SelectedGalleno.PropertyChanged -= OnSelectedGallenoChanged;
        ChangeNotifier.Changed -= OnMasterChanged;
        // Bulk navigation is torn down whatever the current mode, and any error from that call is
        // ignored.
        try { await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector); } catch { }
        _selfRef?.Dispose();
    }

    private void OnSelectedGallenoChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // When Ctx is set the page is bound to Ctx's office, so changes to the global selection
        // are ignored.
        if (Ctx is not null) return;
        // Only a change of the selected seq triggers a reload; other property notifications are
        // ignored.
        if (e.PropertyName != nameof(ISelectedGallenoSeqService.SelectedGallenoSeq)) return;
        // The handler may run outside the renderer, so the work is marshalled through InvokeAsync;
        // ResetMode drops the old office's bulk clones without a discard prompt.
        InvokeAsync(async () =>
        {
            ResetMode();
            await LoadAsync();
            StateHasChanged();
        });
    }

    // 外部からの変更(他ウィンドウ保存/インポート)で一覧を最新化する
    private void OnMasterChanged(string? message)
    {
        // Reload goes through the base class's ReloadFromExternalChangeAsync with LoadAsync as the
        // loader; the message is shown only when it is non-empty.
        InvokeAsync(async () =>
        {
            await ReloadFromExternalChangeAsync(LoadAsync);
            if (!string.IsNullOrEmpty(message)) Snackbar.Success(message);
            StateHasChanged();
        });
    }

    private async Task LoadAsync()
    {
        // Without an office the list is emptied and a warning shown, and _loading is left
        // untouched.
        var seq = EffectiveSeq;
        if (seq is null)
        {
            _rows = new();
            Snackbar.WarnNextGenOfficeNotSelected(NextGenOfficeSelectRequest, UsageLog, MenuId);
            return;
        }
        // _loading drives the grid's progress bar; finally clears it even when a service call
        // throws, and the exception still reaches the caller.
        _loading = true;
        try
        {
            // The cache is warmed first because the CodeName lookups below read from it.
            await MasterCache.EnsureWarmedAsync();
            var rows = (await Syotei.GetListAsync(seq.Value)).ToList();
            // Today is read once, so every row's year/month label uses the same date even across
            // midnight.
            var today = DateTime.Today;
            foreach (var r in rows)
            {
                // Display names and the year/month label are written onto the DTOs, so the grid
                // columns read them directly.
                r.法定休日名称   = MasterCache.CodeName("legal_holiday_week", r.法定休日曜日);
                r.所定休日名称   = MasterCache.CodeName("regular_holiday_week", r.所定休日曜日);
                r.年月表示 = r.CurrentSettingLabel(today);
            }
            _rows = rows;
            // Selection is cleared because old item instances no longer belong to the new list.
            _selectedItems = new();
            // The cursor may not exist yet; when it does, it is asked to place its initial
            // position on the new rows.
            _cursor?.RequestInitialCursor();
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// The keyword is matched against code and name only; other columns do not take part in
    /// filtering.
    /// </summary>
    private bool MatchesFilter(SyoteiDto x)
        => NsFilter.Keyword(_searchText, _searchMode,
               x.所定労働コード, x.所定労働名称);

    private IEnumerable<SyoteiDto> DisplayRows
    {
        get
        {
            // Outside bulk mode the filter applies to the loaded rows.
            if (_mode != NsListSelectMode.Bulk) return _rows.Where(MatchesFilter);
            // 一括編集モードでは _bulkRows を表示する。
            // 編集済(Dirty)行は絞込みに関係なく表示する。
            return _bulkRows.Where(x => IsDirty(x) || MatchesFilter(x));
        }
    }

    /// <summary>
    /// A null value from the filter box is stored as an empty string.
    /// </summary>
    private void OnSearchChanged(string value) => _searchText = value ?? string.Empty;

    private Task OnRowClick(DataGridRowClickEventArgs<SyoteiDto> e)
    {
        // Clicks open the detail only in None mode.
        if (_mode != Lanletro.Shared.Components.Toolbar.NsListSelectMode.None) return Task.CompletedTask;
        // A click detail count of 2 means a double click; single clicks do nothing here.
        if (e.MouseEventArgs.Detail == 2)
        {
            OpenDetail((int)e.Item.所定労働SEQ);
        }
        return Task.CompletedTask;
    }

    /// <summary>キーボード操作 — 行キー (SEQ) で行表示データを引く。</summary>
    protected override SyoteiDto? FindByKey(string key)
        => string.IsNullOrEmpty(key)
            ? null
            : DisplayRows.FirstOrDefault(r => r.所定労働SEQ.ToString() == key);

    /// <summary>キーボード操作 — Enter＝詳細ウィンドウ（ダブルクリックと同じ）。</summary>
    protected override Task OnRecordActivateAsync(string key)
    {
        if (_mode != Lanletro.Shared.Components.Toolbar.NsListSelectMode.None) return Task.CompletedTask;
        // Looks up within DisplayRows, so a key for a row hidden by the filter finds nothing and
        // no window opens.
        var item = FindByKey(key);
        if (item is not null) OpenDetail((int)item.所定労働SEQ);
        return Task.CompletedTask;
    }

    /// <summary>キーボード操作 — action=="new" で新規作成（上限到達時は開かない）。</summary>
    protected override Task OnListHotkey(string action)
    {
        // Only the "new" action is handled, and only in None mode below capacity, matching the
        // toolbar button's enabled state.
        if (action == "new" && _mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.None && !IsAtCapacity) OpenDetail(null);
        return Task.CompletedTask;
    }

    private void OpenDetail(int? seq)
    {
        // The office is checked again here because the detail window needs it, even though the
        // list may already be shown.
        var officeSeq = EffectiveSeq;
        if (officeSeq is null) { Snackbar.Warning("事業所が選択されていません。"); return; }
        // 新規のときだけ次のコードを提案する
        var initial = seq is null ? SyoteiCodeAllocator.SuggestNextCode(_rows.Select(r => r.所定労働コード)) : null;
        // A new record is passed as Seq 0.
        var dict = new Dictionary<string, object?> { ["Seq"] = seq ?? 0 };
        if (initial is not null) dict["InitialCode"] = initial;
        // The office override is added only when Ctx fixes the office.
        if (Ctx is not null) dict["OfficeSeqOverride"] = Ctx.OfficeSeq.Value;
        // Including the office seq keeps windows of different offices from sharing a
        // single-instance key.
        var fragmentId = Ctx is not null ? $"galleno-nsj002-{Ctx.OfficeSeq.Value}" : "galleno-nsj002";
        // Example key: office 5 and record 12 give "galleno-nsj002-5-12"; a new record without Ctx
        // gives "galleno-nsj002-new".
        var outcome = SubWindow.OpenWindow(
            typeof(GallenoNsj002DetailPage),
            parameters: dict,
            title: SubWindowTitle.Detail("年間所定労働詳細", OfficeSegment, RecordSegment(seq)),
            singleInstanceKey: $@"{fragmentId}-{(seq?.ToString() ?? "new")}",
            width: 640, height: 720,
            ownerWindowId: WindowId == Guid.Empty ? null : WindowId);
        // Reactivated means a window with the same key was already open and was brought forward
        // instead of opened again.
        if (outcome == Lanletro.Shared.Navigation.SubWindowOpenOutcome.Reactivated) Snackbar.AlreadyOpen();
    }

    private async Task ToggleMode(Lanletro.Shared.Components.Toolbar.NsListSelectMode mode)
    {
        // 一括編集モードを離れる時に変更あり(Dirty)なら破棄確認を入れる
        if (_mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk && _mode != mode && HasBulkDirty())
            if (!await MsgBox.ConfirmDiscardChanges()) return;
        // Bulk state is always cleared, and EnterBulk below re-clones only when the new mode is
        // Bulk.
        ResetBulk();
        // Choosing the active mode again switches back to None.
        _mode = _mode == mode ? Lanletro.Shared.Components.Toolbar.NsListSelectMode.None : mode;
        _selectedItems = new();
        if (_mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk) EnterBulk();
    }

    private async Task CancelMode()
    {
        // 一括編集モードの取消でも変更ありなら破棄確認を入れる
        if (_mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk && HasBulkDirty()
            && !await MsgBox.ConfirmDiscardChanges()) return;
        _mode = Lanletro.Shared.Components.Toolbar.NsListSelectMode.None;
        _selectedItems = new();
        ResetBulk();
    }

    private void ExecuteMode()
    {
        if (_selectedItems.Count == 0) return;
        Stub(ModeLabel(_mode));
    }

    private static string ModeLabel(Lanletro.Shared.Components.Toolbar.NsListSelectMode mode) => mode switch
    {
        Lanletro.Shared.Components.Toolbar.NsListSelectMode.Import => "インポート",
        Lanletro.Shared.Components.Toolbar.NsListSelectMode.Invoice => "印刷",
        _ => "",
    };

    /// <summary>事業所切替時にモードを解除する。</summary>
    private void ResetMode() { _mode = Lanletro.Shared.Components.Toolbar.NsListSelectMode.None; _selectedItems = new(); ResetBulk(); }

    // 一括編集モードの開始/終了/Dirty 判定/保存

    /// <summary>一括編集モード開始。_rows の複製を _bulkRows に、元値を _bulkOrig に保持する。</summary>
    private void EnterBulk()
    {
        // Clones keep edits away from _rows; _rows must not repeat a SEQ, since ToDictionary
        // throws on a duplicate key.
        _bulkRows = _rows.Select(r => r.Clone()).ToList();
        _bulkOrig = _rows.ToDictionary(r => r.所定労働SEQ, r => r.Clone());
        // Errors from an earlier bulk session are cleared each time bulk mode starts.
        _bulkErrorSeqs = new HashSet<int>();
    }

    /// <summary>一括編集の状態（_bulkRows / _bulkOrig / エラー行）を初期化する。</summary>
    private void ResetBulk()
    {
        // Called on every mode change, so an old session's clones never survive into a new one.
        _bulkRows = new();
        _bulkOrig = new();
        _bulkErrorSeqs = new();
    }

    /// <summary>名称が元値から変わっているか。</summary>
    private bool IsDirty(SyoteiDto item)
        => _bulkOrig.TryGetValue(item.所定労働SEQ, out var orig)
            && item.所定労働名称 != orig.所定労働名称;

    /// <summary>
    /// The base class gets the same answer as HasBulkDirty.
    /// </summary>
    protected override bool HasUncommittedBulkEdit => HasBulkDirty();

    /// <summary>
    /// This is always false outside bulk mode, whatever _bulkRows holds.
    /// </summary>
    private bool HasBulkDirty() => _mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk
        && _bulkRows.Any(IsDirty);

    private void OnBulkCellChanged(SyoteiDto item)
    {
        // Editing a row again clears its error mark, so the dirty class shows again until the next
        // save attempt.
        _bulkErrorSeqs.Remove((int)item.所定労働SEQ); // 再編集でエラー表示を解除する
        StateHasChanged();
    }

    /// <summary>行クラス — 検証エラーを Dirty より優先して返す。</summary>
    private string BulkRowClass(SyoteiDto item, int index)
    {
        // Outside bulk mode no row gets a class. An error row shows the error class even when it
        // is also dirty.
        if (_mode != Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk) return "";
        if (_bulkErrorSeqs.Contains((int)item.所定労働SEQ)) return "nsj-bulk-error";
        if (IsDirty(item)) return "nsj-bulk-dirty";
        return "";
    }

    /// <summary>JS（一括保存操作）から呼ばれる。</summary>
    [JSInvokable]
    public Task OnBulkSaveRequested() => OnBulkSave();

    // ─── 一括保存 ───

    private async Task OnBulkSave()
    {
        // Ignores requests that arrive after bulk mode has ended.
        if (_mode != Lanletro.Shared.Components.Toolbar.NsListSelectMode.Bulk) return;
        var seq = EffectiveSeq;
        if (seq is null) { Snackbar.Warning("事業所が選択されていません。"); return; }

        var dirty = _bulkRows.Where(IsDirty).ToList();
        // With no dirty rows nothing is validated or sent.
        if (dirty.Count == 0) { Snackbar.NoChanges(); return; }
        // The error set is rebuilt on each attempt, so rows fixed since the last try lose their
        // mark.
        _bulkErrorSeqs = new HashSet<int>();
        foreach (var item in dirty)
        {
            // A non-null result from ValidateName means the name is invalid; every dirty row is
            // checked before anything is saved.
            if (SyoteiValidation.ValidateName(item.所定労働名称) is not null)
                _bulkErrorSeqs.Add((int)item.所定労働SEQ);
        }
        // Any single invalid row blocks the whole save; the first error cell is focused after the
        // re-render.
        if (_bulkErrorSeqs.Count > 0)
        {
            Snackbar.ErrorInputInvalid();
            _focusFirstErrorPending = true;
            StateHasChanged();
            return;
        }
        // The prompt shows the dirty row count; cancelling keeps the edits.
        if (!await MsgBox.ConfirmSave(dirty.Count)) return;

        // Only SEQ and the trimmed name are sent; the trim does not change the names in _bulkRows.
        var items = dirty.Select(r => new BulkSyoteiItem
        {
            所定労働SEQ = r.所定労働SEQ,
            所定労働名称 = r.所定労働名称.Trim(),
        }).ToList();

        int saved;
        try
        {
            saved = await Syotei.SaveBulkAsync(seq.Value, items);
        }
        catch (Exception)
        {
            Snackbar.ErrorBulkSaveFailed();
            return;
        }
        // Usage is logged only after the service call returns.
        UsageLog.PageAction(MenuId, PageActionKind.Save);
        // Example: 5 sent and 3 saved gives SavedWithSkips(3, 2); 5 sent and 0 saved gives
        // NothingSavedAllDeleted; 5 saved gives Saved(5).
        var skipped = items.Count - saved;
        if (skipped <= 0) Snackbar.Saved(saved);
        else if (saved > 0) Snackbar.SavedWithSkips(saved, skipped);
        else Snackbar.NothingSavedAllDeleted();

        // Reloading and then re-entering bulk mode rebuilds both clone sets from fresh data, so
        // saved rows are no longer dirty.
        await LoadAsync();
        EnterBulk();
        _focusFirstCellPending = true;
        StateHasChanged();
    }

    // ─── インポート / エクスポート ───

    private async Task ToggleModeAsync(Lanletro.Shared.Components.Toolbar.NsListSelectMode mode)
    {
        // Import never stays active as a mode: the mapping modal is awaited and the mode is then
        // set back to None.
        if (mode == Lanletro.Shared.Components.Toolbar.NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = Lanletro.Shared.Components.Toolbar.NsListSelectMode.None;
            return;
        }
        // Other modes toggle, and the selection is cleared on every switch.
        _mode = _mode == mode ? Lanletro.Shared.Components.Toolbar.NsListSelectMode.None : mode;
        _selectedItems = new();
    }

    private void OnExportCompleted()
    {
        // After export the page returns to the plain list with nothing selected.
        _mode = Lanletro.Shared.Components.Toolbar.NsListSelectMode.None;
        _selectedItems = new();
    }

    /// <summary>読み込み済みの一覧(_rows)から、既存マスタのキー(所定労働コード)の集合を作る。</summary>
    private IReadOnlySet<string> ExistingImportKeys() => ImportRowClassifier.BuildExistingKeys(
        SyoteiImportFields, ImportKeyFieldIds, _rows, r => r.所定労働コード);

    private async Task OpenImportModalAsync()
    {
        // The same bridge is passed as the modal's OnCancel and as the dialog's CloseGuard, so the
        // dialog decides whether a close request goes ahead.
        var cancelBridge = new NsModalDelegationBridge();

        var modalResult = await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 事業所所定労働マスタ", ShowCloseButton = true, DialogFullCreated = true, ShowFooter = false,
                Width = "90vw", Height = "90vh", Icon = IconKey.Import,
                OnCancel = cancelBridge.RequestCancelAsync,
            },
            new Dictionary<string, object?>
            {
                ["CloseGuard"]      = cancelBridge,
                ["MasterTables"]    = SyoteiMasterTables,
                ["KeyFieldIds"]      = ImportKeyFieldIds,
                ["ExistingKeys"]     = ExistingImportKeys(),
                ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleSyoteiImportConfirmedAsync),
            });
    }


    private async Task HandleSyoteiImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // The office is read when the import is confirmed, not when the modal opened.
        var seq = EffectiveSeq;
        if (seq is null) { Snackbar.Warning("事業所が選択されていません。"); return; }

        try
        {
            // Collects mapping errors so they can be reported together with validation errors.
            var pre = new List<ImportError>();
            // The table name must match the one in SyoteiMasterTables; a missing binding throws
            // here and is reported as an import failure by the catch below.
            var rows = ImportMapper.Map<SyoteiImportRowDto>(
                args.FileData, args.BindPerTable["事業所所定労働マスタ"],
                args.ChoicesPerTable.GetValueOrDefault("事業所所定労働マスタ"),
                args.LinkPerTable.GetValueOrDefault("事業所所定労働マスタ"), pre);

            // Codes are canonicalized first, so matching against existing rows by code uses the
            // same form as stored codes.
            foreach (var r in rows)
                if (!string.IsNullOrEmpty(r.所定労働コード))
                    r.所定労働コード = SyoteiValidation.CanonicalizeCode(r.所定労働コード!);

            // Field normalizations run next, including MMDD for 起算日付 and minutes for 一日所定時間,
            // before offsets are derived from those values.
            ImportValueNormalizer.Apply(SyoteiImportFields, rows);

            // Offsets are derived before gap filling, because FillNonNullColumnsFromExisting
            // writes only into empty values and must not overwrite derived ones.
            var skips = ResolveBaseMonthOffsets(rows);

            FillNonNullColumnsFromExisting(rows, _rows);

            // Ordinal comparison keeps field ids case-sensitive.
            var boundFieldIds = args.BindPerTable["事業所所定労働マスタ"].Keys
                .ToHashSet(StringComparer.Ordinal);
            // These two fields are always filled above, so they are added as bound fields and sent
            // to the service even when the file did not map them.
            boundFieldIds.Add(nameof(SyoteiImportRowDto.一日所定時間));
            boundFieldIds.Add(nameof(SyoteiImportRowDto.基準月オフセット区分));

            // Spreadsheet row numbers are used so errors point at the user's file rows.
            var rowNumbers = args.FileData.DataRowNumbers();
            var errors = pre.Concat(ValidateSyoteiImportRows(rows, rowNumbers, boundFieldIds))
                            .OrderBy(e => e.Row).ToList();
            // Any mapping or validation error stops the import before anything is saved.
            if (errors.Count > 0)
            {
                args.ReportValidationFailed(errors);
                await MsgBox.ShowImportValidationErrorsAsync(errors, Logger, "Galleno.Nsj002.SyoteiImport");
                return;
            }

            // Example: with 5 rows and a skip at index 2, the sent indexes are [0, 1, 3, 4].
            var skipped = skips.Select(s => s.Index).ToHashSet();
            var sentOriginalIndexes = Enumerable.Range(0, rows.Count).Where(i => !skipped.Contains(i)).ToList();
            var sentRows = sentOriginalIndexes.Select(i => rows[i]).ToList();
            // With every row skipped, no service call is made and an empty result is merged
            // instead.
            MasterImportResult saveResult = sentRows.Count > 0
                ? await Syotei.ImportAsync(sentRows, (int)seq.Value, DuplicateHandling.Overwrite,
                    boundFieldIds.ToArray())
                : new MasterImportResult();

            // Skips are merged back using the original indexes and row numbers, so the user sees
            // saved and skipped rows in one report before the list reloads.
            await ImportNotifier.ReloadAndNotifyAsync(
                ImportRowSkipMerger.Merge(saveResult, skips, sentOriginalIndexes, rowNumbers),
                LoadAsync, Snackbar, MsgBox, Logger, "Galleno.Nsj002.SyoteiImport", "年間所定労働", rowNumbers);
        }
        catch (Exception ex)
        {
            Snackbar.ErrorImportFailed(ex);
        }
    }

    /// <summary>起算月度と起算日付(MMDD)から基準月オフセット区分を導く。
    /// 導けない行、導いた月に存在しない日付の行はスキップとして返す(保存しない)。</summary>
    public static List<ImportRowSkip> ResolveBaseMonthOffsets(IReadOnlyList<SyoteiImportRowDto> rows)
    {
        var skips = new List<ImportRowSkip>();
        // The index i is recorded in each skip so HandleSyoteiImportConfirmedAsync can exclude
        // exactly those rows.
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // A row whose month or date cannot be parsed is neither skipped nor given an offset
            // here; gap filling and validation deal with it later.
            if (!int.TryParse(row.所定労働起算月度, out var 月度))                         continue;
            var 起算 = row.所定労働起算日付;
            // The date must be exactly four characters. Example: "0415" gives month 4 and day text
            // "15", while "415" is left alone.
            if (起算 is null || 起算.Length != 4 || !int.TryParse(起算[..2], out var 月)) continue;
            var dayText = 起算[2..];
            if (!int.TryParse(dayText, out var 日付)) continue;

            // A null code is recorded as an empty string in the skip.
            var code = row.所定労働コード ?? "";
            // A row is skipped when no offset links the two months, or when the derived month has
            // no such day; otherwise its offset is stored as the enum's integer text.
            if (!SyoteiValidation.TryDeriveBaseMonthOffset(月度, 月, out var 区分))
                skips.Add(new ImportRowSkip(i, code, "起算月度と起算日付の差が月度の基準月で表せません"));
            else if (SyoteiValidation.ValidateStartDateExists(月度, 区分, 日付) != null)
                skips.Add(new ImportRowSkip(i, code, "月度の基準月から決まる月に存在しない日付です。"));
            else
                row.基準月オフセット区分 = ((int)区分).ToString();
        }
        return skips;
    }

    /// <summary>空の一日所定時間・基準月オフセット区分を、コードが一致する既存行(無ければ既定値)で補う。</summary>
    public static void FillNonNullColumnsFromExisting(IReadOnlyList<SyoteiImportRowDto> rows, IReadOnlyList<SyoteiDto> existing)
    {
        foreach (var row in rows)
        {
            // The first existing row with an equal code is used; codes on both sides are in
            // canonical form by this point.
            var match = existing.FirstOrDefault(e => e.所定労働コード == row.所定労働コード);
            // An empty time is taken from the matching row, or set to 480 when there is no match.
            if (string.IsNullOrWhiteSpace(row.一日所定時間))
                row.一日所定時間 = (match?.一日所定時間 ?? 480).ToString();
            // An empty offset is taken from the matching row, or set to 当月 when there is no match.
            if (string.IsNullOrWhiteSpace(row.基準月オフセット区分))
                row.基準月オフセット区分 = ((int)(match?.基準月オフセット区分 ?? BaseMonthOffset.当月)).ToString();
        }
    }

    /// <summary>インポート行の検証 — ImportRowValidator に委譲し、行番号順に並べる。</summary>
    private static List<ImportError> ValidateSyoteiImportRows(
        IReadOnlyList<SyoteiImportRowDto> rows,
        IReadOnlyList<int> rowNumbers,
        IReadOnlySet<string>? boundFieldIds = null)
    {
        // Results are sorted by Row; the caller sorts again after merging mapping errors.
        return ImportRowValidator.Validate(SyoteiImportFields, rows, rowNumbers, boundFieldIds)
            .OrderBy(e => e.Row).ToList();
    }

    // ─── 未実装機能の通知 ───

    private void Stub(string label)
        => Snackbar.Info(MsgText.NotImplemented(label));

    // ─── 画面レイアウト ───

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The list is hosted inside the GALLENO domain frame, which receives Embedded and the
        // active menu id.
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "GALLENO");
        builder.AddComponentParameter(2, "ActiveMenuId", MenuId);
        builder.AddComponentParameter(3, "Embedded", Embedded);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildListRoot);
        builder.CloseComponent();
    }

    private void BuildListRoot(RenderTreeBuilder builder)
    {
        // Its id must match ListRootSelector.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "id", "nsj002-list-root");
        builder.AddAttribute(7, "class", "nsj002-root");
        // "1" marks select modes for the cursor logic; None and Bulk render "0".
        builder.AddAttribute(8, "data-cursor-select", IsSelectMode ? "1" : "0");
        builder.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");

        builder.OpenComponent<NsToolbarBands>(11);
        builder.AddAttribute(12, "ActionsBand", (RenderFragment)(actions =>
        {
            // A flexible spacer pushes the mode toggles and new button to the right.
            actions.AddMarkupContent(13, "<div style=\"flex:1 1 auto;\"></div>");
            actions.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(14);
            actions.AddComponentParameter(15, "Modes", ModeDefs);
            actions.AddComponentParameter(16, "ActiveMode", _mode);
            actions.AddComponentParameter(17, "OnModeClick", EventCallback.Factory.Create<NsListSelectMode>(this, ToggleModeAsync));
            actions.CloseComponent();

            // The tooltip is disabled below capacity, so it shows only when the 99-row limit
            // blocks creation.
            actions.OpenComponent<MudTooltip>(19);
            actions.AddComponentParameter(20, "Text", "年間所定は99件まで登録できます");
            actions.AddComponentParameter(21, "Disabled", !IsAtCapacity);
            actions.AddComponentParameter(22, "Placement", Placement.Top);
            actions.AddComponentParameter(23, "Arrow", true);
            actions.AddAttribute(24, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<NsButton>(25);
                tooltip.AddComponentParameter(26, "Variant", Variant.Filled);
                tooltip.AddComponentParameter(27, "Color", Color.Primary);
                tooltip.AddComponentParameter(28, "ButtonType", ButtonType.Button);
                // New is disabled in any mode other than None and at capacity, the same conditions
                // OnListHotkey checks.
                tooltip.AddComponentParameter(29, "Disabled", _mode != NsListSelectMode.None || IsAtCapacity);
                tooltip.AddComponentParameter(30, "CollapsibleLabel", true);
                // The label tooltip is hidden at capacity, so it does not overlap the capacity
                // tooltip.
                tooltip.AddComponentParameter(31, "ShowLabelTooltip", !IsAtCapacity);
                tooltip.AddComponentParameter(32, "Text", "新規作成");
                tooltip.AddComponentParameter(33, "IconKey", IconKey.Add);
                tooltip.AddComponentParameter(34, "IconColor", "#FFFFFF");
                tooltip.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(null)));
                tooltip.CloseComponent();
            }));
            actions.CloseComponent();
        }));
        // Filter band: keyword box, spacer, then the column setting button.
        builder.AddAttribute(36, "FilterBand", (RenderFragment)(filter =>
        {
            filter.OpenComponent<NsFilterKeyword>(37);
            filter.AddComponentParameter(38, "Value", _searchText);
            filter.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
            filter.AddComponentParameter(40, "Mode", _searchMode);
            // The search mode is stored as given, and DisplayRows applies it on the next render.
            filter.AddComponentParameter(41, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, m => _searchMode = m));
            filter.AddComponentParameter(42, "Collapsible", true);
            filter.AddComponentParameter(43, "MaxWidth", "24rem");
            filter.AddComponentParameter(44, "Placeholder", "検索");
            filter.CloseComponent();

            filter.AddMarkupContent(45, "<div style=\"flex:1 1 auto;\"></div>");

            filter.OpenComponent<NsSpreadItemSettingButton>(46);
            filter.AddComponentParameter(47, "ProgramId", ProgramId);
            filter.AddComponentParameter(48, "ListId", ListId);
            filter.AddComponentParameter(49, "Catalog", _catalog);
            // Applying a new column order is handled by the base class's OnAppliedOrderChanged.
            filter.AddComponentParameter(50, "OnAppliedOrderChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, OnAppliedOrderChanged));
            filter.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "id", "nsj002-grid-host");
        // tabindex makes the grid host focusable for keyboard navigation; its id must match
        // GridRootSelector.
        builder.AddAttribute(54, "tabindex", "0");
        builder.AddAttribute(55, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");

        builder.OpenComponent<NsSpreadDataGrid<SyoteiDto>>(57);
        // DisplayRows is evaluated again on every render, so mode, filter and edits show at once.
        builder.AddComponentParameter(58, "Items", DisplayRows);
        builder.AddComponentParameter(59, "Order", _columnOrder);
        builder.AddComponentParameter(60, "RecordCursor", true);
        builder.AddComponentParameter(61, "RowKey", (Func<SyoteiDto, string?>)RowKeyOf);
        builder.AddComponentParameter(62, "SortUiHostSelector", GridRootSelector);
        builder.AddComponentParameter(63, "MultiSelection", true);
        // Row clicks do not change the selection; they serve only the double-click detail.
        builder.AddComponentParameter(64, "SelectOnRowClick", false);
        builder.AddComponentParameter(65, "OnColumnsCollected", EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<SyoteiDto>>>(this, OnColumnsCollected));
        // Cell editing is on only in bulk mode, and each edit comes back through
        // OnBulkCellChanged.
        builder.AddComponentParameter(66, "BulkEdit", _mode == NsListSelectMode.Bulk);
        builder.AddComponentParameter(67, "OnBulkCellChanged", EventCallback.Factory.Create<SyoteiDto>(this, OnBulkCellChanged));
        builder.AddComponentParameter(68, "FixedHeader", true);
        builder.AddComponentParameter(69, "Height", "100%");
        builder.AddComponentParameter(70, "SortMode", SortMode.Multiple);
        builder.AddComponentParameter(71, "ShowColumnOptions", false);
        builder.AddComponentParameter(72, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(73, "Class", GridClass);
        // Error and dirty row highlighting comes from BulkRowClass.
        builder.AddComponentParameter(74, "RowClassFunc", (Func<SyoteiDto, int, string>)BulkRowClass);
        builder.AddComponentParameter(75, "Loading", _loading);
        builder.AddComponentParameter(76, "LoadingProgressColor", Color.Primary);
        builder.AddComponentParameter(77, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<SyoteiDto>>(this, OnRowClick));
        builder.AddComponentParameter(78, "SelectedItems", _selectedItems);
        // Selection changes from the grid replace _selectedItems, which the footer's execute and
        // export buttons read.
        builder.AddComponentParameter(79, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<SyoteiDto>>(this, value => _selectedItems = value));
        builder.AddAttribute(80, "ColumnDefinitions", (RenderFragment)BuildColumns);
        builder.AddComponentReferenceCapture(169, value => _spread = (NsSpreadDataGrid<SyoteiDto>)value);
        builder.CloseComponent();
        builder.CloseElement();

        // The footer appears only in a non-None mode; its cancel runs CancelMode with the bulk
        // discard check.
        if (_mode != NsListSelectMode.None)
        {
            builder.OpenComponent<NsModeFooter>(170);
            builder.AddComponentParameter(171, "OnCancel", EventCallback.Factory.Create(this, CancelMode));
            builder.AddAttribute(172, "ChildContent", (RenderFragment)(footer =>
            {
                // Export gets its own button wired to the grid and the filtered column list, and
                // returns early so the generic execute button is not added.
                if (_mode == NsListSelectMode.Export)
                {
                    footer.OpenElement(173, "div");
                    footer.AddAttribute(174, "id", "nsj002-exec-host");
                    footer.OpenComponent<GridExportButton<SyoteiDto>>(176);
                    footer.AddComponentParameter(177, "Grid", _spread?.InnerGrid);
                    footer.AddComponentParameter(178, "SelectedItems", _selectedItems);
                    footer.AddComponentParameter(179, "Columns", ExportColumns);
                    footer.AddComponentParameter(180, "Order", _columnOrder);
                    footer.AddComponentParameter(181, "FileName", "年間所定労働一覧");
                    footer.AddComponentParameter(182, "ButtonText", "実行");
                    footer.AddComponentParameter(183, "OnExported", EventCallback.Factory.Create(this, OnExportCompleted));
                    footer.CloseComponent();
                    footer.CloseElement();
                    return;
                }
                // Other modes get a generic execute button that stays disabled while nothing is
                // selected.
                footer.OpenElement(184, "div");
                footer.AddAttribute(185, "id", "nsj002-exec-host");
                footer.OpenComponent<NsButton>(187);
                footer.AddComponentParameter(188, "Variant", Variant.Filled);
                footer.AddComponentParameter(189, "Color", Color.Primary);
                footer.AddComponentParameter(190, "ButtonType", ButtonType.Button);
                footer.AddComponentParameter(191, "Disabled", _selectedItems.Count == 0);
                footer.AddComponentParameter(192, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode));
                footer.AddAttribute(193, "ChildContent", (RenderFragment)(content => content.AddContent(194, "実行")));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildColumns(RenderTreeBuilder columns)
    {
        // The code column can be edited only on a new row and uses IME off.
        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(81);
        columns.AddComponentParameter(82, "ItemId", "SY0001");
        columns.AddComponentParameter(83, "Title", "所定労働コード");
        columns.AddComponentParameter(84, "FieldName", "所定労働コード");
        columns.AddComponentParameter(85, "Get", (Func<SyoteiDto, string>)(r => r.所定労働コード));
        columns.AddComponentParameter(86, "Set", (Action<SyoteiDto, string>)((r, v) => r.所定労働コード = v));
        columns.AddComponentParameter(87, "Align", NsGridAlign.Center);
        columns.AddComponentParameter(88, "CssClass", "galleno-col-code");
        columns.AddComponentParameter(89, "IsStatic", true);
        columns.AddComponentParameter(90, "ImeMode", ImeMode.Off);
        columns.AddComponentParameter(91, "HelpKey", "年間所定労働_所定労働コード");
        columns.AddComponentParameter(92, "HelpPage", HelpPage);
        columns.AddComponentParameter(93, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(ctx => ctx.IsNew));
        columns.AddComponentParameter(94, "SortBy", (Func<SyoteiDto, object>)(x => x.所定労働コード));
        columns.CloseComponent();

        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(96);
        columns.AddComponentParameter(97, "ItemId", "SY0002");
        columns.AddComponentParameter(98, "Title", "所定労働名称");
        columns.AddComponentParameter(99, "FieldName", "所定労働名称");
        columns.AddComponentParameter(100, "Get", (Func<SyoteiDto, string>)(r => r.所定労働名称));
        columns.AddComponentParameter(101, "Set", (Action<SyoteiDto, string>)((r, v) => r.所定労働名称 = v));
        // The 20-character limit is counted in bytes, not characters.
        columns.AddComponentParameter(102, "MaxLength", (int?)20);
        columns.AddComponentParameter(103, "LengthMode", NsTextLengthMode.Bytes);
        columns.AddComponentParameter(104, "ImeMode", ImeMode.On);
        columns.AddComponentParameter(105, "CssClass", "galleno-col-name");
        columns.AddComponentParameter(106, "HelpKey", "年間所定労働_所定労働名称");
        columns.AddComponentParameter(107, "HelpPage", HelpPage);
        columns.AddComponentParameter(108, "SortBy", (Func<SyoteiDto, object>)(x => x.所定労働名称));
        columns.CloseComponent();

        // Shows the formatted time text but sorts by the raw 一日所定時間 value, and it is never
        // editable.
        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(110);
        columns.AddComponentParameter(111, "ItemId", "SY0008");
        columns.AddComponentParameter(112, "Title", "一日所定時間");
        columns.AddComponentParameter(113, "FieldName", "所定時間表示");
        columns.AddComponentParameter(114, "Get", (Func<SyoteiDto, string>)(r => r.所定時間表示));
        columns.AddComponentParameter(115, "Align", NsGridAlign.Right);
        columns.AddComponentParameter(116, "CssClass", "galleno-col-worktime");
        columns.AddComponentParameter(117, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(_ => false));
        columns.AddComponentParameter(118, "SortBy", (Func<SyoteiDto, object>)(x => x.一日所定時間));
        columns.CloseComponent();

        // Its ItemId is YearMonthItemId, which is how ExportColumns leaves it out of export.
        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(120);
        columns.AddComponentParameter(121, "ItemId", YearMonthItemId);
        columns.AddComponentParameter(122, "Title", "年/月");
        columns.AddComponentParameter(123, "FieldName", "年月表示");
        columns.AddComponentParameter(124, "Get", (Func<SyoteiDto, string>)(r => r.年月表示));
        columns.AddComponentParameter(125, "CssClass", "galleno-col-yearmonth");
        columns.AddComponentParameter(126, "Align", NsGridAlign.Center);
        columns.AddComponentParameter(127, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(_ => false));
        columns.AddComponentParameter(128, "HelpKey", "年間所定労働_年月");
        columns.AddComponentParameter(129, "HelpPage", HelpPage);
        columns.AddComponentParameter(130, "SortBy", (Func<SyoteiDto, object>)(x => x.年月表示));
        columns.CloseComponent();

        // The start month and start date columns show display text but sort by the stored 起算月度 and
        // 起算日付 values.
        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(132);
        columns.AddComponentParameter(133, "ItemId", "SY0003");
        columns.AddComponentParameter(134, "Title", "起算月度");
        columns.AddComponentParameter(135, "FieldName", "起算月度表示");
        columns.AddComponentParameter(136, "Get", (Func<SyoteiDto, string>)(r => r.起算月度表示));
        columns.AddComponentParameter(137, "CssClass", "galleno-col-startmonth");
        columns.AddComponentParameter(138, "Align", NsGridAlign.Center);
        columns.AddComponentParameter(139, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(_ => false));
        columns.AddComponentParameter(140, "SortBy", (Func<SyoteiDto, object>)(x => x.所定労働起算月度));
        columns.CloseComponent();

        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(142);
        columns.AddComponentParameter(143, "ItemId", "SY0004");
        columns.AddComponentParameter(144, "Title", "起算日付");
        columns.AddComponentParameter(145, "FieldName", "起算日付表示");
        columns.AddComponentParameter(146, "Get", (Func<SyoteiDto, string>)(r => r.起算日付表示));
        columns.AddComponentParameter(147, "CssClass", "galleno-col-startdate");
        columns.AddComponentParameter(148, "Align", NsGridAlign.Center);
        columns.AddComponentParameter(149, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(_ => false));
        columns.AddComponentParameter(150, "SortBy", (Func<SyoteiDto, object>)(x => x.所定労働起算日付));
        columns.CloseComponent();

        // Holiday names shown here are the ones LoadAsync fills from the master cache.
        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(152);
        columns.AddComponentParameter(153, "ItemId", "SY0005");
        columns.AddComponentParameter(154, "Title", "法定休日曜日");
        columns.AddComponentParameter(155, "FieldName", "法定休日名称");
        columns.AddComponentParameter(156, "Get", (Func<SyoteiDto, string>)(r => r.法定休日名称));
        columns.AddComponentParameter(157, "CssClass", "galleno-col-legal");
        columns.AddComponentParameter(158, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(_ => false));
        columns.AddComponentParameter(159, "SortBy", (Func<SyoteiDto, object>)(x => x.法定休日名称));
        columns.CloseComponent();

        columns.OpenComponent<NsGridTextColumn<SyoteiDto>>(161);
        columns.AddComponentParameter(162, "ItemId", "SY0006");
        columns.AddComponentParameter(163, "Title", "所定休日曜日");
        columns.AddComponentParameter(164, "FieldName", "所定休日名称");
        columns.AddComponentParameter(165, "Get", (Func<SyoteiDto, string>)(r => r.所定休日名称));
        columns.AddComponentParameter(166, "CssClass", "galleno-col-regular");
        columns.AddComponentParameter(167, "EditableWhen", (Func<NsGridEditContext<SyoteiDto>, bool>)(_ => false));
        columns.AddComponentParameter(168, "SortBy", (Func<SyoteiDto, object>)(x => x.所定休日名称));
        columns.CloseComponent();
    }

    // ─── インポート定義(マッピングモーダル生成用) ───────────────────────
    public static readonly List<Lanletro.Shared.Models.Import.ImportMasterField> SyoteiImportFields =
        Lanletro.Shared.Import.ImportFieldRules.Bind(
            (id, label) => SyoteiValidation.ValidateImportField(id, label),
            new Lanletro.Shared.Models.Import.ImportMasterField[]
            {
                new() { Id = nameof(SyoteiImportRowDto.所定労働コード), Label = "所定労働コード", BindingRequirement = Lanletro.Shared.Models.Import.ImportBindingRequirement.Required,
                    KeyCanonicalizer = SyoteiValidation.CanonicalizeCode },
                new() { Id = nameof(SyoteiImportRowDto.所定労働名称), Label = "所定労働名称", BindingRequirement = Lanletro.Shared.Models.Import.ImportBindingRequirement.RequiredOnNew },
                new() { Id = nameof(SyoteiImportRowDto.所定労働起算月度), Label = "起算月度",
                    Aliases = new[] { nameof(SyoteiImportRowDto.所定労働起算月度) },
                    IsKubun    = true, KubunCodeKey = "common_month",
                    BindingRequirement = Lanletro.Shared.Models.Import.ImportBindingRequirement.RequiredOnNew },
                new() { Id = nameof(SyoteiImportRowDto.所定労働起算日付), Label = "起算日付",
                    Aliases = new[] { nameof(SyoteiImportRowDto.所定労働起算日付) },
                    BindingRequirement = Lanletro.Shared.Models.Import.ImportBindingRequirement.RequiredOnNew,
                    Normalization = ImportValueNormalization.FourDigitsToMonthDay },
                new() { Id = nameof(SyoteiImportRowDto.法定休日曜日), Label = "法定休日曜日",
                    Aliases = new[] { "法定休日" },
                    IsKubun = true, KubunCodeKey = "legal_holiday_week" },
                new() { Id = nameof(SyoteiImportRowDto.所定休日曜日), Label = "所定休日曜日",
                    Aliases = new[] { "所定休日" },
                    IsKubun = true, KubunCodeKey = "regular_holiday_week" },
                new() { Id = nameof(SyoteiImportRowDto.一日所定時間), Label = "一日所定時間",
                    Normalization = ImportValueNormalization.TimeTextToMinutesString },
            });

    /// <summary>
    /// Wraps the import fields under the table name that HandleSyoteiImportConfirmedAsync uses as
    /// its key into the binding dictionaries.
    /// </summary>
    public static readonly List<Lanletro.Shared.Models.Import.ImportMasterTable> SyoteiMasterTables = new()
    {
        new Lanletro.Shared.Models.Import.ImportMasterTable(
            "事業所所定労働マスタ",
            "事業所所定労働マスタ",
            SyoteiImportFields),
    };

    /// <summary>マッチングキー(所定労働コード)。</summary>
    private static readonly IReadOnlyList<string> ImportKeyFieldIds = new[] { nameof(SyoteiDto.所定労働コード) };


}
