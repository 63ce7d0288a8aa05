/*
 * Shows the fund-organization master (厚生年金基金団体) as a filterable, sortable grid. It is a Blazor
 * page whose render tree is built by hand. LoadAsync fills _all from the service, and ApplyFilter
 * narrows it into _display using the keyword box and the 共済組合 checkbox. The grid, keyboard cursor
 * and row lookup all read _display. A double-click, keyboard activation or the "new" action opens
 * the detail page in a sub-window, and a master-change event for "KikinOrg" triggers a reload.
 * _mode and _selectedItems are shared between the toolbar, grid and footer. Import runs a mapping
 * dialog whose confirmation maps, canonicalizes, validates, imports and reloads; Export hands the
 * selected rows to an export button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.KikinOrg;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Export;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Settings;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Pages.SubContents;

/// <summary>
/// CMN-NSC003 厚生年金基金団体マスタ一覧。
///
///   - 一覧は <see cref="NsSpreadDataGrid{T}"/> + <c>NsSpreadItemSettingButton</c>
///     による列の順序・表示切替。
///   - 絞込は "基金団体コード/基金団体名称/基金番号/郵便番号/都道府県" のキーワードと
///     「共済組合」チェックボックス。
///   - モード (インポート / エクスポート)。エクスポートは選択した行を出力する。
/// </summary>
[Route("/cmn/nsc003")]
public class CmnNsc003Page : NsListPageBase<KikinOrgDto>
{
    /// <summary>
    /// ProgramId and ListId are passed to NsSpreadItemSettingButton together, and that pair
    /// identifies this list's column settings.
    /// </summary>
    private const string ProgramId = "NSC003";
    private const string ListId = "spKikinMst";

    /// <summary>
    /// When true, ApplyFilter keeps only rows whose 共済区分 is "1". The checkbox in the filter band
    /// sets this flag and refilters immediately.
    /// </summary>
    private bool _kyosaiOnly;
    /// <summary>
    /// Captured after the grid renders, so it is null on the first render. RenderExecHost reads it
    /// with ?. to give the export button the inner grid.
    /// </summary>
    private NsSpreadDataGrid<KikinOrgDto>? _spread;
    /// <summary>
    /// None means normal browsing. Any other value shows the select column and the mode footer, and
    /// blocks opening details or creating new records.
    /// </summary>
    private NsListSelectMode _mode = NsListSelectMode.None;

    /// <summary>
    /// Full result of the last LoadAsync. It is the source for ApplyFilter, RecordSegment's title
    /// lookup and the import dialog's ExistingKeys.
    /// </summary>
    private List<KikinOrgDto> _all = new();
    /// <summary>
    /// Filtered rows, materialized with ToList so the grid, cursor and FindByKey all enumerate the
    /// same snapshot.
    /// </summary>
    private IEnumerable<KikinOrgDto> _display = Array.Empty<KikinOrgDto>();

    [Inject] private IKikinOrgService Service { get; set; } = default!;
    [Inject] private ILogger<CmnNsc003Page> Logger { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private IAppEventBus EventBus { get; set; } = default!;
    [Inject] private INsModalService NsModal { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;

    // ---------------- NsListPageBase フック ----------------

    protected override string GridRootSelector => "#nsc003-grid-host";
    protected override string ListRootSelector => "#nsc003-list-root";
    protected override string ExecButtonSelector => "#nsc003-exec-host button";

    /// <summary>
    /// Returns true for Import, Export or Print. RenderBody also writes this value into the
    /// data-cursor-select attribute.
    /// </summary>
    protected override bool IsSelectMode => _mode is NsListSelectMode.Import or NsListSelectMode.Export or NsListSelectMode.Print;
    /// <summary>
    /// The cursor moves over _display, so rows hidden by the filter cannot be reached by keyboard.
    /// </summary>
    protected override IEnumerable<KikinOrgDto> CursorRows => _display;
    /// <summary>
    /// The key is 基金団体SEQ as a string. FindByKey compares against the same form, so the two must
    /// change together.
    /// </summary>
    protected override string RowKeyOf(KikinOrgDto row) => row.基金団体SEQ.ToString();

    // 通常時は選択列を隠す (`galleno-hide-select`)。モード中は選択列を表示する。
    private string GridClass =>
        _mode != NsListSelectMode.None ? "galleno-list-grid ns-grid-sortui" : "galleno-list-grid ns-grid-sortui galleno-hide-select";

    /// <summary>
    /// Subscribes to master-change events and then loads the list. DisposeCoreAsync removes the
    /// same handler, so the bus stops calling into this page once it is disposed.
    /// </summary>
    protected override async Task OnListInitializedAsync()
    {
        EventBus.Subscribe<CmnMasterChangedEvent>(OnMasterChanged);
        await LoadAsync();
    }

    protected override ValueTask DisposeCoreAsync()
    {
        EventBus.Unsubscribe<CmnMasterChangedEvent>(OnMasterChanged);
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Events for other masters are ignored. The reload runs through InvokeAsync so it executes on
    /// the component's dispatcher. A Deleted kind shows the delete message, and every other kind
    /// shows the save message.
    /// </summary>
    private void OnMasterChanged(CmnMasterChangedEvent e)
    {
        if (e.Master != "KikinOrg") return;
        _ = InvokeAsync(async () =>
        {
            await LoadAsync();
            Snackbar.Success(e.Kind == CmnMasterChangeKind.Deleted ? "削除しました。" : "保存しました。");
            StateHasChanged();
        });
    }

    /// <summary>
    /// _loading drives the grid's progress bar, and the finally block clears it even when
    /// GetListAsync throws; the exception still reaches the caller. ApplyFilter reapplies the
    /// current keyword and checkbox, so a reload keeps the user's filter before the cursor is asked
    /// to reposition.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        try
        {
            var rows = await Service.GetListAsync();
            _all = rows.ToList();
            ApplyFilter();
            _cursor?.RequestInitialCursor();
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// A row passes when the checkbox is off or its 共済区分 is "1", and the keyword matches one of
    /// five values under the current mode. The prefecture is matched by the text
    /// CmnFormat.Prefecture returns for the code, not by the raw code. Example: with the checkbox
    /// on, a row with 共済区分 "0" is dropped whatever the keyword.
    /// </summary>
    private void ApplyFilter()
    {
        _display = _all.Where(x =>
            (!_kyosaiOnly || x.共済区分 == "1") &&
            NsFilter.Keyword(_searchText, _searchMode,
                x.基金団体コード, x.基金団体名称, x.基金番号, x.郵便番号,
                CmnFormat.Prefecture(x.都道府県コード))).ToList();
    }

    /// <summary>
    /// SelectOnRowClick is false, so a single click does nothing here. Only the second click of a
    /// double-click (Detail == 2) opens the record.
    /// </summary>
    private void OnRowClick(DataGridRowClickEventArgs<KikinOrgDto> e)
    {
        if (_mode != NsListSelectMode.None) return;       // モード中はダブルクリックで開かない
        if (e.MouseEventArgs.Detail == 2) OpenDetail(KikinOrgCode.FromRaw(e.Item.基金団体コード));
    }

    /// <summary>
    /// Searches _display, not _all, so a key for a filtered-out row returns null. A null or empty
    /// key also returns null.
    /// </summary>
    protected override KikinOrgDto? FindByKey(string key)
        => string.IsNullOrEmpty(key) ? null : _display.FirstOrDefault(r => r.基金団体SEQ.ToString() == key);

    /// <summary>
    /// This is the keyboard activation path. It uses the same mode guard as OnRowClick and does
    /// nothing when the key has no visible row.
    /// </summary>
    protected override Task OnRecordActivateAsync(string key)
    {
        if (_mode != NsListSelectMode.None) return Task.CompletedTask;
        var r = FindByKey(key);
        if (r != null) OpenDetail(KikinOrgCode.FromRaw(r.基金団体コード));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the "new" action is handled, and only outside a mode. KikinOrgCode.Empty opens the
    /// detail page for a new record.
    /// </summary>
    protected override Task OnListHotkey(string action)
    {
        if (action == "new" && _mode == NsListSelectMode.None) OpenDetail(KikinOrgCode.Empty);
        return Task.CompletedTask;
    }

    /// <summary>親タブタイトル添字用の基金名。</summary>
    private string? RecordSegment(KikinOrgCode code)
    {
        if (code.IsNull()) return null;                   // 新規 → 添字なし
        // Looks the code up in _all. If no row matches, the title gets no suffix rather than
        // failing.
        var r = _all.FirstOrDefault(x => x.基金団体コード == code.Value);
        return r == null ? null : SubWindowTitle.Entity(r.基金団体コード, r.基金団体名称);
    }

    /// <summary>
    /// singleInstanceKey is built from the code, or "new" when the code has no value, so each
    /// record and the new-record form get one window. Opening an already open one reactivates it
    /// and shows the already-open snackbar. The detail page receives an empty string for a new
    /// record, and an owner window is passed only when WindowId is not Guid.Empty.
    /// </summary>
    private void OpenDetail(KikinOrgCode code)
    {
        if (SubWindow.OpenWindow(typeof(CmnNsc003DetailPage),
                parameters: new Dictionary<string, object?> { ["Code"] = code.Value ?? string.Empty },
                title: SubWindowTitle.Detail("厚生年金基金団体詳細", recordSegment: RecordSegment(code)),
                singleInstanceKey: "cmn-nsc003-" + (code.Value ?? "new"),
                width: 1280d,
                height: 720d,
                ownerWindowId: WindowId == Guid.Empty ? default(Guid?) : WindowId) == SubWindowOpenOutcome.Reactivated)
            SnackbarPresets.AlreadyOpen(Snackbar);
    }

    // ---------------- モード ----------------

    private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
    [
        new(NsListSelectMode.Import, "インポート", IconKey.NsImport),
        new(NsListSelectMode.Export, "エクスポート", IconKey.NsExcel),
    ];

    /// <summary>
    /// Import is not a lasting mode: it opens the modal, waits for it to close, then returns to
    /// None. Other modes toggle, so clicking the active one turns it off. The selection is replaced
    /// each time, so rows picked in one mode do not carry into another.
    /// </summary>
    private async Task ToggleModeAsync(NsListSelectMode mode)
    {
        if (mode == NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = NsListSelectMode.None;
            return;
        }
        _mode = (_mode == mode) ? NsListSelectMode.None : mode;
        _selectedItems = new HashSet<KikinOrgDto>();
    }

    /// <summary>
    /// Called through the export button's OnExported. It resets mode and selection the same way
    /// CancelMode does.
    /// </summary>
    private void OnExportCompleted()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new HashSet<KikinOrgDto>();
    }

    private void CancelMode()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new HashSet<KikinOrgDto>();
    }

    /// <summary>
    /// Reached from the footer button in non-Export modes. With nothing selected it returns (the
    /// button is also disabled then); otherwise it shows the not-implemented message for the mode's
    /// label.
    /// </summary>
    private void ExecuteMode()
    {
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

    private void Stub(string label) => Snackbar.Info(MsgText.NotImplemented(label));

    // ---------------- インポート ----------------

    private async Task OpenImportModalAsync()
    {
        // The same bridge is both the dialog's CloseGuard and the modal's OnCancel, so a cancel
        // from the modal frame is routed through the dialog. ExistingKeys is built from the
        // 基金団体コード values currently in _all.
        var guard = new NsModalDelegationBridge();
        await NsModal.ShowAsync<ImportMappingDialog>(new NsModalOptions
        {
            Title = "インポート — 基金団体マスタ",
            ShowCloseButton = true,
            DialogFullCreated = true,
            ShowFooter = false,
            Width = "90vw",
            Height = "90vh",
            Icon = IconKey.NsImport,
            OnCancel = guard.RequestCancelAsync,
        }, new Dictionary<string, object?>
        {
            ["CloseGuard"] = guard,
            ["MasterTables"] = KikinOrgImport.Tables,
            ["KeyFieldIds"] = KikinOrgImport.KeyFieldIds,
            ["ExistingKeys"] = ImportRowClassifier.BuildExistingKeys(KikinOrgImport.Fields, KikinOrgImport.KeyFieldIds,
                _all, r => r.基金団体コード),
            ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleKikinOrgImportConfirmedAsync),
        });
    }

    /// <summary>
    /// モーダル確定 → 取込行 <see cref="KikinOrgImportRowDto"/> を作り、フィールド検証のうえ
    /// <c>IKikinOrgService.ImportAsync</c> で取り込む。検証エラー時は
    /// <c>args.ReportValidationFailed</c> で通知して取り込まない。
    /// </summary>
    private async Task HandleKikinOrgImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // Any exception from mapping, validation, the import or the reload ends up in the
        // import-failed snackbar.
        try
        {
            // Mapping errors are collected here and merged with the validator's errors before
            // anything is decided.
            var mapErrors = new List<ImportError>();
            // ChoicesPerTable and LinkPerTable use GetValueOrDefault, so a missing entry passes
            // null to the mapper.
            var rows = ImportMapper.Map<KikinOrgImportRowDto>(
                args.FileData, args.BindPerTable["基金団体マスタ"],
                args.ChoicesPerTable.GetValueOrDefault("基金団体マスタ"),
                args.LinkPerTable.GetValueOrDefault("基金団体マスタ"),
                mapErrors);

            // 基金団体コードを正規化してから取り込む。
            foreach (var row in rows)
            {
                // Codes are canonicalized before normalization and validation, so both see the
                // canonical form. Empty codes are left unchanged.
                if (!string.IsNullOrEmpty(row.基金団体コード))
                    row.基金団体コード = KikinOrgValidation.CanonicalizeCode(row.基金団体コード);
            }

            ImportValueNormalizer.Apply(KikinOrgImport.Fields, rows);

            // Only the fields the user bound in the dialog. The validator and ImportAsync both
            // receive this set, compared ordinally.
            var boundFieldIds = new HashSet<string>(args.BindPerTable["基金団体マスタ"].Keys, StringComparer.Ordinal);

            // Both error sources are combined and sorted by row so the report reads in file order.
            // The file's data row numbers are passed to the validator.
            var fieldErrors = mapErrors
                .Concat(ImportRowValidator.Validate(KikinOrgImport.Fields, rows, args.FileData.DataRowNumbers(), boundFieldIds))
                .OrderBy(e => e.Row)
                .ToList();

            // A single field error stops the whole import: nothing reaches ImportAsync.
            if (fieldErrors.Count > 0)
            {
                // フィールドバリデーション失敗を取り込みパイプラインへ通知する。
                args.ReportValidationFailed(fieldErrors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, fieldErrors, Logger, "Cmn.Nsc003.KikinOrgImport");
                return;
            }

            // Existing records are overwritten. The bound field set is copied into a collection
            // expression for the service.
            var result = await Service.ImportAsync(rows, DuplicateHandling.Overwrite, boundFieldIds: [.. boundFieldIds]);
            // The reload happens before any result message, so the grid shows the imported rows
            // even when some rows failed.
            await LoadAsync();                                              // 一覧を再取得
            // Success is reported as Inserted + Updated. Example: 8 inserted, 2 updated and 1
            // failed gives a failure dialog reporting 10 succeeded and 1 failed.
            if (result.Failed > 0)
                await MsgBoxPresets.ShowImportFailuresAsync(
                    MsgBox, Logger, "Cmn.Nsc003.KikinOrgImport",
                    result.Inserted + result.Updated, result.Failed,
                    result.FailedCodes, result.FailedRows, args.FileData.DataRowNumbers());
            else
                Snackbar.Success(MsgText.ImportCompleted(result.Inserted, result.Updated));
        }
        catch (Exception ex)
        {
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    // ---------------- 描画 ----------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Wraps the body in the CMN domain frame with this page's menu id, and passes Embedded
        // through.
        builder.OpenComponent<DomainFrameShell>(0);
        builder.AddComponentParameter(1, "DomainId", "CMN");
        builder.AddComponentParameter(2, "ActiveMenuId", "CMN_NSC003");
        builder.AddComponentParameter(3, "Embedded", Embedded);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match frames across renders. The ids
    /// written here must match ListRootSelector and GridRootSelector.
    /// </summary>
    private void RenderBody(RenderTreeBuilder b)
    {
        b.OpenElement(5, "div");
        b.AddAttribute(6, "id", "nsc003-list-root");
        b.AddAttribute(7, "class", "nsc003-root");
        b.AddAttribute(8, "data-cursor-select", IsSelectMode ? "1" : "0");
        b.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:0.75rem; padding-bottom:10px; box-sizing:border-box;");

        b.OpenComponent<NsToolbarBands>(11);
        b.AddAttribute(12, "ActionsBand", (RenderFragment)RenderActionsBand);
        b.AddAttribute(29, "FilterBand", (RenderFragment)RenderFilterBand);
        b.CloseComponent();

        b.OpenElement(52, "div");
        b.AddAttribute(53, "id", "nsc003-grid-host");
        // tabindex 0 makes the grid host focusable for keyboard navigation.
        b.AddAttribute(54, "tabindex", "0");
        b.AddAttribute(55, "style", "flex:1 1 auto; min-height:0; min-width:0; outline:none;");

        b.OpenComponent<NsSpreadDataGrid<KikinOrgDto>>(57);
        // The grid always renders _display. The selection is two-way: SelectedItemsChanged writes
        // the grid's new set back into _selectedItems.
        b.AddComponentParameter(58, "Items", _display);
        b.AddComponentParameter(59, "Order", _columnOrder);
        b.AddComponentParameter(60, "RecordCursor", true);
        b.AddComponentParameter(61, "RowKey", new Func<KikinOrgDto, string>(RowKeyOf));
        b.AddComponentParameter(62, "SortUiHostSelector", GridRootSelector);
        b.AddComponentParameter(63, "OnColumnsCollected",
            EventCallback.Factory.Create<IReadOnlyList<NsGridColumn<KikinOrgDto>>>(this, OnColumnsCollected));
        b.AddComponentParameter(64, "MultiSelection", true);
        // Rows are selected only through the select column, which keeps row clicks free for
        // double-click opening.
        b.AddComponentParameter(65, "SelectOnRowClick", false);
        b.AddComponentParameter(66, "FixedHeader", true);
        b.AddComponentParameter(67, "Height", "100%");
        b.AddComponentParameter(68, "SortMode", SortMode.Multiple);
        b.AddComponentParameter(69, "ShowColumnOptions", false);
        b.AddComponentParameter(70, "ColumnResizeMode", ResizeMode.Container);
        b.AddComponentParameter(71, "Class", GridClass);
        b.AddComponentParameter(72, "Loading", _loading);
        b.AddComponentParameter(73, "LoadingProgressColor", Color.Primary);
        b.AddComponentParameter(74, "RowClick",
            EventCallback.Factory.Create<DataGridRowClickEventArgs<KikinOrgDto>>(this, OnRowClick));
        b.AddComponentParameter(75, "SelectedItems", _selectedItems);
        b.AddComponentParameter(76, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<KikinOrgDto>>(this, (HashSet<KikinOrgDto> value) => { _selectedItems = value; }));
        b.AddAttribute(77, "ColumnDefinitions", (RenderFragment)RenderColumns);
        // Sets _spread once the grid instance exists; RenderExecHost depends on it.
        b.AddComponentReferenceCapture(159, r => _spread = (NsSpreadDataGrid<KikinOrgDto>)r);
        b.CloseComponent();

        b.CloseElement();

        // The footer exists only inside a mode, and its cancel goes to CancelMode.
        if (_mode != NsListSelectMode.None)
        {
            b.OpenComponent<NsModeFooter>(160);
            b.AddComponentParameter(161, "OnCancel", EventCallback.Factory.Create(this, CancelMode));
            b.AddAttribute(162, "ChildContent", (RenderFragment)RenderExecHost);
            b.CloseComponent();
        }

        b.CloseElement();
    }

    /// <summary>
    /// The leading spacer pushes the mode toggles and the new button to the right. The new button
    /// is disabled in any mode, matching the hotkey guard.
    /// </summary>
    private void RenderActionsBand(RenderTreeBuilder b)
    {
        b.AddMarkupContent(13, "<div style=\"flex:1 1 auto;\"></div>");

        b.OpenComponent<NsModeToggleGroup<NsListSelectMode>>(14);
        b.AddComponentParameter(15, "Modes", (IReadOnlyList<NsModeDefinition<NsListSelectMode>>)ModeDefs);
        b.AddComponentParameter(16, "ActiveMode", _mode);
        b.AddComponentParameter(17, "OnModeClick", EventCallback.Factory.Create<NsListSelectMode>(this, ToggleModeAsync));
        b.CloseComponent();

        b.OpenComponent<NsButton>(19);
        b.AddComponentParameter(20, "Variant", Variant.Filled);
        b.AddComponentParameter(21, "Color", Color.Primary);
        b.AddComponentParameter(22, "ButtonType", ButtonType.Button);
        b.AddComponentParameter(23, "Disabled", _mode != NsListSelectMode.None);
        b.AddComponentParameter(24, "CollapsibleLabel", true);
        b.AddComponentParameter(25, "Text", "新規作成");
        b.AddComponentParameter(26, "IconKey", IconKey.NsNew);
        b.AddComponentParameter(27, "IconColor", "#FFFFFF");
        b.AddComponentParameter(28, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(KikinOrgCode.Empty)));
        b.CloseComponent();
    }

    /// <summary>
    /// Each keyword, mode or checkbox change reruns ApplyFilter synchronously. A null keyword
    /// becomes empty.
    /// </summary>
    private void RenderFilterBand(RenderTreeBuilder b)
    {
        b.OpenComponent<NsFilterKeyword>(30);
        b.AddComponentParameter(31, "Value", _searchText);
        b.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
        {
            _searchText = v ?? string.Empty;
            ApplyFilter();
        }));
        b.AddComponentParameter(33, "Mode", _searchMode);
        b.AddComponentParameter(34, "ModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, (NsKeywordMode m) =>
        {
            _searchMode = m;
            ApplyFilter();
        }));
        b.AddComponentParameter(35, "Collapsible", true);
        b.AddComponentParameter(36, "MaxWidth", "24rem");
        b.AddComponentParameter(37, "Placeholder", "検索");
        b.CloseComponent();

        b.AddMarkupContent(38, "<div style=\"flex:0 0 auto; width:1px; height:1.5rem; margin:0 0.25rem; background:var(--mud-palette-table-lines, rgba(0, 0, 0, 0.12));\"></div>");

        b.OpenComponent<MudCheckBox<bool>>(39);
        b.AddComponentParameter(40, "Value", _kyosaiOnly);
        b.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool v) =>
        {
            _kyosaiOnly = v;
            ApplyFilter();
        }));
        b.AddComponentParameter(42, "Label", "共済組合");
        b.AddComponentParameter(43, "Color", Color.Primary);
        b.AddComponentParameter(44, "Dense", true);
        b.CloseComponent();

        b.AddMarkupContent(45, "<div style=\"flex:1 1 auto;\"></div>");

        // The setting button works on the inherited column catalog and reports the applied order
        // to OnAppliedOrderChanged.
        b.OpenComponent<NsSpreadItemSettingButton>(46);
        b.AddComponentParameter(47, "ProgramId", ProgramId);
        b.AddComponentParameter(48, "ListId", ListId);
        b.AddComponentParameter(49, "Catalog", _catalog);
        b.AddComponentParameter(50, "OnAppliedOrderChanged",
            EventCallback.Factory.Create<IReadOnlyList<string>>(this, OnAppliedOrderChanged));
        b.CloseComponent();
    }

    /// <summary>
    /// Static because columns depend only on the row. Postal code, prefecture and 共済組合 display
    /// formatted text but sort by the raw value. Example: 共済区分 "1" shows はい, "0" shows いいえ, and
    /// anything else is blank. Only the code column is centered and static.
    /// </summary>
    private static void RenderColumns(RenderTreeBuilder b)
    {
        AddTextColumn(b, 78, "NC0001", "基金団体コード", "基金団体コード", r => r.基金団体コード ?? string.Empty,
            "cmn-col-code", r => r.基金団体コード, align: NsGridAlign.Center, isStatic: true);
        AddTextColumn(b, 88, "NC0002", "基金団体名称", "基金団体名称", r => r.基金団体名称 ?? string.Empty,
            "cmn-col-name", r => r.基金団体名称);
        AddTextColumn(b, 96, "NC0003", "基金番号", "基金番号", r => r.基金番号 ?? string.Empty,
            "cmn-col-fundnum", r => r.基金番号);
        AddTextColumn(b, 104, "NC0004", "郵便番号", "郵便番号", r => CmnFormat.PostalCode(r.郵便番号),
            "cmn-col-postal", r => r.郵便番号);
        AddTextColumn(b, 112, "NC0005", "都道府県", "都道府県コード", r => CmnFormat.Prefecture(r.都道府県コード),
            "cmn-col-pref", r => r.都道府県コード);
        AddTextColumn(b, 120, "NC0006", "住所1", "住所1", r => r.住所1 ?? string.Empty,
            "cmn-col-addr1", r => r.住所1);
        AddTextColumn(b, 128, "NC0007", "住所2", "住所2", r => r.住所2 ?? string.Empty,
            "cmn-col-addr2", r => r.住所2);
        AddTextColumn(b, 136, "NC0009", "電話番号", "電話番号", r => r.電話番号 ?? string.Empty,
            "cmn-col-tel", r => r.電話番号);
        AddTextColumn(b, 144, "NC0010", "FAX番号", "FAX番号", r => r.FAX番号 ?? string.Empty,
            "cmn-col-fax", r => r.FAX番号);
        AddTextColumn(b, 152, "NC0014", "共済組合", "共済区分",
            r => r.共済区分 == "1" ? "はい" : r.共済区分 == "0" ? "いいえ" : string.Empty,
            "cmn-col-kyosai", r => r.共済区分);
    }

    /// <summary>
    /// OpenRegion gives each column its own sequence space, so the inner numbers 0–8 never clash
    /// between columns. Align and IsStatic are added only when set, leaving the component defaults
    /// otherwise.
    /// </summary>
    private static void AddTextColumn(RenderTreeBuilder b, int sequence, string itemId, string title, string fieldName,
        Func<KikinOrgDto, string> get, string cssClass, Func<KikinOrgDto, object?> sortBy,
        NsGridAlign? align = null, bool isStatic = false)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<NsGridTextColumn<KikinOrgDto>>(0);
        b.AddComponentParameter(1, "ItemId", itemId);
        b.AddComponentParameter(2, "Title", title);
        b.AddComponentParameter(3, "FieldName", fieldName);
        b.AddComponentParameter(4, "Get", get);
        if (align.HasValue) b.AddComponentParameter(5, "Align", align.Value);
        b.AddComponentParameter(6, "CssClass", cssClass);
        b.AddComponentParameter(7, "SortBy", sortBy);
        if (isStatic) b.AddComponentParameter(8, "IsStatic", true);
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// The host id must match ExecButtonSelector. Export mode renders the export button with the
    /// selection, columns and order; other modes get a plain button that is disabled while nothing
    /// is selected.
    /// </summary>
    private void RenderExecHost(RenderTreeBuilder b)
    {
        b.OpenElement(163, "div");
        b.AddAttribute(164, "id", "nsc003-exec-host");
        if (_mode == NsListSelectMode.Export)
        {
            b.OpenComponent<GridExportButton<KikinOrgDto>>(166);
            // Null on the first render in Export mode if the grid reference has not been captured
            // yet.
            b.AddComponentParameter(167, "Grid", _spread?.InnerGrid);
            b.AddComponentParameter(168, "SelectedItems", _selectedItems);
            b.AddComponentParameter(169, "Columns", _columns);
            b.AddComponentParameter(170, "Order", _columnOrder);
            b.AddComponentParameter(171, "FileName", "基金団体一覧");
            b.AddComponentParameter(172, "ButtonText", "実行");
            b.AddComponentParameter(173, "OnExported", EventCallback.Factory.Create(this, OnExportCompleted));
            b.CloseComponent();
        }
        else
        {
            b.OpenComponent<NsButton>(174);
            b.AddComponentParameter(175, "Variant", Variant.Filled);
            b.AddComponentParameter(176, "Color", Color.Primary);
            b.AddComponentParameter(177, "ButtonType", ButtonType.Button);
            b.AddComponentParameter(178, "Disabled", _selectedItems.Count == 0);
            b.AddComponentParameter(179, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExecuteMode));
            b.AddAttribute(180, "ChildContent", (RenderFragment)(c => c.AddContent(181, "実行")));
            b.CloseComponent();
        }
        b.CloseElement();
    }
}
