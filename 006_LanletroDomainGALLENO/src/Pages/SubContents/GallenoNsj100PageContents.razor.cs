/*
 * Runs the office master list sub-page: grid JavaScript hooks, row activation, check-box
 * selection, toolbar modes, export and import dialogs, and teardown. OnAfterRenderAsync reacts to
 * state that other methods set (_mode and the pending-focus flags) by calling into nsGrid after a
 * render. _selfRef is created lazily, shared by the sort UI and bulk navigation, and released in
 * DisposeAsync. _selectedItems is replaced with a fresh set on each change instead of being edited
 * in place. Imports go from a target picker to a confirm handler that maps, normalizes and
 * validates rows, and writes and reloads only when no row has an error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Domain.GALLENO.Fields;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Context;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Export;
using Lanletro.Shared.Fields;
using Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

// GALLENO 事業所マスタ一覧ページ（子画面）。
public partial class GallenoNsj100Page : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Holds the selected office sequence number that SelectedOfficeRowAfterReload looks up in
    /// _allOffices.
    /// </summary>
    [Inject] private ISelectedGallenoSeqService SelectedGallenoSeq { get; set; } = default!;

    // グリッドヘッダーのソート UI・ショートカット・一括編集ナビの初期化と解除
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Sort UI and shortcuts are set up only once, after the first render, when the grid DOM
        // exists.
        if (firstRender)
        {
            // ??= keeps a single reference for both the sort UI and bulk navigation, so
            // DisposeAsync has only one to release.
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initSortUi",
                GridRootSelector,
                _selfRef
            );
            await _shortcuts.InitAsync();
        }

        // 一括編集モードに入ったら上下矢印ナビ（nsGrid.initBulkNav）を初期化し、
        // 抜けたら解除する
        if (_mode == NsListSelectMode.Bulk && !_bulkNavInited)
        {
            // _bulkNavInited records whether bulk navigation is attached, so init and dispose each
            // run once per mode change and not on every render.
            _bulkNavInited = true;
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsGrid.initBulkNav",
                GridRootSelector,
                _selfRef,
                BulkSaveSelector);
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
                // クリーンアップ失敗は無視する
            }
        }

        // Runs on every render: the cursor is wanted in every mode except Bulk, and the loading
        // state is passed along.
        await _cursor.SyncAsync(want: _mode != NsListSelectMode.Bulk, loading: _loading);

        // 一括編集の保存後: 最初のエラーセルへフォーカスを移す
        if (_focusFirstErrorPending)
        {
            // The flag is cleared before the JS call, so a failed focus attempt is not retried on
            // each later render.
            _focusFirstErrorPending = false;
            try
            {
                await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, true);
            }
            catch
            {
                // フォーカス移動は best-effort
            }
        }

        // 先頭セルへフォーカスを移す
        if (_focusFirstCellPending)
        {
            _focusFirstCellPending = false;
            try
            {
                await JS.InvokeVoidAsync("nsGrid.focusBulkCell", GridRootSelector, false);
            }
            catch
            {
                // フォーカス移動は best-effort
            }
        }
    }

    // 列ヘッダーからのソート解除要求（JS から呼ばれる）
    [JSInvokable]
    public async Task OnSortClearRequested(int index, string title)
    {
        // Called from JS. It returns quietly if the grid is not built yet.
        var grid = _spread?.InnerGrid;
        if (grid == null) return;

        var cols = grid.RenderedColumns;
        // An index outside the rendered columns is ignored, not treated as an error.
        if (cols == null || index < 0 || index >= cols.Count) return;

        var c = cols[index];
        // The index from JS may be stale, so the title is checked. If they differ, the first
        // column with that title is used, or the indexed column if none matches. Example: index 2
        // is "名称" but the request says "コード", so the "コード" column is chosen.
        if (!string.Equals(c.Title, title, StringComparison.Ordinal))
        {
            c = cols.FirstOrDefault(x => string.Equals(x.Title, title, StringComparison.Ordinal)) ?? c;
        }

        var name = c.PropertyName;
        // A column with no property name has no sort key to remove, so the request is dropped.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        await grid.RemoveSortAsync(name);
    }

    // 行のダブルクリックで詳細を開く
    private async Task OnRecordActivateAsync(string key)
    {
        // 通常モード以外では詳細を開かない
        if (_mode != NsListSelectMode.None)
        {
            return;
        }

        // The key is the office code. An empty or unknown key opens nothing.
        var row = FindByKey(key);
        if (row == null) return;
        await OpenOfficeWindow(row);
    }

    // 選択モードでのチェック追加とカーソル移動
    private void ApplyRecordCheckMove(string checkKey, string cursorKey, bool focusExec)
    {
        // Does nothing outside a select mode.
        if (!IsSelectMode) { return; }
        var ck = FindByKey(checkKey);
        // Only adds a check and never removes one. An already-checked row leaves the set as it is.
        if (ck is not null && !_selectedItems.Contains(ck))
        {
            _selectedItems = new HashSet<OfficeDto>(_selectedItems) { ck };
        }

        if (_cursor is not null)
        {
            // The cursor moves even when checkKey matched no row.
            _cursor.CursorKey = cursorKey;
        }
        if (focusExec)
        {
            // When focusExec is set, the cursor is asked to move focus to the execute control.
            _cursor?.RequestExecFocus();
        }

        StateHasChanged();
    }

    // 選択モードでのクリックによるチェック反転
    private void ApplyRecordToggle(string key)
    {
        if (!IsSelectMode) { return; }                         // 非選択モードでは発火しない
        var row = FindByKey(key);
        if (row is null) { return; }

        // Toggles on a copy: if Remove fails the row was unchecked, so it is added. Example:
        // checked {A}, toggling A gives {}, and toggling B gives {A, B}.
        HashSet<OfficeDto> working = new(_selectedItems);
        if (!working.Remove(row))
        {
            working.Add(row);
        }

        _selectedItems = working;
        StateHasChanged();
    }

    private OfficeDto? FindByKey(string? key)
    {
        if (string.IsNullOrEmpty(key)) { return null; }
        // Searches DisplayRows only, with ordinal string equality. If two rows share a code, the
        // first one wins.
        return DisplayRows.FirstOrDefault(r => r.事業所コード == key);
    }

    public async ValueTask DisposeAsync()
    {
        // 静的イベントの購読解除（メモリリーク防止）
        OfficeCreateIntent.CreateRequested -= OnOfficeCreateRequested;
        // All six static events are unsubscribed here, before any await, so no handler fires
        // during the JS cleanup.
        ChangeNotifier.Changed -= OnMasterChanged;
        GallenoCopyNotifications.Completed -= OnGallenoCopyCompleted;
        NotificationHub.OnAdminStatusChanged -= OnAdminStatusChanged;
        OfficeAuthorityHub.OnOfficeAuthorityChanged -= OnOfficeAuthorityChanged;
        ManualDisplay.Changed -= OnManualDisplayChanged;

        // グリッドのソート UI・一括編集ナビのクリーンアップ
        try
        {
            // Each JS cleanup has its own try, so a failure in disposing the sort UI does not skip
            // the bulk navigation cleanup.
            await JS.InvokeVoidAsync("nsGrid.disposeSortUi", GridRootSelector);
        }
        catch
        {
            // クリーンアップ失敗は無視する
        }
        try
        {
            // Called whatever _bulkNavInited holds, so teardown does not depend on the mode at
            // disposal time.
            await JS.InvokeVoidAsync("nsGrid.disposeBulkNav", GridRootSelector);
        }
        catch
        {
            // クリーンアップ失敗は無視する
        }
        if (_cursor is not null)
        {
            await _cursor.DisposeAsync();
        }

        if (_shortcuts is not null)
        {
            await _shortcuts.DisposeAsync();
        }

        // Released after the JS cleanups that were given this reference.
        _selfRef?.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// エディタ・検索の選択肢をマスタから構築する。
    /// </summary>
    private void BuildDropdownOptions()
    {
        // Each option list is the key set of its code map, in the map's own order.
        _bizTypeCodes = [.. MasterCache.CodeMap("business_type_id").Keys];
        _kyCalcCodes = [.. MasterCache.CodeMap("ky_calc_flg").Keys];
        _payInputCodes = [.. MasterCache.CodeMap("pay_input_id").Keys];
        _nenchoCodes = [.. MasterCache.CodeMap("nencyo_flg").Keys];
        _incomeTaxCodes = [.. MasterCache.CodeMap("income_tax_calc_id").Keys];
        _deptUseCodes = [.. MasterCache.CodeMap("dept_use_flg").Keys];
        // The health-insurer list goes through KenpoTekiyoChoices.Offer with an empty current
        // value instead of taking the raw keys.
        _kenpoCodes = KenpoTekiyoChoices.Offer(MasterCache.CodeMap("galleno_kenpo_insurer_id").Keys, current: "");
        _konenCodes = [.. MasterCache.CodeMap("galleno_konen_id").Keys];
        _specCodes = [.. MasterCache.CodeMap("spec_galleno_id").Keys];
        _prefCodes = [.. MasterCache.PrefMap.Keys];
        _nenkinCodes = [.. MasterCache.PensionMap.Keys];
        _rosaiCodes = [.. MasterCache.RosaiMap.Keys];
        // 締日：数値順、数値でないコードは末尾
        _closeOptions = [.. MasterCache.CodeMap("close_day").Keys.OrderBy(c => int.TryParse(c, out var n) ? n : int.MaxValue).ThenBy(c => c)];
    }

    /// <summary>ダブルクリック（Detail=2）は詳細を開く。</summary>
    private async Task OnRowClick(DataGridRowClickEventArgs<OfficeDto> e)
    {
        // Row clicks open details only in normal mode.
        if (_mode != NsListSelectMode.None) { return; }
        // MouseEventArgs.Detail is the click count, so only the second click of a double click
        // opens the window.
        if (e.MouseEventArgs.Detail != 2) { return; }
        await OpenOfficeWindow(e.Item);
    }

    /// <summary>
    /// Opens synchronously and returns a completed task. Existing offices use a per-SEQ
    /// single-instance key, while all new-office windows share one fixed key, so only one of each
    /// can be open. The window size is 1280×720.
    /// </summary>
    private Task OpenOfficeWindow(OfficeDto? office)
    {
        // 同一事業所は同じキーで 1 ウィンドウ。既に開いていれば通知する
        var outcome = SubWindow.OpenWindow(typeof(GallenoOfficeCrossDomainWindow), null,
            office is null ? null : new Dictionary<string, object?> { { nameof(GallenoOfficeCrossDomainWindow.Office), office } },
            SubWindowTitle.Detail("事業所詳細", null, office == null ? null : SubWindowTitle.Entity(office.事業所コード, office.事業所名称)),
            null,
            office == null ? "galleno-office-xd-new" : GallenoOfficeCrossDomainWindow.SingleInstanceKeyFor(office.事業所SEQ),
            null, null, false, null,
            1280, 720);
        // Reactivated means a window with the same key already existed and was brought back. The
        // snackbar tells the user.
        if (outcome == SubWindowOpenOutcome.Reactivated)
        {
            SnackbarPresets.AlreadyOpen(Snackbar);
        }

        return Task.CompletedTask;
    }

    // --- ツールバー×モード ---

    private async Task ToggleMode(NsListSelectMode mode)
    {
        // 一括編集モードを抜けるときは未保存の変更を確認する
        if (_mode == NsListSelectMode.Bulk && _mode != mode && HasBulkDirty())
        {
            // If the user declines, the method returns before any reset, so Bulk mode and its
            // edits stay.
            if (!await MsgBoxPresets.ConfirmDiscardChanges(MsgBox)) { return; }
        }
        // Runs on every switch, even when Bulk mode was never entered.
        ResetBulk();

        // Picking the current mode turns it off. Example: Export while in Export gives None, and
        // Print while in Export gives Print.
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = [];

        if (_mode == NsListSelectMode.Bulk)
        {
            // Entering bulk editing and its usage log happen only when the new mode is Bulk.
            EnterBulk();
            // 操作履歴：編集モード IN
            UsageLog.PageAction(MenuId, PageActionKind.ModeInOut, ActionOutcome.Success);
        }
    }

    private async Task CancelMode()
    {
        // A confirmation is asked only when leaving Bulk mode with unsaved changes. Other modes
        // cancel at once.
        if (_mode == NsListSelectMode.Bulk && HasBulkDirty())
        {
            if (!await MsgBoxPresets.ConfirmDiscardChanges(MsgBox)) { return; }
        }

        ResetModeState();
    }

    /// <summary>通常モードへ戻し、選択と一括編集の状態をリセットする（確認なし）。</summary>
    private void ResetModeState()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = [];
        ResetBulk();
    }

    private void ExecuteMode()
    {
        // With nothing selected, nothing is logged and no message is shown.
        if (_selectedItems.Count == 0) { return; }
        // 操作履歴：実行ボタンで計上
        switch (_mode)
        {
            case NsListSelectMode.Import:
                UsageLog.PageAction(MenuId, PageActionKind.Import, ActionOutcome.Success);
                break;
            case NsListSelectMode.Export:
                UsageLog.PageAction(MenuId, PageActionKind.Export, ActionOutcome.Success);
                break;
            case NsListSelectMode.Print:
                UsageLog.PageAction(MenuId, PageActionKind.Print, ActionOutcome.Success);
                break;
        }

        // After logging, this only shows a not-implemented notice. Modes other than Import, Export
        // and Print get an empty label.
        Stub(ModeLabel(_mode));
    }

    private static string ModeLabel(NsListSelectMode mode) => mode switch
    {
        NsListSelectMode.Import => "インポート",
        NsListSelectMode.Export => "エクスポート",
        NsListSelectMode.Print => "印刷",
        _ => "",
    };

    /// <summary>インポートは取込対象選択モーダルを開いて通常モードに戻す。
    /// それ以外はモードを切り替え、選択をリセットする。</summary>
    private async Task ToggleModeAsync(NsListSelectMode mode)
    {
        // Import never stays the active mode: the picker opens, and the mode returns to None after
        // ShowAsync completes.
        if (mode == NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = NsListSelectMode.None;
            return;
        }
        // Unlike ToggleMode, this neither checks for unsaved bulk edits nor calls ResetBulk.
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = [];
    }

    private void Stub(string label)
    {
        Snackbar.Info(MsgText.NotImplemented(label));
    }

    // --- インポート・エクスポート ---

    /// <summary>事業所マスタの取込フィールド。</summary>
    private static ImportMasterField Fld(FieldDef field) => OfficeFields.Import(field);

    // 出力対象：選択行を一覧の表示順に並べる
    private IReadOnlyList<OfficeDto> BuildOrderedExportTargets() =>
        ExportRowOrder.ByDisplayOrder(_selectedItems, _spread?.InnerGrid?.FilteredItems, _selectedItems.Comparer);

    /// <summary>
    /// The dialog receives the gathered columns, their order, and the selected rows in the grid's
    /// filtered order, matched with the selection set's comparer. OnExportCompleted runs after
    /// export.
    /// </summary>
    private async Task OpenExportTargetModalAsync()
    {
        await NsModal.ShowAsync<GallenoOfficeExportTargetDialog>(new NsModalOptions
        {
            Title = "対象を選択",
            ShowCloseButton = true,
            ShowFooter = false,
            Width = "360px",
            Icon = IconKey.Person,
            BackdropClick = true,
        },
        new Dictionary<string, object?>
        {
            [nameof(GallenoOfficeExportTargetDialog.Columns)] = _collectedColumns,
            [nameof(GallenoOfficeExportTargetDialog.Order)] = _columnOrder,
            [nameof(GallenoOfficeExportTargetDialog.SelectedItems)] = BuildOrderedExportTargets(),
            [nameof(GallenoOfficeExportTargetDialog.FileName)] = "事業所マスタ",
            [nameof(GallenoOfficeExportTargetDialog.OnExported)] = EventCallback.Factory.Create(this, OnExportCompleted),
        });
    }

    // 出力完了後は通常モードへ戻す
    private void OnExportCompleted()
    {
        // Resets mode and selection only. Bulk state is not touched here.
        _mode = NsListSelectMode.None;
        _selectedItems = [];
    }

    // 取込対象の選択モーダル（事業所情報・労働保険情報）
    private async Task OpenImportModalAsync()
    {
        // Each option carries its own callback that opens the matching import modal.
        var targets = new List<ImportTargetOption>
        {
            new("事業所情報", EventCallback.Factory.Create(this, Button_OnClickShowOfficeImportModal)),
            new("労働保険情報", EventCallback.Factory.Create(this, Button_OnClickShowRouhoImportModal)),
        };
        await NsModal.ShowAsync<ImportTargetSelectDialog>(new NsModalOptions
        {
            Title = "取込対象を選択",
            ShowCloseButton = true,
            ShowFooter = false,
            Width = "400px",
            Icon = IconKey.FileOpen,
        },
        new Dictionary<string, object?>
        {
            [nameof(ImportTargetSelectDialog.Options)] = targets,
        });
    }

    // 再読込後に選択中の事業所の行を返す
    private OfficeDto? SelectedOfficeRowAfterReload()
    {
        // Returns null when nothing is selected. It searches _allOffices, not DisplayRows, so rows
        // hidden by a filter are still found.
        if (SelectedGallenoSeq.SelectedGallenoSeq is not int selectedSeq) { return null; }
        return _allOffices.FirstOrDefault(o => o.事業所SEQ.Value == selectedSeq);
    }

    // 取込後の一覧再読込（失敗はログとスナックバーで通知）
    private async Task ReloadOfficeListAsync()
    {
        // A reload failure is logged and shown, not rethrown, so the import that came before it is
        // not reported as failed.
        try
        {
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "取り込み後の一覧再読込に失敗 Scope={Scope}", "Galleno.Nsj100.OfficeImport");
            SnackbarPresets.ErrorLoadFailedFor(Snackbar, "事業所");
        }
    }

    private Task ShowImportProgress(int current, int total)
    {
        // A non-null message marks the progress display as shown. HideImportProgress clears it.
        // InvokeAsync moves the re-render onto the component's dispatcher.
        _importProgressMessage = "インポート処理中...";
        _importProgressCurrent = current;
        _importProgressTotal = total;
        return InvokeAsync(StateHasChanged);
    }

    private Task HideImportProgress()
    {
        _importProgressMessage = null;
        return InvokeAsync(StateHasChanged);
    }

    private static List<ImportError> ValidateOfficeImportRows(
        IReadOnlyList<OfficeImportRowDto> rows, IReadOnlyList<int> rowNumbers, IReadOnlySet<string> boundFieldIds)
    {
        // rowNumbers lines up with rows by index, so each error carries the file row it came from.
        return ImportRowValidator.Validate(OfficeImportFields, rows, rowNumbers, boundFieldIds);
    }

    private static List<ImportError> ValidateOfficeSettingImportRows(
        IReadOnlyList<OfficeSettingImportRowDto> rows, IReadOnlyList<int> rowNumbers, IReadOnlySet<string> boundFieldIds)
    {
        return ImportRowValidator.Validate(OfficeSettingImportFields, rows, rowNumbers, boundFieldIds);
    }

    /// <summary>事業所労保の取込フィールド。</summary>
    private static ImportMasterField RFld(FieldDef field) => OfficeFields.Import(field);

    /// <summary>既存の事業所労保キー（事業所コード＋事業所労保コード）。取得に失敗したら null。</summary>
    private async Task<IReadOnlySet<string>?> ExistingRouhoImportKeysAsync()
    {
        try
        {
            // Each key joins office code and rouho code. Returning null on failure tells the
            // caller to skip counting new rows against updates.
            var keys = await OfficeService.GetOfficeRouhoKeysAsync();
            return ImportRowClassifier.BuildExistingKeys(
                OfficeRouhoImportFields, OfficeRouhoImportKeyFieldIds, keys, k => k.事業所コード, k => k.事業所労保コード);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "事業所労保の既存キー取得に失敗したため、新規/更新の数え分けを行わない");
            return null;
        }
    }

    /// <summary>
    /// 労働保険情報の取込確定：変換・正規化・検証のうえ、エラーがなければ取込んで再読込・通知する。
    /// </summary>
    private async Task HandleGallenoDetailRouhoImportConfirmedAsync(ImportConfirmedArgs args)
    {
        try
        {
            var errorRows = new List<ImportError>();
            // Mapping errors go into errorRows while the rows that did map are returned. The
            // BindPerTable indexer throws if the table is unbound, and the outer catch handles
            // that.
            var rows = ImportMapper.Map<OfficeRouhoImportRowDto>(args.FileData, args.BindPerTable["事業所労保マスタ"], args.ChoicesPerTable.GetValueOrDefault("事業所労保マスタ"), args.LinkPerTable.GetValueOrDefault("事業所労保マスタ"), errorRows);
            var boundFieldIds = args.BindPerTable["事業所労保マスタ"].Keys.ToHashSet(StringComparer.Ordinal);
            // コードの正規化と取込対象列に応じた表示値の正規化
            foreach (var r in rows) { RouhoImportCodeCanonicalizer.Apply(r); OfficeVisibilityNormalizer.ApplyImportRouho(r, boundFieldIds); }
            // Mapping and validation errors are merged and sorted by file row. Offices are checked
            // against the full _allOffices list.
            var allErrors = errorRows.Concat(ValidateGallenoDetailRouhoImportRows(rows, _allOffices, args.FileData.DataRowNumbers(), boundFieldIds)).OrderBy(e => e.Row).ToList();
            // One error blocks the whole import, and nothing is written.
            if (allErrors.Count > 0)
            {
                args.ReportValidationFailed(allErrors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, allErrors, Logger, "Galleno.Nsj100.RouhoImport");
                return;
            }

            // 取込対象列だけを反映し、再読込して完了を通知する
            await ImportNotifier.ReloadAndNotifyAsync(
                await OfficeService.ImportOfficeRouhoAsync(rows, DuplicateHandling.Skip, [.. boundFieldIds]),
                LoadAsync, Snackbar, MsgBox, Logger, "Galleno.Nsj100.RouhoImport", "事業所労働保険", args.FileData.DataRowNumbers());
        }
        catch (Exception ex)
        {
            // Any failure, including a missing table binding or a failed service call, ends in an
            // error snackbar.
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }
}
