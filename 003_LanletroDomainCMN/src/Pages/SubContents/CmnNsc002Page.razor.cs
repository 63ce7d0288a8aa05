/*
 * Shows the health insurance union master as a searchable grid, opens a detail sub-window per
 * record, and runs import and export. Loading fills _all from the service, ApplyFilter narrows it
 * into _display, and the grid, cursor handling and row lookups all read _display. Saves and
 * deletes made in detail windows come back through the event bus and trigger a reload. Import goes
 * through a mapping modal whose confirm callback maps, normalizes and validates rows, then writes
 * them and reloads. Export uses the rows picked while Export mode is on.
 */
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.KenpoUnion;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Export;
using Lanletro.Shared.Export;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.ValueObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// CMN_NSC002 健康保険組合 — 一覧・検索・詳細起動。
/// 健保組合インポートはマッピング・モーダルで行い、エクスポートは選択行を対象とする。
/// </summary>
[Route("/cmn/nsc002")]
public class CmnNsc002Page : NsListPageBase<KenpoUnionDto>
{
    /// <summary>
    /// ProgramId and ListId are passed to the column-setting button, which applies a saved column
    /// order to the grid.
    /// </summary>
    private const string ProgramId = "NSC002";
    private const string ListId = "spKenpoMst";
    /// <summary>
    /// Key used to pick this table's bindings, choices and links out of the mapping dialog's
    /// per-table results. A missing binding entry throws KeyNotFoundException, which the import
    /// handler's catch reports.
    /// </summary>
    private const string ImportTableName = "健保組合マスタ";

    /// <summary>
    /// _all holds every loaded row and is used for the import's existing-key set and for detail
    /// titles. _display is the filtered, materialized subset that the grid and cursor use.
    /// </summary>
    private List<KenpoUnionDto> _all = [];
    private IEnumerable<KenpoUnionDto> _display = [];
    /// <summary>
    /// Captured from the rendered grid and used to hand its inner grid to the export button.
    /// </summary>
    private NsSpreadDataGrid<KenpoUnionDto>? _spread;
    /// <summary>
    /// Code-to-name maps for the two adjustment-method columns. They stay empty, so only codes are
    /// shown, until the code master lookup succeeds.
    /// </summary>
    private Dictionary<string, string> _kaigoNames = [];
    private Dictionary<string, string> _choseiNames = [];

    /// <summary>
    /// Only Import and Export are offered as toolbar modes.
    /// </summary>
    private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
    [
        new(NsListSelectMode.Import, "インポート", IconKey.UploadFile),
        new(NsListSelectMode.Export, "エクスポート", IconKey.FileDownload),
    ];
    private NsListSelectMode _mode;

    [Inject] private IKenpoUnionService Service { get; set; } = null!;
    [Inject] private ISnackbarService Snackbar { get; set; } = null!;
    [Inject] private ISubWindowService SubWindow { get; set; } = null!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = null!;
    [Inject] private IAppEventBus EventBus { get; set; } = null!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = null!;
    [Inject] private INsModalService NsModal { get; set; } = null!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = null!;
    [Inject] private IExportService ExportService { get; set; } = null!;
    [Inject] private ICodeMasterService CodeMaster { get; set; } = null!;
    [Inject] private ILogger<CmnNsc002Page> Logger { get; set; } = null!;

    /// <summary>健組介護保険料調整方法列の表示 — コードはそのまま、名称があれば「コード：名称」。</summary>
    private string KaigoAdjustLabel(string? code) =>
        NumberedCodeLabel.Resolve(_kaigoNames, code);

    /// <summary>健組調整保険料調整方法列の表示 — コードはそのまま、名称があれば「コード：名称」。</summary>
    private string ChoseiAdjustLabel(string? code) =>
        NumberedCodeLabel.Resolve(_choseiNames, code);

    protected override string GridRootSelector => "#nsc002-grid-host";
    protected override string ListRootSelector => "#nsc002-list-root";
    protected override string ExecButtonSelector => "#nsc002-exec-host button";
    /// <summary>
    /// Print also counts as a select mode here, so the list root's data-cursor-select attribute
    /// stays in step with any of these three modes.
    /// </summary>
    protected override bool IsSelectMode => _mode is NsListSelectMode.Import
        or NsListSelectMode.Export or NsListSelectMode.Print;
    protected override IEnumerable<KenpoUnionDto> CursorRows => _display;
    /// <summary>
    /// Rows are keyed by the numeric SEQ as a string. Detail windows, by contrast, are opened by
    /// the union code.
    /// </summary>
    protected override string RowKeyOf(KenpoUnionDto row) => row.健保組合SEQ.ToString();

    /// <summary>
    /// The extra class is added only when no mode is active, that is, when rows are not being
    /// picked.
    /// </summary>
    private string GridClass => _mode == NsListSelectMode.None
        ? "galleno-list-grid ns-grid-sortui galleno-hide-select"
        : "galleno-list-grid ns-grid-sortui";

    protected override async Task OnListInitializedAsync()
    {
        // Subscribed before the first load so saves from a detail window are never missed.
        // DisposeCoreAsync removes the same handler.
        EventBus.Subscribe<CmnMasterChangedEvent>(OnMasterChanged);
        // Names are loaded before the list so the first render of the adjustment columns can
        // already show names.
        await LoadCalcMethodOptionsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// 健組介護保険料調整方法 / 健組調整保険料調整方法の選択肢をコードマスタから取得して名称辞書を作る。
    /// 取得失敗時は空辞書のままとし、コード値表示へフォールバックする。
    /// </summary>
    private async Task LoadCalcMethodOptionsAsync()
    {
        try
        {
            var kaigo = await CodeMaster.GetOptionsAsync("kaigo_adjust_method");
            var chosei = await CodeMaster.GetOptionsAsync("kenpo_union_adjust_method");
            // ToDictionary throws on a duplicate code, and the catch then keeps empty maps. If
            // only the second lookup fails, kaigo names are kept and chosei falls back to codes.
            _kaigoNames = kaigo.ToDictionary(o => o.Code, o => o.Name);
            _choseiNames = chosei.ToDictionary(o => o.Code, o => o.Name);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "計算方法の選択肢取得に失敗 (一覧の当該列はコード値で表示する)");
        }
    }

    protected override ValueTask DisposeCoreAsync()
    {
        // Without this, later master-change events would call into a disposed component.
        EventBus.Unsubscribe<CmnMasterChangedEvent>(OnMasterChanged);
        return ValueTask.CompletedTask;
    }

    /// <summary>詳細画面の保存・削除を受けて一覧を再照会。</summary>
    private void OnMasterChanged(CmnMasterChangedEvent e)
    {
        // Events for other masters pass through the same bus and are ignored.
        if (e.Master != "KenpoUnion") return;
        // InvokeAsync runs the reload and StateHasChanged on the component's dispatcher. The
        // returned task is not awaited.
        _ = InvokeAsync(async () =>
        {
            await LoadAsync();
            // The message follows the change kind: Deleted gives the delete text, and any other
            // kind gives the save text.
            Snackbar.Success(e.Kind == CmnMasterChangeKind.Deleted
                ? "削除しました。"
                : "保存しました。");
            StateHasChanged();
        });
    }

    private async Task LoadAsync()
    {
        // _loading feeds the grid's Loading parameter. The finally block clears it even when
        // GetListAsync throws, and that exception still reaches the caller.
        _loading = true;
        try
        {
            var list = await Service.GetListAsync();
            _all = list.ToList();
            // The filter runs before the cursor request so the cursor starts on the new _display,
            // which CursorRows returns.
            ApplyFilter();
            _cursor?.RequestInitialCursor();
        }
        finally
        {
            _loading = false;
        }
    }

    protected override KenpoUnionDto? FindByKey(string key)
    {
        // A null or empty key never matches. Lookup is over _display only, so a row hidden by the
        // search filter is not found.
        if (string.IsNullOrEmpty(key)) return null;
        return _display.FirstOrDefault(r => r.健保組合SEQ.ToString() == key);
    }

    protected override Task OnRecordActivateAsync(string key)
    {
        // While rows are being picked for a mode, activating a record does nothing instead of
        // opening its detail.
        if (_mode != NsListSelectMode.None) return Task.CompletedTask;
        var row = FindByKey(key);
        if (row != null)
            OpenDetail(KenpoUnionCode.FromRaw(row.健保組合コード));
        return Task.CompletedTask;
    }

    /// <summary>
    /// 新規作成ホットキー。選択モード中は無視する。
    /// </summary>
    protected override Task OnListHotkey(string action)
    {
        // The hotkey opens a blank detail window keyed as "new" in OpenDetail.
        if (action == "new" && _mode == NsListSelectMode.None)
            OpenDetail(KenpoUnionCode.Empty);
        return Task.CompletedTask;
    }

    /// <summary>検索キーワードで一覧を絞り込む。</summary>
    private void ApplyFilter()
    {
        // ToList materializes the result so the grid and cursor don't re-run the keyword match on
        // each enumeration. The prefecture is matched by its formatted name, not its raw code.
        _display = _all.Where(x => NsFilter.Keyword(_searchText, _searchMode,
            x.健保組合コード, x.健保組合名称, x.郵便番号, CmnFormat.Prefecture(x.都道府県コード),
            x.住所1, x.住所2)).ToList();
    }

    private void OnRowClick(DataGridRowClickEventArgs<KenpoUnionDto> e)
    {
        if (_mode != NsListSelectMode.None) return;
        // Detail is the DOM click count, so a value of 2 means a double click. Single clicks are
        // left to the grid's cursor handling.
        if (e.MouseEventArgs.Detail == 2)
            OpenDetail(KenpoUnionCode.FromRaw(e.Item.健保組合コード));
    }

    /// <summary>詳細ウィンドウのレコード識別部（タイトル=コード+名称）。</summary>
    private string? RecordSegment(KenpoUnionCode code)
    {
        // An empty code means a new record, and it and a code not found in _all both give no
        // record segment, so the title falls back to the plain screen name.
        if (code.IsNull()) return null;
        var row = _all.FirstOrDefault(r => r.健保組合コード == code.Value);
        return row is null ? null : SubWindowTitle.Entity(row.健保組合コード, row.健保組合名称);
    }

    private void OpenDetail(KenpoUnionCode code)
    {
        // singleInstanceKey makes one window per code: code 12345 gives "cmn-nsc002-12345", and a
        // null code gives "cmn-nsc002-new", so only one new-record window exists at a time. The
        // owner is left null when this page has no window id.
        var outcome = SubWindow.OpenWindow(
            pageType: typeof(CmnNsc002DetailPage),
            parameters: new Dictionary<string, object?> { ["Code"] = code.Value ?? "" },
            title: SubWindowTitle.Detail("健康保険組合詳細", recordSegment: RecordSegment(code)),
            singleInstanceKey: $"cmn-nsc002-{code.Value ?? "new"}",
            ownerWindowId: WindowId == Guid.Empty ? null : WindowId,
            width: 1280,
            height: 720);
        // Opening a code that already has a window brings that window forward and tells the user
        // it is already open.
        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(Snackbar);
    }

    // ------------------------------------------------------------------
    // モード切替 / 実行
    // ------------------------------------------------------------------
    private void ToggleMode(NsListSelectMode mode)
    {
        // Clicking the active mode again turns it off, and any mode change starts from an empty
        // selection.
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = [];
    }

    private void CancelMode()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = [];
    }

    private void ExecuteMode()
    {
        // Nothing runs without a selected row. Otherwise only a not-implemented notice is shown
        // for the mode's label.
        if (_selectedItems.Count == 0) return;
        Stub(ModeLabel(_mode));
    }

    private static string ModeLabel(NsListSelectMode mode) => mode switch
    {
        NsListSelectMode.Import => "インポート",
        NsListSelectMode.Export => "エクスポート",
        NsListSelectMode.Print => "印刷",
        _ => "",
    };

    /// <summary>
    /// モード切り替え。
    /// インポートはモードを保持せず、1クリックでマッピング・モーダルを開く。
    /// それ以外はトグルで切り替え、選択をクリアする。
    /// </summary>
    private async Task ToggleModeAsync(NsListSelectMode mode)
    {
        // Import is never held as a mode. The modal opens at once and the mode is reset after
        // ShowAsync returns. Any other mode toggles: Export clicked while Export is active returns
        // to None.
        if (mode == NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = NsListSelectMode.None;
            return;
        }
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = [];
    }

    /// <summary>
    /// エクスポート完了 → モードを抜ける。
    /// </summary>
    private void OnExportCompleted()
    {
        // Leaving the mode also removes the footer, because RenderBody shows it only while a mode
        // is set.
        _mode = NsListSelectMode.None;
        _selectedItems = [];
    }

    // ------------------------------------------------------------------
    // 健保組合インポート（マッピング・モーダル）
    // ------------------------------------------------------------------

    /// <summary>
    /// 健保組合マスタのインポート用マッピング・モーダルを開く。
    /// </summary>
    private async Task OpenImportModalAsync()
    {
        // The same bridge is given to the dialog as CloseGuard and supplies OnCancel, so the
        // header cancel goes through the dialog's own close handling.
        var modalGuard = new NsModalDelegationBridge();
        var parameters = new Dictionary<string, object?>
        {
            ["CloseGuard"]    = modalGuard,
            ["MasterTables"]  = KenpoUnionImport.Tables,
            ["KeyFieldIds"]   = KenpoUnionImport.KeyFieldIds,
            ["ExistingKeys"]  = ImportRowClassifier.BuildExistingKeys<KenpoUnionDto>(
                KenpoUnionImport.Fields, KenpoUnionImport.KeyFieldIds, _all,
                r => r.健保組合コード),
            ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleKenpoUnionImportConfirmedAsync),
        };

        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title             = "インポート — 健保組合マスタ",
                ShowCloseButton   = true,
                DialogFullCreated = true,
                ShowFooter        = false,
                Width             = "90vw",
                Height            = "90vh",
                Icon              = IconKey.UploadFile,
                OnCancel          = modalGuard.RequestCancelAsync,
            },
            parameters);
    }

    /// <summary>
    /// マッピング確定を受けて取込を行う。
    /// 取込行をマッピングして検証し、エラーがあれば一覧表示して中止する。
    /// 検証を通れば登録し、一覧を再照会して結果を通知する。
    /// </summary>
    private async Task HandleKenpoUnionImportConfirmedAsync(ImportConfirmedArgs args)
    {
        try
        {
            var errors = new List<ImportError>();
            // The mapper appends mapping problems to errors instead of throwing. Choices and links
            // are optional per table, while bindings are required.
            var rows = ImportMapper.Map<KenpoUnionImportRowDto>(args.FileData,
                args.BindPerTable[ImportTableName],
                args.ChoicesPerTable.GetValueOrDefault(ImportTableName),
                args.LinkPerTable.GetValueOrDefault(ImportTableName),
                errors);

            // 健保組合コードを正規化してから検証へ渡す。
            foreach (var row in rows)
                if (!string.IsNullOrEmpty(row.健保組合コード))
                    row.健保組合コード = KenpoUnionValidation.CanonicalizeCode(row.健保組合コード);

            // インポート値の正規化。
            ImportValueNormalizer.Apply(KenpoUnionImport.Fields, rows);

            // マッピングで割り当てた列キーの集合。
            var boundFieldIds = args.BindPerTable[ImportTableName].Keys
                .ToHashSet(StringComparer.Ordinal);

            // Mapping and validation errors are merged and sorted by row. OrderBy is stable, so
            // within one row the mapping errors stay ahead of the validation errors.
            var allErrors = errors
                .Concat(KenpoUnionImportRowValidation.Validate(
                    rows,
                    args.FileData.DataRowNumbers(),
                    boundFieldIds))
                .OrderBy(e => e.Row)
                .ToList();
            // Any error stops the whole import before the service is called, so nothing is written
            // for a file with even one bad row.
            if (allErrors.Count > 0)
            {
                // The dialog is told first that validation failed, then the error list is shown.
                args.ReportValidationFailed(allErrors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, allErrors, Logger,
                    "Cmn.Nsc002.KenpoUnionImport");
                return;
            }

            // Duplicates are handled as errors, and the set of bound field ids is passed to the
            // service as protected keys.
            var result = await Service.ImportAsync(rows, DuplicateHandling.Error,
                new ProtectedKeys<string>(boundFieldIds.ToArray()));
            // The list is reloaded before the outcome is reported, so rows that did import are
            // shown even when some failed.
            await LoadAsync();
            if (result.Failed > 0)
            {
                // The success count is inserts plus updates. For example, 8 inserted, 2 updated
                // and 1 failed reports 10 succeeded and 1 failed.
                await MsgBoxPresets.ShowImportFailuresAsync(MsgBox,
                    Logger, "Cmn.Nsc002.KenpoUnionImport",
                    result.Inserted + result.Updated, result.Failed, result.FailedCodes, result.FailedRows,
                    args.FileData.DataRowNumbers());
            }
            else
            {
                Snackbar.Success(MsgText.ImportCompleted(result.Inserted, result.Updated));
            }
        }
        catch (Exception ex)
        {
            // Any exception thrown from mapping through the reload ends up here as one error
            // snackbar.
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    private void Stub(string label) => Snackbar.Info(MsgText.NotImplemented(label));

    // ------------------------------------------------------------------
    // 画面構成
    // ------------------------------------------------------------------
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The list renders inside the CMN domain frame, with this page's menu item active.
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "CMN");
        builder.AddComponentParameter(2, "ActiveMenuId", "CMN_NSC002");
        builder.AddComponentParameter(3, "Embedded", Embedded);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // These ids must match GridRootSelector, ListRootSelector and ExecButtonSelector. Sequence
        // numbers are fixed per position, as Blazor's diffing requires.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "id", "nsc002-list-root");
        builder.AddAttribute(7, "class", "nsc002-root");
        builder.AddAttribute(8, "data-cursor-select", IsSelectMode ? "1" : "0");
        builder.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");

        // Each band fragment uses its own sequence range: 13–28 for actions and 30–43 for filters.
        builder.OpenComponent<NsToolbarBands>(11);
        builder.AddAttribute(12, "ActionsBand", (RenderFragment)RenderActionsBand);
        builder.AddAttribute(29, "FilterBand", (RenderFragment)RenderFilterBand);
        builder.CloseComponent();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "id", "nsc002-grid-host");
        builder.AddAttribute(47, "tabindex", "0");
        builder.AddAttribute(48, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");

        builder.OpenComponent<NsSpreadDataGrid<KenpoUnionDto>>(50);
        builder.AddComponentParameter(51, "Items", _display);
        builder.AddComponentParameter(52, "Order", _columnOrder);
        builder.AddComponentParameter(53, "RecordCursor", true);
        builder.AddComponentParameter(54, "RowKey", (Func<KenpoUnionDto, string>)RowKeyOf);
        builder.AddComponentParameter(55, "SortUiHostSelector", GridRootSelector);
        builder.AddComponentParameter(56, "OnColumnsCollected",
            EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<KenpoUnionDto>>>(this, OnColumnsCollected));
        // Multi-selection is on, but rows are selected only by checkbox, since row clicks are kept
        // for double-click opening.
        builder.AddComponentParameter(57, "MultiSelection", true);
        builder.AddComponentParameter(58, "SelectOnRowClick", false);
        builder.AddComponentParameter(59, "FixedHeader", true);
        builder.AddComponentParameter(60, "Height", "100%");
        // SortBy on each column decides what multi-column sorting compares.
        builder.AddComponentParameter(61, "SortMode", SortMode.Multiple);
        builder.AddComponentParameter(62, "ShowColumnOptions", false);
        builder.AddComponentParameter(63, "ColumnResizeMode", ResizeMode.Container);
        builder.AddComponentParameter(64, "Class", GridClass);
        builder.AddComponentParameter(65, "Loading", _loading);
        builder.AddComponentParameter(66, "LoadingProgressColor", Color.Primary);
        builder.AddComponentParameter(67, "RowClick",
            EventCallback.Factory.Create<DataGridRowClickEventArgs<KenpoUnionDto>>(this, OnRowClick));
        // The selection set is replaced, not mutated, by both the grid callback and mode changes.
        builder.AddComponentParameter(68, "SelectedItems", _selectedItems);
        builder.AddComponentParameter(69, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<KenpoUnionDto>>(this, value => _selectedItems = value));
        builder.AddAttribute(70, "ColumnDefinitions", (RenderFragment)RenderColumns);
        // Column ids 71–215 belong to RenderColumns, so the reference capture takes the next free
        // sequence.
        builder.AddComponentReferenceCapture(216, value => _spread = (NsSpreadDataGrid<KenpoUnionDto>)value);
        builder.CloseComponent();
        builder.CloseElement();

        // The footer with cancel and execute appears only while a mode is active.
        if (_mode != NsListSelectMode.None)
        {
            builder.OpenComponent<NsModeFooter>(217);
            builder.AddComponentParameter(218, "OnCancel", EventCallback.Factory.Create(this, CancelMode));
            builder.AddAttribute(219, "ChildContent", (RenderFragment)RenderExecHost);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderActionsBand(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(13, "<div style=\"flex:1 1 auto;\"></div>");

        builder.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(14);
        builder.AddComponentParameter(15, "Modes", (IReadOnlyList<NsModeDefinition<NsListSelectMode>>)ModeDefs);
        builder.AddComponentParameter(16, "ActiveMode", _mode);
        builder.AddComponentParameter(17, "OnModeClick",
            EventCallback.Factory.Create<NsListSelectMode>(this, ToggleModeAsync));
        builder.CloseComponent();

        builder.OpenComponent<NsButton>(19);
        builder.AddComponentParameter(20, "Variant", Variant.Filled);
        builder.AddComponentParameter(21, "Color", Color.Primary);
        builder.AddComponentParameter(22, "ButtonType", ButtonType.Button);
        // New is disabled during a mode, matching the hotkey and double-click guards.
        builder.AddComponentParameter(23, "Disabled", _mode != NsListSelectMode.None);
        builder.AddComponentParameter(24, "CollapsibleLabel", true);
        builder.AddComponentParameter(25, "Text", "新規作成");
        builder.AddComponentParameter(26, "IconKey", IconKey.Add);
        builder.AddComponentParameter(27, "IconColor", "#FFFFFF");
        builder.AddComponentParameter(28, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(KenpoUnionCode.Empty)));
        builder.CloseComponent();
    }

    private void RenderFilterBand(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NsFilterKeyword>(30);
        builder.AddComponentParameter(31, "Value", _searchText);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
        {
            // A null value from the input is stored as empty text, and every change re-filters
            // immediately.
            _searchText = v ?? string.Empty;
            ApplyFilter();
        }));
        builder.AddComponentParameter(33, "Mode", _searchMode);
        builder.AddComponentParameter(34, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, m =>
        {
            _searchMode = m;
            ApplyFilter();
        }));
        builder.AddComponentParameter(35, "Collapsible", true);
        builder.AddComponentParameter(36, "MaxWidth", "24rem");
        builder.AddComponentParameter(37, "Placeholder", "検索");
        builder.CloseComponent();

        builder.AddMarkupContent(38, "<div style=\"flex:1 1 auto;\"></div>");

        builder.OpenComponent<NsSpreadItemSettingButton>(39);
        builder.AddComponentParameter(40, "ProgramId", ProgramId);
        builder.AddComponentParameter(41, "ListId", ListId);
        builder.AddComponentParameter(42, "Catalog", _catalog);
        builder.AddComponentParameter(43, "OnAppliedOrderChanged",
            EventCallback.Factory.Create<IReadOnlyList<string>>(this, OnAppliedOrderChanged));
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        // Column identity comes from the item id, not from the call order: NC0010 is rendered
        // last. The display getter and the sort value differ, so formatted columns such as postal
        // code and prefecture sort by the stored raw value.
        AddTextColumn(builder, 71, "NC0001",
            KenpoUnionFields.Code.Display, KenpoUnionFields.Code.DbKey,
            r => r.健保組合コード ?? string.Empty, r => r.健保組合コード, "cmn-col-code", keyColumn: true);
        AddTextColumn(builder, 81, "NC0002",
            KenpoUnionFields.Name.Display, KenpoUnionFields.Name.DbKey,
            r => r.健保組合名称 ?? string.Empty, r => r.健保組合名称, "cmn-col-name");
        AddTextColumn(builder, 89, "NC0003",
            KenpoUnionFields.InsurerNumber.Display, KenpoUnionFields.InsurerNumber.DbKey,
            r => r.保険者番号 ?? string.Empty, r => r.保険者番号, "cmn-col-num");
        AddTextColumn(builder, 97, "NC0004",
            KenpoUnionFields.PostalCode.Display, KenpoUnionFields.PostalCode.DbKey,
            r => CmnFormat.PostalCode(r.郵便番号), r => r.郵便番号, "cmn-col-postal");
        AddTextColumn(builder, 105, "NC0005",
            KenpoUnionFields.PrefectureCode.Display, KenpoUnionFields.PrefectureCode.DbKey,
            r => CmnFormat.Prefecture(r.都道府県コード), r => r.都道府県コード, "cmn-col-pref");
        AddTextColumn(builder, 113, "NC0006",
            KenpoUnionFields.Address1.Display, KenpoUnionFields.Address1.DbKey,
            r => r.住所1 ?? string.Empty, r => r.住所1, "cmn-col-addr1");
        AddTextColumn(builder, 121, "NC0007",
            KenpoUnionFields.Address2.Display, KenpoUnionFields.Address2.DbKey,
            r => r.住所2 ?? string.Empty, r => r.住所2, "cmn-col-addr2");
        AddTextColumn(builder, 129, "NC0008",
            KenpoUnionFields.Tel.Display, KenpoUnionFields.Tel.DbKey,
            r => r.電話番号 ?? string.Empty, r => r.電話番号, "cmn-col-tel");
        AddTextColumn(builder, 137, "NC0009",
            KenpoUnionFields.Fax.Display, KenpoUnionFields.Fax.DbKey,
            r => r.FAX番号 ?? string.Empty, r => r.FAX番号, "cmn-col-fax");
        // The kaigo and chosei columns show the value from the code master maps but sort by the
        // bare code.
        AddTextColumn(builder, 145, "NC0011",
            KenpoUnionFields.KaigoAdjustMethod.Display, KenpoUnionFields.KaigoAdjustMethod.DbKey,
            r => KaigoAdjustLabel(r.健組介護保険料調整方法), r => r.健組介護保険料調整方法, "cmn-col-adjust");
        AddTextColumn(builder, 153, "NC0012",
            KenpoUnionFields.ChoseiAdjustMethod.Display, KenpoUnionFields.ChoseiAdjustMethod.DbKey,
            r => ChoseiAdjustLabel(r.健組調整保険料調整方法), r => r.健組調整保険料調整方法, "cmn-col-adjust");
        AddTextColumn(builder, 161, "NC0013",
            KenpoUnionFields.ShikakuShutokuName.Display, KenpoUnionFields.ShikakuShutokuName.DbKey,
            r => r.資格取得届名称 ?? string.Empty, r => r.資格取得届名称, "cmn-col-unique");
        AddTextColumn(builder, 169, "NC0014",
            KenpoUnionFields.ShikakuSoushitsuName.Display, KenpoUnionFields.ShikakuSoushitsuName.DbKey,
            r => r.資格喪失届名称 ?? string.Empty, r => r.資格喪失届名称, "cmn-col-unique");
        AddTextColumn(builder, 177, "NC0015",
            KenpoUnionFields.SanteiKisoName.Display, KenpoUnionFields.SanteiKisoName.DbKey,
            r => r.算定基礎届名称 ?? string.Empty, r => r.算定基礎届名称, "cmn-col-unique");
        AddTextColumn(builder, 185, "NC0016",
            KenpoUnionFields.GetsugakuHenkouName.Display, KenpoUnionFields.GetsugakuHenkouName.DbKey,
            r => r.月額変更届名称 ?? string.Empty, r => r.月額変更届名称, "cmn-col-unique");
        AddTextColumn(builder, 193, "NC0017",
            KenpoUnionFields.ShoyoShiharaiName.Display, KenpoUnionFields.ShoyoShiharaiName.DbKey,
            r => r.賞与支払届名称 ?? string.Empty, r => r.賞与支払届名称, "cmn-col-unique");
        AddTextColumn(builder, 201, "NC0018",
            KenpoUnionFields.HifuyoshaIdouName.Display, KenpoUnionFields.HifuyoshaIdouName.DbKey,
            r => r.被扶養者異動届名称 ?? string.Empty, r => r.被扶養者異動届名称, "cmn-col-unique");
        AddTextColumn(builder, 209, "NC0010",
            KenpoUnionFields.Memo.Display, KenpoUnionFields.Memo.DbKey,
            r => r.メモ ?? string.Empty, r => r.メモ, "cmn-col-memo");
    }

    /// <summary>一覧のテキスト列を 1 列追加する。キー列は中央寄せ・固定列とする。</summary>
    private static void AddTextColumn(RenderTreeBuilder builder, int sequence, string itemId,
        string title, string fieldName, Func<KenpoUnionDto, string> get, Func<KenpoUnionDto, object?> sortBy,
        string cssClass, bool keyColumn = false)
    {
        // A region per column scopes the inner sequences 0–8, so this helper can be called
        // repeatedly with fixed inner numbers.
        builder.OpenRegion(sequence);
        builder.OpenComponent<NsGridTextColumn<KenpoUnionDto>>(0);
        builder.AddComponentParameter(1, "ItemId", itemId);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "FieldName", fieldName);
        builder.AddComponentParameter(4, "Get", get);
        // Only the key column is centered and made static. Other columns keep the default
        // alignment.
        if (keyColumn)
            builder.AddComponentParameter(5, "Align", NsGridAlign.Center);
        builder.AddComponentParameter(6, "CssClass", cssClass);
        builder.AddComponentParameter(7, "SortBy", sortBy);
        if (keyColumn)
            builder.AddComponentParameter(8, "IsStatic", true);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderExecHost(RenderTreeBuilder builder)
    {
        builder.OpenElement(220, "div");
        builder.AddAttribute(221, "id", "nsc002-exec-host");
        // Export hands the grid, the selection, the collected columns and the current order to the
        // export button. The footer exists only after a mode click, by which time the grid has
        // rendered and _spread has been captured.
        if (_mode == NsListSelectMode.Export)
        {
            builder.OpenComponent<GridExportButton<KenpoUnionDto>>(223);
            builder.AddComponentParameter(224, "Grid", _spread?.InnerGrid);
            builder.AddComponentParameter(225, "SelectedItems", _selectedItems);
            builder.AddComponentParameter(226, "Columns", _columns);
            builder.AddComponentParameter(227, "Order", _columnOrder);
            builder.AddComponentParameter(228, "FileName", "健康保険組合一覧");
            builder.AddComponentParameter(229, "ButtonText", "実行");
            builder.AddComponentParameter(230, "OnExported", EventCallback.Factory.Create(this, OnExportCompleted));
            builder.CloseComponent();
        }
        else
        {
            // Any mode other than Export gets a generic execute button, disabled until a row is
            // selected.
            builder.OpenComponent<NsButton>(231);
            builder.AddComponentParameter(232, "Variant", Variant.Filled);
            builder.AddComponentParameter(233, "Color", Color.Primary);
            builder.AddComponentParameter(234, "ButtonType", ButtonType.Button);
            builder.AddComponentParameter(235, "Disabled", _selectedItems.Count == 0);
            builder.AddComponentParameter(236, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode));
            builder.AddAttribute(237, "ChildContent", (RenderFragment)(content => content.AddContent(238, "実行")));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
