/*
 * Implements the qualification master list page, where qualification code, name and allowance rows
 * for the selected office are edited inline in a grid, exported and imported. The inherited list
 * base drives listing, editing, deleting, export and import. This class supplies row identity,
 * canonicalization, search targets, the fetch and save calls to the qualification service, and the
 * three column definitions. Inline edits pass through ValidateRowAsync, which canonicalizes the
 * code and applies the range check only when EnforcesCodeRange requires it. An import runs from
 * OpenImportModalAsync through the mapping dialog to HandleImportConfirmedAsync, which maps,
 * canonicalizes and validates the rows, then imports and reloads; the static field, key and table
 * lists are shared by both steps.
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
using Lanletro.Domain.GALLENO.Services.Qualification;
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
/// 資格コード登録（<c>/galleno/nsj010</c>）。
/// 事業所単位で資格コード・資格名称・資格手当を一覧編集するマスター画面。
/// 一覧・編集・削除・出力・取込の共通制御は
/// <see cref="GallenoMasterListPageBase{TRow,TKey}"/> が担い、ここは列定義と資格固有の処理だけを持つ。
/// </summary>
[Route("/galleno/nsj010")]
public class GallenoNsj010Page : GallenoMasterListPageBase<QualificationListRow, QualificationSeq>
{
    /// <summary>資格コードの列 ItemId</summary>
    private const string CodeColumn = "QC0001";

    /// <summary>取込対象のフィールド定義（資格マスタ 1 表）。</summary>
    private static readonly List<ImportMasterField> ImportFields = ImportFieldRules.Bind(
        QualificationValidation.ValidateImportField,
        [
            new ImportMasterField
            {
                // The code field is the only one marked Required and the only one given a key
                // canonicalizer. That canonicalizer is CanonicalizeCode, the same function this
                // page applies to edited and imported codes.
                Id = "資格コード",
                Label = "資格コード",
                BindingRequirement = ImportBindingRequirement.Required,
                KeyCanonicalizer = QualificationValidation.CanonicalizeCode
            },
            new ImportMasterField
            {
                Id = "資格名称",
                Label = "資格名称",
                BindingRequirement = ImportBindingRequirement.Recommended
            },
            new ImportMasterField { Id = "資格手当", Label = "資格手当" }
        ]);

    /// <summary>
    /// This Id must match an Id in ImportFields. The same list goes to the dialog and to
    /// BuildExistingKeys, so both use the same key.
    /// </summary>
    private static readonly IReadOnlyList<string> ImportKeyFieldIds = ["資格コード"];

    /// <summary>
    /// The table name here must stay identical to the literal used to index BindPerTable,
    /// ChoicesPerTable and LinkPerTable in HandleImportConfirmedAsync.
    /// </summary>
    private static readonly List<ImportMasterTable> MasterTables = [new("資格コード", "資格マスタ", ImportFields)];

    /// <summary>
    /// Qualification is the one service used for fetching, batch saving and importing qualification
    /// rows.
    /// </summary>
    [Inject] private IQualificationService Qualification { get; set; } = null!;
    [Inject] private IExportService ExportService { get; set; } = null!;
    [Inject] private IImportBindingMapper ImportMapper { get; set; } = null!;
    [Inject] private INsModalService NsModal { get; set; } = null!;
    [Inject] private ILogger<GallenoNsj010Page> Logger { get; set; } = null!;

    /// <summary>メニュー ID。</summary>
    protected override string MenuId => "GALLENO_NSJ010";

    /// <summary>ヘルプのページキー。</summary>
    protected override string HelpPage => "NSJ010";

    protected override string DomId => "nsj010";

    protected override string GridBaseClass => "galleno-nsj010-grid ns-grid-sortui";

    /// <summary>
    /// Rows are identified by their sequence value; new rows carry QualificationSeq.Unset until
    /// they are saved.
    /// </summary>
    protected override QualificationSeq SeqOf(QualificationListRow row) => row.資格SEQ;

    protected override void SetSeq(QualificationListRow row, QualificationSeq seq) => row.資格SEQ = seq;

    protected override string CodeOf(QualificationListRow row) => row.資格コード;

    protected override string CodeColumnItemId => CodeColumn;

    /// <summary>
    /// Cloning is delegated to the row type, so the grid can edit a copy and leave the displayed
    /// row untouched until commit.
    /// </summary>
    protected override QualificationListRow CloneRow(QualificationListRow row) => row.Clone();

    /// <summary>
    /// 保存前の正規化。資格コードを正規化し、資格名称の前後の空白を除く。
    /// </summary>
    protected override void Canonicalize(QualificationListRow row)
    {
        // The code is canonicalized before saving, so the stored form matches the form used in
        // validation, in SuggestNextCode and in import.
        row.資格コード = QualificationValidation.CanonicalizeCode(row.資格コード);
        // Only the name is trimmed; the allowance is an int and needs no text cleanup.
        row.資格名称 = row.資格名称.Trim();
    }

    /// <summary>
    /// Only the three user-editable fields are copied, so the target row keeps its own sequence
    /// value.
    /// </summary>
    protected override void CopyEditableFields(QualificationListRow from, QualificationListRow to)
    {
        to.資格コード = from.資格コード;
        to.資格名称 = from.資格名称;
        to.資格手当 = from.資格手当;
    }

    /// <summary>
    /// Keyword search looks at the code and the name only; the allowance is not searchable.
    /// </summary>
    protected override IEnumerable<string?> FilterTargets(QualificationListRow row)
    {
        yield return row.資格コード;
        yield return row.資格名称;
    }

    protected override async Task<IReadOnlyList<QualificationListRow>> FetchRowsAsync(GallenoSeq officeSeq)
    {
        var list = await Qualification.GetListAsync(officeSeq);
        // Each service DTO becomes a grid row, and ToList materializes the result before the base
        // class receives it.
        return list.Select(QualificationListRow.FromDto).ToList();
    }

    protected override async Task<GallenoMasterSaveResult> SendSaveAsync(
        GallenoSeq officeSeq,
        IReadOnlyList<QualificationListRow> creates,
        IReadOnlyList<QualificationListRow> updates,
        IReadOnlyList<QualificationSeq> deletes)
    {
        // New rows and existing rows are converted by different factory methods, while deletions
        // are sent as bare sequence values in the same batch call.
        var result = await Qualification.SaveBatchAsync(
            officeSeq,
            creates.Select(QualificationBatchItem.FromNewRow).ToList(),
            updates.Select(QualificationBatchItem.FromExistingRow).ToList(),
            deletes);
        // The restored count from the service is passed through together with the created, updated
        // and deleted counts.
        return new GallenoMasterSaveResult(result.Created, result.Updated, result.Deleted, result.Restored);
    }

    protected override string EmptyExportMessage => "出力対象の資格がありません。";

    protected override string DeleteConfirmTarget => "資格";

    /// <summary>
    /// Placeholder rows carry only the Unset sequence and leave every editable field at its
    /// default.
    /// </summary>
    private QualificationListRow CreatePlaceholderRow() => new()
    {
        資格SEQ = QualificationSeq.Unset
    };

    /// <summary>
    /// A row started with the add action is prefilled with the next free three-digit code.
    /// </summary>
    private QualificationListRow PrepareNewEdit() => new()
    {
        資格SEQ = QualificationSeq.Unset,
        資格コード = SuggestNextCode()
    };

    /// <summary>行の変更検知シグネチャ（一覧の表示列で判定）。</summary>
    private string RowSignature(QualificationListRow r) => $"{r.資格コード}|{r.資格名称}|{r.資格手当}";

    /// <summary>
    /// All checks run synchronously, and the result is wrapped in a completed task to fit the
    /// grid's async delegate.
    /// </summary>
    private Task<IReadOnlyList<NsInlineEditError>> ValidateRowAsync(QualificationListRow buffer, bool isNew)
    {
        // The buffer itself is changed, so the grid keeps the canonical code and every later check
        // sees that form.
        buffer.資格コード = QualificationValidation.CanonicalizeCode(buffer.資格コード);
        var errors = new List<NsInlineEditError>();

        // The range check is switched on or off per row by EnforcesCodeRange; the other code
        // checks run every time.
        var codeError = QualificationValidation.ValidateCode(buffer.資格コード, EnforcesCodeRange(buffer, isNew));
        if (codeError is not null)
        {
            // Each error is tagged with the ItemId of its column as declared in BuildRenderTree;
            // QC0002 and QC0003 below are the name and allowance columns.
            errors.Add(new NsInlineEditError(codeError, CodeColumn));
        }

        var nameError = QualificationValidation.ValidateName(buffer.資格名称);
        if (nameError is not null)
        {
            errors.Add(new NsInlineEditError(nameError, "QC0002"));
        }

        var allowError = QualificationValidation.ValidateAllowance(buffer.資格手当);
        if (allowError is not null)
        {
            errors.Add(new NsInlineEditError(allowError, "QC0003"));
        }

        // Every check runs, so one row can report several errors at once; an empty list means the
        // row is valid.
        return Task.FromResult<IReadOnlyList<NsInlineEditError>>(errors);
    }

    /// <summary>
    /// 資格コードの範囲検査を適用するか。
    /// 新規行は常に適用し、既存行は正規化後のコードが現在値から変わった場合だけ適用する。
    /// </summary>
    private bool EnforcesCodeRange(QualificationListRow buffer, bool isNew)
    {
        if (isNew)
        {
            // A new row always gets the range check.
            return true;
        }

        // The saved row is looked up by sequence value. If none is found, the row counts as
        // changed and the range check is applied.
        var current = RowBySeq(SeqOf(buffer));
        // Both sides are canonicalized before the comparison. For example, a saved code of 012
        // edited to 013 is checked against the range, while an unchanged 012 is not. A row whose
        // stored code lies outside the range can therefore still have its name or allowance
        // edited.
        return current is null
            || !string.Equals(
                QualificationValidation.CanonicalizeCode(current.資格コード),
                QualificationValidation.CanonicalizeCode(buffer.資格コード),
                StringComparison.Ordinal);
    }

    /// <summary>
    /// 【行追加】直後の行に入れる次コード候補。
    /// 001 から順に、有効行で未使用の 3 桁コードを探す（正規化済みコードで照合）。
    /// 001〜999 がすべて使用済みなら空文字を返す。
    /// </summary>
    private string SuggestNextCode()
    {
        // Codes in use are taken from ActiveRows in canonical form and compared ordinally.
        var used = ActiveRows.Select(r => QualificationValidation.CanonicalizeCode(r.資格コード)).ToHashSet(StringComparer.Ordinal);

        // The search returns the lowest free code. For example, if 001, 002 and 004 are in use,
        // the loop returns 003.
        for (var n = 1; n <= 999; n++)
        {
            // The "000" format pads to three digits, so n = 7 gives 007.
            var candidate = n.ToString("000");
            if (!used.Contains(candidate))
            {
                return candidate;
            }
        }

        // When all of 001 to 999 are taken, the new row starts with an empty code.
        return string.Empty;
    }

    protected override async Task<bool> ExportSelectedAsync(IReadOnlyList<QualificationListRow> rows)
    {
        // The export headers use the same names as the import field Ids.
        var definition = new ExportDefinition<QualificationListRow>()
            .AddColumn("資格コード", x => x.資格コード)
            .AddColumn("資格名称", x => x.資格名称)
            .AddColumn("資格手当", x => x.資格手当);

        // The service asks the user to choose a file format; its boolean result is returned as is
        // to the base class.
        return await ExportService.ExportWithFormatChoiceAsync(rows, definition, "資格コード一覧");
    }

    /// <summary>既存データの取込キー集合（資格コード）。</summary>
    private IReadOnlySet<string> ExistingImportKeys() =>
        ImportRowClassifier.BuildExistingKeys(
            ImportFields,
            ImportKeyFieldIds,
            Rows,
            r => r.資格コード);

    /// <summary>
    /// 取込ボタン押下で取込モーダルを開く。事業所が未選択なら警告のみ。
    /// </summary>
    protected override async Task OpenImportModalAsync()
    {
        // Without an office there is nothing to import into, so the page only warns and opens no
        // dialog.
        if (EffectiveSeq is null)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        // The same bridge is passed as the modal's OnCancel handler and as the dialog's CloseGuard
        // parameter. A cancel from the modal's close button is therefore routed through the
        // dialog.
        var closeGuard = new NsModalDelegationBridge();
        // ExistingKeys is computed once, when the dialog opens. Rows that change later are not
        // reflected in it.
        await NsModal.ShowAsync<ImportMappingDialog>(
            new NsModalOptions
            {
                Title = "インポート — 資格コード",
                ShowCloseButton = true,
                DialogFullCreated = true,
                ShowFooter = false,
                Width = "90vw",
                Height = "90vh",
                Icon = IconKey.MdiPublishRounded,
                OnCancel = closeGuard.RequestCancelAsync
            },
            new Dictionary<string, object?>
            {
                ["CloseGuard"] = closeGuard,
                ["MasterTables"] = MasterTables,
                ["KeyFieldIds"] = ImportKeyFieldIds,
                ["ExistingKeys"] = ExistingImportKeys(),
                ["OnImportConfirmed"] = EventCallback.Factory.Create<ImportConfirmedArgs>(this, HandleImportConfirmedAsync)
            });
    }

    /// <summary>
    /// 取込モーダルの確定通知。取込行を変換・検査し、エラーがあれば報告して中止、
    /// なければ取込を実行して再読込・結果通知する。
    /// </summary>
    private async Task HandleImportConfirmedAsync(ImportConfirmedArgs args)
    {
        // The office is checked again when the import is confirmed, and the pattern captures its
        // value for the import call.
        if (EffectiveSeq is not { } seq)
        {
            Snackbar.Warning("事業所が選択されていません。");
            return;
        }

        // Any exception during mapping, validation, import or reload ends in a single
        // import-failed snackbar.
        try
        {
            var conversionErrors = new List<ImportError>();
            // Conversion problems are collected in conversionErrors instead of being thrown.
            // GetValueOrDefault yields the default when the table has no choices or links.
            var mappedRows = ImportMapper.Map<QualificationImportRowDto>(
                args.FileData,
                args.BindPerTable["資格マスタ"],
                args.ChoicesPerTable.GetValueOrDefault("資格マスタ"),
                args.LinkPerTable.GetValueOrDefault("資格マスタ"),
                conversionErrors);

            foreach (var row in mappedRows)
            {
                // Only non-empty codes are canonicalized; empty ones stay as they are for the
                // validator.
                if (!string.IsNullOrEmpty(row.資格コード))
                {
                    row.資格コード = QualificationValidation.CanonicalizeCode(row.資格コード);
                }
            }

            // Only the fields the user actually mapped are validated, and only those are passed on
            // to ImportAsync.
            var boundFieldIds = args.BindPerTable["資格マスタ"].Keys.ToHashSet(StringComparer.Ordinal);
            // Conversion errors and validation errors are merged and sorted by file row, so the
            // report reads top to bottom.
            var errors = conversionErrors
                .Concat(ImportRowValidator.Validate(ImportFields, mappedRows, args.FileData.DataRowNumbers(), boundFieldIds))
                .OrderBy(e => e.Row)
                .ToList();

            // Any error at all stops the import before the service is called.
            if (errors.Count > 0)
            {
                // The dialog is told about the failure first, and then the error list is shown in
                // a message box and logged under the import's log category.
                args.ReportValidationFailed(errors);
                await MsgBoxPresets.ShowImportValidationErrorsAsync(MsgBox, errors, Logger, "Galleno.Nsj010.QualificationImport");
                return;
            }

            // Duplicate codes are imported with overwrite handling, and the bound field Ids are
            // passed along with them.
            var result = await Qualification.ImportAsync(mappedRows, seq.Value, DuplicateHandling.Overwrite, [.. boundFieldIds]);
            // The page reloads through LoadAsync and then reports the result, using the file's
            // data row numbers for any per-row messages.
            await ImportNotifier.ReloadAndNotifyAsync(
                result,
                LoadAsync,
                Snackbar,
                MsgBox,
                Logger,
                "Galleno.Nsj010.QualificationImport",
                "資格手当",
                args.FileData.DataRowNumbers());
        }
        catch (Exception ex)
        {
            SnackbarPresets.ErrorImportFailed(Snackbar, ex);
        }
    }

    /// <summary>
    /// Builds the shell with the toolbar state and callbacks and places the editable grid inside
    /// it. The sequence numbers are constants that Blazor uses to diff renders, so each one must
    /// stay unique and keep its position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<GallenoMasterListShell>(0);
        __builder.AddComponentParameter(1, "ActiveMenuId", MenuId);
        __builder.AddComponentParameter(2, "Embedded", Embedded);
        __builder.AddComponentParameter(3, "RootId", ListRootId);
        __builder.AddComponentParameter(4, "ExecHostId", ExecHostId);
        __builder.AddComponentParameter(5, "IsSelectMode", IsSelectMode);
        __builder.AddComponentParameter(6, "Saving", Saving);
        __builder.AddComponentParameter(7, "SearchText", SearchText);
        __builder.AddComponentParameter(8, "SearchTextChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
        __builder.AddComponentParameter(9, "SearchMode", SearchMode);
        __builder.AddComponentParameter(10, "SearchModeChanged", EventCallback.Factory.Create<NsKeywordMode>(this, OnSearchModeChanged));
        __builder.AddComponentParameter(11, "Modes", ModeDefinitions);
        __builder.AddComponentParameter(12, "ActiveMode", Mode);
        __builder.AddComponentParameter(13, "OnModeClick", EventCallback.Factory.Create<GallenoMasterListMode>(this, ToggleModeAsync));
        // Adding is disabled whenever editing is not enabled.
        __builder.AddComponentParameter(14, "AddDisabled", !EditEnabled);
        __builder.AddComponentParameter(15, "OnAdd", EventCallback.Factory.Create(this, BeginNewEditAsync));
        __builder.AddComponentParameter(16, "OnCancelMode", EventCallback.Factory.Create(this, CancelMode));
        __builder.AddComponentParameter(17, "OnExecute", EventCallback.Factory.Create(this, OnExportAsync));
        __builder.AddComponentParameter(18, "ExecuteDisabled", ExecuteDisabled);
        // The shell's child content is a focusable flex container that hosts the grid.
        __builder.AddAttribute(19, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "id", GridHostId);
            // A tabindex of 0 lets the grid area take keyboard focus, and the inline style then
            // hides the focus outline.
            __builder2.AddAttribute(22, "tabindex", "0");
            __builder2.AddAttribute(23, "class", "nsj010-grid-area");
            __builder2.AddAttribute(24, "style", "flex:1 1 auto; min-height:0; min-width:0; display:flex; flex-direction:column; outline:none;");
            __builder2.AddAttribute(25, "b-02021xv776");
            __builder2.OpenComponent<NsInlineEditGrid<QualificationListRow>>(26);
            __builder2.AddComponentParameter(27, "Rows", DisplayRows);
            __builder2.AddComponentParameter(28, "HostId", "galleno-nsj010-host");
            __builder2.AddComponentParameter(29, "RecordCursor", true);
            // RowKeyOf comes from the base class and gives each row a stable key for rendering.
            __builder2.AddComponentParameter(30, "RowKey", (Func<QualificationListRow, string>)RowKeyOf);
            __builder2.AddComponentParameter(31, "FixedHeader", true);
            __builder2.AddComponentParameter(32, "Height", "100%");
            __builder2.AddComponentParameter(33, "GridClass", GridClass);
            __builder2.AddComponentParameter(34, "MultiSelection", true);
            // Multi-selection is on, but clicking a row does not change the selection.
            __builder2.AddComponentParameter(35, "SelectOnRowClick", false);
            __builder2.AddComponentParameter(36, "EditEnabled", EditEnabled);
            // These delegates connect the grid to this page's clone, placeholder, new-row,
            // signature, validation, commit and delete logic.
            __builder2.AddComponentParameter(37, "CloneRow", (Func<QualificationListRow, QualificationListRow>)CloneRow);
            __builder2.AddComponentParameter(38, "CreatePlaceholderRow", (Func<QualificationListRow>)CreatePlaceholderRow);
            __builder2.AddComponentParameter(39, "PrepareNewEdit", (Func<QualificationListRow>)PrepareNewEdit);
            __builder2.AddComponentParameter(40, "Signature", (Func<QualificationListRow, string>)RowSignature);
            __builder2.AddComponentParameter(41, "ValidateAsync", (Func<QualificationListRow, bool, Task<IReadOnlyList<NsInlineEditError>>>)ValidateRowAsync);
            __builder2.AddComponentParameter(42, "CommitAsync", (Func<NsInlineEditCommit<QualificationListRow>, Task<NsInlineEditCommitResult>>)CommitRowAsync);
            __builder2.AddComponentParameter(43, "DeleteAsync", (Func<QualificationListRow, Task<bool>>)DeleteRowAsync);
            __builder2.AddComponentParameter(44, "Loading", Loading);
            __builder2.AddComponentParameter(45, "LoadingProgressColor", Color.Primary);
            // Changes to the grid's edit state trigger a re-render of the page.
            __builder2.AddComponentParameter(46, "OnEditStateChanged", EventCallback.Factory.Create(this, StateHasChanged));
            __builder2.AddComponentParameter(47, "SelectedItems", base.SelectedItems);
            // The selection is bound in both directions: the grid reads SelectedItems and writes
            // changes back to the base property.
            __builder2.AddComponentParameter(48, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<QualificationListRow>>(this, __value => base.SelectedItems = __value));
            __builder2.AddAttribute(49, "ColumnDefinitions", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<NsGridTextColumn<QualificationListRow>>(50);
                __builder3.AddComponentParameter(51, "ItemId", CodeColumn);
                __builder3.AddComponentParameter(52, "Title", "資格コード");
                __builder3.AddComponentParameter(53, "FieldName", "資格コード");
                __builder3.AddComponentParameter(54, "Get", (Func<QualificationListRow, string?>)(r => r.資格コード));
                __builder3.AddComponentParameter(55, "Set", (Action<QualificationListRow, string?>)((r, v) => r.資格コード = v!));
                // The three-character limit matches the three-digit codes produced by
                // SuggestNextCode.
                __builder3.AddComponentParameter(56, "MaxLength", (int?)3);
                __builder3.AddComponentParameter(57, "ImeMode", ImeMode.Off);
                __builder3.AddComponentParameter(58, "Tooltip", UiText.DigitsMaxTip(3));
                __builder3.AddComponentParameter(59, "Required", true);
                __builder3.AddComponentParameter(60, "Align", NsGridAlign.Center);
                __builder3.AddComponentParameter(61, "CssClass", "galleno-col-code");
                __builder3.AddComponentParameter(62, "HelpKey", "資格コード登録_資格コード");
                __builder3.AddComponentParameter(63, "HelpPage", HelpPage);
                __builder3.AddComponentParameter(64, "SortBy", (Func<QualificationListRow, object?>)(r => r.資格コード));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(65, "\r\n\r\n                ");
                __builder3.OpenComponent<NsGridTextColumn<QualificationListRow>>(66);
                __builder3.AddComponentParameter(67, "ItemId", "QC0002");
                __builder3.AddComponentParameter(68, "Title", "資格名称");
                __builder3.AddComponentParameter(69, "FieldName", "資格名称");
                __builder3.AddComponentParameter(70, "Get", (Func<QualificationListRow, string?>)(r => r.資格名称));
                __builder3.AddComponentParameter(71, "Set", (Action<QualificationListRow, string?>)((r, v) => r.資格名称 = v!));
                // The name limit of 30 is counted in bytes because LengthMode is set to Bytes.
                __builder3.AddComponentParameter(72, "MaxLength", (int?)30);
                __builder3.AddComponentParameter(73, "LengthMode", NsTextLengthMode.Bytes);
                __builder3.AddComponentParameter(74, "ImeMode", ImeMode.On);
                __builder3.AddComponentParameter(75, "Required", true);
                __builder3.AddComponentParameter(76, "CssClass", "galleno-col-name");
                __builder3.AddComponentParameter(77, "HelpKey", "資格コード登録_資格名称");
                __builder3.AddComponentParameter(78, "HelpPage", HelpPage);
                __builder3.AddComponentParameter(79, "SortBy", (Func<QualificationListRow, object?>)(r => r.資格名称));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(80, "\r\n\r\n                ");
                __builder3.OpenComponent<NsGridYenColumn<QualificationListRow>>(81);
                __builder3.AddComponentParameter(82, "ItemId", "QC0003");
                __builder3.AddComponentParameter(83, "Title", "資格手当");
                __builder3.AddComponentParameter(84, "FieldName", "資格手当");
                __builder3.AddComponentParameter(85, "Get", (Func<QualificationListRow, int>)(r => r.資格手当));
                __builder3.AddComponentParameter(86, "Set", (Action<QualificationListRow, int>)((r, v) => r.資格手当 = v));
                // Seven integer digits match the maximum of 9999999 shown in the tooltip.
                __builder3.AddComponentParameter(87, "IntegerDigits", (int?)7);
                __builder3.AddComponentParameter(88, "Tooltip", UiText.AmountMaxTip(9999999));
                __builder3.AddComponentParameter(89, "HelpKey", "資格コード登録_資格手当");
                __builder3.AddComponentParameter(90, "HelpPage", HelpPage);
                __builder3.AddComponentParameter(91, "CssClass", "galleno-col-allow");
                __builder3.AddComponentParameter(92, "SortBy", (Func<QualificationListRow, object?>)(r => r.資格手当));
                __builder3.CloseComponent();
            }));
            // The grid reference is stored in Grid so the base class can work with the live grid.
            __builder2.AddComponentReferenceCapture(93, __value => Grid = (NsInlineEditGrid<QualificationListRow>)__value);
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        // The shell reference is captured in the same way, into Shell.
        __builder.AddComponentReferenceCapture(94, __value => Shell = (GallenoMasterListShell)__value);
        __builder.CloseComponent();
    }
}
