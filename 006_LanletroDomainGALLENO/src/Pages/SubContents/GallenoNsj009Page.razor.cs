/*
 * Defines the job-post code master page: a grid where each row's code, name and allowance are
 * edited inline, then saved in batches, exported, or bulk-imported from a file. The base class
 * owns the row list, modes, selection, search and the save flow. This class supplies the row
 * accessors, canonicalization, validation and service calls that the base and the grid call back
 * into. Rows load per office through the job-post service, and every path that touches a code
 * passes it through JobPostValidation.CanonicalizeCode first. Import maps and validates the file,
 * then registers it straight away with overwrite-on-duplicate, and finally reloads the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lanletro.Domain.GALLENO.Components.MasterList;
using Lanletro.Domain.GALLENO.Services.JobPost;
using Lanletro.Shared.Components.Grid;
using Lanletro.Shared.Components.Import;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Export;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.Modal;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Pages.SubContents;

/// <summary>
/// 職位コード登録（GALLENO_NSJ009）。GALLENO 標準レイアウトのマスタ一覧で、
/// 編集基盤 NsInlineEditGrid のグリッドで職位コード・名称・手当を編集する。
/// </summary>
[Route("/galleno/nsj009")]
public class GallenoNsj009Page : GallenoMasterListPageBase<JobPostListRow, JobPostSeq>
{
    /// <summary>
    /// Item id of the code column. The column definition, CodeColumnItemId and code validation
    /// errors all use it, so an error is drawn on the code cell.
    /// </summary>
    private const string CodeColumn = "JP0001";

    /// <summary>
    /// The only data source here: it lists rows per office, saves batches of creates, updates and
    /// deletes, and runs imports.
    /// </summary>
    [Inject]
    private IJobPostService JobPost { get; set; } = default!;

    [Inject]
    private IExportService ExportService { get; set; } = default!;

    [Inject]
    private IImportBindingMapper ImportMapper { get; set; } = default!;

    [Inject]
    private INsModalService NsModal { get; set; } = default!;

    [Inject]
    private ILogger<GallenoNsj009Page> Logger { get; set; } = default!;

    protected override string MenuId => "GALLENO_NSJ009";

    protected override string HelpPage => "NSJ009";

    protected override string DomId => "nsj009";

    protected override string GridBaseClass => "galleno-nsj009-grid ns-grid-sortui";

    /// <summary>
    /// SeqOf and SetSeq give the base the row identity; new rows carry JobPostSeq.Unset until the
    /// save assigns one.
    /// </summary>
    protected override JobPostSeq SeqOf(JobPostListRow row) => row.役職SEQ;

    protected override void SetSeq(JobPostListRow row, JobPostSeq seq) => row.役職SEQ = seq;

    protected override string CodeOf(JobPostListRow row) => row.役職コード;

    protected override string CodeColumnItemId => CodeColumn;

    protected override JobPostListRow CloneRow(JobPostListRow row) => row.Clone();

    /// <summary>
    /// Canonicalizes the code the same way as validation and import, and trims the name, so
    /// comparisons and saves see one form.
    /// </summary>
    protected override void Canonicalize(JobPostListRow row)
    {
        row.役職コード = JobPostValidation.CanonicalizeCode(row.役職コード);
        row.役職名称 = row.役職名称.Trim();
    }

    /// <summary>
    /// Copies only the three editable fields; the seq is not copied, so the target keeps its own
    /// identity.
    /// </summary>
    protected override void CopyEditableFields(JobPostListRow from, JobPostListRow to)
    {
        to.役職コード = from.役職コード;
        to.役職名称 = from.役職名称;
        to.役職手当 = from.役職手当;
    }

    /// <summary>
    /// The search text is matched against the code and name only; the allowance is never searched.
    /// </summary>
    protected override IEnumerable<string> FilterTargets(JobPostListRow row) => [row.役職コード, row.役職名称];

    protected override async Task<IReadOnlyList<JobPostListRow>> FetchRowsAsync(GallenoSeq officeSeq)
    {
        var dtos = await JobPost.GetListAsync(officeSeq);
        return dtos.Select(JobPostListRow.FromDto).ToList();
    }

    /// <summary>
    /// Creates and updates go through different FromNewRow and FromExistingRow mappings, while
    /// deletes go by seq alone. The four counts, including Restored, go back to the base for its
    /// result message.
    /// </summary>
    protected override async Task<GallenoMasterSaveResult> SendSaveAsync(
        GallenoSeq officeSeq,
        IReadOnlyList<JobPostListRow> creates,
        IReadOnlyList<JobPostListRow> updates,
        IReadOnlyList<JobPostSeq> deletes)
    {
        var batch = await JobPost.SaveBatchAsync(
            officeSeq,
            creates.Select(JobPostBatchItem.FromNewRow).ToList(),
            updates.Select(JobPostBatchItem.FromExistingRow).ToList(),
            deletes);
        return new GallenoMasterSaveResult(batch.Created, batch.Updated, batch.Deleted, batch.Restored);
    }

    protected override string EmptyExportMessage => "出力対象の職位がありません。";

    protected override string DeleteConfirmTarget => "職位";

    // ── グリッドの編集処理 ──

    /// <summary>
    /// 行追加の合成行（役職SEQ 未確定・その他は空）。表示専用のプレースホルダー。
    /// </summary>
    private JobPostListRow CreatePlaceholderRow() =>
        new() { 役職SEQ = JobPostSeq.Unset };

    /// <summary>
    /// 追加モードへ入る時の新規行。職位コードを 01→02→… の空き最小番号で自動採番して初期表示する。
    /// 採番できなければ空欄にする。
    /// </summary>
    private JobPostListRow PrepareNewEdit() =>
        new() { 役職SEQ = JobPostSeq.Unset, 役職コード = SuggestNextCode() };

    /// <summary>
    /// 値の変化検出キー。
    /// </summary>
    private string RowSignature(JobPostListRow r) =>
        $"{r.役職コード}|{r.役職名称}|{r.役職手当}";

    /// <summary>
    /// 行の検証。正規化したコードは行に書き戻す。
    /// </summary>
    private Task<IReadOnlyList<NsInlineEditError>> ValidateRowAsync(JobPostListRow buffer, bool isNew)
    {
        // Writes the canonical code back into the edit buffer before checking it, so the value
        // that was validated is the one committed.
        buffer.役職コード = JobPostValidation.CanonicalizeCode(buffer.役職コード);

        var errors = new List<NsInlineEditError>();

        // The range rule is applied only when EnforcesCodeRange says so; the other code checks
        // always run.
        var codeError = JobPostValidation.ValidateCode(buffer.役職コード, EnforcesCodeRange(buffer, isNew));
        // No check short-circuits, so one row can return code, name and allowance errors together,
        // each tied to its column's item id.
        if (codeError != null)
            errors.Add(new NsInlineEditError(codeError, CodeColumn));

        var nameError = JobPostValidation.ValidateName(buffer.役職名称);
        if (nameError != null)
            errors.Add(new NsInlineEditError(nameError, "JP0002"));

        var allowanceError = JobPostValidation.ValidateAllowance(buffer.役職手当);
        if (allowanceError != null)
            errors.Add(new NsInlineEditError(allowanceError, "JP0003"));

        // Validation is synchronous; the completed task only fits the grid's async delegate type.
        return Task.FromResult<IReadOnlyList<NsInlineEditError>>(errors);
    }

    /// <summary>
    /// コードの範囲を検証するか。新規行と、正規化後のコードが変更されている保存済み行に限る。
    /// </summary>
    private bool EnforcesCodeRange(JobPostListRow buffer, bool isNew)
    {
        // New rows are always range-checked.
        if (isNew) return true;
        var original = RowBySeq(SeqOf(buffer));
        // A buffer with no matching loaded row is handled like a new row and range-checked.
        if (original == null) return true;
        // Both sides are canonicalized before the ordinal compare. If a saved row's code is
        // unchanged after canonicalization, the range check is skipped, so editing only its name
        // or allowance is not blocked by a code that fails the range rule.
        return !string.Equals(
            JobPostValidation.CanonicalizeCode(original.役職コード),
            JobPostValidation.CanonicalizeCode(buffer.役職コード),
            StringComparison.Ordinal);
    }

    /// <summary>
    /// 新規行の職位コード既定値＝空き最小番号（01→02→…→99）。採番不能なら ""。
    /// </summary>
    private string SuggestNextCode()
    {
        // Codes already in use among active rows, canonicalized so they compare in the same form
        // as the candidates.
        var activeCodes = ActiveRows
            .Select(r => JobPostValidation.CanonicalizeCode(r.役職コード))
            .ToHashSet(StringComparer.Ordinal);

        // Tries 1 to 99 in order, and "00" formats each as two digits. For example, with "01",
        // "02" and "04" in use, n=3 gives "03". When all 99 are taken the loop ends and the method
        // returns "".
        for (var n = 1; n <= 99; n++)
        {
            var candidate = n.ToString("00");
            if (!activeCodes.Contains(candidate))
                return candidate;
        }
        return "";
    }

    // ── エクスポート ──────

    /// <summary>
    /// 選択行を Excel/CSV で出力する。
    /// </summary>
    protected override async Task<bool> ExportSelectedAsync(IReadOnlyList<JobPostListRow> rows)
    {
        // Export columns and their order; the headers use the displayed 職位 labels, not the 役職
        // property names.
        var def = new ExportDefinition<JobPostListRow>()
            .AddColumn("職位コード", x => x.役職コード)
            .AddColumn("職位名称", x => x.役職名称)
            .AddColumn("職位手当", x => x.役職手当);

        // The user picks the format; the bool result goes back to the base export flow.
        return await ExportService.ExportWithFormatChoiceAsync(
            rows,
            def,
            "職位コード一覧");
    }

    // ── インポート ──
    // 取込を確定したら即座に登録し取込結果を表示する。

    /// <summary>職位マスタの取込項目。</summary>
    private static readonly List<ImportMasterField> ImportFields = ImportFieldRules.Bind(
        JobPostValidation.ValidateImportField,
        [
            new ImportMasterField
            {
                // The code is the required import key. Its KeyCanonicalizer makes file keys
                // compare in the same canonical form as existing codes. The name is also required,
                // the allowance is optional, and Bind attaches ValidateImportField to all three
                // fields.
                Id = "役職コード",
                Label = "職位コード",
                Aliases = ["役職コード"],
                BindingRequirement = ImportBindingRequirement.Required,
                KeyCanonicalizer = JobPostValidation.CanonicalizeCode,
            },
            new ImportMasterField
            {
                Id = "役職名称",
                Label = "職位名称",
                Aliases = ["役職名称"],
                BindingRequirement = ImportBindingRequirement.Required,
            },
            new ImportMasterField { Id = "役職手当", Label = "職位手当", Aliases = ["役職手当"] },
        ]);

    /// <summary>
    /// 職位マスタの取込キー（「役職コード」1項目）。
    /// </summary>
    private static readonly IReadOnlyList<string> ImportKeyFieldIds = ["役職コード"];

    /// <summary>
    /// 取込対象テーブル（1件）。
    /// </summary>
    private static readonly List<ImportMasterTable> MasterTables =
    [
        new("職位コード", "役職マスタ", ImportFields),
    ];

    /// <summary>読み込み済みの職位の既存キー集合。</summary>
    private IReadOnlySet<string> ExistingImportKeys() =>
        ImportRowClassifier.BuildExistingKeys<JobPostListRow>(
            ImportFields,
            ImportKeyFieldIds,
            Rows,
            r => r.役職コード);

    /// <summary>
    /// インポートダイアログを開く（コマンドバーの「インポート」起点）。
    /// </summary>
    protected override async Task OpenImportModalAsync()
    {
        // Without a selected office no dialog opens; the user only sees a warning.
        if (EffectiveSeq is not { } officeSeq)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        // The same bridge is the dialog's CloseGuard and the modal's OnCancel, so a cancel from
        // the modal frame goes through the dialog's own close handling.
        var bridge = new NsModalDelegationBridge();
        // The modal's return value is discarded; the import is done in the OnImportConfirmed
        // callback. ExistingKeys is computed once, from Rows as loaded when the dialog opens.
        _ = await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 職位コード",
                ShowCloseButton = true,
                DialogFullCreated = true,
                ShowFooter = false,
                Width = "90vw",
                Height = "90vh",
                Icon = IconKey.ContentImportExport,
                OnCancel = bridge.RequestCancelAsync,
            },
            new Dictionary<string, object?>
            {
                [nameof(ImportMappingDialog.CloseGuard)] = bridge,
                [nameof(ImportMappingDialog.MasterTables)] = MasterTables,
                [nameof(ImportMappingDialog.KeyFieldIds)] = ImportKeyFieldIds,
                [nameof(ImportMappingDialog.ExistingKeys)] = ExistingImportKeys(),
                [nameof(ImportMappingDialog.OnImportConfirmed)] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleImportConfirmedAsync),
            });
    }

    /// <summary>
    /// 取込確定：整形・精査・登録。精査で不正が見つかった場合はエラーを表示して登録しない。
    /// </summary>
    private async Task HandleImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // The office is checked again because this callback runs later, when the user confirms,
        // not when the dialog opened.
        if (EffectiveSeq is not { } officeSeq)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        try
        {
            var conversionErrors = new List<ImportError>();
            // The table name must match the second argument of the MasterTables entry. Conversion
            // problems are gathered into conversionErrors and reported with the validation errors
            // below.
            var rows = ImportMapper.Map<JobPostImportRowDto>(
                args.FileData,
                args.BindPerTable["役職マスタ"],
                args.ChoicesPerTable.GetValueOrDefault("役職マスタ"),
                args.LinkPerTable.GetValueOrDefault("役職マスタ"),
                conversionErrors);

            // Only non-empty codes are canonicalized; empty ones stay empty so the required-field
            // check can report them.
            foreach (var rw in rows)
                if (!string.IsNullOrEmpty(rw.役職コード))
                    rw.役職コード = JobPostValidation.CanonicalizeCode(rw.役職コード);

            // Only the fields the user mapped are validated and then passed to the import, so
            // unmapped columns are left alone on existing rows.
            var boundFieldIds = args.BindPerTable["役職マスタ"].Keys.ToHashSet(StringComparer.Ordinal);

            // The file's data row numbers are passed so that errors point at rows in the source
            // file.
            var inlineErrors = ImportRowValidator.Validate(
                ImportFields, rows, args.FileData.DataRowNumbers(), boundFieldIds);

            // Both error lists merged and sorted by row; OrderBy is stable, so within one row
            // conversion errors come before validation errors.
            var prevalidationErrors = conversionErrors
                .Concat(inlineErrors)
                .OrderBy(e => e.Row)
                .ToList();

            // Any single error cancels the whole import: the dialog is told it failed, the errors
            // are shown, and nothing is registered.
            if (prevalidationErrors.Count > 0)
            {
                args.ReportValidationFailed(prevalidationErrors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(
                    MsgBox,
                    prevalidationErrors,
                    Logger,
                    "Galleno.Nsj009.JobPostImport");
                return;
            }

            // ── 実行（即時登録）：重複時は上書き ──
            var result = await JobPost.ImportAsync(rows, officeSeq.Value, DuplicateHandling.Overwrite, [.. boundFieldIds]);

            // The list is reloaded through LoadAsync, and the outcome is shown with the file's row
            // numbers.
            await ImportNotifier.ReloadAndNotifyAsync(
                result, LoadAsync, Snackbar, MsgBox, Logger, "Galleno.Nsj009.JobPostImport", "職位手当", args.FileData.DataRowNumbers());
        }
        catch (Exception ex)
        {
            // Any exception from mapping, validation, the service or the reload ends here as an
            // error snackbar and is not rethrown.
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    // ── 画面構成 ──

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page is rendered by hand. Sequence numbers must be unique across this method and the
        // fragments it calls: the grid area uses 20–49, the columns 50–92, and the reference
        // captures 93 and 94.
        builder.OpenComponent<GallenoMasterListShell>(0);
        builder.AddComponentParameter(1, "ActiveMenuId", MenuId);
        builder.AddComponentParameter(2, "Embedded", Embedded);
        builder.AddComponentParameter(3, "RootId", ListRootId);
        builder.AddComponentParameter(4, "ExecHostId", ExecHostId);
        builder.AddComponentParameter(5, "IsSelectMode", IsSelectMode);
        builder.AddComponentParameter(6, "Saving", Saving);
        builder.AddComponentParameter(7, "SearchText", SearchText);
        builder.AddComponentParameter(8, "SearchTextChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
        builder.AddComponentParameter(9, "SearchMode", SearchMode);
        builder.AddComponentParameter(10, "SearchModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, OnSearchModeChanged));
        builder.AddComponentParameter(11, "Modes", ModeDefinitions);
        builder.AddComponentParameter(12, "ActiveMode", Mode);
        builder.AddComponentParameter(13, "OnModeClick", EventCallback.Factory.Create<GallenoMasterListMode>(this, ToggleModeAsync));
        builder.AddComponentParameter(14, "AddDisabled", !EditEnabled);
        // Adding is allowed only when editing is enabled; the click enters the base's new-row
        // edit, which the grid seeds through PrepareNewEdit.
        builder.AddComponentParameter(15, "OnAdd", EventCallback.Factory.Create(this, BeginNewEditAsync));
        builder.AddComponentParameter(16, "OnCancelMode", EventCallback.Factory.Create(this, CancelMode));
        builder.AddComponentParameter(17, "OnExecute", EventCallback.Factory.Create(this, OnExportAsync));
        builder.AddComponentParameter(18, "ExecuteDisabled", ExecuteDisabled);
        // The grid area is passed as the shell's child content, so it is drawn inside the shell
        // layout.
        builder.AddAttribute(19, "ChildContent", (RenderFragment)BuildGridArea);
        // Keeps the shell instance in the base's Shell property.
        builder.AddComponentReferenceCapture(94, value => Shell = (GallenoMasterListShell)value);
        builder.CloseComponent();
    }

    private void BuildGridArea(RenderTreeBuilder builder)
    {
        // tabindex 0 lets the host div take keyboard focus. min-height:0 and flex:1 let the grid
        // fill the remaining height and scroll inside it instead of growing the page.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "id", GridHostId);
        builder.AddAttribute(22, "tabindex", "0");
        builder.AddAttribute(23, "class", "nsj009-grid-area");
        builder.AddAttribute(24, "style", "flex:1 1 auto; min-height:0; min-width:0; display:flex; flex-direction:column; outline:none;");
        builder.OpenComponent<NsInlineEditGrid<JobPostListRow>>(26);
        // The grid is fed DisplayRows from the base, not Rows.
        builder.AddComponentParameter(27, "Rows", DisplayRows);
        builder.AddComponentParameter(28, "HostId", "galleno-nsj009-host");
        builder.AddComponentParameter(29, "RecordCursor", true);
        // RowKeyOf gives each row a stable key, so the grid can keep selection and edit state
        // across re-renders.
        builder.AddComponentParameter(30, "RowKey", new Func<JobPostListRow, string>(RowKeyOf));
        builder.AddComponentParameter(31, "FixedHeader", true);
        builder.AddComponentParameter(32, "Height", "100%");
        builder.AddComponentParameter(33, "GridClass", GridClass);
        builder.AddComponentParameter(34, "MultiSelection", true);
        // Clicking a row does not toggle its selection; selection is multi-select and bound to
        // SelectedItems below.
        builder.AddComponentParameter(35, "SelectOnRowClick", false);
        builder.AddComponentParameter(36, "EditEnabled", EditEnabled);
        builder.AddComponentParameter(37, "CloneRow", new Func<JobPostListRow, JobPostListRow>(CloneRow));
        // The grid gets this page's row hooks: the placeholder, the new-row seed, the change
        // signature and validation. Commit and delete go to the base's handlers.
        builder.AddComponentParameter(38, "CreatePlaceholderRow", new Func<JobPostListRow>(CreatePlaceholderRow));
        builder.AddComponentParameter(39, "PrepareNewEdit", new Func<JobPostListRow>(PrepareNewEdit));
        builder.AddComponentParameter(40, "Signature", new Func<JobPostListRow, string>(RowSignature));
        builder.AddComponentParameter(41, "ValidateAsync", new Func<JobPostListRow, bool, Task<IReadOnlyList<NsInlineEditError>>>(ValidateRowAsync));
        builder.AddComponentParameter(42, "CommitAsync", new Func<NsInlineEditCommit<JobPostListRow>, Task<NsInlineEditCommitResult>>(CommitRowAsync));
        builder.AddComponentParameter(43, "DeleteAsync", new Func<JobPostListRow, Task<bool>>(DeleteRowAsync));
        builder.AddComponentParameter(44, "Loading", Loading);
        builder.AddComponentParameter(45, "LoadingProgressColor", Color.Primary);
        // Re-renders the page when the grid's edit state changes, so the shell's buttons and mode
        // stay in step with the grid.
        builder.AddComponentParameter(46, "OnEditStateChanged", EventCallback.Factory.Create(this, StateHasChanged));
        builder.AddComponentParameter(47, "SelectedItems", SelectedItems);
        builder.AddComponentParameter(48, "SelectedItemsChanged",
            EventCallback.Factory.Create<HashSet<JobPostListRow>>(this, value => SelectedItems = value));
        builder.AddAttribute(49, "ColumnDefinitions", (RenderFragment)BuildColumns);
        // Keeps the grid instance in the base's Grid property.
        builder.AddComponentReferenceCapture(93, value => Grid = (NsInlineEditGrid<JobPostListRow>)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
        // Code column: at most 2 characters, IME off, required and centered. The grid limits
        // input; ValidateRowAsync still checks each saved value.
        builder.OpenComponent<NsGridTextColumn<JobPostListRow>>(50);
        builder.AddComponentParameter(51, "ItemId", CodeColumn);
        builder.AddComponentParameter(52, "Title", "職位コード");
        builder.AddComponentParameter(53, "FieldName", "職位コード");
        builder.AddComponentParameter(54, "Get", new Func<JobPostListRow, string>(r => r.役職コード));
        builder.AddComponentParameter(55, "Set", new Action<JobPostListRow, string>((r, v) => r.役職コード = v));
        builder.AddComponentParameter(56, "MaxLength", (int?)2);
        builder.AddComponentParameter(57, "ImeMode", ImeMode.Disabled);
        builder.AddComponentParameter(58, "Tooltip", UiText.DigitsMaxTip(2));
        builder.AddComponentParameter(59, "Required", true);
        builder.AddComponentParameter(60, "Align", NsGridAlign.Center);
        builder.AddComponentParameter(61, "CssClass", "galleno-col-code");
        builder.AddComponentParameter(62, "HelpKey", "職位コード登録_職位コード");
        builder.AddComponentParameter(63, "HelpPage", HelpPage);
        builder.AddComponentParameter(64, "SortBy", new Func<JobPostListRow, object>(r => r.役職コード));
        builder.CloseComponent();

        builder.OpenComponent<NsGridTextColumn<JobPostListRow>>(66);
        builder.AddComponentParameter(67, "ItemId", "JP0002");
        builder.AddComponentParameter(68, "Title", "職位名称");
        builder.AddComponentParameter(69, "FieldName", "職位名称");
        builder.AddComponentParameter(70, "Get", new Func<JobPostListRow, string>(r => r.役職名称));
        builder.AddComponentParameter(71, "Set", new Action<JobPostListRow, string>((r, v) => r.役職名称 = v));
        // The 20-character limit on the name is counted in bytes, per LengthMode, not in
        // characters.
        builder.AddComponentParameter(72, "MaxLength", (int?)20);
        builder.AddComponentParameter(73, "LengthMode", NsTextLengthMode.Bytes);
        builder.AddComponentParameter(74, "ImeMode", ImeMode.On);
        builder.AddComponentParameter(75, "Required", true);
        builder.AddComponentParameter(76, "CssClass", "galleno-col-name");
        builder.AddComponentParameter(77, "HelpKey", "職位コード登録_職位名称");
        builder.AddComponentParameter(78, "HelpPage", HelpPage);
        builder.AddComponentParameter(79, "SortBy", new Func<JobPostListRow, object>(r => r.役職名称));
        builder.CloseComponent();

        builder.OpenComponent<NsGridYenColumn<JobPostListRow>>(81);
        builder.AddComponentParameter(82, "ItemId", "JP0003");
        builder.AddComponentParameter(83, "Title", "職位手当");
        builder.AddComponentParameter(84, "FieldName", "職位手当");
        builder.AddComponentParameter(85, "Get", new Func<JobPostListRow, int>(r => r.役職手当));
        builder.AddComponentParameter(86, "Set", new Action<JobPostListRow, int>((r, v) => r.役職手当 = v));
        // Up to 7 integer digits, which matches the 9999999 shown in the tooltip.
        builder.AddComponentParameter(87, "IntegerDigits", (int?)7);
        builder.AddComponentParameter(88, "Tooltip", UiText.AmountMaxTip(9999999));
        builder.AddComponentParameter(89, "HelpKey", "職位コード登録_職位手当");
        builder.AddComponentParameter(90, "HelpPage", HelpPage);
        builder.AddComponentParameter(91, "CssClass", "galleno-col-allow");
        // Sorting is by the numeric allowance, not its yen-formatted text.
        builder.AddComponentParameter(92, "SortBy", new Func<JobPostListRow, object>(r => r.役職手当));
        builder.CloseComponent();
    }
}
