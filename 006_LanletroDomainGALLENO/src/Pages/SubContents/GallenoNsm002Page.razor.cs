/*
 * Shows and maintains the location records of one office as a Blazor list page with a keyword
 * filter, detail sub-windows, bulk in-grid editing, export and file import. Every load, save and
 * import first resolves the office through EffectiveSeq, using the page context when present and
 * otherwise the globally selected office, and stops with a warning when neither is set. LoadAsync
 * fills _rows, which feeds the grid through DisplayRows, code suggestions, window titles and the
 * existing import keys. The single _mode field decides the grid's edit state, its CSS classes, the
 * footer buttons and which rows are shown. Bulk editing works on clones in _bulkRows and detects
 * changes against a second set of clones in _bulkOrig. Event subscriptions made in
 * OnListInitializedAsync are removed again in DisposeCoreAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Geography;
using Lanletro.Domain.GALLENO.Services.Location;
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
using Lanletro.Shared.Enums.NsModal;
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

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

[Route("/galleno/nsm002")]
public class GallenoNsm002Page : NsListPageBase<LocationDto>
{
    /// <summary>
    /// MenuId goes to the frame shell, the usage log and the office-not-selected warning, while
    /// ProgramId and ListId identify this list to the item-setting button.
    /// </summary>
    private const string MenuId = "GALLENO_NSM002";
    private const string ProgramId = "NSM002";
    private const string ListId = "spLocationMst";
    /// <summary>
    /// Holds the last list loaded for the effective office and is replaced as a whole on each
    /// LoadAsync; edits made in bulk mode never touch it directly.
    /// </summary>
    private List<LocationDto> _rows = new();
    /// <summary>
    /// Filled by the grid's reference capture on render; it is null before the first render, which
    /// is why the export button reads InnerGrid through a null-conditional.
    /// </summary>
    private NsSpreadDataGrid<LocationDto>? _spread;
    /// <summary>
    /// Created on the first entry into bulk mode, reused for later entries, and disposed only in
    /// DisposeCoreAsync.
    /// </summary>
    private DotNetObjectReference<GallenoNsm002Page>? _selfRef;

    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    [Inject] private ILocationService Location { get; set; } = default!;
    [Inject] private ISelectedGallenoSeqService SelectedGalleno { get; set; } = default!;
    [Inject] private INextGenOfficeSelectRequest NextGenOfficeSelectRequest { get; set; } = default!;
    [Inject] private IGallenoMasterChangeNotifier ChangeNotifier { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private ILogger<GallenoNsm002Page> Logger { get; set; } = default!;
    [Inject] private IUsageLog UsageLog { get; set; } = default!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
    [Inject] private INsModalService NsModal { get; set; } = default!;

    /// <summary>
    /// When a page context exists its OfficeSeq always wins; otherwise the selected office's raw
    /// int is wrapped with FromRaw, and a missing selection yields null, which each caller treats
    /// as "no office".
    /// </summary>
    private GallenoSeq? EffectiveSeq => Ctx is null
        ? (SelectedGalleno.SelectedGallenoSeq is int s ? GallenoSeq.FromRaw(s) : null)
        : Ctx.OfficeSeq;

    private string? EffectiveName => Ctx?.OfficeName ?? SelectedGalleno.SelectedGallenoName;

    private string? OfficeSegment => SubWindowTitle.Office(Ctx, SelectedGalleno);

    /// <summary>
    /// Finds the title segment for a record by searching _rows for a matching 事業場SEQ; a null seq (a
    /// new record) or a seq not currently loaded gives null, so the title is built without a record
    /// part.
    /// </summary>
    private string? RecordSegment(int? seq) =>
        seq is int id && _rows.FirstOrDefault(r => r.事業場SEQ.Value == id) is { } l
            ? SubWindowTitle.Entity(l.事業場コード, l.事業場名称)
            : null;

    /// <summary>
    /// These selectors must match the ids rendered in BuildListContent and BuildFooterContent,
    /// because the base class and the nsGrid script locate elements through them.
    /// </summary>
    protected override string? GridRootSelector => "#nsm002-grid-host";

    protected override string? ListRootSelector => "#nsm002-list-root";

    protected override string? ExecButtonSelector => "#nsm002-exec-host button";

    /// <summary>
    /// Import, Export and Print count as select modes; the result is also written to the root's
    /// data-cursor-select attribute as "1" or "0".
    /// </summary>
    protected override bool IsSelectMode => _mode is NsListSelectMode.Import
        or NsListSelectMode.Export
        or NsListSelectMode.Print;

    protected override bool CursorEnabled => _mode != NsListSelectMode.Bulk;

    protected override IEnumerable<LocationDto> CursorRows => DisplayRows;

    /// <summary>
    /// The key is the string form of 事業場SEQ; FindByKey compares against the same ToString output,
    /// so both must keep that format.
    /// </summary>
    protected override string? RowKeyOf(LocationDto row) => row.事業場SEQ.ToString();

    /// <summary>
    /// For example, in None mode the result is "galleno-list-grid ns-grid-sortui
    /// galleno-hide-select", Bulk gives the base classes plus both extras, and Export gets only the
    /// base classes.
    /// </summary>
    private string GridClass
    {
        get
        {
            var cls = "galleno-list-grid ns-grid-sortui";
            if (_mode is NsListSelectMode.None or NsListSelectMode.Bulk)
                cls += " galleno-hide-select";
            if (_mode is NsListSelectMode.Bulk)
                cls += " galleno-mode-bulk";

            return cls;
        }
    }

    /// <summary>
    /// Subscribes to office selection changes and master change notifications before the first
    /// load; DisposeCoreAsync removes both handlers.
    /// </summary>
    protected override async Task OnListInitializedAsync()
    {
        SelectedGalleno.PropertyChanged += OnSelectedGallenoChanged;
        ChangeNotifier.Changed += OnMasterChanged;
        await LoadAsync();
    }

    /// <summary>
    /// _bulkNavInited makes the script setup run once on entering bulk mode and the teardown once
    /// on leaving it, instead of on every render.
    /// </summary>
    protected override async Task OnListAfterRenderAsync(bool firstRender)
    {
        if (_mode == NsListSelectMode.Bulk && !_bulkNavInited)
        {
            _bulkNavInited = true;
            _selfRef ??= DotNetObjectReference.Create(this);
            // Passing the .NET reference lets script call back into JSInvokable members such as
            // OnBulkSaveRequested, and BulkSaveSelector tells it which button is the save button.
            await JS.InvokeVoidAsync("nsGrid.initBulkNav", GridRootSelector, _selfRef, BulkSaveSelector);
        }
        else if (_mode != NsListSelectMode.Bulk && _bulkNavInited)
        {
            _bulkNavInited = false;
            try
            {
                await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector);
            }
            catch
            {
                // JS 側が既に破棄されていても続行する。
            }
        }
    }

    /// <summary>
    /// OnBulkSave sets these one-shot flags; each is cleared before its call so a failed or
    /// repeated render never focuses twice. The error case passes true and the after-save case
    /// passes false.
    /// </summary>
    protected override async Task OnListAfterCursorSyncAsync(bool firstRender)
    {
        if (_focusFirstErrorPending)
        {
            _focusFirstErrorPending = false;
            try
            {
                await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, true);
            }
            catch
            {
                // フォーカス移動の失敗は無視する。
            }
        }

        if (_focusFirstCellPending)
        {
            _focusFirstCellPending = false;
            try
            {
                await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, false);
            }
            catch
            {
                // フォーカス移動の失敗は無視する。
            }
        }
    }

    /// <summary>
    /// Unhooks both service events first so a notification that arrives later cannot call back into
    /// a disposed page; the teardown script call is made even if bulk nav was never set up, and any
    /// failure there is ignored.
    /// </summary>
    protected override async ValueTask DisposeCoreAsync()
    {
        SelectedGalleno.PropertyChanged -= OnSelectedGallenoChanged;
        ChangeNotifier.Changed -= OnMasterChanged;
        try
        {
            await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector);
        }
        catch
        {
            // 破棄時の JS 呼び出し失敗は無視する。
        }
        _selfRef?.Dispose();
    }
        /// <summary>
        /// With no office the list is emptied and a warning shown without touching _loading.
        /// Otherwise _loading stays true only while the service call runs; the finally resets it
        /// even when the call throws, and the exception still reaches the caller. Selection is
        /// cleared and an initial cursor requested because the old rows are gone. Bulk state is
        /// left as it is, so bulk callers rebuild it themselves.
        /// </summary>
        private async Task LoadAsync()
        {
            var seq = EffectiveSeq;
            if (seq is null)
            {
                _rows = new List<LocationDto>();
                Snackbar.WarnNextGenOfficeNotSelected(NextGenOfficeSelectRequest, UsageLog, MenuId);
                return;
            }

            _loading = true;
            try
            {
                var items = await Location.GetListAsync(seq.Value);
                _rows = items.ToList();
                _selectedItems = new();
                _cursor?.RequestInitialCursor();
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Ignored when a page context fixes the office, and for any property other than
        /// SelectedGallenoSeq. The work is queued through InvokeAsync onto the component's
        /// dispatcher, and its task is discarded.
        /// </summary>
        private void OnSelectedGallenoChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Ctx is not null)
                return;
            if (e.PropertyName != nameof(ISelectedGallenoSeqService.SelectedGallenoSeq))
                return;
            _ = InvokeAsync(async () =>
            {
                ResetMode();
                await LoadAsync();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Reloads through the base helper with LoadAsync as the loader, then shows the notifier's
        /// message only when it is non-empty.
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
        /// Searches DisplayRows, so a row hidden by the current filter is not found and an empty
        /// key always gives null.
        /// </summary>
        protected override LocationDto? FindByKey(string key) =>
            string.IsNullOrEmpty(key) ? null : DisplayRows.FirstOrDefault(r => r.事業場SEQ.ToString() == key);

        /// <summary>
        /// Activation opens the detail window only in normal mode; in any select or bulk mode it
        /// does nothing.
        /// </summary>
        protected override Task OnRecordActivateAsync(string key)
        {
            if (_mode != NsListSelectMode.None)
                return Task.CompletedTask;

            if (FindByKey(key) is { } item)
                OpenDetail(item.事業場SEQ.Value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the "new" action is handled, and only outside every mode; any other action is
        /// accepted and ignored.
        /// </summary>
        protected override Task OnListHotkey(string action)
        {
            if (action == "new" && _mode == NsListSelectMode.None)
                OpenDetail();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null or empty codes show as an empty string; when the matched entry's Name is null, the
        /// raw code itself is displayed instead.
        /// </summary>
        private string PrefName(string? code) =>
            string.IsNullOrEmpty(code) ? "" : JapanPrefectures.All.FirstOrDefault(p => p.Code == code).Name ?? code!;

        /// <summary>
        /// The code is matched in canonical form, the same form the code column displays, and the
        /// prefecture is matched by its name rather than its code.
        /// </summary>
        private bool MatchesFilter(LocationDto x) => NsFilter.Keyword(_searchText, _searchMode,
            LocationValidation.CanonicalizeCode(x.事業場コード),
            x.事業場名称, x.事業場カナ名,
            x.郵便番号, PrefName(x.都道府県コード), x.住所1, x.住所カナ1);

        /// <summary>
        /// In bulk mode an edited row stays visible even when it no longer matches the keyword, so
        /// a change cannot disappear from view before it is saved.
        /// </summary>
        private IEnumerable<LocationDto> DisplayRows => _mode == NsListSelectMode.Bulk
            ? _bulkRows.Where(x => IsDirty(x) || MatchesFilter(x))
            : _rows.Where(MatchesFilter);

        private void OnSearchChanged(string? value) => _searchText = value ?? string.Empty;

        /// <summary>
        /// Detail carries the browser's click count, so 2 means a double click; single clicks and
        /// any active mode are ignored.
        /// </summary>
        private void OnRowClick(DataGridRowClickEventArgs<LocationDto> e)
        {
            if (_mode != NsListSelectMode.None)
                return;
            if (e.MouseEventArgs.Detail == 2)
                OpenDetail(e.Item.事業場SEQ.Value);
        }

        /// <summary>
        /// A null seq opens an empty detail for a new record, passed as Seq 0, with a suggested
        /// next code derived from the loaded codes. In context mode the office seq and office title
        /// segment are also passed. The window id makes reopening the same record reuse its window:
        /// context office 12 with seq 34 gives "galleno-nsm002-12-34", and a new record without
        /// context gives "galleno-nsm002-new". A reused window reports Reactivated, and the user is
        /// told it is already open.
        /// </summary>
        private void OpenDetail(int? seq = null)
        {
            var effectiveSeq = EffectiveSeq;
            if (effectiveSeq is null)
            {
                Snackbar.Warning("事業所が選択されていません。");
                return;
            }

            var parameters = new Dictionary<string, object?> { ["Seq"] = seq ?? 0 };
            if (seq is null)
                parameters["InitialCode"] =
                    LocationValidation.SuggestNextCode(_rows.Select(r => r.事業場コード));
            if (Ctx is not null)
                parameters["OfficeSeqOverride"] = Ctx.OfficeSeq.Value;
            if (Ctx is not null)
            {
                if (OfficeSegment is { } detailOffice)
                    parameters["OfficeTitleSegment"] = detailOffice;
            }

            var baseId = Ctx is not null
                ? $"galleno-nsm002-{Ctx.OfficeSeq.Value}"
                : "galleno-nsm002";
            var windowId = $"{baseId}-{seq?.ToString() ?? "new"}";
            var title = SubWindowTitle.Detail(
                "労働保険事業場詳細",
                OfficeSegment,
                RecordSegment(seq));
            var outcome = SubWindow.OpenWindow(
                typeof(GallenoNsm002DetailPage),
                null,
                parameters,
                title,
                null,
                windowId,
                null,
                null,
                false,
                WindowId == Guid.Empty ? null : WindowId,
                640,
                720);
            if (outcome == SubWindowOpenOutcome.Reactivated)
                Snackbar.AlreadyOpen();
        }

        private async Task ToggleMode(NsListSelectMode mode)
        {
            if (_mode == NsListSelectMode.Bulk && _mode != mode && HasBulkDirty() &&
                !await MsgBox.ConfirmDiscardChanges())
                return;
            ResetBulk();

            _mode = _mode == mode ? NsListSelectMode.None : mode;
            _selectedItems = new();
            if (_mode == NsListSelectMode.Bulk)
                EnterBulk();
        }

        /// <summary>
        /// Leaving bulk mode with unsaved edits asks for confirmation first; declining keeps the
        /// page in bulk mode with its edits intact.
        /// </summary>
        private async Task CancelMode()
        {
            if (_mode == NsListSelectMode.Bulk && HasBulkDirty() && !await MsgBox.ConfirmDiscardChanges())
                return;
            _mode = NsListSelectMode.None;
            _selectedItems = new();
            ResetBulk();
        }

        private void ExecuteMode()
        {
            if (_selectedItems.Count == 0)
                return;

            Stub(ModeLabel(_mode));
        }

        private static string ModeLabel(NsListSelectMode mode) => mode switch
        {
            NsListSelectMode.Import => "インポート",
            NsListSelectMode.Print => "印刷",
            _ => ""
        };

        // 事業所の選択変化でリストを再読込するときはモードを解除する。
        // 表示中の行と選択行の食い違いを防ぐため。
        private void ResetMode()
        {
            _mode = NsListSelectMode.None;
            _selectedItems = new();
            ResetBulk();
        }

        // ── 一括編集（NsSpreadDataGrid 一括）の状態 ─────────────────────────────
        // _bulkOrig = Seq -> 編集開始時点の自クローン（差分判定の基準）
        // _bulkErrorSeqs = 保存時にエラーと判定された行の Seq
        private List<LocationDto> _bulkRows = new();
        private Dictionary<LocationSeq, LocationDto> _bulkOrig = new();
        /// <summary>
        /// Holds 事業場SEQ.Value ints; it is rebuilt on each save attempt and shrinks as individual
        /// cells are edited.
        /// </summary>
        private HashSet<int> _bulkErrorSeqs = new();
        /// <summary>
        /// Matches the id of the bulk footer host in BuildFooterContent and is handed to the nsGrid
        /// bulk navigation script.
        /// </summary>
        private const string BulkSaveSelector = "#nsm002-bulk-save-host button";
        private NsListSelectMode _mode = NsListSelectMode.None;

        /// <summary>
        /// Feeds the toolbar toggle group, whose clicks are routed to ToggleModeAsync.
        /// </summary>
        private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
        {
            new(NsListSelectMode.Import, "インポート", Shared.Enums.IconKey.Upload),
            new(NsListSelectMode.Export, "エクスポート", Shared.Enums.IconKey.Download),
        };
        private bool _bulkNavInited;
        private bool _focusFirstErrorPending;
        // 一括保存後に先頭セルへフォーカスする保留フラグ
        private bool _focusFirstCellPending;

        /// <summary>
        /// Two independent sets of clones are made, so grid edits change only _bulkRows while
        /// _bulkOrig and _rows keep the starting values. ToDictionary throws if two rows share a
        /// 事業場SEQ.
        /// </summary>
        private void EnterBulk()
        {
            _bulkRows = _rows.Select(r => r.Clone()).ToList();
            // 差分判定の基準（編集開始時点の自クローン）。
            _bulkOrig = _rows.ToDictionary(r => r.事業場SEQ, r => r.Clone());
            _bulkErrorSeqs = new HashSet<int>();
        }

        private void ResetBulk()
        {
            _bulkRows = new();
            _bulkOrig = new();
            _bulkErrorSeqs = new();
        }

        // 編集開始時点のクローンとの比較で変更有無を判定する。
        // 基準を _rows から外したのは、サブ画面保存後の一覧再読込（ReloadFromExternalChangeAsync
        // → LoadAsync）で台帳の値が変わって別の修正と誤判定されないようにするため。
        private bool IsDirty(LocationDto item)
        {
            // A row with no baseline entry counts as unchanged. The ten compared fields are
            // exactly the ones bulk save sends; the code, prefecture, 住所2 and 住所カナ2 are not
            // compared.
            if (!_bulkOrig.TryGetValue(item.事業場SEQ, out var o))
                return false;
            return item.事業場名称 != o.事業場名称 ||
                   item.事業場カナ名 != o.事業場カナ名 ||
                   item.郵便番号 != o.郵便番号 ||
                   item.住所1 != o.住所1 ||
                   item.住所カナ1 != o.住所カナ1 ||
                   item.電話番号 != o.電話番号 ||
                   item.FAX番号 != o.FAX番号 ||
                   item.代表者氏名 != o.代表者氏名 ||
                   item.代表者カナ氏名 != o.代表者カナ氏名 ||
                   item.代表者職名 != o.代表者職名;
        }

        /// <summary>
        /// Tells the base class whether unsaved bulk edits exist, using the same check as the
        /// discard confirmations.
        /// </summary>
        protected override bool HasUncommittedBulkEdit => HasBulkDirty();

        /// <summary>
        /// Always false outside bulk mode, even if stale bulk rows remain.
        /// </summary>
        private bool HasBulkDirty() => _mode == NsListSelectMode.Bulk && _bulkRows.Any(IsDirty);

        /// <summary>
        /// Editing a row clears its error mark at once; it is checked again only on the next save.
        /// The re-render recomputes the row's CSS class.
        /// </summary>
        private void OnBulkCellChanged(LocationDto item)
        {
            _bulkErrorSeqs.Remove(item.事業場SEQ.Value);
            StateHasChanged();
        }

        /// <summary>
        /// An error mark takes precedence over the dirty mark, and no class is applied outside bulk
        /// mode.
        /// </summary>
        private string BulkRowClass(LocationDto item, int index)
        {
            if (_mode != NsListSelectMode.Bulk)
                return "";
            if (_bulkErrorSeqs.Contains(item.事業場SEQ.Value))
                return "nsj-bulk-error";
            if (IsDirty(item))
                return "nsj-bulk-dirty";
            return "";
        }

        /// <summary>
        /// Script entry point for the save triggered from bulk navigation; it runs the same path as
        /// the footer save button.
        /// </summary>
        [JSInvokable]
        public Task OnBulkSaveRequested() => OnBulkSave();

        /// <summary>
        /// Stops quietly outside bulk mode, and with a warning when there is no office or nothing
        /// changed. Only changed rows are validated and sent, and the error set is rebuilt from
        /// scratch for each attempt.
        /// </summary>
        private async Task OnBulkSave()
        {
            if (_mode != NsListSelectMode.Bulk)
                return;
            var seq = EffectiveSeq;
            if (seq is null)
            {
                Snackbar.Warning("事業所が選択されていません。");
                return;
            }

            var dirty = _bulkRows.Where(IsDirty).ToList();
            if (dirty.Count == 0)
            {
                Snackbar.NoChanges();
                return;
            }

            _bulkErrorSeqs = new HashSet<int>();
            foreach (var r in dirty)
            {
                // Each ?? moves to the next check only when the previous one returned null, so the
                // first failing field decides; the message itself is not kept, only the row's seq
                // is marked.
                var err = LocationValidation.ValidateName(r.事業場名称)
                          ?? LocationValidation.ValidateOptionalText(r.事業場カナ名, "事業場カナ名", 50,
                              TextLengthCharKind.Katakana)
                          ?? LocationValidation.ValidatePostalCode(r.郵便番号)
                          ?? LocationValidation.ValidateOptionalText(r.住所1, "住所", 50, TextLengthCharKind.HalfAndFull)
                          ?? LocationValidation.ValidateOptionalText(r.住所カナ1, "住所カナ", 50,
                              TextLengthCharKind.Katakana)
                          ?? LocationValidation.ValidateOptionalText(r.電話番号, "電話番号", 13,
                              TextLengthCharKind.Katakana)
                          ?? LocationValidation.ValidateOptionalText(r.FAX番号, "FAX番号", 13,
                              TextLengthCharKind.Katakana)
                          ?? LocationValidation.ValidateOptionalText(r.代表者氏名, "代表者氏名", 20, TextLengthCharKind.HalfAndFull)
                          ?? LocationValidation.ValidateOptionalText(r.代表者カナ氏名, "代表者カナ名", 20,
                              TextLengthCharKind.Katakana)
                          ?? LocationValidation.ValidateOptionalText(r.代表者職名, "代表者職名", 20, TextLengthCharKind.HalfAndFull);
                if (err is not null)
                    _bulkErrorSeqs.Add(r.事業場SEQ.Value);
            }

            // With any invalid row nothing is saved; the flag asks the next cursor sync to move
            // focus to an error cell.
            if (_bulkErrorSeqs.Count > 0)
            {
                Snackbar.ErrorInputInvalid();
                _focusFirstErrorPending = true;
                StateHasChanged();
                return;
            }

            // Declining the confirmation keeps all edits and the bulk state as they are.
            if (!await MsgBox.ConfirmSave(dirty.Count))
                return;

            // Values are trimmed only in the payload; _bulkRows keep the typed text until the
            // reload below replaces them.
            var items = dirty.Select(r => new BulkLocationItem
            {
                事業場SEQ = r.事業場SEQ,
                事業場名称 = r.事業場名称.Trim(),
                事業場カナ名 = r.事業場カナ名.Trim(),
                郵便番号 = r.郵便番号.Trim(),
                住所1 = r.住所1.Trim(),
                住所カナ1 = r.住所カナ1.Trim(),
                電話番号 = r.電話番号.Trim(),
                FAX番号 = r.FAX番号.Trim(),
                代表者氏名 = r.代表者氏名.Trim(),
                代表者カナ氏名 = r.代表者カナ氏名.Trim(),
                代表者職名 = r.代表者職名.Trim(),
            }).ToList();

            int written;
            try
            {
                written = await Location.SaveBulkAsync(seq.Value, items);
            }
            catch (Exception)
            {
                Snackbar.ErrorBulkSaveFailed();
                return;
            }
            UsageLog.PageAction(MenuId, PageActionKind.Save, ActionOutcome.Success);

            // 「保存行数 − 保存完了した行数 = 保存しなかったことになる行数」で保存件数を表示する
            var skipped = items.Count - written;
            if (skipped <= 0)
                Snackbar.Saved(written);
            else if (written > 0)
                Snackbar.SavedWithSkips(written, skipped);
            else
                Snackbar.NothingSavedAllDeleted();

            // Reload first, then rebuild the bulk clones from the fresh rows so saved rows become
            // the new baseline and no longer count as dirty; the flag then focuses the first cell.
            await LoadAsync();
            EnterBulk();
            _focusFirstCellPending = true;
            StateHasChanged();
        }

        /// <summary>
        /// Import is not a lasting mode: the modal is opened and the mode returns to None once
        /// ShowAsync's task completes. For other modes, clicking the active mode switches back to
        /// None, and selection is always cleared.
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
            _selectedItems = new();
        }

        /// <summary>
        /// A finished export leaves export mode and drops the selection.
        /// </summary>
        private void OnExportCompleted()
        {
            _mode = NsListSelectMode.None;
            _selectedItems = new();
        }

        // ── 事業場マスタ インポートモーダル表示（NsImportModalPattern） ─────
        // スキップ判定の事後突合用の業務キー（事業場：コード）の ImportFieldId。
        private static readonly IReadOnlyList<string> ImportKeyFieldIds = new[] { "事業場コード" };

        /// <summary>
        /// The same field list drives mapping, validation, value normalization and the existing-key
        /// set. Bind attaches the location field validator, the code is the only required field and
        /// is canonicalized as the key, and the name is required only for new records.
        /// </summary>
        private static readonly List<ImportMasterField> LocationImportFields =
            ImportFieldRules.Bind(
                LocationValidation.ValidateImportField,
                new List<ImportMasterField>
                {
        new() { Id = "事業場コード", Label = "事業場コード",
                BindingRequirement = ImportBindingRequirement.Required,
                KeyCanonicalizer = LocationValidation.CanonicalizeCode },
        new() { Id = "事業場名称", Label = "事業場名称",
                BindingRequirement = ImportBindingRequirement.RequiredOnNew },
        new() { Id = "事業場カナ名", Label = "事業場カナ名" },
        new() { Id = "郵便番号", Label = "郵便番号",
                Normalization = ImportValueNormalization.DisplayPostalCode },
        CommonImportFields.PrefectureCode("都道府県コード"),
        new() { Id = "住所1", Label = "住所1", IsConcat = true },
        new() { Id = "住所2", Label = "住所2", IsConcat = true },
        new() { Id = "住所カナ1", Label = "住所カナ1", IsConcat = true },
        new() { Id = "住所カナ2", Label = "住所カナ2", IsConcat = true },
        new() { Id = "電話番号", Label = "電話番号", IsConcat = true },
        new() { Id = "FAX番号", Label = "FAX番号", IsConcat = true },
        new() { Id = "代表者氏名", Label = "代表者氏名", IsConcat = true },
        new() { Id = "代表者カナ氏名", Label = "代表者カナ氏名", IsConcat = true },
        new() { Id = "代表者職名", Label = "代表者職名", IsConcat = true }
                });

        /// <summary>
        /// The table name here must match the "事業場マスタ" key that the confirm handler looks up in the
        /// mapping arguments.
        /// </summary>
        private static readonly List<ImportMasterTable> LocationMasterTables = new()
        {
            new ImportMasterTable("事業場マスタ", "事業場マスタ", LocationImportFields)
        };

        // インポート行のバリデーション（ImportError を行番号昇順に並べる）。
        // 主キー（事業場コード）の正規化は呼び出し側で済んでいる前提。
        private static List<ImportError> ValidateLocationImportRows(
            IReadOnlyList<LocationImportRowDto> rows,
            IReadOnlyList<int> rowNumbers,
            IReadOnlySet<string>? boundFieldIds = null) =>
            ImportRowValidator.Validate(
                    LocationImportFields, rows, rowNumbers, boundFieldIds)
                .OrderBy(e => e.Row)
                .ToList();

    /// <summary>
    /// Built from the codes in _rows when the modal opens, so the modal receives a snapshot of the
    /// keys that existed at that moment.
    /// </summary>
    private IReadOnlySet<string> ExistingImportKeys() =>
        ImportRowClassifier.BuildExistingKeys(
            LocationImportFields,
            ImportKeyFieldIds,
            _rows,
            r => r.事業場コード);

        /// <summary>
        /// Needs an office before opening. The same closeGuard is given both to the modal's
        /// OnCancel and to the dialog as a parameter, so both close paths go through one guard.
        /// Confirmation comes back through HandleLocationImportConfirmedAsync.
        /// </summary>
        private async Task OpenImportModalAsync()
        {
            var seq = EffectiveSeq;
            if (seq is null)
            {
                Snackbar.Warning("事業所が選択されていません。");
                return;
            }

            // モーダル右上の ×（OnCancel）と内部「閉じる」で同じガードを使う。
            var closeGuard = new NsModalDelegationBridge();
            await NsModal.ShowAsync<ImportMappingDialog>(
                new NsModalOptions
                {
                    Title = $"インポート — 事業場マスタ",
                    ShowCloseButton = true,
                    DialogFullCreated = true,
                    ShowFooter = false,
                    Width = "90vw",
                    Height = "90vh",
                      Icon = Shared.Enums.IconKey.Upload,
                    OnCancel = closeGuard.RequestCancelAsync,
                },
                new Dictionary<string, object?>
                {
                    ["CloseGuard"] = closeGuard,
                    ["MasterTables"] = LocationMasterTables,
                    ["KeyFieldIds"] = ImportKeyFieldIds,
                    // スキップ判定の事後突合用。import 開始時点の台帳キー。
                    ["ExistingKeys"] = ExistingImportKeys(),
                    ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(
                        this, HandleLocationImportConfirmedAsync),
                });
        }

        /// <summary>
        /// The office is checked again because it can change while the modal is open. Mapping
        /// collects its own row errors, codes are canonicalized, normalization rules run, and
        /// validation is limited to mapped fields. All errors are merged and sorted by row, and any
        /// error stops the import before anything is written. Otherwise rows are imported with
        /// overwrite, the list is reloaded, and failures or a success count are reported. Any
        /// exception in this block ends in one import-failed message.
        /// </summary>
        private async Task HandleLocationImportConfirmedAsync(ImportConfirmedArgs args)
        {
            var seq = EffectiveSeq;
            if (seq is null)
            {
                Snackbar.Warning("事業所が選択されていません。");
                return;
            }

            if (!args.BindPerTable.TryGetValue("事業場マスタ", out var bind))
            {
                Snackbar.Warning("列のマッピングが設定されていません。");
                return;
            }

            try
            {
                var rowErrors = new List<ImportError>();
                var rows = ImportMapper.Map<LocationImportRowDto>(
                    args.FileData,
                    bind,
                    args.ChoicesPerTable.GetValueOrDefault("事業場マスタ"),
                    args.LinkPerTable.GetValueOrDefault("事業場マスタ"),
                    rowErrors);
                // 主キーを DB 格納形式へ正規化する。
                foreach (var locRow in rows)
                {
                    // Empty codes are left as they are so the required-field validation can report
                    // them; all other codes are turned into stored form before validation and
                    // import.
                    if (!string.IsNullOrEmpty(locRow.事業場コード))
                        locRow.事業場コード = LocationValidation.CanonicalizeCode(locRow.事業場コード);
                }
                // 列定義の正規化ルールを取込み値へ適用する
                ImportValueNormalizer.Apply(LocationImportFields, rows);
                // マッピングされた列だけを検証・更新の対象にする。
                var boundFieldIds = args.BindPerTable["事業場マスタ"].Keys.ToHashSet(StringComparer.Ordinal);
                var errors = rowErrors
                    .Concat(ValidateLocationImportRows(rows, args.FileData.DataRowNumbers(), boundFieldIds))
                    .OrderBy(e => e.Row)
                    .ToList();
                if (errors.Count > 0)
                {
                    args.ReportValidationFailed(errors);
                    await MsgBox.ShowImportValidationErrorsAsync(errors, Logger, "Galleno.Nsm002.LocationImport");
                    return;
                }

                        // Existing codes are overwritten, and only the mapped fields are sent.
                        var result = await Location.ImportAsync(rows, seq.Value, DuplicateHandling.Overwrite, [.. boundFieldIds]);
                // The reload happens before any message so the list already shows inserted and
                // updated rows even when some rows failed.
                await LoadAsync();
                // 保存ミス（検出・保存失敗行）がゼロかどうかでメッセージを分ける。
                if (result.Failed > 0)
                {
                    // Inserted plus updated is reported as the success count next to the failed
                    // codes and rows, with the file's data row numbers for lookup.
                    await MsgBox.ShowImportFailuresAsync(
                        Logger, "Galleno.Nsm002.LocationImport",
                        result.Inserted + result.Updated, result.Failed,
                        result.FailedCodes,
                        result.FailedRows,
                        args.FileData.DataRowNumbers());
                }
                else
                {
                    Snackbar.Success(MsgText.ImportCompleted(result.Inserted, result.Updated));
                }
            }
            catch (Exception ex)
            {
                Snackbar.ErrorImportFailed(ex);
            }
        }

        private void Stub(string label)
        {
            Snackbar.Info(MsgText.NotImplemented(label));
        }

    // ── 画面レイアウト ─────────────────────────────
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "GALLENO");
        builder.AddComponentParameter(2, "ActiveMenuId", MenuId);
        builder.AddComponentParameter(3, "Embedded", Embedded);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildListContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// The ids written here are the targets of GridRootSelector, ListRootSelector and the footer
    /// selectors, so renaming one requires renaming the other. The mode footer is rendered only
    /// while a mode is active.
    /// </summary>
    private void BuildListContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "nsm002-list-root");
        builder.AddAttribute(2, "class", "nsm002-root");
        builder.AddAttribute(3, "data-cursor-select", IsSelectMode ? "1" : "0");
        builder.AddAttribute(4, "style",
            "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");

        builder.OpenComponent<NsToolbarBands>(5);
        builder.AddComponentParameter(6, "ActionsBand", (RenderFragment)BuildActionsBand);
        builder.AddComponentParameter(7, "FilterBand", (RenderFragment)BuildFilterBand);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", "nsm002-grid-host");
        builder.AddAttribute(10, "tabindex", "0");
        builder.AddAttribute(11, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");

        // Items is recomputed from DisplayRows on every render. SelectOnRowClick is off so a click
        // does not change the selection, a double click opens details, and selection changes come
        // only through SelectedItemsChanged.
        builder.OpenComponent<NsSpreadDataGrid<LocationDto>>(12);
        builder.AddComponentParameter(13, "Items", DisplayRows);
        builder.AddComponentParameter(14, "Order", _columnOrder);
        builder.AddComponentParameter(15, "RecordCursor", true);
        builder.AddComponentParameter(16, "RowKey", new Func<LocationDto, string>(RowKeyOf));
        builder.AddComponentParameter(17, "SortUiHostSelector", GridRootSelector);
        builder.AddComponentParameter(18, "MultiSelection", true);
        builder.AddComponentParameter(19, "SelectOnRowClick", false);
        builder.AddComponentParameter(20, "BulkEdit", _mode == NsListSelectMode.Bulk);
        builder.AddComponentParameter(21, "OnBulkCellChanged",
            EventCallback.Factory.Create<LocationDto>(this, OnBulkCellChanged));
        builder.AddComponentParameter(22, "FixedHeader", true);
        builder.AddComponentParameter(23, "Height", "100%");
        builder.AddComponentParameter(24, "SortMode", SortMode.Multiple);
        builder.AddComponentParameter(25, "ShowColumnOptions", false);
        builder.AddComponentParameter(26, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(27, "Class", GridClass);
        builder.AddComponentParameter(28, "RowClassFunc", new Func<LocationDto, int, string>(BulkRowClass));
        builder.AddComponentParameter(29, "Loading", _loading);
        builder.AddComponentParameter(30, "LoadingProgressColor", Color.Primary);
        builder.AddComponentParameter(31, "RowClick",
            EventCallback.Factory.Create<DataGridRowClickEventArgs<LocationDto>>(this, OnRowClick));
        builder.AddComponentParameter(32, "OnColumnsCollected",
            EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<LocationDto>>>(this, OnColumnsCollected));
        builder.AddComponentParameter(33, "SelectedItems", _selectedItems);
        builder.AddComponentParameter(34, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<LocationDto>>(this, value => _selectedItems = value));
        builder.AddComponentParameter(35, "ColumnDefinitions", (RenderFragment)BuildColumns);
        // Stores the grid instance so the export footer can reach its inner grid.
        builder.AddComponentReferenceCapture(36, grid => _spread = (NsSpreadDataGrid<LocationDto>)grid);
        builder.CloseComponent();

        builder.CloseElement();

        if (_mode != NsListSelectMode.None)
        {
            builder.OpenComponent<NsModeFooter>(37);
            builder.AddComponentParameter(38, "OnCancel", EventCallback.Factory.Create(this, CancelMode));
            builder.AddComponentParameter(39, "ChildContent", (RenderFragment)BuildFooterContent);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The flexible empty div takes up the free width ahead of the toggle group and the create
    /// button, and creating a record is disabled while any mode is active.
    /// </summary>
    private void BuildActionsBand(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "flex:1 1 auto;");
        builder.CloseElement();

        builder.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(2);
        builder.AddComponentParameter(3, "Modes", ModeDefs);
        builder.AddComponentParameter(4, "ActiveMode", _mode);
        builder.AddComponentParameter(5, "OnModeClick",
            EventCallback.Factory.Create<NsListSelectMode>(this, ToggleModeAsync));
        builder.CloseComponent();

        builder.OpenComponent<NsButton>(6);
        builder.AddComponentParameter(7, "Variant", Variant.Filled);
        builder.AddComponentParameter(8, "Color", Color.Primary);
        builder.AddComponentParameter(9, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(10, "Disabled", _mode != NsListSelectMode.None);
        builder.AddComponentParameter(11, "CollapsibleLabel", true);
        builder.AddComponentParameter(12, "Text", "新規作成");
        builder.AddComponentParameter(13, "IconKey", Shared.Enums.IconKey.Add);
        builder.AddComponentParameter(14, "IconColor", "#FFFFFF");
        builder.AddComponentParameter(15, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail()));
        builder.CloseComponent();
    }

    /// <summary>
    /// Keyword text and match mode are bound both ways, so each change re-renders and re-filters
    /// DisplayRows; the item-setting button reports a newly applied column order through
    /// OnAppliedOrderChanged.
    /// </summary>
    private void BuildFilterBand(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsFilterKeyword>(0);
        builder.AddComponentParameter(1, "Value", _searchText);
        builder.AddComponentParameter(2, "ValueChanged",
            EventCallback.Factory.Create<string>(this, OnSearchChanged));
        builder.AddComponentParameter(3, "Mode", _searchMode);
        builder.AddComponentParameter(4, "ModeChanged",
            EventCallback.Factory.Create<NsKeywordMode>(this, m => _searchMode = m));
        builder.AddComponentParameter(5, "Collapsible", true);
        builder.AddComponentParameter(6, "MaxWidth", "24rem");
        builder.AddComponentParameter(7, "Placeholder", "検索");
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", "flex:1 1 auto;");
        builder.CloseElement();

        builder.OpenComponent<NsSpreadItemSettingButton>(10);
        builder.AddComponentParameter(11, "ProgramId", ProgramId);
        builder.AddComponentParameter(12, "ListId", ListId);
        builder.AddComponentParameter(13, "Catalog", _catalog);
        builder.AddComponentParameter(14, "OnAppliedOrderChanged",
            EventCallback.Factory.Create<IReadOnlyList<string>>(this, OnAppliedOrderChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// The code column shows and sorts by canonical and sort-key forms, and is editable only for a
    /// new row. Prefecture, 住所2 and 住所カナ2 have no setter and are never editable, which matches the
    /// fields left out of IsDirty and bulk save.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder)
    {
        AddTextColumn(builder, 0, "LC0001", "事業場コード", "galleno-col-code",
            r => LocationValidation.CanonicalizeCode(r.事業場コード),
            x => LocationValidation.CodeSortKey(x.事業場コード),
            set: (r, v) => r.事業場コード = v,
            imeMode: ImeMode.Off,
            editableWhen: ctx => ctx.IsNew,
            align: NsGridAlign.Center,
            isStatic: true);
        AddTextColumn(builder, 1, "LC0002", "事業場名称", "galleno-col-name",
            r => r.事業場名称, x => x.事業場名称,
            set: (r, v) => r.事業場名称 = v, maxLength: 50, imeMode: ImeMode.Hiragana);
        AddTextColumn(builder, 2, "LC0003", "事業場カナ名", "galleno-col-namekana",
            r => r.事業場カナ名, x => x.事業場カナ名,
            set: (r, v) => r.事業場カナ名 = v, maxLength: 50, imeMode: ImeMode.Katakana);
        AddTextColumn(builder, 3, "LC0004", "郵便番号", "galleno-col-postal",
            r => r.郵便番号, x => x.郵便番号,
            set: (r, v) => r.郵便番号 = v, maxLength: 7, imeMode: ImeMode.Off);
        AddTextColumn(builder, 4, "LC0005", "都道府県", "galleno-col-pref",
            r => PrefName(r.都道府県コード), x => PrefName(x.都道府県コード),
            editableWhen: _ => false);
        AddTextColumn(builder, 5, "LC0006", "住所1", "galleno-col-addr",
            r => r.住所1, x => x.住所1,
            set: (r, v) => r.住所1 = v, maxLength: 50, imeMode: ImeMode.Hiragana);
        AddTextColumn(builder, 6, "LC0013", "住所2", "galleno-col-addr",
            r => r.住所2, x => x.住所2,
            editableWhen: _ => false);
        AddTextColumn(builder, 7, "LC0007", "住所カナ1", "galleno-col-addrkana",
            r => r.住所カナ1, x => x.住所カナ1,
            set: (r, v) => r.住所カナ1 = v, maxLength: 50, imeMode: ImeMode.Katakana);
        AddTextColumn(builder, 8, "LC0014", "住所カナ2", "galleno-col-addrkana",
            r => r.住所カナ2, x => x.住所カナ2,
            editableWhen: _ => false);
        AddTextColumn(builder, 9, "LC0008", "電話番号", "galleno-col-tel",
            r => r.電話番号, x => x.電話番号,
            set: (r, v) => r.電話番号 = v, maxLength: 20, imeMode: ImeMode.Off);
        AddTextColumn(builder, 10, "LC0009", "FAX番号", "galleno-col-fax",
            r => r.FAX番号, x => x.FAX番号,
            set: (r, v) => r.FAX番号 = v, maxLength: 20, imeMode: ImeMode.Off);
        AddTextColumn(builder, 11, "LC0010", "代表者氏名", "galleno-col-rep",
            r => r.代表者氏名, x => x.代表者氏名,
            set: (r, v) => r.代表者氏名 = v, maxLength: 20, imeMode: ImeMode.Hiragana);
        AddTextColumn(builder, 12, "LC0011", "代表者カナ氏名", "galleno-col-repkana",
            r => r.代表者カナ氏名, x => x.代表者カナ氏名,
            set: (r, v) => r.代表者カナ氏名 = v, maxLength: 20, imeMode: ImeMode.Katakana);
        AddTextColumn(builder, 13, "LC0012", "代表者職名", "galleno-col-reptitle",
            r => r.代表者職名, x => x.代表者職名,
            set: (r, v) => r.代表者職名 = v, maxLength: 20, imeMode: ImeMode.Hiragana);
    }

    // 列定義 1 件を追加する。指定のない項目は列の既定値のままにする。
    private static void AddTextColumn(
        RenderTreeBuilder builder,
        int sequence,
        string itemId,
        string title,
        string cssClass,
        Func<LocationDto, string> get,
        Func<LocationDto, object> sortBy,
        Action<LocationDto, string>? set = null,
        int? maxLength = null,
        ImeMode? imeMode = null,
        Func<NsGridEditContext<LocationDto>, bool>? editableWhen = null,
        NsGridAlign? align = null,
        bool isStatic = false)
    {
        // Each column gets its own region, so the inner sequence numbers 0 to 12 can be reused by
        // every column without clashing; optional parameters that are not given are simply not
        // added.
        builder.OpenRegion(sequence);
        builder.OpenComponent<NsGridTextColumn<LocationDto>>(0);
        builder.AddComponentParameter(1, "ItemId", itemId);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "FieldName", title);
        builder.AddComponentParameter(4, "Get", get);
        if (set is not null)
            builder.AddComponentParameter(5, "Set", set);
        if (align is not null)
            builder.AddComponentParameter(6, "Align", align.Value);
        if (maxLength is not null)
            builder.AddComponentParameter(7, "MaxLength", maxLength);
        if (imeMode is not null)
            builder.AddComponentParameter(8, "ImeMode", imeMode.Value);
        builder.AddComponentParameter(9, "CssClass", cssClass);
        if (isStatic)
            builder.AddComponentParameter(10, "IsStatic", true);
        if (editableWhen is not null)
            builder.AddComponentParameter(11, "EditableWhen", editableWhen);
        builder.AddComponentParameter(12, "SortBy", sortBy);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Export gets an export button over the selected items using the collected columns and current
    /// order; Bulk gets the save button inside the host that BulkSaveSelector targets; every other
    /// mode gets an execute button that stays disabled until a row is selected. Sequence numbers
    /// differ across branches so the renderer never mixes up the branches.
    /// </summary>
    private void BuildFooterContent(RenderTreeBuilder builder)
    {
        switch (_mode)
        {
            case NsListSelectMode.Export:
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "id", "nsm002-exec-host");
                builder.OpenComponent<GridExportButton<LocationDto>>(2);
                // Before the grid reference is captured this passes null.
                builder.AddComponentParameter(3, "Grid", _spread?.InnerGrid);
                builder.AddComponentParameter(4, "SelectedItems", _selectedItems);
                builder.AddComponentParameter(5, "Columns", _columns);
                builder.AddComponentParameter(6, "Order", _columnOrder);
                builder.AddComponentParameter(7, "FileName", "事業場一覧");
                builder.AddComponentParameter(8, "ButtonText", "実行");
                builder.AddComponentParameter(9, "OnExported", EventCallback.Factory.Create(this, OnExportCompleted));
                builder.CloseComponent();
                builder.CloseElement();
                break;

            case NsListSelectMode.Bulk:
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "id", "nsm002-bulk-save-host");
                builder.OpenComponent<NsButton>(12);
                builder.AddComponentParameter(13, "Variant", Variant.Filled);
                builder.AddComponentParameter(14, "Color", Color.Primary);
                builder.AddComponentParameter(15, "ButtonType", ButtonType.Button);
                builder.AddComponentParameter(16, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnBulkSave));
                builder.AddComponentParameter(17, "ChildContent",
                    (RenderFragment)(content => content.AddContent(0, "保存する")));
                builder.CloseComponent();
                builder.CloseElement();
                break;

            default:
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "id", "nsm002-exec-host");
                builder.OpenComponent<NsButton>(20);
                builder.AddComponentParameter(21, "Variant", Variant.Filled);
                builder.AddComponentParameter(22, "Color", Color.Primary);
                builder.AddComponentParameter(23, "ButtonType", ButtonType.Button);
                builder.AddComponentParameter(24, "Disabled", _selectedItems.Count == 0);
                builder.AddComponentParameter(25, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode));
                builder.AddComponentParameter(26, "ChildContent",
                    (RenderFragment)(content => content.AddContent(0, "実行")));
                builder.CloseComponent();
                builder.CloseElement();
                break;
        }
    }
}
