/*
 * Lists the municipality rows (団体コード, a resolved 団体名, 徴収義務者番号) for the effective office, and
 * switches the page between normal browsing, import, export and bulk editing. LoadAsync fetches
 * the rows for EffectiveSeq and fills 団体名 through Geography.GetNamesAsync. It runs on first init,
 * when the global office selection changes outside a sub-window, when the master-change notifier
 * fires, after a bulk save and after an import. DisplayRows filters either _rows or, in Bulk mode,
 * the _bulkRows clones, and feeds both the grid and the base-class record cursor. Bulk editing
 * compares each clone's 徴収義務者番号 against a snapshot in _bulkOrig, validates the changed rows,
 * confirms, saves and then re-snapshots, while JS keyboard navigation is attached or detached
 * after each render. Import opens a mapping dialog whose confirmation callback maps,
 * canonicalizes, validates and then imports rows with overwrite.
 */
using System.ComponentModel;
using System.Text.Json;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.LocalGovOrg;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Export;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Export;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Inputs;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Models;
using Lanletro.Shared.Enums;
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.OfficeSelect;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Settings;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;   // IUsageLog（利用ログ）
using Lanletro.Shared.Components.Filter; // NsFilterKeyword（テキスト＋フィルタ型切替）
using Lanletro.Shared.Components.Toolbar; // NsModeToggleGroup・NsModeFooter（選択モード）
using ImportMasterField = Lanletro.Shared.Models.Import.ImportMasterField;
using ImportMasterTable = Lanletro.Shared.Models.Import.ImportMasterTable;
using ImportLink = Lanletro.Shared.Models.Import.ImportLink;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>GALLENO_NSJ007 事業所市区町村 一覧。
/// 一覧構成: 検索＋表（団体コード | 団体名 | 徴収義務者番号）。
/// 市区町村名の名称解決（GetNamesAsync）は維持（徴収義務者番号とは無関係で団体名表示のため）。
/// 選択モード = インポート / エクスポート。一括編集（Bulk）では徴収義務者番号を表内セルで直接編集し「保存する」で UPDATE。
/// </summary>
[Route("/galleno/nsj007")]
public class GallenoNsj007Page : NsListPageBase<LocalGovOrgDto>
{
    /// <summary>利用ログ・メニュー強調に使うメニューID。</summary>
    private const string MenuId = "GALLENO_NSJ007";
    /// <summary>
    /// Help page id passed together with HelpKey to the 徴収義務者番号 column.
    /// </summary>
    private const string HelpPage = "NSJ007";
    /// <summary>
    /// Handed to nsGrid.initBulkNav so the script can find the save button; the id in it must match
    /// the "nsj007-bulk-save-host" element built in BuildFooterContent.
    /// </summary>
    private const string BulkSaveSelector = "#nsj007-bulk-save-host button";
    /// <summary>
    /// Key shared by LocalGovOrgMasterTables and the per-table dictionaries read in
    /// HandleLocalGovOrgImportConfirmedAsync; if the two disagree, args.BindPerTable[...] throws
    /// and the import ends in the ErrorImportFailed snackbar.
    /// </summary>
    private const string LocalGovOrgMasterKey = "事業所地方公共団体マスタ";
    /// <summary>
    /// Added as a valueless attribute to every element built in BuildListBody and
    /// BuildFooterContent, including the raw spacer markup, so that selectors scoped to this
    /// attribute match them.
    /// </summary>
    private const string CssScope = "b-87ikrce7bf";

    /// <summary>
    /// Only these two modes get toggle buttons in NsModeToggleGroup; a click passes the mode to
    /// ToggleModeAsync.
    /// </summary>
    private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
    {
        new(NsListSelectMode.Import, "インポート", IconKey.Import),
        new(NsListSelectMode.Export, "エクスポート", IconKey.Export),
    };

    /// <summary>
    /// The single target table offered to ImportMappingDialog, keyed by LocalGovOrgMasterKey; its
    /// field list is copied from LocalGovOrgImport.Fields once, at type initialization.
    /// </summary>
    private static readonly List<ImportMasterTable> LocalGovOrgMasterTables =
    [
        new ImportMasterTable("事業所市区町村", LocalGovOrgMasterKey, LocalGovOrgImport.Fields.ToList()),
    ];

    /// <summary>
    /// Last loaded rows for the effective office, with 団体名 filled in. This list is the source for
    /// normal display, window titles, existing import keys and bulk clones.
    /// </summary>
    private List<LocalGovOrgDto> _rows = new();
    /// <summary>
    /// Bulk-mode working rows bound to the editable grid; empty outside Bulk mode.
    /// </summary>
    private List<LocalGovOrgDto> _bulkRows = new();
    /// <summary>
    /// Per-団体コード snapshot that IsDirty compares against; empty outside Bulk mode, which makes every
    /// row count as clean.
    /// </summary>
    private Dictionary<string, LocalGovOrgDto> _bulkOrig = new();
    /// <summary>
    /// Codes of dirty rows that failed validation at the last save attempt; a code is removed as
    /// soon as its row is edited again.
    /// </summary>
    private HashSet<string> _bulkErrorCodes = new();

    /// <summary>
    /// Filled by the reference capture in BuildListBody and null before the first render; the
    /// export footer passes its InnerGrid.
    /// </summary>
    private NsSpreadDataGrid<LocalGovOrgDto>? _spread;
    /// <summary>
    /// Created on the first bulk-nav init and reused on later inits; disposed in DisposeCoreAsync.
    /// </summary>
    private DotNetObjectReference<GallenoNsj007Page>? _selfRef;
    private NsListSelectMode _mode;
    /// <summary>
    /// True while the JS bulk navigation is attached, so after-render attaches it once per Bulk
    /// session instead of on every render.
    /// </summary>
    private bool _bulkNavInited;
    /// <summary>
    /// One-shot request, set when a bulk save finds invalid rows, to focus the first error cell
    /// after the next cursor sync.
    /// </summary>
    private bool _focusFirstErrorPending;
    /// <summary>
    /// One-shot request, set after a successful bulk save, to focus the first bulk cell after the
    /// next cursor sync.
    /// </summary>
    private bool _focusFirstCellPending;

    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    [Inject] private ILocalGovOrgService LocalGovOrg { get; set; } = default!;
    [Inject] private IGeographyService Geography { get; set; } = default!;
    [Inject] private ISelectedGallenoSeqService SelectedGalleno { get; set; } = default!;
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = default!;
    [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private ILogger<GallenoNsj007Page> Logger { get; set; } = default!;
    [Inject] private IUsageLog UsageLog { get; set; } = default!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
    [Inject] private INsModalService NsModal { get; set; } = default!;
    [Inject] private IExportService ExportService { get; set; } = default!;

    /// <summary>サブウィンドウの事業所コンテキストを優先し、無ければ選択中の事業所。</summary>
    private GallenoSeq? EffectiveSeq
    {
        get
        {
            // A sub-window context always wins, even when an office is selected globally. This is
            // why OnSelectedGallenoChanged ignores selection changes while Ctx is set.
            if (Ctx is { } ctx) return ctx.OfficeSeq;
            // Outside a sub-window, falls back to the global selection. Null means no office at
            // all, and callers then warn instead of loading, saving or opening a detail window.
            var raw = SelectedGalleno.SelectedGallenoSeq;
            if (!raw.HasValue) return null;
            return GallenoSeq.FromRaw(raw.Value);
        }
    }

    /// <summary>
    /// Office part of sub-window titles, built from the sub-window context or from the global
    /// selection.
    /// </summary>
    private string? OfficeSegment => SubWindowTitle.Office(Ctx, SelectedGalleno);

    /// <summary>
    /// Looks the code up in _rows rather than DisplayRows, so a title still resolves for a row
    /// hidden by the filter; returns null for a new record (null code) or an unknown code.
    /// </summary>
    private string? RecordSegment(string? code)
    {
        if (code == null) return null;
        var row = _rows.FirstOrDefault(r => r.団体コード == code);
        return row != null ? SubWindowTitle.Entity(row.団体コード, new[] { row.団体名 }) : null;
    }

    /// <summary>
    /// These selectors must match the ids rendered in BuildListBody and BuildFooterContent; the JS
    /// grid calls find their elements through them.
    /// </summary>
    protected override string GridRootSelector => "#nsj007-grid-host";
    protected override string ListRootSelector => "#nsj007-list-root";
    protected override string ExecButtonSelector => "#nsj007-exec-host button";

    /// <summary>
    /// Rendered as data-cursor-select on the list root ("1" in these modes, "0" otherwise).
    /// </summary>
    protected override bool IsSelectMode =>
        _mode is NsListSelectMode.Import or NsListSelectMode.Export or NsListSelectMode.Print;

    /// <summary>
    /// The record cursor is switched off during bulk editing; the JS bulk navigation attached in
    /// OnListAfterRenderAsync handles the keyboard then.
    /// </summary>
    protected override bool CursorEnabled => _mode != NsListSelectMode.Bulk;

    /// <summary>
    /// The cursor walks the same filtered rows the grid shows, including the Bulk-mode set.
    /// </summary>
    protected override IEnumerable<LocalGovOrgDto> CursorRows => DisplayRows;

    /// <summary>
    /// 団体コード is the row identity for the grid, FindByKey and _bulkOrig; EnterBulk's ToDictionary
    /// throws if two loaded rows share a code.
    /// </summary>
    protected override string RowKeyOf(LocalGovOrgDto row) => row.団体コード;

    /// <summary>
    /// Example: in Bulk mode the result is "galleno-list-grid ns-grid-sortui galleno-hide-select
    /// galleno-mode-bulk"; in Export mode it is only the two base classes, so the selection column
    /// stays visible.
    /// </summary>
    private string GridClass
    {
        get
        {
            var css = "galleno-list-grid ns-grid-sortui";
            if (_mode == NsListSelectMode.None || _mode == NsListSelectMode.Bulk)
                css += " galleno-hide-select";
            if (_mode == NsListSelectMode.Bulk)
                css += " galleno-mode-bulk";
            return css;
        }
    }

    /// <summary>
    /// Both handlers are removed again in DisposeCoreAsync; the first load runs after subscribing.
    /// </summary>
    protected override async Task OnListInitializedAsync()
    {
        SelectedGalleno.PropertyChanged += OnSelectedGallenoChanged;
        ChangeNotifier.Changed += OnMasterChanged;
        await LoadAsync();
    }

    /// <summary>
    /// Keeps the JS bulk navigation in step with _mode: it is attached on the first render after
    /// entering Bulk mode and detached on the first render after leaving it. Errors while detaching
    /// are ignored so a render is not broken.
    /// </summary>
    protected override async Task OnListAfterRenderAsync(bool firstRender)
    {
        if (_mode == NsListSelectMode.Bulk && !_bulkNavInited)
        {
            _bulkNavInited = true;
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initBulkNav", GridRootSelector, _selfRef, BulkSaveSelector);
        }
        else if (_mode != NsListSelectMode.Bulk && _bulkNavInited)
        {
            _bulkNavInited = false;
            try { await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector); }
            catch { }
        }
    }

    /// <summary>
    /// Runs after the cursor sync so the cells re-rendered by the save are in the DOM. Each flag is
    /// cleared before its JS call, so a failing call is not retried on later renders; true focuses
    /// the first error cell, false the first cell.
    /// </summary>
    protected override async Task OnListAfterCursorSyncAsync(bool firstRender)
    {
        if (_focusFirstErrorPending)
        {
            _focusFirstErrorPending = false;
            try { await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, true); }
            catch { }
        }
        if (_focusFirstCellPending)
        {
            _focusFirstCellPending = false;
            try { await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, false); }
            catch { }
        }
    }

    /// <summary>
    /// Removing the event handlers stops the shared services from calling into a disposed page. The
    /// bulk navigation is detached whether or not it was attached, with errors ignored, before the
    /// .NET reference is released.
    /// </summary>
    protected override async ValueTask DisposeCoreAsync()
    {
        SelectedGalleno.PropertyChanged -= OnSelectedGallenoChanged;
        ChangeNotifier.Changed -= OnMasterChanged;
        try { await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector); }
        catch { }
        _selfRef?.Dispose();
    }

    /// <summary>
    /// Ignored inside a sub-window, because EffectiveSeq is fixed to the context there. Only a
    /// change of SelectedGallenoSeq counts; InvokeAsync moves the work onto the component's
    /// dispatcher. ResetMode drops any bulk edits without asking before the reload.
    /// </summary>
    private void OnSelectedGallenoChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (Ctx != null) return;
        if (e.PropertyName != "SelectedGallenoSeq") return;
        _ = InvokeAsync(async () =>
        {
            ResetMode();
            await LoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Reloads through the base-class helper with LoadAsync, then shows the notifier's message only
    /// when it is non-empty.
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

    /// <summary>
    /// With no effective office, the list is emptied and a warning shown, and _loading is not
    /// touched. Otherwise the distinct non-empty codes are sent to Geography in one call, and a row
    /// whose code is missing from the result, or maps to null, gets 団体名 "".
    /// </summary>
    private async Task LoadAsync()
    {
        var seq = EffectiveSeq;
        if (seq == null)
        {
            _rows = new List<LocalGovOrgDto>();
            Snackbar.WarnNextGenOfficeNotSelected(NextGenOfficeSelectRequest, UsageLog, MenuId);
            return;
        }

        // _loading drives the grid's progress bar; the finally block clears it even when a service
        // call throws, and the exception still propagates to the caller.
        _loading = true;
        try
        {
            var rows = (await LocalGovOrg.GetListAsync(seq.Value)).ToList();
            var codes = rows.Select(r => r.団体コード)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();
            var names = await Geography.GetNamesAsync(codes);
            foreach (var row in rows)
                row.団体名 = (names.TryGetValue(row.団体コード, out var name) ? name : null) ?? "";

            _rows = rows;
            // The selection is replaced because it holds instances of the previous rows, which are
            // no longer in the list.
            _selectedItems = new HashSet<LocalGovOrgDto>();
            _cursor?.RequestInitialCursor();
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Searches DisplayRows, so a key filtered out of view returns null.
    /// </summary>
    protected override LocalGovOrgDto? FindByKey(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        return DisplayRows.FirstOrDefault(r => r.団体コード == key);
    }

    /// <summary>
    /// Activating a record opens its detail only in normal mode; in any select or bulk mode it does
    /// nothing.
    /// </summary>
    protected override Task OnRecordActivateAsync(string key)
    {
        if (_mode != NsListSelectMode.None) return Task.CompletedTask;
        var row = FindByKey(key);
        if (row != null) OpenDetail(row.団体コード);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The "new" hotkey opens an empty detail only in normal mode; other actions are ignored.
    /// </summary>
    protected override Task OnListHotkey(string action)
    {
        if (action == "new" && _mode == NsListSelectMode.None)
            OpenDetail(null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keyword match over code, name and 徴収義務者番号 using the current text and search mode.
    /// </summary>
    private bool MatchesFilter(LocalGovOrgDto x) =>
        NsFilter.Keyword(_searchText, _searchMode, new[] { x.団体コード, x.団体名, x.徴収義務者番号 });

    /// <summary>
    /// In Bulk mode a dirty row stays visible even when it stops matching the search, so an unsaved
    /// edit cannot drop out of view.
    /// </summary>
    private IEnumerable<LocalGovOrgDto> DisplayRows =>
        _mode != NsListSelectMode.Bulk
            ? _rows.Where(MatchesFilter)
            : _bulkRows.Where(x => IsDirty(x) || MatchesFilter(x));

    /// <summary>
    /// A null from the filter component is stored as an empty string.
    /// </summary>
    private void OnSearchChanged(string value)
    {
        _searchText = value ?? string.Empty;
    }

    /// <summary>
    /// Only a double click (Detail == 2) in normal mode opens the detail window.
    /// </summary>
    private void OnRowClick(DataGridRowClickEventArgs<LocalGovOrgDto> e)
    {
        if (_mode != NsListSelectMode.None) return;
        if (e.MouseEventArgs.Detail == 2)
            OpenDetail(e.Item.団体コード);
    }

    /// <summary>
    /// Opens or reactivates the detail sub-window for a code, or for a new record when the code is
    /// null. The office override and title segment are passed only inside a sub-window.
    /// </summary>
    private void OpenDetail(string? code)
    {
        if (EffectiveSeq == null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        var parameters = new Dictionary<string, object> { ["Code"] = code ?? "" };
        if (Ctx != null)
            parameters["OfficeSeqOverride"] = Ctx.OfficeSeq.Value;
        if (Ctx != null && OfficeSegment is { } officeSegment)
            parameters["OfficeTitleSegment"] = officeSegment;

        // The window key identifies the window: e.g. context office value 12 and code "01100" give
        // "galleno-nsj007-12-01100", and a new record gives "galleno-nsj007-12-new". Opening an
        // existing key reactivates it, and the AlreadyOpen snackbar is shown.
        var keyBase = Ctx != null ? $"galleno-nsj007-{Ctx.OfficeSeq.Value}" : "galleno-nsj007";
        var title = SubWindowTitle.Detail("事業所市区町村詳細", OfficeSegment, RecordSegment(code));
        // The detail window is owned by this page's window when it has one.
        Guid? ownerId = WindowId != Guid.Empty ? WindowId : null;

        var outcome = SubWindow.OpenWindow(
            typeof(GallenoNsj007DetailPage), null, parameters, title, null,
            keyBase + "-" + (code ?? "new"), null, null, false, ownerId, 640, 360);
        if (outcome == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(Snackbar);
    }

    /// <summary>
    /// Asks before discarding only in Bulk mode with dirty rows; if the user declines, the mode and
    /// edits stay as they are.
    /// </summary>
    private async Task CancelMode()
    {
        if (_mode == NsListSelectMode.Bulk && HasBulkDirty()
            && !await MsgBoxPresets.ConfirmDiscardChanges(MsgBox))
            return;

        _mode = NsListSelectMode.None;
        _selectedItems = new HashSet<LocalGovOrgDto>();
        ResetBulk();
    }

    private void ExecuteMode()
    {
        if (_selectedItems.Count == 0) return;
        Stub(ModeLabel(_mode));
    }

    private static string ModeLabel(NsListSelectMode mode) => mode switch
    {
        NsListSelectMode.Import => "インポート",
        NsListSelectMode.Print => "印刷",
        _ => "",
    };

    /// <summary>
    /// Same reset as CancelMode but without the discard prompt; used when the office changes.
    /// </summary>
    private void ResetMode()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new HashSet<LocalGovOrgDto>();
        ResetBulk();
    }

    /// <summary>
    /// Builds one Clone() per loaded row for editing and a second Clone() per row as the comparison
    /// snapshot. The error marks are reset.
    /// </summary>
    private void EnterBulk()
    {
        _bulkRows = _rows.Select(r => r.Clone()).ToList();
        _bulkOrig = _rows.ToDictionary(r => r.団体コード, r => r.Clone());
        _bulkErrorCodes = new HashSet<string>();
    }

    /// <summary>
    /// Emptying _bulkOrig makes IsDirty false for every row, so HasBulkDirty reports no pending
    /// edits.
    /// </summary>
    private void ResetBulk()
    {
        _bulkRows = new List<LocalGovOrgDto>();
        _bulkOrig = new Dictionary<string, LocalGovOrgDto>();
        _bulkErrorCodes = new HashSet<string>();
    }

    /// <summary>
    /// Ordinal string comparison of 徴収義務者番号 only. E.g. a snapshot "A12" against an edit "A12 "
    /// counts as dirty, although the save later trims it. A row whose code is not in the snapshot
    /// is never dirty.
    /// </summary>
    private bool IsDirty(LocalGovOrgDto item) =>
        _bulkOrig.TryGetValue(item.団体コード, out var orig) && item.徴収義務者番号 != orig.徴収義務者番号;

    /// <summary>
    /// Lets the base class know about unsaved bulk edits; true only in Bulk mode with at least one
    /// dirty row.
    /// </summary>
    protected override bool HasUncommittedBulkEdit => HasBulkDirty();

    private bool HasBulkDirty() => _mode == NsListSelectMode.Bulk && _bulkRows.Any(IsDirty);

    /// <summary>
    /// Drops the row's error mark as soon as the cell changes; the row is validated again only on
    /// the next save. The re-render updates its row class.
    /// </summary>
    private void OnBulkCellChanged(LocalGovOrgDto item)
    {
        _bulkErrorCodes.Remove(item.団体コード);
        StateHasChanged();
    }

    /// <summary>
    /// The error class wins over the dirty class, so an invalid edited row shows as an error.
    /// </summary>
    private string BulkRowClass(LocalGovOrgDto item, int index)
    {
        if (_mode != NsListSelectMode.Bulk) return "";
        if (_bulkErrorCodes.Contains(item.団体コード)) return "nsj-bulk-error";
        if (IsDirty(item)) return "nsj-bulk-dirty";
        return "";
    }

    /// <summary>JS（nsGrid.initBulkNav）からの保存要求。</summary>
    [JSInvokable]
    public Task OnBulkSaveRequested() => OnBulkSave();

    /// <summary>バルクモードで「保存する」。変更行をバリデート後 DB UPDATE。</summary>
    private async Task OnBulkSave()
    {
        // Requests from the JS save handler or the button are ignored outside Bulk mode.
        if (_mode != NsListSelectMode.Bulk) return;
        var seq = EffectiveSeq;
        if (seq == null)
        { Snackbar.Warning("事業所が選択されていません。"); return; }
        // Only changed rows are validated and sent; with none, a no-changes notice is shown and
        // nothing is saved.
        var dirty = _bulkRows.Where(IsDirty).ToList();
        if (dirty.Count == 0) { SnackbarPresets.NoChanges(Snackbar); return; }

        // バルク再チェック
        _bulkErrorCodes = new HashSet<string>();
        // The error set was replaced just above, so marks from an earlier attempt do not survive;
        // each dirty row whose 徴収義務者番号 fails ValidateCollAgentNo is marked.
        foreach (var r in dirty)
            if (LocalGovOrgValidation.ValidateCollAgentNo(r.徴収義務者番号) != null)
                _bulkErrorCodes.Add(r.団体コード);

        // Any invalid row blocks the whole save, and focus moves to the first error cell after the
        // re-render.
        if (_bulkErrorCodes.Count > 0)
        {
            SnackbarPresets.ErrorInputInvalid(Snackbar);
            _focusFirstErrorPending = true; // 先頭のエラーセルへ
            StateHasChanged();
            return;
        }

        // 保存確認
        if (!await MsgBoxPresets.ConfirmSave(MsgBox, dirty.Count)) return;

        // Each item carries the key and the trimmed 徴収義務者番号.
        var items = dirty.Select(r => new BulkLocalGovOrgItem
        {
            団体コード = r.団体コード,
            徴収義務者番号 = r.徴収義務者番号.Trim(),
        }).ToList();

        // If the save throws, a failure snackbar is shown and the edits stay in place for another
        // try.
        int saved;
        try { saved = await LocalGovOrg.SaveBulkAsync(seq.Value, items); }
        catch (Exception) { SnackbarPresets.ErrorBulkSaveFailed(Snackbar); return; }

        UsageLog.PageAction(MenuId, PageActionKind.BulkSave);

        // Worked counts: 5 sent and 5 saved show Saved(5); 5 sent and 3 saved show
        // SavedWithSkips(3, 2); 5 sent and 0 saved show NothingSavedAllDeleted. A saved count
        // above the sent count also takes the first branch.
        var skipped = items.Count - saved;
        if (skipped <= 0)
            SnackbarPresets.Saved(Snackbar, saved);
        else if (saved > 0)
            SnackbarPresets.SavedWithSkips(Snackbar, saved, skipped);
        else
            SnackbarPresets.NothingSavedAllDeleted(Snackbar);

        // The order matters: EnterBulk must run after the reload, so the new clones and the
        // snapshot come from the saved data and the saved rows become clean.
        await LoadAsync();  // 再読込
        EnterBulk();        // Bulk再入り → _bulkOrig 更新
        _focusFirstCellPending = true; // 先頭行セルへフォーカス

        StateHasChanged();
    }

    /// <summary>
    /// Replaces each non-empty 団体コード with the value LocalGovOrgCode.FromInput produces, so name
    /// lookup, validation and import all see the same form; blank codes are left as they are.
    /// </summary>
    private static void CanonicalizeLocalGovOrgImportRows(IReadOnlyList<LocalGovOrgImportRowDto> rows)
    {
        foreach (var row in rows)
        {
            if (!string.IsNullOrEmpty(row.団体コード))
                row.団体コード = LocalGovOrgCode.FromInput(row.団体コード).Value;
        }
    }

    /// <summary>
    /// Runs the generic field validation first, then a code check on each non-blank row. The name
    /// check runs only when names are given and 団体コード is bound (or when no binding set is given).
    /// The merged errors are sorted by file row number.
    /// </summary>
    private static List<ImportError> ValidateLocalGovOrgImportRows(
        IReadOnlyList<LocalGovOrgImportRowDto> rows,
        IReadOnlyList<int> rowNumbers,
        IReadOnlySet<string>? boundFieldIds = null,
        IReadOnlyDictionary<string, string>? names = null)
    {
        var errors = ImportRowValidator.Validate<LocalGovOrgImportRowDto>(LocalGovOrgImport.Fields, rows, rowNumbers, boundFieldIds);
        var checkNames = names != null && (boundFieldIds == null || boundFieldIds.Contains("団体コード"));

        for (var i = 0; i < rows.Count; i++)
        {
            var code = rows[i].団体コード;
            if (string.IsNullOrWhiteSpace(code)) continue;

            // A row whose code fails ValidateCode gets that error; the name lookup runs only for
            // valid codes, so a row gets at most one code error from this loop.
            var error = LocalGovOrgValidation.ValidateCode(code);
            if (error != null)
            {
                // ImportRowNumbers.At converts the list index into the row number shown to the
                // user.
                errors.Add(new ImportError(ImportRowNumbers.At(rowNumbers, i), LocalGovOrgFields.Code.Display, error));
            }
            else if (checkNames && string.IsNullOrEmpty(names!.GetValueOrDefault(code)))
            {
                errors.Add(new ImportError(ImportRowNumbers.At(rowNumbers, i), LocalGovOrgFields.Code.Display,
                    MsgText.NoMatch(LocalGovOrgFields.Code.Display)));
            }
        }

        return errors.OrderBy(e => e.Row).ToList();
    }

    /// <summary>
    /// Import is never kept as a mode: the dialog is opened and _mode is set back to None when
    /// ShowAsync returns. Other modes toggle, so clicking the active mode turns it off, and the
    /// selection is cleared on every toggle.
    /// </summary>
    private async Task ToggleModeAsync(NsListSelectMode mode)
    {
        if (mode == NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = NsListSelectMode.None;
            return;
        }
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = new HashSet<LocalGovOrgDto>();
    }

    /// <summary>
    /// A finished export leaves the mode and clears the selection.
    /// </summary>
    private void OnExportCompleted()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new HashSet<LocalGovOrgDto>();
    }

    /// <summary>
    /// Keys of the currently loaded rows (all of _rows, not only the filtered ones), built over
    /// LocalGovOrgImport.KeyFieldIds and taken once when the dialog opens.
    /// </summary>
    private IReadOnlySet<string> ExistingImportKeys() =>
        ImportRowClassifier.BuildExistingKeys<LocalGovOrgDto>(
            LocalGovOrgImport.Fields, LocalGovOrgImport.KeyFieldIds, _rows, r => r.団体コード);

    /// <summary>
    /// The same NsModalDelegationBridge is the modal's OnCancel handler and the dialog's CloseGuard
    /// parameter, so closing the modal goes through the dialog. Confirmation calls
    /// HandleLocalGovOrgImportConfirmedAsync on this page.
    /// </summary>
    private async Task OpenImportModalAsync()
    {
        var closeGuard = new NsModalDelegationBridge();
        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 事業所市区町村",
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
                ["MasterTables"] = LocalGovOrgMasterTables,
                ["KeyFieldIds"] = LocalGovOrgImport.KeyFieldIds,
                ["ExistingKeys"] = ExistingImportKeys(),
                ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleLocalGovOrgImportConfirmedAsync),
            });
    }

    /// <summary>
    /// Maps the file into rows, canonicalizes codes, resolves names and validates. On any error the
    /// dialog is told, the errors are shown and nothing is imported. Otherwise the rows are
    /// imported with overwrite for the bound fields only, the list is reloaded, and failures or the
    /// inserted/updated counts are reported. Any other exception ends in the import-failed
    /// snackbar.
    /// </summary>
    private async Task HandleLocalGovOrgImportConfirmedAsync(ImportConfirmedArgs args)
    {
        var seq = EffectiveSeq;
        if (seq == null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        try
        {
            var mapErrors = new List<ImportError>();
            // Choices and links may be absent for the table, hence GetValueOrDefault; the binding
            // must exist, and the indexer throws into the outer catch otherwise.
            var rows = ImportMapper.Map<LocalGovOrgImportRowDto>(
                args.FileData,
                args.BindPerTable[LocalGovOrgMasterKey],
                args.ChoicesPerTable.GetValueOrDefault(LocalGovOrgMasterKey),
                args.LinkPerTable.GetValueOrDefault(LocalGovOrgMasterKey),
                mapErrors);
            CanonicalizeLocalGovOrgImportRows(rows);

            // The bound field ids (ordinal) limit both which fields the validation checks and
            // which fields ImportAsync writes.
            var boundFieldIds = args.BindPerTable[LocalGovOrgMasterKey].Keys.ToHashSet(StringComparer.Ordinal);
            var codes = rows.Select(r => r.団体コード)
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct()
                .ToList();
            var names = await Geography.GetNamesAsync(codes);

            // Mapping errors and validation errors are merged and ordered by row, so the dialog
            // and message box list them in file order.
            var errors = mapErrors
                .Concat(ValidateLocalGovOrgImportRows(rows, args.FileData.DataRowNumbers(), boundFieldIds, names))
                .OrderBy(e => e.Row)
                .ToList();
            if (errors.Count > 0)
            {
                args.ReportValidationFailed(errors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, errors, Logger, "Galleno.Nsj007.LocalGovOrgImport");
                return;
            }

            var result = await LocalGovOrg.ImportAsync(rows, seq.Value, DuplicateHandling.Overwrite, [.. boundFieldIds]);

            // A failed reload is only logged and shown as a load error, so the import result below
            // is still reported.
            try
            {
                await LoadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "取り込み後の一覧再読込に失敗");
                SnackbarPresets.ErrorLoadFailedFor(Snackbar, "事業所市区町村");
            }

            // The failure message gets the success count as Inserted + Updated: e.g. 3 inserted, 2
            // updated and 1 failed report 5 succeeded and 1 failed.
            if (result.Failed > 0)
            {
                await MsgBoxPresets.ShowImportFailuresAsync(MsgBox, Logger, "Galleno.Nsj007.LocalGovOrgImport",
                    result.Inserted + result.Updated, result.Failed, result.FailedCodes, result.FailedRows,
                    args.FileData.DataRowNumbers());
                return;
            }

            Snackbar.Success(MsgText.ImportCompleted(result.Inserted, result.Updated));
        }
        catch (Exception ex)
        {
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    private void Stub(string label)
    {
        Snackbar.Info(MsgText.NotImplemented(label));
    }

    /// <summary>
    /// Wraps the list body in the domain frame, passing the domain id, the menu id to highlight and
    /// the Embedded flag.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "GALLENO");
        builder.AddComponentParameter(2, "ActiveMenuId", MenuId);
        builder.AddComponentParameter(3, "Embedded", Embedded);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildListBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the list root (id matching ListRootSelector), a toolbar, the grid host and, while a
    /// mode is active, the mode footer. Sequence numbers are fixed literals, so each one must stay
    /// unique and unchanged for Blazor's diffing.
    /// </summary>
    private void BuildListBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "id", "nsj007-list-root");
        builder.AddAttribute(7, "class", "nsj007-root");
        builder.AddAttribute(8, "data-cursor-select", IsSelectMode ? "1" : "0");
        builder.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");
        builder.AddAttribute(10, CssScope);

        // ツールバー：検索・モード切替・新規作成
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "nsj007-toolbar");
        builder.AddAttribute(13, CssScope);

        builder.OpenComponent<NsFilterKeyword>(14);
        builder.AddComponentParameter(15, "Value", _searchText);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
        builder.AddComponentParameter(17, "Mode", _searchMode);
        builder.AddComponentParameter(18, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, m => { _searchMode = m; }));
        builder.AddComponentParameter(19, "Collapsible", true);
        builder.AddComponentParameter(20, "MaxWidth", "24rem");
        builder.AddComponentParameter(21, "Placeholder", "検索");
        builder.CloseComponent();

        // Flexible spacer that pushes the mode toggles and the create button to the right edge of
        // the toolbar.
        builder.AddMarkupContent(22, "<div style=\"flex:1 1 auto;\" " + CssScope + "></div>");

        builder.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(23);
        builder.AddComponentParameter(24, "Modes", ModeDefs);
        builder.AddComponentParameter(25, "ActiveMode", _mode);
        builder.AddComponentParameter(26, "OnModeClick", EventCallback.Factory.Create<NsListSelectMode>(this, ToggleModeAsync));
        builder.CloseComponent();

        // The create button is disabled in any mode other than None.
        builder.OpenComponent<NsButton>(28);
        builder.AddComponentParameter(29, "Variant", Variant.Filled);
        builder.AddComponentParameter(30, "Color", Color.Primary);
        builder.AddComponentParameter(31, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(32, "Disabled", _mode != NsListSelectMode.None);
        builder.AddComponentParameter(33, "CollapsibleLabel", true);
        builder.AddComponentParameter(34, "Text", "新規作成");
        builder.AddComponentParameter(35, "IconKey", IconKey.Add);
        builder.AddComponentParameter(36, "IconColor", "#FFFFFF");
        builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(null)));
        builder.CloseComponent();

        builder.CloseElement();

        // 一覧
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "id", "nsj007-grid-host");
        builder.AddAttribute(41, "tabindex", "0");
        builder.AddAttribute(42, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");
        builder.AddAttribute(43, CssScope);

        // The grid shows DisplayRows and turns on cell editing only in Bulk mode; edits are
        // reported through OnBulkCellChanged, and BulkRowClass sets the row classes.
        builder.OpenComponent<NsSpreadDataGrid<LocalGovOrgDto>>(44);
        builder.AddComponentParameter(45, "Items", DisplayRows);
        builder.AddComponentParameter(46, "RecordCursor", true);
        builder.AddComponentParameter(47, "RowKey", (Func<LocalGovOrgDto, string>)RowKeyOf);
        builder.AddComponentParameter(48, "SortUiHostSelector", GridRootSelector);
        builder.AddComponentParameter(49, "MultiSelection", true);
        builder.AddComponentParameter(50, "SelectOnRowClick", false);
        builder.AddComponentParameter(51, "BulkEdit", _mode == NsListSelectMode.Bulk);
        builder.AddComponentParameter(52, "OnBulkCellChanged", EventCallback.Factory.Create<LocalGovOrgDto>(this, OnBulkCellChanged));
        builder.AddComponentParameter(53, "OnColumnsCollected",
            EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<LocalGovOrgDto>>>(this, OnColumnsCollected));
        builder.AddComponentParameter(54, "FixedHeader", true);
        builder.AddComponentParameter(55, "Height", "100%");
        builder.AddComponentParameter(56, "SortMode", SortMode.Multiple);
        builder.AddComponentParameter(57, "ShowColumnOptions", false);
        builder.AddComponentParameter(58, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(59, "Class", GridClass);
        builder.AddComponentParameter(60, "RowClassFunc", (Func<LocalGovOrgDto, int, string>)BulkRowClass);
        builder.AddComponentParameter(61, "Loading", _loading);
        builder.AddComponentParameter(62, "LoadingProgressColor", Color.Primary);
        builder.AddComponentParameter(63, "RowClick", EventCallback.Factory.Create<DataGridRowClickEventArgs<LocalGovOrgDto>>(this, OnRowClick));
        builder.AddComponentParameter(64, "SelectedItems", _selectedItems);
        builder.AddComponentParameter(65, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<LocalGovOrgDto>>(this, value => { _selectedItems = value; }));
        builder.AddAttribute(66, "ColumnDefinitions", (RenderFragment)BuildColumns);
        builder.AddComponentReferenceCapture(105, value => _spread = (NsSpreadDataGrid<LocalGovOrgDto>)value);
        builder.CloseComponent();

        builder.CloseElement();

        // モードフッター
        if (_mode != NsListSelectMode.None)
        {
            builder.OpenComponent<NsModeFooter>(106);
            builder.AddComponentParameter(107, "OnCancel", EventCallback.Factory.Create(this, CancelMode));
            builder.AddAttribute(108, "ChildContent", (RenderFragment)BuildFooterContent);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Three columns. The code column accepts at most 5 digits and is editable only when the edit
    /// context says the row is new. The name column has no setter and is never editable. The
    /// 徴収義務者番号 column accepts half-width alphanumerics up to 15 bytes. The code and 徴収義務者番号 columns
    /// sort by natural code order.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsGridTextColumn<LocalGovOrgDto>>(67);
        builder.AddComponentParameter(68, "ItemId", "LG0001");
        builder.AddComponentParameter(69, "Title", LocalGovOrgFields.Code.Display);
        builder.AddComponentParameter(70, "FieldName", LocalGovOrgFields.Code.DbKey);
        builder.AddComponentParameter(71, "Get", (Func<LocalGovOrgDto, string>)(r => r.団体コード));
        builder.AddComponentParameter(72, "Set", (Action<LocalGovOrgDto, string>)((r, v) => r.団体コード = v));
        builder.AddComponentParameter(73, "MaxLength", (int?)5);
        builder.AddComponentParameter(74, "InputFilter", NsInputFilter.Digits);
        builder.AddComponentParameter(75, "Tooltip", UiText.DigitsTip(5));
        builder.AddComponentParameter(76, "Align", NsGridAlign.Center);
        builder.AddComponentParameter(77, "CssClass", "galleno-col-code");
        builder.AddComponentParameter(78, "ImeMode", ImeMode.Off);
        builder.AddComponentParameter(79, "EditableWhen", (Func<NsGridEditContext<LocalGovOrgDto>, bool>)(ctx => ctx.IsNew));
        builder.AddComponentParameter(80, "SortBy", (Func<LocalGovOrgDto, object>)(x => NsSortKeys.NaturalCode(x.団体コード)));
        builder.CloseComponent();

        builder.OpenComponent<NsGridTextColumn<LocalGovOrgDto>>(82);
        builder.AddComponentParameter(83, "ItemId", "LG0002");
        builder.AddComponentParameter(84, "Title", LocalGovOrgFields.Name.Display);
        builder.AddComponentParameter(85, "FieldName", LocalGovOrgFields.Name.DbKey);
        builder.AddComponentParameter(86, "Get", (Func<LocalGovOrgDto, string>)(r => r.団体名));
        builder.AddComponentParameter(87, "CssClass", "galleno-col-name");
        builder.AddComponentParameter(88, "EditableWhen", (Func<NsGridEditContext<LocalGovOrgDto>, bool>)(_ => false));
        builder.AddComponentParameter(89, "SortBy", (Func<LocalGovOrgDto, object>)(x => x.団体名));
        builder.CloseComponent();

        builder.OpenComponent<NsGridTextColumn<LocalGovOrgDto>>(91);
        builder.AddComponentParameter(92, "ItemId", "LG0003");
        builder.AddComponentParameter(93, "Title", LocalGovOrgFields.CollAgentNo.Display);
        builder.AddComponentParameter(94, "FieldName", LocalGovOrgFields.CollAgentNo.DbKey);
        builder.AddComponentParameter(95, "Get", (Func<LocalGovOrgDto, string>)(r => r.徴収義務者番号));
        builder.AddComponentParameter(96, "Set", (Action<LocalGovOrgDto, string>)((r, v) => r.徴収義務者番号 = v));
        builder.AddComponentParameter(97, "MaxLength", (int?)15);
        builder.AddComponentParameter(98, "LengthMode", NsTextLengthMode.Bytes);
        builder.AddComponentParameter(99, "InputFilter", NsInputFilter.HankakuAlnum);
        builder.AddComponentParameter(100, "ImeMode", ImeMode.Off);
        builder.AddComponentParameter(101, "CssClass", "galleno-col-collno");
        builder.AddComponentParameter(102, "HelpKey", "事業所市区町村_徴収義務者番号");
        builder.AddComponentParameter(103, "HelpPage", HelpPage);
        builder.AddComponentParameter(104, "SortBy", (Func<LocalGovOrgDto, object>)(x => NsSortKeys.NaturalCode(x.徴収義務者番号)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Picks the footer action for the current mode; the container ids must match BulkSaveSelector
    /// and ExecButtonSelector.
    /// </summary>
    private void BuildFooterContent(RenderTreeBuilder builder)
    {
        switch (_mode)
        {
            case NsListSelectMode.Bulk:
                // Bulk mode: the save button, which the JS bulk navigation finds through its host
                // id.
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "id", "nsj007-bulk-save-host");
                builder.AddAttribute(111, CssScope);
                builder.OpenComponent<NsButton>(112);
                builder.AddComponentParameter(113, "Variant", Variant.Filled);
                builder.AddComponentParameter(114, "Color", Color.Primary);
                builder.AddComponentParameter(115, "ButtonType", ButtonType.Button);
                builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBulkSave));
                builder.AddAttribute(117, "ChildContent", (RenderFragment)(b => b.AddContent(118, "保存する")));
                builder.CloseComponent();
                builder.CloseElement();
                break;

            case NsListSelectMode.Export:
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "id", "nsj007-exec-host");
                builder.AddAttribute(121, CssScope);
                // Export mode: exports the selected items from the inner grid with the collected
                // columns, and OnExportCompleted leaves the mode afterwards.
                builder.OpenComponent<GridExportButton<LocalGovOrgDto>>(122);
                builder.AddComponentParameter(123, "Grid", _spread?.InnerGrid);
                builder.AddComponentParameter(124, "SelectedItems", _selectedItems);
                builder.AddComponentParameter(125, "Columns", _columns);
                builder.AddComponentParameter(126, "FileName", "事業所市区町村一覧");
                builder.AddComponentParameter(127, "ButtonText", "実行");
                builder.AddComponentParameter(128, "OnExported", EventCallback.Factory.Create(this, OnExportCompleted));
                builder.CloseComponent();
                builder.CloseElement();
                break;

            default:
                // Other modes: an 実行 button bound to ExecuteMode, disabled while nothing is
                // selected.
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "id", "nsj007-exec-host");
                builder.AddAttribute(131, CssScope);
                builder.OpenComponent<NsButton>(132);
                builder.AddComponentParameter(133, "Variant", Variant.Filled);
                builder.AddComponentParameter(134, "Color", Color.Primary);
                builder.AddComponentParameter(135, "ButtonType", ButtonType.Button);
                builder.AddComponentParameter(136, "Disabled", _selectedItems.Count == 0);
                builder.AddComponentParameter(137, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode));
                builder.AddAttribute(138, "ChildContent", (RenderFragment)(b => b.AddContent(139, "実行")));
                builder.CloseComponent();
                builder.CloseElement();
                break;
        }
    }
}
