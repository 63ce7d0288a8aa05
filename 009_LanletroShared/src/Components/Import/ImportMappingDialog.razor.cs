/*
 * Runs a four-step import wizard inside one dialog: choosing a file, binding file columns to
 * master fields, choosing values for kubun fields, and a final review. The current step is held in
 * _phase, and every move goes through SetPhase, which also sends a matching title through the
 * cascaded UpdateDialogTitle callback. BuildRenderTree renders the screen component for the
 * current phase. That screen reports back through callbacks such as OnFileLoaded and OnNext, whose
 * handlers update the shared state (_fileData, _bindPerTable, _choices, _excludedRows) and then
 * pick the next phase. The review step checks required bindings, passes the selected rows and
 * choices to OnImportConfirmed, and closes only if the parent did not mark the result as failed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.CodeMaster;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Shared.Components.Import;

/// <summary>
/// Excel/CSV 取込ウィザード全体を司る <c>NsModal</c> 用ダイアログ本体。
/// 取込ファイル選択画面（<see cref="ImportStartScreen"/>）→ 項目結付画面（<see cref="ImportMappingScreen"/>）→
/// 区分データ選択画面（<see cref="ImportWizardScreen"/>）→ 取込内容確認画面（<see cref="ImportDoneScreen"/>）を
/// 順に表示し、最終確認で親へ <see cref="OnImportConfirmed"/> を呼び出す。
/// </summary>
public class ImportMappingDialog : ComponentBase
{
    /// <summary>
    /// The declaration order File, Mapping, Wizard, Done matches the step indexes 0 to 3 that
    /// BuildSteps and IsStepClickable use.
    /// </summary>
    private ImportPhase _phase;
    private ImportHeadMode _headMode;
    /// <summary>
    /// Position in _kubunFields of the kubun field shown on the wizard screen. It is reset to 0
    /// each time the wizard is entered from the mapping step or the stepper.
    /// </summary>
    private int _wizardIndex;
    /// <summary>
    /// Set by the review screen's OnCellEdited and cleared only when a file is loaded again. While
    /// it is true, cancelling or closing first asks for confirmation.
    /// </summary>
    private bool _hasCellEdits;
    /// <summary>
    /// Kept here, outside the mapping screen, so column widths the user drags survive moving to
    /// other steps and back. Null means no width has been reported yet.
    /// </summary>
    private double? _mappingNameColumnWidthRem;

    /// <summary>
    /// Used only to close the dialog, through Cancel, both on cancel and after a successful
    /// confirm.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>ダイアログのタイトルを更新するためのコールバック（<c>NsModal</c> から渡される）。</summary>
    [CascadingParameter(Name = "NsModalUpdateTitle")]
    private Action<string> UpdateDialogTitle { get; set; } = default!;

    /// <summary>
    /// Shows the discard confirmation, the unbound-field error and the kubun option load error.
    /// </summary>
    [Inject] private IMessageBoxService MessageBox { get; set; } = default!;

    /// <summary>取込内容確認画面で区分セルの選択肢を読み込むサービス。</summary>
    [Inject] private IKubunLoader KubunLoader { get; set; } = default!;

    /// <summary>取込確認が通った時に呼ぶコールバック。</summary>
    [Parameter] public EventCallback<ImportConfirmedArgs> OnImportConfirmed { get; set; }

    /// <summary>
    /// 既存行の業務キー値の集合。取込行を既存行と新規行に分ける時に突合する。
    /// </summary>
    [Parameter] public IReadOnlySet<string> ExistingKeys { get; set; } = default!;

    /// <summary>
    /// ダイアログを閉じる前の確認コールバックを載せた受け渡し箱。
    /// </summary>
    [Parameter] public NsModalDelegationBridge? CloseGuard { get; set; }

    /// <summary>
    /// May be empty; ResolvedTables then builds a single table from MasterName and MasterFields.
    /// </summary>
    [Parameter] public List<ImportMasterTable> MasterTables { get; set; } = new();

    [Parameter] public List<ImportMasterField> MasterFields { get; set; } = new();

    [Parameter] public string MasterName { get; set; } = "";

    /// <summary>
    /// Passed to the row classifier and the mapping screen to decide which bound fields make up a
    /// row's business key.
    /// </summary>
    [Parameter] public IReadOnlyList<string> KeyFieldIds { get; set; } = Array.Empty<string>();

    private string _fileName = "";
    /// <summary>
    /// Starting row chosen on the file screen. It is handed back to that screen so the choice is
    /// shown again when the user returns.
    /// </summary>
    private int _startRow = 1;
    private ImportFileData _fileData = new();
    /// <summary>
    /// Outer key is the table's MasterKey; the inner dictionary is keyed by field Id. Field Ids
    /// must be unique across tables, because FlatBindAll merges the inner dictionaries with
    /// ToDictionary, which throws on a duplicate key.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _bindPerTable = new();
    private Dictionary<string, Dictionary<string, List<ImportLink>>> _linkPerTable = new();
    /// <summary>
    /// Kubun fields that the wizard walks through in order, each paired with the MasterKey of its
    /// table so the right table binding can be looked up.
    /// </summary>
    private List<(string MasterKey, ImportMasterField Field)> _kubunFields = new();
    /// <summary>
    /// Wizard results keyed by field Id. They are not cleared when a file is reloaded, so earlier
    /// choices stay for fields with the same Id.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _choices = new();
    private Dictionary<string, Dictionary<string, string>> _choiceLabels = new();
    private List<ImportError> _doneErrors = new();
    /// <summary>
    /// Zero-based indexes into _fileData.Rows. The mapping and review screens receive this same set
    /// instance.
    /// </summary>
    private HashSet<int> _excludedRows = new();
    private readonly Dictionary<int, double> _mappingDataColumnWidthsRem = new();
    /// <summary>
    /// Successful option loads keyed by field Id; failed loads are not stored.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<CodeMasterOptionDto>> _kubunOptionCache = new();

    private void HandleNameColumnWidthChanged(double rem)
        => _mappingNameColumnWidthRem = rem;

    private void HandleDataColumnWidthChanged((int Column, double Rem) width)
        => _mappingDataColumnWidthsRem[width.Column] = width.Rem;

    private async Task HandleCancel()
    {
        // If the user declines to discard cell edits, the dialog stays open.
        if (!await ConfirmDiscardCellEditsAsync())
            return;
        MudDialog.Cancel();
    }

    /// <summary>
    /// 閉じる操作の前に、セル編集があるか確かめて尋ねる。編集がなければ尋ねず進める。
    /// </summary>
    private Task<bool> ConfirmDiscardCellEditsAsync()
        => _hasCellEdits
            ? MsgBoxPresets.ConfirmDiscardChanges(MessageBox)
            : Task.FromResult(true);

    private void HandleCellEdited()
        => _hasCellEdits = true;

    /// <summary>
    /// 単一表取込の場合は <see cref="MasterTables"/> が空なので、<see cref="MasterName"/>・
    /// <see cref="MasterFields"/> から 1 件を補う。
    /// </summary>
    private List<ImportMasterTable> ResolvedTables =>
        MasterTables.Count > 0
            ? MasterTables
            : new List<ImportMasterTable>
            {
                new(MasterName, MasterName, MasterFields),
            };

    /// <summary>ダイアログに出す表示名（1 表取込なら表の名前、複数取込なら括り名）。</summary>
    private string DisplayName =>
        ResolvedTables.Count == 1 ? ResolvedTables[0].TableName : MasterName;

    /// <summary>
    /// ダイアログを開いた時点で、閉じる操作の確認先をこの本体へ向ける。
    /// </summary>
    protected override void OnInitialized()
    {
        // Setting the phase here also sets the first dialog title.
        SetPhase(ImportPhase.File);
        if (CloseGuard is not null)
        {
            // Hands the same discard check to the bridge, so whoever holds CloseGuard can ask
            // before closing.
            CloseGuard.CancelRequested = ConfirmDiscardCellEditsAsync;
        }
    }

    private void SetPhase(ImportPhase phase)
    {
        _phase = phase;
        var title = phase switch
        {
            ImportPhase.File => $"{DisplayName} — 取込ファイル選択",
            ImportPhase.Mapping => $"{DisplayName} — 取込データ項目結付",
            ImportPhase.Wizard => $"{DisplayName} — 区分データ選択",
            ImportPhase.Done => "取込内容確認",
            _ => DisplayName,
        };
        // Null-conditional, so a missing cascaded title callback is skipped instead of throwing.
        UpdateDialogTitle?.Invoke(title);
    }

    private void HandleFileLoaded((string FileName, ImportFileData Data, ImportHeadMode HeadMode, int StartRow) args)
    {
        _fileName = args.FileName;
        _fileData = args.Data;
        _headMode = args.HeadMode;
        _startRow = args.StartRow;
        // A new file replaces the data, so earlier cell edits, review errors and row exclusions no
        // longer apply and are reset.
        _hasCellEdits = false;
        _doneErrors = new List<ImportError>();
        _excludedRows = [];

        // ファイルを読み込み直すたびに、列名から項目結付を自動で作り直す。
        _bindPerTable = ResolvedTables.ToDictionary(t => t.MasterKey, t => AutoMatch(t.Fields, args.Data));
        // Links start empty for every table; only the mapping screen fills them.
        _linkPerTable = ResolvedTables.ToDictionary(t => t.MasterKey, _ => new Dictionary<string, List<ImportLink>>());
        SetPhase(ImportPhase.Mapping);
    }

    private void HandleFileChange()
    {
        // Keeps the current bindings; they are rebuilt only if a new file is actually loaded.
        SetPhase(ImportPhase.File);
    }

    private void HandleFileNext()
    {
        // Used when the file screen moves on without loading a new file, so the existing bindings
        // and links are reused unchanged.
        SetPhase(ImportPhase.Mapping);
    }

    /// <summary>
    /// Only earlier steps are clickable, and index 3 never is. Example: in Done with no kubun
    /// fields, indexes 0 and 1 are clickable but 2 is not, because the wizard has nothing to show.
    /// </summary>
    private bool IsStepClickable(int index) => index switch
    {
        0 => _phase != ImportPhase.File,
        1 => _phase is ImportPhase.Wizard or ImportPhase.Done,
        2 => _phase == ImportPhase.Done && _kubunFields.Count > 0,
        _ => false,
    };

    private void NavigateToStep(int index)
    {
        // Every step element gets an onclick handler, so this guard is what blocks clicks on the
        // current or later steps.
        if (!IsStepClickable(index))
            return;
        switch (index)
        {
            case 0: SetPhase(ImportPhase.File); break;
            case 1: SetPhase(ImportPhase.Mapping); break;
            // Re-entering the wizard always starts again at the first kubun field.
            case 2: _wizardIndex = 0; SetPhase(ImportPhase.Wizard); break;
        }
    }

    private void HandleMappingNext((Dictionary<string, Dictionary<string, string>> Bind, Dictionary<string, Dictionary<string, List<ImportLink>>> Link) args)
    {
        _bindPerTable = args.Bind;
        _linkPerTable = args.Link;
        // Errors from an earlier confirm no longer match the new bindings.
        _doneErrors = [];

        // 結付済みで値が 1 つ以上ある区分項目だけを区分選択の対象にする。
        _kubunFields = ResolvedTables
            .SelectMany(t => t.Fields
                .Where(f => f.IsKubun
                    && _bindPerTable.TryGetValue(t.MasterKey, out var m)
                    && m.ContainsKey(f.Id)
                    && ImportColumnValues.HasAny(_fileData, m, f.Id))
                .Select(f => (t.MasterKey, Field: f)))
            .ToList();

        // 区分対象の項目が 1 つもなければ、区分選択画面を飛ばして取込内容確認へ進む。
        if (_kubunFields.Count > 0)
        {
            _wizardIndex = 0;
            SetPhase(ImportPhase.Wizard);
            return;
        }
        SetPhase(ImportPhase.Done);
    }

    private void HandleWizardNext(ImportWizardResult result)
    {
        // Results are stored per field Id, so going back and forward again overwrites the earlier
        // entry instead of adding a second one.
        var field = _kubunFields[_wizardIndex].Field;
        _choices[field.Id] = result.Choices;
        _choiceLabels[field.Id] = result.Labels;
        // Example: with three kubun fields, Next at index 0 or 1 advances the index, and Next at
        // index 2 moves to Done.
        if (_wizardIndex < _kubunFields.Count - 1)
        {
            _wizardIndex++;
        }
        else
        {
            SetPhase(ImportPhase.Done);
        }
    }

    private void HandleWizardBack()
    {
        if (_wizardIndex > 0)
        {
            // Moves to the previous kubun field; its saved choices are passed back in through the
            // Choices parameter.
            _wizardIndex--;
        }
        else
        {
            // 最初の区分選択から戻る時は、項目結付画面へ戻る。
            SetPhase(ImportPhase.Mapping);
        }
    }

    /// <summary>取込内容確認画面から項目結付画面へ戻る。</summary>
    private void HandleDoneBack()
    {
        // Goes to Mapping, not the wizard, even when kubun fields exist; HandleMappingNext then
        // recomputes the kubun list.
        SetPhase(ImportPhase.Mapping);
    }

    /// <summary>
    /// 取込内容を確定する。必須項目が結付されていなければエラーを出して止め、
    /// 結付済みなら親へ確定内容を渡し、失敗した時はエラー一覧を画面に残す。
    /// </summary>
    private async Task HandleDoneConfirm()
    {
        // The census takes the current exclusions into account, so excluding all new rows can
        // change which fields count as required.
        var census = CurrentCensus(_excludedRows);
        // Fields that MissingAlways also reports are removed with Except, so only fields returned
        // by MissingRequired and not by MissingAlways block confirmation here.
        var unbound = ImportBindingGate.MissingRequired(AllFields, census.HasNewRows, IsBoundFlat, IsLockedFlat)
            .Except(ImportBindingGate.MissingAlways(AllFields, IsBoundFlat, IsLockedFlat))
            .ToList();
        if (unbound.Count > 0)
        {
            await MessageBox.Error(
                MsgText.ImportInsertBindingRequiredUnbound(census.KeysBound ? census.NewCount : SelectedRowCount()),
                "エラー",
                new MessageBoxOptions { Detail = new MarkupString(ImportFailureDetail.ForUnboundRequiredFields(unbound)) });
            return;
        }

        // Bindings and links are passed per table, but choices are regrouped per table by
        // ChoicesPerTable.
        var args = new ImportConfirmedArgs(BuildSelectedFileData(), _headMode, _bindPerTable, _linkPerTable, ChoicesPerTable());
        await OnImportConfirmed.InvokeAsync(args);
        // The outcome is read back from the same args instance after the parent's callback has
        // finished, so the parent reports failure by setting Failed and ValidationErrors on it.
        if (args.Failed)
        {
            // The errors stay on the review screen, which receives _doneErrors on the next render.
            _doneErrors = args.ValidationErrors.ToList();
            return;
        }

        _doneErrors = [];
        MudDialog.Cancel();
    }

    private List<ImportMasterField> AllFields =>
        ResolvedTables.SelectMany(t => t.Fields).ToList();

    /// <summary>
    /// Only fields that have a saved wizard result appear. A table whose fields have none gets an
    /// empty inner dictionary, not a missing entry.
    /// </summary>
    private Dictionary<string, Dictionary<string, Dictionary<string, string>>> ChoicesPerTable()
        => ResolvedTables.ToDictionary(
            t => t.MasterKey,
            t => t.Fields
                .Where(f => _choices.ContainsKey(f.Id))
                .ToDictionary(f => f.Id, f => _choices[f.Id]));

    private Dictionary<string, string> FlatBindAll =>
        _bindPerTable.Values
            .SelectMany(d => d)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

    /// <summary>
    /// 項目が結付済みかを返す。子項目は親が結付済みなら、親項目は子がすべて結付済みなら結付済みとみなす。
    /// </summary>
    private bool IsBoundFlat(ImportMasterField field)
    {
        // FlatBindAll rebuilds the merged dictionary on each read, so it is read once and reused
        // here.
        var bind = FlatBindAll;
        if (bind.ContainsKey(field.Id))
            return true;
        if (field.IsChild && field.ParentId != null && bind.ContainsKey(field.ParentId))
            return true;
        if (field.IsParent)
        {
            var children = AllFields.Where(f => f.IsChild && f.ParentId == field.Id).ToList();
            if (children.Count > 0 && children.All(f => bind.ContainsKey(f.Id)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// 親子の一方が結付済みのため、もう一方を結付できない項目かを返す。
    /// </summary>
    private bool IsLockedFlat(ImportMasterField field)
    {
        var bind = FlatBindAll;
        if (field.IsChild && field.ParentId != null)
            return bind.ContainsKey(field.ParentId);
        return field.IsParent
            && AllFields.Any(f => f.IsChild && f.ParentId == field.Id && bind.ContainsKey(f.Id));
    }

    private ImportRowCensus CurrentCensus(IReadOnlySet<int> excludedRows)
        => ImportRowClassifier.Classify(_fileData, FlatBindAll, KeyFieldIds, ExistingKeys, excludedRows, AllFields);

    /// <summary>
    /// Assumes every excluded index refers to an existing row; the count is a plain subtraction.
    /// </summary>
    private int SelectedRowCount()
        => _fileData.Rows.Count - _excludedRows.Count;

    /// <summary>除外した行を除いた取込データを作る。除外がなければ元のデータをそのまま返す。</summary>
    private ImportFileData BuildSelectedFileData()
    {
        if (_excludedRows.Count == 0)
            return _fileData;

        // Example: five rows with rows 1 and 3 excluded keeps indexes 0, 2 and 4.
        var kept = Enumerable.Range(0, _fileData.Rows.Count)
            .Where(i => !_excludedRows.Contains(i))
            .ToList();
        return new ImportFileData
        {
            Columns = _fileData.Columns,
            Rows = kept.Select(i => _fileData.Rows[i]).ToList(),
            RowNumbers = kept.Select(_fileData.RowNumberAt).ToList(),
            FirstDataRowNumber = _fileData.FirstDataRowNumber,
        };
    }

    private Dictionary<string, List<ImportLink>> FlatLinkAll =>
        _linkPerTable.Values
            .SelectMany(d => d)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

    /// <summary>区分項目の選択肢を読み込む。一度読んだ項目は覚えておき、読み込めなければ知らせて空を返す。</summary>
    private async Task<IReadOnlyList<CodeMasterOptionDto>> LoadKubunOptionsAsync(ImportMasterField field)
    {
        // A cached list is reused for every later cell of the same field.
        if (_kubunOptionCache.TryGetValue(field.Id, out var cached))
            return cached;
        try
        {
            // The assignment expression both fills the cache and returns the loaded list.
            return _kubunOptionCache[field.Id] = await KubunLoader.LoadAsync(field);
        }
        catch
        {
            // Nothing is cached on failure, so selecting a cell again retries the load, as the
            // message tells the user.
            await MessageBox.Error("区分の選択肢を取得できませんでした。通信の状態を確認してから、もう一度セルを選択してください。", "エラー", null);
            return Array.Empty<CodeMasterOptionDto>();
        }
    }

    private List<ImportPreviewColumn> FlatPreviewColumns =>
        ResolvedTables.SelectMany(t => t.PreviewColumns).ToList();

    /// <summary>
    /// Example: in Wizard, current is 2, so steps 0 and 1 are done, step 2 is active and step 3 is
    /// pending.
    /// </summary>
    private List<StepInfo> BuildSteps()
    {
        var current = _phase switch
        {
            ImportPhase.File => 0,
            ImportPhase.Mapping => 1,
            ImportPhase.Wizard => 2,
            ImportPhase.Done => 3,
            _ => 0,
        };
        return new[] { "ファイル選択", "項目結付", "区分設定", "取込内容確認" }
            .Select((label, i) =>
            {
                var done = i < current;
                var active = i == current;
                var css = done ? "import-step--done" : active ? "import-step--active" : "import-step--pending";
                return new StepInfo(label, done, css);
            })
            .ToList();
    }

    internal static Dictionary<string, string> AutoMatch(List<ImportMasterField> masterFields, ImportFileData data)
        => ImportBindingMapper.MatchColumns(masterFields, data);

    /// <summary>
    /// Sequence numbers are fixed literals, including inside the loop, so the renderer matches the
    /// same elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "import-dialog-root");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "import-stepper");
        var steps = BuildSteps();
        for (var i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            var isLast = i == steps.Count - 1;
            // A per-iteration copy is needed because the lambda would otherwise capture the shared
            // loop variable i and see its final value.
            var stepIndex = i;
            var clickable = IsStepClickable(stepIndex);
            builder.OpenElement(4, "div");
            // The clickable class only changes the look; clicks are filtered in NavigateToStep.
            builder.AddAttribute(5, "class", "import-step " + step.Css + " " + (clickable ? "import-step--clickable" : ""));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToStep(stepIndex)));
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "import-step-circle");
            if (step.Done)
            {
                // A completed step shows a check mark instead of its number, which is the
                // one-based i + 1.
                builder.AddMarkupContent(9, "<span>✓</span>");
            }
            else
            {
                builder.OpenElement(10, "span");
                builder.AddContent(11, i + 1);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "import-step-label");
            builder.AddContent(14, step.Label);
            builder.CloseElement();
            builder.CloseElement();
            if (!isLast)
            {
                builder.OpenElement(15, "div");
                // The connector after a completed step is drawn as done.
                builder.AddAttribute(16, "class", "import-step-line " + (step.Done ? "import-step-line--done" : ""));
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "import-dialog-content");
        if (_phase == ImportPhase.File)
        {
            builder.OpenComponent<ImportStartScreen>(19);
            // An empty file name is passed as null, meaning no file has been loaded yet.
            builder.AddComponentParameter(20, "CurrentFileName", string.IsNullOrEmpty(_fileName) ? null : _fileName);
            builder.AddComponentParameter(21, "CurrentStartRow", _startRow);
            builder.AddComponentParameter(22, "CurrentHeadMode", _headMode);
            builder.AddComponentParameter(23, "HasCellEdits", _hasCellEdits);
            builder.AddComponentParameter(24, "OnFileLoaded",
                EventCallback.Factory.Create<(string, ImportFileData, ImportHeadMode, int)>(this, HandleFileLoaded));
            builder.AddComponentParameter(25, "OnNext", EventCallback.Factory.Create(this, HandleFileNext));
            builder.AddComponentParameter(26, "OnCancel", EventCallback.Factory.Create(this, HandleCancel));
            builder.CloseComponent();
        }
        else if (_phase == ImportPhase.Mapping)
        {
            builder.OpenComponent<ImportMappingScreen>(27);
            builder.AddComponentParameter(28, "MasterName", DisplayName);
            builder.AddComponentParameter(29, "MasterTables", ResolvedTables);
            builder.AddComponentParameter(30, "BindPerTable", _bindPerTable);
            builder.AddComponentParameter(31, "LinkPerTable", _linkPerTable);
            builder.AddComponentParameter(32, "FileData", _fileData);
            builder.AddComponentParameter(33, "FileName", _fileName);
            builder.AddComponentParameter(34, "HeadMode", _headMode);
            builder.AddComponentParameter(35, "KeyFieldIds", KeyFieldIds);
            builder.AddComponentParameter(36, "ExistingKeys", ExistingKeys);
            builder.AddComponentParameter(37, "ExcludedRows", _excludedRows);
            builder.AddComponentParameter(38, "NameColumnWidthRem", _mappingNameColumnWidthRem);
            builder.AddComponentParameter(39, "DataColumnWidthsRem", _mappingDataColumnWidthsRem);
            builder.AddComponentParameter(40, "OnNameColumnWidthChanged",
                EventCallback.Factory.Create<double>(this, HandleNameColumnWidthChanged));
            builder.AddComponentParameter(41, "OnDataColumnWidthChanged",
                EventCallback.Factory.Create<(int, double)>(this, HandleDataColumnWidthChanged));
            builder.AddComponentParameter(42, "OnFileChange", EventCallback.Factory.Create(this, HandleFileChange));
            builder.AddComponentParameter(43, "OnNext",
                EventCallback.Factory.Create<(Dictionary<string, Dictionary<string, string>>, Dictionary<string, Dictionary<string, List<ImportLink>>>)>(
                    this, HandleMappingNext));
            builder.AddComponentParameter(44, "OnCancel", EventCallback.Factory.Create(this, HandleCancel));
            builder.CloseComponent();
        }
        else if (_phase == ImportPhase.Wizard)
        {
            // In Wizard, _kubunFields is non-empty and _wizardIndex is within range, because
            // HandleMappingNext and NavigateToStep enter this phase only when kubun fields exist.
            var (masterKey, field) = _kubunFields[_wizardIndex];
            builder.OpenComponent<ImportWizardScreen>(45);
            builder.AddComponentParameter(46, "Field", field);
            builder.AddComponentParameter(47, "FileData", _fileData);
            // Only the binding of the field's own table is passed, and an empty one if that table
            // has no entry.
            builder.AddComponentParameter(48, "Bind",
                _bindPerTable.TryGetValue(masterKey, out var bind) ? bind : new Dictionary<string, string>());
            builder.AddComponentParameter(49, "Choices",
                _choices.TryGetValue(field.Id, out var choices) ? choices : new Dictionary<string, string>());
            builder.AddComponentParameter(50, "ChoiceRequired",
                ImportBindingGate.IsRequiredNow(field, CurrentCensus(_excludedRows).HasNewRows));
            builder.AddComponentParameter(51, "Current", _wizardIndex + 1);
            builder.AddComponentParameter(52, "Total", _kubunFields.Count);
            builder.AddComponentParameter(53, "OnNext", EventCallback.Factory.Create<ImportWizardResult>(this, HandleWizardNext));
            builder.AddComponentParameter(54, "OnBack", EventCallback.Factory.Create(this, HandleWizardBack));
            builder.AddComponentParameter(55, "OnCancel", EventCallback.Factory.Create(this, HandleCancel));
            builder.CloseComponent();
        }
        else if (_phase == ImportPhase.Done)
        {
            builder.OpenComponent<ImportDoneScreen>(56);
            builder.AddComponentParameter(57, "MasterFields", AllFields);
            // The full file data is shown together with ExcludedRows; excluded rows are removed
            // only when BuildSelectedFileData runs at confirm time.
            builder.AddComponentParameter(58, "FileData", _fileData);
            builder.AddComponentParameter(59, "Bind", FlatBindAll);
            builder.AddComponentParameter(60, "Link", FlatLinkAll);
            builder.AddComponentParameter(61, "ChoiceLabels", _choiceLabels);
            builder.AddComponentParameter(62, "Choices", _choices);
            // Passed as a plain Func rather than an EventCallback because the screen needs the
            // returned options.
            builder.AddComponentParameter(63, "LoadKubunOptions",
                new Func<ImportMasterField, Task<IReadOnlyList<CodeMasterOptionDto>>>(LoadKubunOptionsAsync));
            builder.AddComponentParameter(64, "PreviewColumns", FlatPreviewColumns);
            builder.AddComponentParameter(65, "Errors", _doneErrors);
            builder.AddComponentParameter(66, "ExcludedRows", _excludedRows);
            builder.AddComponentParameter(67, "OnClose", EventCallback.Factory.Create(this, HandleCancel));
            builder.AddComponentParameter(68, "OnBack", EventCallback.Factory.Create(this, HandleDoneBack));
            builder.AddComponentParameter(69, "OnCellEdited", EventCallback.Factory.Create(this, HandleCellEdited));
            builder.AddComponentParameter(70, "OnConfirm", EventCallback.Factory.Create(this, HandleDoneConfirm));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Css holds the done, active or pending class that BuildSteps picks.
    /// </summary>
    private record StepInfo(string Label, bool Done, string Css);

    private enum ImportPhase
    {
        File,
        Mapping,
        Wizard,
        Done,
    }
}
