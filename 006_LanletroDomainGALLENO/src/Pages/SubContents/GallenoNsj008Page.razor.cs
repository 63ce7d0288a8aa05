/*
 * Runs the department-code master list page for one office: rows are fetched and batch-saved
 * through the department service, edited inline in a three-column grid (code, name, parent), and
 * imported or exported as files. After every list cursor sync, a gate runs once per office to ask
 * whether the office uses departments. While that gate runs, or after the user declines, adding
 * and inline editing stay disabled, and a decline also leaves the page. Parent links are checked
 * for cycles per row during inline validation and over all prospective rows before a batch save. A
 * cycle rejected by the save is mapped onto the parent column. Import maps file cells to DTOs,
 * canonicalizes codes, validates, clears unknown parent codes and then overwrites existing rows by
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.GALLENO.Components.MasterList;
using Lanletro.Domain.GALLENO.Services;
using Lanletro.Domain.GALLENO.Services.Department;
using Lanletro.Domain.GALLENO.Services.MasterCache;
using Lanletro.Domain.GALLENO.Services.Office;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Export;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// NSJ008 部門コード登録 — <see cref="GallenoMasterListPageBase{TRow,TSeq}"/>を部門マスタ向けに特化した実装。
/// 一覧取得・保存送信は<see cref="IDepartmentService"/>に、行の表現は<see cref="DepartmentListRow"/>に委譲する。
/// 親子関係の循環は<see cref="DepartmentTree"/>で検査する。
/// </summary>
[Route("/galleno/nsj008")]
public class GallenoNsj008Page : GallenoMasterListPageBase<DepartmentListRow, DepartmentSeq>
{
    /// <summary>
    /// Office and MasterCache are only handed through to the department-use gate, and LaunchService
    /// is only used when the page is shown standalone and has to leave.
    /// </summary>
    [Inject] private IOfficeService Office { get; set; } = default!;
    [Inject] private IStaticMasterCache MasterCache { get; set; } = default!;
    [Inject] private ILaunchService LaunchService { get; set; } = default!;

    /// <summary>
    /// Null when the page is not hosted; its presence decides whether leaving goes through the host
    /// and whether a Configured gate outcome asks the host to reload office details.
    /// </summary>
    [CascadingParameter] private IEmbeddedPageHost? EmbeddedHost { get; set; }

    /// <summary>部門機能利用ゲートを実行済みの事業所SEQ。</summary>
    private GallenoSeq? _gatedSeq;

    /// <summary>部門機能利用ゲート実行中フラグ（ゲートの多重実行を防ぐ）。</summary>
    private bool _gateInFlight;

    /// <summary>現在の事業所で部門機能が利用されず、編集を止めているか。</summary>
    private bool _deptUseBlocked;

    /// <summary>部門コード列の<see cref="NsGridTextColumn{TRow}"/>のItemId。</summary>
    private const string CodeColumn = "BU0001";

    /// <summary>親部門コード列の<see cref="NsGridIntSelectColumn{TRow}"/>のItemId。値はSEQ（0=親なし）。</summary>
    private const string ParentColumn = "BU0003";

    /// <summary>
    /// The single key used to match import rows against existing rows; it must equal the Id of the
    /// code field built in BuildDepartmentImportFields, and it is handed to the dialog as
    /// KeyFieldIds.
    /// </summary>
    private static readonly IReadOnlyList<string> ImportKeyFieldIds = ["部門コード"];

    /// <summary>
    /// One shared error instance, used both for the whole-list check before saving and for cycle
    /// exceptions rejected by the save; the inline row check builds its own error with the same
    /// text and column.
    /// </summary>
    private static readonly NsInlineEditError ParentCycleError =
        new("親部門の指定が循環しています。別の親部門を選択してください。", ParentColumn);

    /// <summary>現在の事業所で部門機能が利用されているかを確認し、利用しないと選ばれた場合は編集を止めてページを離れる。
    /// 利用するよう設定された場合は事業所情報の再読込をホストへ依頼する。</summary>
    private async Task ApplyDeptUseGateAsync()
    {
        // A call that arrives while the gate's prompt is still awaited returns at once, so
        // overlapping cursor syncs do not show the prompt twice.
        if (_gateInFlight) return;

        // With no office selected there is nothing to gate. Only the last gated SEQ is remembered,
        // so going A to B and back to A runs the gate for A again.
        GallenoSeq? seq = EffectiveSeq;
        if (!seq.HasValue) return;
        if (_gatedSeq == seq) return;
        
        // The SEQ is recorded before the await, so the gate is not retried for this office even if
        // it throws. Editing is blocked and a render is forced so the grid and Add button are
        // locked while the prompt is open. If the gate throws, editing stays blocked for this
        // office, because the flag is only cleared on a returned outcome.
        _gatedSeq = seq;
        _gateInFlight = true;
        _deptUseBlocked = true;
        StateHasChanged();
        try
        {
            OfficeDeptUseGateOutcome outcome = await OfficeDeptUseGate.EnsureDepartmentUseEnabledAsync(
                seq.Value, Office, MasterCache, MsgBox, Logger);
            // Only Declined keeps editing blocked; every other outcome unblocks it. Configured
            // also asks an embedding host to reload the office details.
            _deptUseBlocked = outcome == OfficeDeptUseGateOutcome.Declined;
            if (outcome == OfficeDeptUseGateOutcome.Configured)
            {
                EmbeddedHost?.RequestOfficeDetailReload();
            }
            StateHasChanged();

            // The re-render happens before leaving, so the blocked state is already on screen when
            // navigation starts.
            if (outcome == OfficeDeptUseGateOutcome.Declined)
            {
                await LeavePageAsync();
            }
        }
        finally
        {
            // Cleared in finally so that a thrown gate does not make every later call return early
            // through the in-flight check.
            _gateInFlight = false;
        }
    }

    /// <summary>埋め込み表示（EmbeddedHostあり）はホストにページの離脱を依頼し、
    /// 単独表示はナビゲーション履歴を戻る（戻れなければJGYのページを開く）。</summary>
    private async Task LeavePageAsync()
    {
        // When hosted, the host decides how to leave, and the standalone history and launch
        // navigation is skipped.
        if (EmbeddedHost is { } host)
        {
            await host.LeaveCurrentPageAsync();
            return;
        }
        // If there is no history entry to go back to, the GALLENO page is opened instead, so the user
        // never stays on a blocked page.
        if (!await LaunchService.GoBackAsync())
        {
            await LaunchService.LaunchAsync(LaunchTarget.Page("GALLENO", string.Empty));
        }
    }

    /// <summary>インポート行の入力検証（<see cref="ImportRowValidator"/>）。エラーは行番号順に並べる。</summary>
    private static List<ImportError> ValidateDepartmentImportRows(
        List<ImportMasterField> fields, IReadOnlyList<DepartmentImportRowDto> rows, IReadOnlyList<int> rowNumbers,
        IReadOnlySet<string>? boundFieldIds = null)
        => [
            .. ImportRowValidator.Validate(fields, rows, rowNumbers, boundFieldIds)
                .OrderBy(static e => e.Row)];

    /// <summary>
    /// Rebuilt on every call from the office SEQ because the parent-code choices come from an
    /// endpoint whose query carries that SEQ; each field passes through ImportFieldRules.Bind with
    /// the department field validator. Only the code field is required, and only it has a key
    /// canonicalizer, so imported keys are compared in the same canonical form the grid writes.
    /// </summary>
    private static List<ImportMasterField> BuildDepartmentImportFields(GallenoSeq gallenoSeq)
        => ImportFieldRules.Bind(DepartmentValidation.ValidateImportField,
        [
            // 部門コード列は<see cref="DepartmentValidation.CanonicalizeCode"/>でキーを正規化する。
            new()
            {
                // These Id strings are the keys read back from BindPerTable and ChoicesPerTable in
                // the confirm handler ("部門コード", "親部門コード"), and the table name "部門マスタ" must match
                // there too; renaming one side breaks the lookup.
                Id = "部門コード",
                Label = "部門コード",
                BindingRequirement = ImportBindingRequirement.Required,
                KeyCanonicalizer = DepartmentValidation.CanonicalizeCode,
            },
            new() { Id = "部門名称", Label = "部門名称", BindingRequirement = ImportBindingRequirement.Recommended },
            // 親部門コード: 選択肢は事業所の部門一覧から取得する。
            new()
            {
                Id = "親部門コード",
                Label = "親部門コード",
                IsKubun = true,
                KubunSource = KubunSource.ApiEndpoint,
                KubunApiUrl = $"api/customerdb/department/kubun-options?gallenoSeq={gallenoSeq}",
                KubunApiClientName = "CustomerDbApi",
                KubunLabelWithCode = true,
            },
        ]);

    /// <summary>既存行の部門コードからインポートの存在キーを作る。</summary>
    private IReadOnlySet<string> ExistingImportKeys(GallenoSeq gallenoSeq)
        => ImportRowClassifier.BuildExistingKeys(
            BuildDepartmentImportFields(gallenoSeq),
            ImportKeyFieldIds,
            Rows,
            static r => r.部門コード);

    /// <summary>取込照合ダイアログ用のマスタ別フィールド定義（単一テーブル）。</summary>
    private static List<ImportMasterTable> BuildDepartmentMasterTables(GallenoSeq gallenoSeq) =>
        [new("部門コード", "部門マスタ", BuildDepartmentImportFields(gallenoSeq))];

    /// <summary>
    /// Does nothing while department use is blocked and warns when no office is selected. Otherwise
    /// it opens the mapping dialog with this office's field table, the codes of the loaded rows as
    /// existing keys, and the confirm callback. The same bridge object is the dialog's CloseGuard
    /// and the modal's OnCancel handler, so a cancel from the modal frame goes through the object
    /// the dialog holds.
    /// </summary>
    protected override async Task OpenImportModalAsync()
    {
        if (DeptUseBlocked) return;

        GallenoSeq? seq = EffectiveSeq;
        if (!seq.HasValue)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        NsModalDelegationBridge bridge = new();
        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 部門コード",
                ShowCloseButton = true,
                DialogFullCreated = true,
                ShowFooter = false,
                Width = "90vw",
                Height = "90vh",
                Icon = IconKey.Import,
                OnCancel = bridge.RequestCancelAsync,
            },
            new Dictionary<string, object>
            {
                ["CloseGuard"] = bridge,
                ["MasterTables"] = BuildDepartmentMasterTables(seq.Value),
                ["KeyFieldIds"] = ImportKeyFieldIds,
                ["ExistingKeys"] = ExistingImportKeys(seq.Value),
                ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleDepartmentImportConfirmedAsync),
            });
    }

    /// <summary>取込確定: 行へ変換・正規化・検証し、選択肢に無い親部門コードを外してから一括取込する。</summary>
    private async Task HandleDepartmentImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // The office is read again at confirm time rather than captured when the dialog opened,
        // and this is the SEQ that field rebuilding and the import use.
        GallenoSeq? seq = EffectiveSeq;
        if (!seq.HasValue)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        try
        {
            List<ImportError> mapErrors = [];
            // Mapping problems are collected into mapErrors instead of stopping the mapping.
            // Choices and links for the table may be absent, hence GetValueOrDefault, while the
            // bindings entry is read directly.
            IReadOnlyList<DepartmentImportRowDto> rows = ImportMapper.Map<DepartmentImportRowDto>(
                args.FileData,
                args.BindPerTable["部門マスタ"],
                args.ChoicesPerTable.GetValueOrDefault("部門マスタ"),
                args.LinkPerTable.GetValueOrDefault("部門マスタ"),
                mapErrors);

            foreach (DepartmentImportRowDto row in rows)
            {
                // Codes are canonicalized before validation, so the format check and the
                // overwrite-by-code both see the same form as the existing keys built from loaded
                // rows; null or empty codes are left as they are.
                if (!string.IsNullOrEmpty(row.部門コード))
                {
                    row.部門コード = DepartmentValidation.CanonicalizeCode(row.部門コード);
                }
            }

            // The field Ids the user actually bound, compared ordinally; the same set is passed to
            // validation and, as a list, to ImportAsync.
            HashSet<string> boundFieldIds = args.BindPerTable["部門マスタ"].Keys.ToHashSet(StringComparer.Ordinal);
            // Mapping and validation errors are merged and sorted again by row, because
            // concatenating two sorted lists is not sorted. Any error at all aborts the whole
            // import before the service is called.
            List<ImportError> errors =
            [
                .. mapErrors
                    .Concat(ValidateDepartmentImportRows(
                        BuildDepartmentImportFields(seq.Value), rows, args.FileData.DataRowNumbers(), boundFieldIds))
                    .OrderBy(static e => e.Row),
            ];
            if (errors.Count > 0)
            {
                // The dialog is told about the failure before the error message box is awaited.
                args.ReportValidationFailed(errors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, errors, Logger, "Galleno.Nsj008.DepartmentImport");
                return;
            }

            // Parent codes are checked against the raw cell text, not the mapped value. A
            // non-empty cell whose text is not a key of the parent choices, or any non-empty cell
            // when there are no choices, has its parent cleared, so the row imports without a
            // parent instead of failing. Example: cell "X9" with choices keyed "000001" and
            // "000002" sets 親部門コード to null, and an empty cell is left as mapped. Mapped row i is
            // paired with file row i, which holds only while the mapper returns one DTO per file
            // row in order.
            if (args.BindPerTable["部門マスタ"].TryGetValue("親部門コード", out string? parentColId))
            {
                int parentIndex = args.FileData.Columns.FindIndex(c => c.Id == parentColId);
                Dictionary<string, string>? parentChoices =
                    args.ChoicesPerTable.GetValueOrDefault("部門マスタ")?.GetValueOrDefault("親部門コード");
                // FindIndex gives -1 when the bound column Id is not among the file's columns, and
                // then the parent check is skipped entirely.
                if (parentIndex >= 0)
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        string[] cells = args.FileData.Rows[i];
                        // A row shorter than the parent column index is read as an empty cell
                        // instead of indexing past the array.
                        string raw = parentIndex < cells.Length ? cells[parentIndex] : "";
                        if (!string.IsNullOrEmpty(raw) && (parentChoices == null || !parentChoices.ContainsKey(raw)))
                        {
                            rows[i].親部門コード = null;
                        }
                    }
                }
            }

            // Existing departments with matching codes are overwritten. The list is reloaded
            // before any result message, so the grid already shows whatever did import, including
            // after a partial failure.
            MasterImportResult result = await Department.ImportAsync(
                rows, seq.Value, DuplicateHandling.Overwrite, [.. boundFieldIds]);
            await LoadAsync();
            // On partial failure the failure dialog shows the succeeded count (inserted plus
            // updated, e.g. 5 + 2 = 7) against the failed count, with failed codes and rows
            // matched to the file's data row numbers. The success snackbar is skipped.
            if (result.Failed > 0)
            {
                await MsgBoxPresets.ShowImportFailuresAsync(
                    MsgBox, Logger, "Galleno.Nsj008.DepartmentImport",
                    result.Inserted + result.Updated, result.Failed,
                    result.FailedCodes, result.FailedRows, args.FileData.DataRowNumbers());
                return;
            }

            Snackbar.Success(MsgText.ImportCompleted(result.Inserted, result.Updated));
        }
        catch (Exception ex)
        {
            // Any exception from mapping, the message boxes, the import or the reload ends here as
            // an error snackbar. Validation failures and partial failures return earlier and never
            // reach it.
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    [Microsoft.AspNetCore.Components.Inject] private IDepartmentService Department { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private IExportService ExportService { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private IImportBindingMapper ImportMapper { get; set; } = default!;
    [Microsoft.AspNetCore.Components.Inject] private INsModalService NsModal { get; set; } = default!;
    /// <summary>
    /// The logger is also passed to the department-use gate and to the import message presets.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject] private ILogger<GallenoNsj008Page> Logger { get; set; } = default!;

    /// <summary>
    /// MenuId doubles as the shell's ActiveMenuId, HelpPage is handed to every column's help link,
    /// and DomId and GridBaseClass are read by the base class.
    /// </summary>
    protected override string MenuId => "GALLENO_NSJ008";
    protected override string HelpPage => "NSJ008";
    protected override string DomId => "nsj008";
    protected override string GridBaseClass => "galleno-nsj008-grid ns-grid-sortui";

    /// <summary>
    /// Through these the base class reads and assigns row identity and code, names the code column,
    /// and clones rows.
    /// </summary>
    protected override DepartmentSeq SeqOf(DepartmentListRow row) => row.部門SEQ;
    protected override void SetSeq(DepartmentListRow row, DepartmentSeq seq) => row.部門SEQ = seq;
    protected override string CodeOf(DepartmentListRow row) => row.部門コード;
    protected override string CodeColumnItemId => CodeColumn;
    protected override DepartmentListRow CloneRow(DepartmentListRow row) => row.Clone();
    /// <summary>部門コードは<see cref="DepartmentValidation.CanonicalizeCode"/>で正規化し、
    /// 部門名称は前後の空白を除去する。</summary>
    protected override void Canonicalize(DepartmentListRow row)
    {
        // Both fields must be non-null here because the code is canonicalized and the name is
        // trimmed without a null check.
        row.部門コード = DepartmentValidation.CanonicalizeCode(row.部門コード);
        row.部門名称 = row.部門名称.Trim();
    }
    /// <summary>
    /// Copies exactly the three fields the grid edits; the row's own SEQ is not copied, so identity
    /// stays with the target row.
    /// </summary>
    protected override void CopyEditableFields(DepartmentListRow from, DepartmentListRow to)
    {
        to.部門コード = from.部門コード;
        to.部門名称 = from.部門名称;
        to.親部門SEQ = from.親部門SEQ;
    }
    /// <summary>親部門コード・親部門名称も検索対象にする。</summary>
    protected override IEnumerable<string> FilterTargets(DepartmentListRow row)
        => [row.部門コード, row.部門名称, ParentCode(row), ParentDisplay(row)];

    /// <summary>
    /// Each service DTO becomes a list row through DepartmentListRow.FromDto, kept in the order the
    /// service returns.
    /// </summary>
    protected override async Task<IReadOnlyList<DepartmentListRow>> FetchRowsAsync(GallenoSeq officeSeq)
        => (await Department.GetListAsync(officeSeq)).Select(DepartmentListRow.FromDto).ToList();

    /// <summary>変更を一括送信し、件数を返す。</summary>
    protected override async Task<GallenoMasterSaveResult> SendSaveAsync(
        GallenoSeq officeSeq,
        IReadOnlyList<DepartmentListRow> creates,
        IReadOnlyList<DepartmentListRow> updates,
        IReadOnlyList<DepartmentSeq> deletes)
    {
        // New and existing rows go through different BulkDepartmentItem factories, and deletions
        // are sent as bare SEQs. The service's four counts, including restored rows, are passed
        // back unchanged.
        GallenoMasterBatchSaveResult result = await Department.SaveBatchAsync(
            officeSeq,
            creates.Select(BulkDepartmentItem.FromNewRow).ToList(),
            updates.Select(BulkDepartmentItem.FromExistingRow).ToList(),
            deletes);
        return new GallenoMasterSaveResult(result.Created, result.Updated, result.Deleted, result.Restored);
    }

    /// <summary>親部門の循環例外（<see cref="DepartmentCycleException"/>）を親部門欄のエラーに翻訳する。</summary>
    protected override IReadOnlyList<NsInlineEditError>? InterpretSaveRejection(Exception ex)
        => ex is DepartmentCycleException
            ? [ParentCycleError]
            : null;

    protected override string EmptyExportMessage => "出力対象の部門がありません。";
    protected override string DeleteConfirmTarget => "部門";

    /// <summary>
    /// The parent select column works on raw integers; ParentSet wraps the chosen value back with
    /// FromRaw, so the "（親なし）" option stores FromRaw(0).
    /// </summary>
    private int ParentGet(DepartmentListRow r) => r.親部門SEQ.Value;

    private void ParentSet(DepartmentListRow r, int seq) => r.親部門SEQ = DepartmentSeq.FromRaw(seq);

    /// <summary>親候補（自分以外の有効行）を「コード 名称」表記で提示する。</summary>
    private IReadOnlyList<NsGridIntOption> ParentOptions(DepartmentListRow row) =>
        [
            new(0, "（親なし）"),
            .. ActiveRows.Where(r => r.部門SEQ != row.部門SEQ)
                .OrderBy(static r => r.部門コード, StringComparer.Ordinal)
                .Select(static r => new NsGridIntOption(r.部門SEQ.Value, $"{r.部門コード} {r.部門名称}")),
        ];

    /// <summary>
    /// Empty when RowBySeq finds no row for the parent SEQ; used only as a filter target, so
    /// searching for a parent's code finds its children.
    /// </summary>
    private string ParentCode(DepartmentListRow r) =>
        RowBySeq(r.親部門SEQ)?.部門コード ?? string.Empty;

    /// <summary>
    /// Shown in the parent cell, searched by the filter and used as the parent column's sort key,
    /// so rows sort by parent code first; e.g. parent 000003 named Sales displays "000003 Sales".
    /// </summary>
    private string ParentDisplay(DepartmentListRow r) =>
        RowBySeq(r.親部門SEQ) is { } parent ? $"{parent.部門コード} {parent.部門名称}" : string.Empty;

    /// <summary>削除する部門を親として参照している行。</summary>
    protected override IEnumerable<DepartmentListRow> RowsReferencing(DepartmentListRow deleting) =>
        Rows.Where(r => r.部門SEQ != deleting.部門SEQ && r.親部門SEQ == deleting.部門SEQ);

    /// <summary>削除行を参照する子の親欄を「（親なし）」へ戻す。</summary>
    protected override void ClearReferenceTo(DepartmentListRow deleting, DepartmentListRow referrer)
        => referrer.親部門SEQ = DepartmentSeq.Unset;

    /// <summary>送信予定の行の親子関係に循環が無いことを、送信前に<see cref="DepartmentTree.FindCycles"/>で検査する。</summary>
    protected override IReadOnlyList<NsInlineEditError> ValidateListBeforeSave(
        IReadOnlyList<DepartmentListRow> prospectiveRows)
    {
        // Builds a SEQ-to-parent map from the rows about to be saved and returns one parent-column
        // error if any cycle is found, however many there are; an empty list lets the save
        // proceed.
        return DepartmentTree.BySeq(prospectiveRows.Select(r => new KeyValuePair<DepartmentSeq, DepartmentSeq>(r.部門SEQ, r.親部門SEQ)))
            .FindCycles().Count == 0
            ? []
            : [ParentCycleError];
    }

    /// <summary>新規行のプレースホルダ（SEQ=Unset）。</summary>
    private DepartmentListRow CreatePlaceholderRow() => new() { 部門SEQ = DepartmentSeq.Unset };

    /// <summary>新規編集の初期値: SEQ・親部門SEQはUnset、部門コードは<see cref="SuggestNextCode"/>の提案値。</summary>
    private DepartmentListRow PrepareNewEdit() => new()
    {
        部門SEQ = DepartmentSeq.Unset,
        部門コード = SuggestNextCode(),
        親部門SEQ = DepartmentSeq.Unset,
    };

    /// <summary>
    /// Joins the three editable fields with "|" into one string the grid can compare; e.g. code
    /// 000001, name Sales and a parent SEQ give "000001|Sales|" followed by that SEQ's string form.
    /// </summary>
    private string RowSignature(DepartmentListRow r)
        => string.Join("|", r.部門コード, r.部門名称, r.親部門SEQ);

    /// <summary>インライン編集の行検証: 部門コードを正規化してから書式と名称を検査し、
    /// 親部門の指定が循環（自分自身を含む）を作る場合はエラーにする。</summary>
    private Task<IReadOnlyList<NsInlineEditError>> ValidateRowAsync(DepartmentListRow buffer, bool isNew)
    {
        // Canonicalizing writes back into the edit buffer, so the grid shows the normalized code
        // and the checks below and the later commit use it.
        buffer.部門コード = DepartmentValidation.CanonicalizeCode(buffer.部門コード);
        string code = buffer.部門コード;

        List<NsInlineEditError> errors = [];
        // Each check adds at most one error tied to its own column, so code and name errors can
        // show at the same time.
        if (DepartmentValidation.ValidateCode(code) is { } codeError)
        {
            errors.Add(new(codeError, CodeColumn));
        }

        if (DepartmentValidation.ValidateName(buffer.部門名称) is { } nameError)
        {
            // "BU0002" is the ItemId of the name column, so the error lands on that cell.
            errors.Add(new(nameError, "BU0002"));
        }

        // The map is built from the active rows as stored, not from the buffer, so the buffer's
        // chosen parent is tested against the other rows' current parents, including the row
        // picking itself. Example: if A's parent is B, editing B to take A as its parent is
        // reported.
        if (DepartmentTree.BySeq(ActiveRows.Select(r => new KeyValuePair<DepartmentSeq, DepartmentSeq>(r.部門SEQ, r.親部門SEQ)))
            .WouldFormSelfCycle(buffer.部門SEQ, buffer.親部門SEQ))
        {
            errors.Add(new("親部門の指定が循環しています。別の親部門を選択してください。", ParentColumn));
        }

        // The checks are synchronous; Task.FromResult only fits them into the grid's async
        // delegate.
        return Task.FromResult<IReadOnlyList<NsInlineEditError>>(errors);
    }

    /// <summary>新規編集で提案する6桁コード — 有効行で使われていない最小のコード（空きが無ければ空文字）。</summary>
    private string SuggestNextCode()
    {
        // Stored codes are canonicalized before comparison, so they are compared in the same form
        // as the candidates.
        HashSet<string> used = ActiveRows
            .Select(static r => DepartmentValidation.CanonicalizeCode(r.部門コード))
            .ToHashSet(StringComparer.Ordinal);
        // Scans 000001 to 999999 and returns the first unused one; e.g. used {000001, 000002,
        // 000004} suggests 000003. 000000 is never suggested, and if every code is taken the
        // result is an empty string.
        for (int n = 1; n <= 999999; n++)
        {
            string candidate = n.ToString("000000");
            if (!used.Contains(candidate)) return candidate;
        }

        return string.Empty;
    }

    /// <summary>選択行を親部門コード・親部門名称付きで出力する。</summary>
    protected override async Task<bool> ExportSelectedAsync(IReadOnlyList<DepartmentListRow> rows)
    {
        // Parents are resolved among the loaded rows; a parent that is not found exports as an
        // empty code and name.
        List<DepartmentExportRow> exportRows = [.. rows.Select(r => {
            DepartmentListRow? parent = RowBySeq(r.親部門SEQ);
            return new DepartmentExportRow
            {
                部門コード = r.部門コード,
                部門名称 = r.部門名称,
                親部門コード = parent?.部門コード ?? string.Empty,
                親部門名称 = parent?.部門名称 ?? string.Empty,
            };
        })];
        // Sets the exported file's column headers and their left-to-right order.
        var definition = new ExportDefinition<DepartmentExportRow>()
            .AddColumn("部門コード", r => r.部門コード)
            .AddColumn("部門名称", r => r.部門名称)
            .AddColumn("親部門コード", r => r.親部門コード)
            .AddColumn("親部門名称", r => r.親部門名称);
        // The export service's boolean result is returned to the base class unchanged.
        return await ExportService.ExportWithFormatChoiceAsync(exportRows, definition, "部門コード一覧");
    }

    /// <summary>
    /// The shell supplies toolbar, search and mode controls, and the grid is its child content.
    /// References to both the grid and the shell are captured into Grid and Shell, which the base
    /// class holds.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<GallenoMasterListShell>(0);
        __builder.AddComponentParameter(1, "ActiveMenuId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(MenuId));
        __builder.AddComponentParameter(2, "Embedded", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(base.Embedded));
        __builder.AddComponentParameter(3, "RootId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ListRootId));
        __builder.AddComponentParameter(4, "ExecHostId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ExecHostId));
        __builder.AddComponentParameter(5, "IsSelectMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsSelectMode));
        __builder.AddComponentParameter(6, "Saving", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Saving));
        __builder.AddComponentParameter(7, "SearchText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SearchText));
        __builder.AddComponentParameter(8, "SearchTextChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, OnSearchChanged)));
        __builder.AddComponentParameter(9, "SearchMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<NsKeywordMode>(SearchMode));
        __builder.AddComponentParameter(10, "SearchModeChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<NsKeywordMode>>(EventCallback.Factory.Create<NsKeywordMode>(this, OnSearchModeChanged)));
        __builder.AddComponentParameter(11, "Modes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<Lanletro.Shared.Components.Toolbar.NsModeDefinition<GallenoMasterListMode>>>(ModeDefinitions));
        __builder.AddComponentParameter(12, "ActiveMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<GallenoMasterListMode>(Mode));
        __builder.AddComponentParameter(13, "OnModeClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<GallenoMasterListMode>>(EventCallback.Factory.Create<GallenoMasterListMode>(this, ToggleModeAsync)));
        // Adding is disabled when editing is off or the department-use gate blocks; the grid's
        // EditEnabled below uses the same two conditions inverted.
        __builder.AddComponentParameter(14, "AddDisabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!EditEnabled || DeptUseBlocked));
        __builder.AddComponentParameter(15, "OnAdd", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, BeginNewEditAsync)));
        __builder.AddComponentParameter(16, "OnCancelMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, CancelMode)));
        __builder.AddComponentParameter(17, "OnExecute", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, OnExportAsync)));
        __builder.AddComponentParameter(18, "ExecuteDisabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ExecuteDisabled));
        __builder.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "id", GridHostId);
            __builder2.AddAttribute(22, "tabindex", "0");
            __builder2.AddAttribute(23, "class", "nsj008-grid-area");
            __builder2.AddAttribute(24, "style", "flex:1 1 auto; min-height:0; min-width:0; display:flex; flex-direction:column; outline:none;");
            __builder2.OpenComponent<NsInlineEditGrid<DepartmentListRow>>(26);
            __builder2.AddComponentParameter(27, "Rows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<DepartmentListRow>>(DisplayRows));
            __builder2.AddComponentParameter(28, "HostId", "galleno-nsj008-host");
            __builder2.AddComponentParameter(29, "RecordCursor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            // Rows are keyed by the base class's RowKeyOf, so new placeholder rows, which all
            // share an unset SEQ, depend on that key to stay distinct.
            __builder2.AddComponentParameter(30, "RowKey", new Func<DepartmentListRow, string>(RowKeyOf));
            __builder2.AddComponentParameter(31, "FixedHeader", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(32, "Height", "100%");
            __builder2.AddComponentParameter(33, "GridClass", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(GridClass));
            __builder2.AddComponentParameter(34, "MultiSelection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(35, "SelectOnRowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // While the department-use gate blocks, inline edits stop even in edit mode.
            __builder2.AddComponentParameter(36, "EditEnabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(EditEnabled && !DeptUseBlocked));
            __builder2.AddComponentParameter(37, "CloneRow", new Func<DepartmentListRow, DepartmentListRow>(CloneRow));
            __builder2.AddComponentParameter(38, "CreatePlaceholderRow", new Func<DepartmentListRow>(CreatePlaceholderRow));
            __builder2.AddComponentParameter(39, "PrepareNewEdit", new Func<DepartmentListRow>(PrepareNewEdit));
            __builder2.AddComponentParameter(40, "Signature", new Func<DepartmentListRow, string>(RowSignature));
            __builder2.AddComponentParameter(41, "ValidateAsync", new Func<DepartmentListRow, bool, Task<IReadOnlyList<NsInlineEditError>>>(ValidateRowAsync));
            __builder2.AddComponentParameter(42, "CommitAsync", new Func<NsInlineEditCommit<DepartmentListRow>, Task<NsInlineEditCommitResult>>(CommitRowAsync));
            __builder2.AddComponentParameter(43, "DeleteAsync", new Func<DepartmentListRow, Task<bool>>(DeleteRowAsync));
            __builder2.AddComponentParameter(44, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Loading));
            __builder2.AddComponentParameter(45, "LoadingProgressColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Color>(Color.Primary));
            // Any edit-state change in the grid re-renders the page, so toolbar states such as
            // AddDisabled and ExecuteDisabled refresh.
            __builder2.AddComponentParameter(46, "OnEditStateChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, StateHasChanged)));
            __builder2.AddComponentParameter(47, "SelectedItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<HashSet<DepartmentListRow>>(base.SelectedItems));
            // Two-way binding: the grid's new selection set replaces the base class's
            // SelectedItems.
            __builder2.AddComponentParameter(48, "SelectedItemsChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<HashSet<DepartmentListRow>>>(EventCallback.Factory.Create<HashSet<DepartmentListRow>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => base.SelectedItems = __value, base.SelectedItems))));
            __builder2.AddAttribute(49, "ColumnDefinitions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<NsGridTextColumn<DepartmentListRow>>(50);
                __builder3.AddComponentParameter(51, "ItemId", CodeColumn);
                __builder3.AddComponentParameter(52, "Title", "部門コード");
                __builder3.AddComponentParameter(53, "FieldName", "部門コード");
                __builder3.AddComponentParameter(54, "Get", new Func<DepartmentListRow, string>(static r => r.部門コード));
                __builder3.AddComponentParameter(55, "Set", new Action<DepartmentListRow, string>(static (r, v) => r.部門コード = v));
                // Limits count bytes, not characters, and six bytes fits the six-digit codes that
                // SuggestNextCode proposes.
                __builder3.AddComponentParameter(56, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                __builder3.AddComponentParameter(57, "LengthMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<NsTextLengthMode>(NsTextLengthMode.Bytes));
                __builder3.AddComponentParameter(58, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ImeMode>(ImeMode.Disabled));
                __builder3.AddComponentParameter(59, "Required", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(60, "Align", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<NsGridAlign>(NsGridAlign.Left));
                __builder3.AddComponentParameter(61, "CssClass", "galleno-col-code");
                __builder3.AddComponentParameter(62, "HelpKey", "部門コード登録_部門コード");
                __builder3.AddComponentParameter(63, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(HelpPage));
                __builder3.AddComponentParameter(64, "SortBy", new Func<DepartmentListRow, object?>(static x => x.部門コード));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(65, "\r\n\r\n                ");
                __builder3.OpenComponent<NsGridTextColumn<DepartmentListRow>>(66);
                __builder3.AddComponentParameter(67, "ItemId", "BU0002");
                __builder3.AddComponentParameter(68, "Title", "部門名称");
                __builder3.AddComponentParameter(69, "FieldName", "部門名称");
                __builder3.AddComponentParameter(70, "Get", new Func<DepartmentListRow, string>(static r => r.部門名称));
                __builder3.AddComponentParameter(71, "Set", new Action<DepartmentListRow, string>(static (r, v) => r.部門名称 = v));
                // The name is limited to 20 bytes, so text with multibyte characters reaches the
                // limit in fewer characters.
                __builder3.AddComponentParameter(72, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(20));
                __builder3.AddComponentParameter(73, "LengthMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<NsTextLengthMode>(NsTextLengthMode.Bytes));
                __builder3.AddComponentParameter(74, "CssClass", "galleno-col-name");
                __builder3.AddComponentParameter(75, "ImeMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ImeMode>(ImeMode.On));
                __builder3.AddComponentParameter(76, "Required", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder3.AddComponentParameter(77, "HelpKey", "部門コード登録_部門名称");
                __builder3.AddComponentParameter(78, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(HelpPage));
                __builder3.AddComponentParameter(79, "SortBy", new Func<DepartmentListRow, object?>(static x => x.部門名称));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(80, "\r\n\r\n                ");
                __builder3.OpenComponent<NsGridIntSelectColumn<DepartmentListRow>>(81);
                __builder3.AddComponentParameter(82, "ItemId", ParentColumn);
                __builder3.AddComponentParameter(83, "Title", "親部門コード");
                __builder3.AddComponentParameter(84, "FieldName", "親部門名称");
                // Values are raw SEQ integers through ParentGet and ParentSet. Choices are built
                // per row by ParentOptions: a 0 "no parent" entry, then every other active row in
                // ordinal code order.
                __builder3.AddComponentParameter(85, "Get", new Func<DepartmentListRow, int>(ParentGet));
                __builder3.AddComponentParameter(86, "Set", new Action<DepartmentListRow, int>(ParentSet));
                __builder3.AddComponentParameter(87, "Options", new Func<DepartmentListRow, IReadOnlyList<NsGridIntOption>>(ParentOptions));
                __builder3.AddComponentParameter(88, "Display", new Func<DepartmentListRow, string>(ParentDisplay));
                __builder3.AddComponentParameter(89, "CssClass", "galleno-col-parent");
                __builder3.AddComponentParameter(90, "HelpKey", "部門コード登録_親部門");
                __builder3.AddComponentParameter(91, "HelpPage", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(HelpPage));
                // Not static because ParentDisplay looks up the parent among the page's current
                // rows.
                __builder3.AddComponentParameter(92, "SortBy", new Func<DepartmentListRow, object?>(x => ParentDisplay(x)));
                __builder3.CloseComponent();
            }));
            __builder2.AddComponentReferenceCapture(93, __value => Grid = (NsInlineEditGrid<DepartmentListRow>)__value);
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.AddComponentReferenceCapture(94, __value => Shell = (GallenoMasterListShell)__value);
        __builder.CloseComponent();
    }

    /// <summary>現在の事業所で部門機能が利用されず、新規追加・編集を止めているか。</summary>
    protected bool DeptUseBlocked => _deptUseBlocked;

    /// <summary>
    /// Runs the gate after the base class finishes each cursor sync; the gate itself returns early
    /// when it is already running or the office has already been gated.
    /// </summary>
    protected override async Task OnListAfterCursorSyncAsync(bool firstRender)
    {
        await base.OnListAfterCursorSyncAsync(firstRender);
        await ApplyDeptUseGateAsync();// 部門機能利用ゲートを実行する
    }
}
