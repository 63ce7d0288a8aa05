/*
 * A partial Blazor list page that loads all records from IJimuUnionService into _all, narrows them
 * by keyword into _display, and exposes _display to the base list as cursor rows keyed by 事務組合SEQ.
 * A row double-click, a record activation or the "new" hotkey opens a detail sub-window, but only
 * when no selection mode is active. A CmnMasterChangedEvent for "JimuUnion" triggers a reload and
 * a toast. The header toggle either runs an import modal, whose confirmation maps, normalizes,
 * validates and bulk-imports CSV rows before reloading, or flips a selection mode while clearing
 * the selected items. The event subscription made at initialization is removed in
 * DisposeCoreAsync.
 */
using System;
using System.Collections;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Shared.Components.Display;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Components.Export;
using Lanletro.Shared.Components.Filter;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Toolbar;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Services.EventBus;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.ValueObjects;
using Lanletro.Domain.CMN.Fields;
using Lanletro.Domain.CMN.Internal;
using Lanletro.Domain.CMN.Services.JimuUnion;

namespace Lanletro.Domain.CMN.Pages.SubContents;

// NSC004: 労働保険事務組合一覧 (spJimuMst)。
public partial class CmnNsc004Page
{
    private const string ProgramId = "NSC004";
    private const string ListId = "spJimuMst";

    private NsSpreadDataGrid<JimuUnionDto>? _spread;
    private NsListSelectMode _mode;

    /// <summary>
    /// _all holds every loaded row and _display only the filtered subset. FindByKey searches
    /// _display, so a row hidden by the filter cannot be activated by its key.
    /// </summary>
    private List<JimuUnionDto> _all = new();
    private IEnumerable<JimuUnionDto> _display = Array.Empty<JimuUnionDto>();

    [Inject] private IJimuUnionService Service { get; set; } = default!;
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private ILogger<CmnNsc004Page> Logger { get; set; } = default!;
    [Inject] private ISubWindowService SubWindow { get; set; } = default!;
    [Inject] private IAppSettingsService AppSettings { get; set; } = default!;
    [Inject] private IAppEventBus EventBus { get; set; } = default!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
    [Inject] private INsModalService NsModal { get; set; } = default!;
    [Inject] private IMessageBoxService MsgBox { get; set; } = default!;

    protected override string GridRootSelector => "#nsc004-grid-host";
    protected override string ListRootSelector => "#nsc004-list-root";
    protected override string ExecButtonSelector => "#nsc004-exec-host button";
    /// <summary>
    /// None is the only mode that returns false here.
    /// </summary>
    protected override bool IsSelectMode => _mode is NsListSelectMode.Import or NsListSelectMode.Export
                                                                       or NsListSelectMode.Print;
    protected override IEnumerable<JimuUnionDto> CursorRows => _display;
    /// <summary>
    /// FindByKey compares against the same ToString form, so the two must stay in step.
    /// </summary>
    protected override string RowKeyOf(JimuUnionDto row) => row.事務組合SEQ.ToString();

    // ヘッダのモードトグル (インポート / エクスポート)
    private static readonly NsModeDefinition<NsListSelectMode>[] ModeDefs =
    {
        new(NsListSelectMode.Import, "インポート", IconKey.Import),
        new(NsListSelectMode.Export, "エクスポート", IconKey.Export),
    };

    /// <summary>選択モード以外では 選択列を隠す。</summary>
    private string GridClass => _mode != NsListSelectMode.None ? "galleno-list-grid ns-grid-sortui"
                               : "galleno-list-grid ns-grid-sortui galleno-hide-select";

    protected override async Task OnListInitializedAsync()
    {
        // Paired with the Unsubscribe in DisposeCoreAsync; without that call the bus would keep
        // holding the handler of a disposed page.
        EventBus.Subscribe<CmnMasterChangedEvent>(OnMasterChanged);
        await LoadAsync();
    }

    protected override ValueTask DisposeCoreAsync()
    {
        EventBus.Unsubscribe<CmnMasterChangedEvent>(OnMasterChanged);
        return ValueTask.CompletedTask;
    }

    // 詳細窓から届いた変更のうち 事務組合宛 だけ再読込して トーストを出す。
    private void OnMasterChanged(CmnMasterChangedEvent e)
    {
        if (e.Master != "JimuUnion") return;
        // The event may be raised off the render context, so the work is marshalled through
        // InvokeAsync. The returned task is discarded, so a failure in LoadAsync here is not
        // observed by the caller.
        _ = InvokeAsync(async () =>
        {
            await LoadAsync();
            // Deleted shows the delete message; every other kind shows the save message.
            Snackbar.Success(e.Kind == CmnMasterChangeKind.Deleted ? "削除しました。" : "保存しました。");
            StateHasChanged();
        });
    }

    private async Task LoadAsync()
    {
        // The finally block resets _loading even when GetListAsync throws.
        _loading = true;
        try
        {
            // The collection expression copies the result into a new list owned by this page.
            _all = [.. await Service.GetListAsync()];
            ApplyFilter();
            // Null-conditional because the cursor helper may not exist yet on the first load.
            _cursor?.RequestInitialCursor();
        }
        finally { _loading = false; }
    }

    /// <summary>検索語で 全件から 表示行を絞り込む。</summary>
    private void ApplyFilter()
        => _display = _all.Where(MatchesFilter).ToList();

    /// <summary>
    /// The prefecture is matched by its formatted text from CmnFormat.Prefecture, not by the raw
    /// code.
    /// </summary>
    private bool MatchesFilter(JimuUnionDto x)
        => NsFilter.Keyword(_searchText, _searchMode,
            x.事務組合コード,
            x.事務組合名称,
            x.郵便番号,
            CmnFormat.Prefecture(x.都道府県コード),
            x.法人番号);

    // ダブルクリック で 詳細(別窓) を開く。
    private void OnRowClick(DataGridRowClickEventArgs<JimuUnionDto> e)
    {
        if (_mode != NsListSelectMode.None) return;  // 選択モード中は単発操作を封じる
        // Detail counts consecutive clicks, so 2 is the second click of a double-click; single
        // clicks do nothing.
        if (e.MouseEventArgs.Detail == 2) OpenDetail(JimuUnionCode.FromRaw(e.Item.事務組合コード));
    }

    /// <summary>
    /// A null or empty key returns null without scanning the rows.
    /// </summary>
    protected override JimuUnionDto? FindByKey(string key)
        => string.IsNullOrEmpty(key) ? null
            : _display.FirstOrDefault(r => r.事務組合SEQ.ToString() == key);

    protected override Task OnRecordActivateAsync(string key)
    {
        if (_mode != NsListSelectMode.None) return Task.CompletedTask;  // 選択モード中は単発起動を抑止
        var row = FindByKey(key);
        if (row != null) OpenDetail(JimuUnionCode.FromRaw(row.事務組合コード));
        return Task.CompletedTask;
    }

    // ホットキー「新規」は 詳細(別窓 新規) を開く。選択モード中は抑止する。
    protected override Task OnListHotkey(string action)
    {
        // Only the "new" action is handled; any other action completes without effect.
        if (action == "new" && _mode == NsListSelectMode.None)
            OpenDetail(JimuUnionCode.Empty);
        return Task.CompletedTask;
    }

    // 詳細(別窓) タイトルの レコード部分 (事務組合コード＋名称)。
    private string? RecordSegment(JimuUnionCode code)
    {
        if (code.IsNull()) return null;  // 新規 は レコード部分なし
        // Looks the row up in _all rather than _display, so the title still gets its record part
        // when the row is filtered out.
        var row = _all.FirstOrDefault(r => r.事務組合コード == code.Value);
        return row != null ? SubWindowTitle.Entity(row.事務組合コード, row.事務組合名称) : null;
    }

    private void OpenDetail(JimuUnionCode code)
    {
        // The single-instance key is per code, for example "cmn-nsc004-new" for a new record.
        // Opening the same code again reactivates the existing window. The owner is passed as null
        // when WindowId is Guid.Empty.
        var outcome = SubWindow.OpenWindow(
            typeof(CmnNsc004DetailPage),
            parameters: new Dictionary<string, object?> { ["Code"] = code.Value ?? "" },
            title: SubWindowTitle.Detail("労働保険事務組合詳細", recordSegment: RecordSegment(code)),
            singleInstanceKey: $"cmn-nsc004-{code.Value ?? "new"}",
            ownerWindowId: WindowId != Guid.Empty ? WindowId : null,
            width: 1280,
            height: 720
        );
        if (outcome == SubWindowOpenOutcome.Reactivated) SnackbarPresets.AlreadyOpen(Snackbar);
    }

    /// <summary>モードトグル。インポートは モーダルを開き、他は 選択モードを切り替える。</summary>
    private async Task ToggleModeAsync(NsListSelectMode mode)
    {
        // Import never stays as the active mode: after the modal finishes, the mode is forced back
        // to None.
        if (mode == NsListSelectMode.Import)
        {
            await OpenImportModalAsync();
            _mode = NsListSelectMode.None;
            return;
        }
        // Choosing the active mode again turns it off. For example, Export while in Export gives
        // None, and Export while in Print gives Export. The selection is cleared in either case.
        _mode = _mode == mode ? NsListSelectMode.None : mode;
        _selectedItems = new();
    }

    /// <summary>エクスポート完了で 選択モードを 解除する。</summary>
    private void OnExportCompleted()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new();
    }

    private void CancelMode()
    {
        _mode = NsListSelectMode.None;
        _selectedItems = new();
    }

    private void ExecuteMode()
    {
        // With nothing selected this is a no-op; otherwise it only shows the not-implemented
        // notice for the current mode's label.
        if (_selectedItems.Count == 0) return;
        Stub(ModeLabel(_mode));
    }

    private static string ModeLabel(NsListSelectMode mode) => mode switch
    {
        NsListSelectMode.Import => "インポート",
        NsListSelectMode.Export => "エクスポート",
        NsListSelectMode.Print => "印刷",
        _ => ""
    };

    // 未実装の操作は「未実装」通知を出す。
    private void Stub(string label)
        => Snackbar.Info(MsgText.NotImplemented(label));

    /// <summary>インポートモーダル（NsModal）で CSV→インポート。既存キー=事務組合コード。</summary>
    private async Task OpenImportModalAsync()
    {
        // The same bridge is passed to the dialog as CloseGuard and wired to OnCancel, so the
        // modal's cancel request goes through the dialog's guard.
        var closeGuard = new NsModalDelegationBridge();
        // ExistingKeys is built from _all by 事務組合コード, so only rows already loaded on this page
        // count as existing.
        var parameters = new Dictionary<string, object?>
        {
            ["CloseGuard"] = closeGuard,
            ["MasterTables"] = JimuUnionImport.Tables,
            ["KeyFieldIds"] = JimuUnionImport.KeyFieldIds,
            ["ExistingKeys"] = ImportRowClassifier.BuildExistingKeys(JimuUnionImport.Fields, JimuUnionImport.KeyFieldIds, _all,
                                                                       r => r.事務組合コード),
            ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleImportConfirmedAsync)
        };
        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions {
                Title = "インポート — 事務組合マスタ",
                ShowCloseButton = true,
                DialogFullCreated = true,
                ShowFooter = false,
                Width = "90vw", Height = "90vh",
                Icon = IconKey.Import,
                OnCancel = closeGuard.RequestCancelAsync },
            parameters);
    }

    /// <summary>取込確定を受けて 正規化・入力チェック・一括取込を行う。入力エラーは モーダルへ報告して 再入力を受ける。</summary>
    private async Task HandleImportConfirmedAsync(ImportConfirmedArgs args)
    {
        try
        {
            var errors = new List<ImportError>();
            // Mapping problems are collected into errors and later merged with the validation
            // results.
            var rows = ImportMapper.Map<JimuUnionImportRowDto>(args.FileData, args.Bind, args.Choices, args.Link, errors);

            // 1) 正規化（JimuUnion 固有ルール ＋ 共通処理）
            foreach (var r in rows.Where(r => !string.IsNullOrEmpty(r.事務組合コード)))
                r.事務組合コード = JimuUnionValidation.CanonicalizeCode(r.事務組合コード);
            // Strips hyphens only, so "1234-5678" becomes "12345678".
            foreach (var r in rows.Where(r => r.法人番号 != null))
                r.法人番号 = r.法人番号!.Replace("-", "");  // ハイフン除去
            foreach (var r in rows.Where(r => r.登録番号 != null))
                r.登録番号 = InvoiceRegistrationNumberRules.StripTPrefix(r.登録番号)!;  // T接頭辞除去
            ImportValueNormalizer.Apply(JimuUnionImport.Fields, rows);
            // The bound field ids define which fields count as visible. They drive visibility
            // normalization and validation and are passed to ImportAsync, compared ordinally.
            var visibleFields = args.Bind.Keys.ToHashSet(StringComparer.Ordinal);
            foreach (var r in rows) JimuUnionVisibilityNormalizer.ApplyImportList(r, visibleFields);

            // 2) 入力チェック
            errors = errors.Concat(ImportRowValidator.Validate(JimuUnionImport.Fields, rows, args.FileData.DataRowNumbers(), visibleFields))
                           .OrderBy(e => e.Row).ToList();
            // Mapping and validation errors are combined and sorted by row before this check. Any
            // single error stops the import entirely.
            if (errors.Count > 0)
            {
                // モーダルは閉じずに エラーを報告する。
                args.ReportValidationFailed(errors);
                // The modal stays open, so the user can correct the mapping and confirm again.
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, errors, Logger, "Cmn.Nsc004.Import");
                return;
            }

            // 3) 一括取込 → 結果通知 ＋ 一覧再読込
            await ImportNotifier.ReloadAndNotifyAsync(
                await Service.ImportAsync(rows, DuplicateHandling.Error, [.. visibleFields]),
                LoadAsync, Snackbar, MsgBox, Logger,
                "Cmn.Nsc004.JimuUnionImport", "事務組合", args.FileData.DataRowNumbers());
        }
        catch (Exception ex)
        {
            // Any exception from mapping, normalization, validation or the import call ends here
            // as an error snackbar; nothing is rethrown to the modal.
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }
}
