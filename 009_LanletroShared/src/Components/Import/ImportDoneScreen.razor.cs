/*
 * Shows the final review table of a file import: each row of the file against every master field
 * bound to a column, plus preview columns, with a checkbox per row to exclude it. Cells can be
 * edited in place before the import is confirmed. Text fields use an input and classified fields
 * use a select filled by LoadKubunOptions. A changed cell is written straight into FileData.Rows,
 * the previews are resolved again, and the parent is told through OnCellEdited.
 * OnParametersSetAsync rebuilds the derived lookups (mapped fields, column indexes, error keys,
 * preview groups) on every parameter set. The editing state fields drive what BuildRenderTree
 * draws in the cell being edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Components.Loading;
using Lanletro.Shared.Import;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Services.CodeMaster;

namespace Lanletro.Shared.Components.Import;

/// <summary>
/// ファイル取込ダイアログの「完了」段階 — 設定とセルの編集済み結果を突き合わせて表示する終端画面です。
/// </summary>
public class ImportDoneScreen : ComponentBase
{
    /// <summary>
    /// True while the cell being edited shows a select for a classified field rather than a text
    /// input; CommitEditAsync and the blur handler branch on it.
    /// </summary>
    private bool _editingKubun;
    /// <summary>
    /// Set only while OnConfirm runs. It hides the table, shows the loading overlay and disables
    /// the footer buttons.
    /// </summary>
    private bool _processing;
    private string _editingFieldId;
    /// <summary>
    /// Captured from whichever editor element is rendered, and focused in OnAfterRenderAsync.
    /// </summary>
    private ElementReference _editInput;
    /// <summary>
    /// Set when an edit begins, so the next OnAfterRenderAsync focuses the new editor once and then
    /// clears it.
    /// </summary>
    private bool _focusPending;
    /// <summary>
    /// One-shot flag read by ShouldRender: it suppresses the single re-render that follows a
    /// keystroke or input event, so typing does not rebuild the whole table.
    /// </summary>
    private bool _skipNextRender;

    /// <summary>
    /// Returns the options for a classified field; when null, no classified cell is editable.
    /// </summary>
    [Parameter]
    public Func<ImportMasterField, Task<IReadOnlyList<CodeMasterOptionDto>>> LoadKubunOptions { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnBack { get; set; }

    [Parameter]
    public EventCallback OnConfirm { get; set; }

    /// <summary>
    /// Raised only after a cell value actually changed and the previews were resolved again.
    /// </summary>
    [Parameter]
    public EventCallback OnCellEdited { get; set; }

    /// <summary>
    /// Field id to a map from raw cell value to option code; CurrentKubunCode reads the current
    /// code through it.
    /// </summary>
    [Parameter]
    public Dictionary<string, Dictionary<string, string>> Choices { get; set; } = new();

    [Parameter]
    public List<ImportMasterField> MasterFields { get; set; } = new();

    [Parameter]
    public ImportFileData FileData { get; set; } = new();

    /// <summary>
    /// Field id to file column id; only fields present here are shown as columns.
    /// </summary>
    [Parameter]
    public Dictionary<string, string> Bind { get; set; } = new();

    /// <summary>
    /// Field id to the columns concatenated after it; any field with links is shown read-only.
    /// </summary>
    [Parameter]
    public Dictionary<string, List<ImportLink>> Link { get; set; } = new();

    /// <summary>
    /// Field id to a map from raw value to display label, used for classified fields.
    /// </summary>
    [Parameter]
    public Dictionary<string, Dictionary<string, string>> ChoiceLabels { get; set; } = new();

    [Parameter]
    public IReadOnlyList<ImportPreviewColumn> PreviewColumns { get; set; } = Array.Empty<ImportPreviewColumn>();

    /// <summary>
    /// Error Row is matched against FileData.RowNumberAt and error Column against the field Label,
    /// not the field id.
    /// </summary>
    [Parameter]
    public IReadOnlyList<ImportError> Errors { get; set; } = Array.Empty<ImportError>();

    /// <summary>
    /// Indexes into FileData.Rows to leave out of the import; the toggles change this set in place.
    /// </summary>
    [Parameter]
    public HashSet<int> ExcludedRows { get; set; } = new();

    /// <summary>
    /// Options loaded for the classified cell being edited, kept so the select can render them and
    /// the chosen code can be applied.
    /// </summary>
    private IReadOnlyList<CodeMasterOptionDto> _editOptions = Array.Empty<CodeMasterOptionDto>();
    /// <summary>
    /// -1 means no cell is being edited; together with _editingFieldId it identifies the edited
    /// cell.
    /// </summary>
    private int _editingRowIndex = -1;
    private string _editValue = "";
    /// <summary>
    /// Initial text of the input. It stays fixed while typing, so re-renders never overwrite what
    /// the user typed; the typed text goes to _editValue.
    /// </summary>
    private string _editSeed = "";
    private List<ImportMasterField> _mappedFields = new();
    /// <summary>
    /// File column id to its position in a row array; with duplicate ids the first column wins.
    /// </summary>
    private readonly Dictionary<string, int> _columnIndexById = new();
    /// <summary>
    /// Pairs of (file row number, field label) that have errors, for fast lookup per cell.
    /// </summary>
    private HashSet<(int, string)> _errorKeys = new();
    private List<ImportPreviewColumn> _previewColumns = new();
    /// <summary>
    /// Field id to indexes into _previewColumns, in order, of the preview columns shown right after
    /// that field.
    /// </summary>
    private readonly Dictionary<string, List<int>> _previewAfterFieldId = new();
    /// <summary>
    /// Preview column index to one resolved value per row; a column whose resolution failed has no
    /// entry.
    /// </summary>
    private readonly Dictionary<int, IReadOnlyList<string>> _previewValues = new();

    private List<ImportMasterField> MappedFields => _mappedFields;

    private bool HasErrors => Errors.Count > 0;

    /// <summary>
    /// Excluded indexes at or past the row count are ignored. Example: 5 rows and excluded {1, 7}
    /// gives 5 - 1 = 4.
    /// </summary>
    private int SelectedCount => FileData.Rows.Count - ExcludedRows.Count(i => i < FileData.Rows.Count);

    /// <summary>
    /// True when all rows are selected, false when none are, null when some are. With zero rows
    /// both counts are 0, so the first test returns true.
    /// </summary>
    private bool? AllCheckState
    {
        get
        {
            if (SelectedCount == FileData.Rows.Count)
            {
                return true;
            }
            if (SelectedCount == 0)
            {
                return false;
            }
            return null;
        }
    }

    private bool IsRowSelected(int rowIndex) => !ExcludedRows.Contains(rowIndex);

    /// <summary>
    /// Remove fails only if the row was not excluded, so a single call flips the row either way.
    /// </summary>
    private void ToggleRow(int rowIndex)
    {
        if (!ExcludedRows.Remove(rowIndex))
        {
            ExcludedRows.Add(rowIndex);
        }
    }

    /// <summary>
    /// When nothing is excluded every row gets excluded; otherwise any exclusion, even a partial
    /// one, clears to all selected.
    /// </summary>
    private void ToggleAll()
    {
        if (ExcludedRows.Count == 0)
        {
            ExcludedRows.UnionWith(Enumerable.Range(0, FileData.Rows.Count));
            return;
        }
        ExcludedRows.Clear();
    }

    /// <summary>
    /// A classified cell needs an options loader, no links, and a bound column that exists in the
    /// file.
    /// </summary>
    private bool IsKubunEditable(ImportMasterField field)
        => field.IsKubun && LoadKubunOptions != null && !HasLinks(field) && ColumnIndexOf(field) >= 0;

    /// <summary>
    /// Loads the options before entering edit mode; an empty list leaves the cell unedited. The
    /// edit state is set only after the await, so the select renders with its options already
    /// present.
    /// </summary>
    private async Task BeginKubunEditAsync(int rowIndex, ImportMasterField field)
    {
        if (!IsKubunEditable(field))
        {
            return;
        }
        var options = await LoadKubunOptions(field);
        if (options.Count == 0)
        {
            return;
        }
        _editOptions = options;
        _editingKubun = true;
        _editingRowIndex = rowIndex;
        _editingFieldId = field.Id;
        _focusPending = true;
    }

    /// <summary>
    /// The unset entry is offered unless the choices map already has a mapping for the empty raw
    /// value.
    /// </summary>
    private bool ShowKubunUnsetOption(ImportMasterField field)
        => !Choices.TryGetValue(field.Id, out var map) || !map.ContainsKey("");

    /// <summary>
    /// Maps the raw cell text through Choices to an option code. It returns null when the field has
    /// no map or the text is unmapped, which selects the unset entry.
    /// </summary>
    private string CurrentKubunCode(int rowIndex, ImportMasterField field)
    {
        if (!Choices.TryGetValue(field.Id, out var map) || !map.TryGetValue(RawValue(rowIndex, field), out var code))
        {
            return null;
        }
        return code;
    }

    private static string KubunOptionLabel(ImportMasterField field, CodeMasterOptionDto option)
        => ImportKubunCellEdit.OptionLabel(field, option);

    /// <summary>
    /// Copies the field, row and options before CancelEdit clears them. Apply returns null when
    /// nothing should be written. A write that leaves the cell unchanged skips the preview refresh
    /// and the callback.
    /// </summary>
    private async Task HandleKubunSelectedAsync(ChangeEventArgs e)
    {
        if (_editingFieldId == null || !_editingKubun)
        {
            return;
        }
        var selectedCode = e.Value?.ToString();
        var field = MappedFields.FirstOrDefault(f => f.Id == _editingFieldId);
        var rowIndex = _editingRowIndex;
        var options = _editOptions;
        CancelEdit();
        if (field == null)
        {
            return;
        }
        var newRaw = ImportKubunCellEdit.Apply(field, selectedCode, options, RawValue(rowIndex, field), Choices, ChoiceLabels);
        if (newRaw == null || !WriteRawCell(rowIndex, field, newRaw))
        {
            return;
        }
        await ResolvePreviewsAsync();
        await OnCellEdited.InvokeAsync();
    }

    /// <summary>
    /// Escape closes the select without applying. Other keys only skip the next render so the open
    /// select is not redrawn.
    /// </summary>
    private void HandleKubunKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            CancelEdit();
            return;
        }
        _skipNextRender = true;
    }

    /// <summary>
    /// Closing on blur discards the edit. A choice is applied only through the change event.
    /// </summary>
    private void HandleKubunBlur()
    {
        if (_editingKubun)
        {
            CancelEdit();
        }
    }

    /// <summary>
    /// Runs on every parameter set, so all derived lookups follow the latest Bind, FileData and
    /// Errors. BuildPreviewColumns must come before ResolvePreviewsAsync because resolution reads
    /// _previewColumns.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _mappedFields = MasterFields.Where(f => Bind.ContainsKey(f.Id)).ToList();
        _columnIndexById.Clear();
        for (var i = 0; i < FileData.Columns.Count; i++)
        {
            _columnIndexById.TryAdd(FileData.Columns[i].Id, i);
        }
        // Duplicate errors for the same row and column collapse into one key.
        _errorKeys = Errors.Select(e => (e.Row, e.Column)).ToHashSet();
        BuildPreviewColumns();
        await ResolvePreviewsAsync();
    }

    /// <summary>
    /// Preview columns anchored after an unbound field are dropped. The indexes stored per field
    /// point into the filtered list, which PreviewCell and the header also use.
    /// </summary>
    private void BuildPreviewColumns()
    {
        var boundIds = _mappedFields.Select(f => f.Id).ToHashSet();
        _previewColumns = PreviewColumns.Where(c => boundIds.Contains(c.AfterFieldId)).ToList();
        _previewAfterFieldId.Clear();
        for (var i = 0; i < _previewColumns.Count; i++)
        {
            var afterFieldId = _previewColumns[i].AfterFieldId;
            if (!_previewAfterFieldId.TryGetValue(afterFieldId, out var indexes))
            {
                _previewAfterFieldId[afterFieldId] = indexes = new List<int>();
            }
            indexes.Add(i);
        }
    }

    /// <summary>
    /// Each preview column receives all rows as field id to display value, with labels and linked
    /// text applied as on screen. _previewValues is replaced only after every column has been
    /// awaited, so renders during the awaits still see the previous values.
    /// </summary>
    private async Task ResolvePreviewsAsync()
    {
        if (_previewColumns.Count == 0)
        {
            _previewValues.Clear();
            return;
        }
        var rows = FileData.Rows
            .Select(row => (IReadOnlyDictionary<string, string>)_mappedFields.ToDictionary(f => f.Id, f => GetDisplayValue(f, row)))
            .ToList();
        var resolved = new Dictionary<int, IReadOnlyList<string>>();
        for (var i = 0; i < _previewColumns.Count; i++)
        {
            try
            {
                // A failed column leaves no entry for its index, so PreviewCell shows blanks for
                // it.
                resolved[i] = await _previewColumns[i].ResolveAsync(rows);
            }
            catch
            {
                // 解決できなかったプレビュー列は空欄で表示する
            }
        }
        _previewValues.Clear();
        foreach (var (index, values) in resolved)
        {
            _previewValues[index] = values;
        }
    }

    private IReadOnlyList<int> PreviewColumnsAfter(string fieldId)
        => _previewAfterFieldId.TryGetValue(fieldId, out var indexes) ? indexes : Array.Empty<int>();

    /// <summary>
    /// A column with no result or a row out of range gives blank text. A null value gives the
    /// not-found text with Missing set, which adds the missing style to the cell.
    /// </summary>
    private (string Text, bool Missing) PreviewCell(int columnIndex, int rowIndex)
    {
        if (!_previewValues.TryGetValue(columnIndex, out var values))
        {
            return ("", false);
        }
        if (rowIndex < 0 || rowIndex >= values.Count)
        {
            return ("", false);
        }
        var value = values[rowIndex];
        if (value == null)
        {
            return ("該当なし", true);
        }
        return (value, false);
    }

    /// <summary>
    /// Focus happens after the render that created the editor, because the element reference is
    /// only valid once rendered.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focusPending)
        {
            return;
        }
        _focusPending = false;
        try
        {
            await _editInput.FocusAsync();
        }
        catch
        {
            // 要素が既に消えている場合は無視する
        }
    }

    /// <summary>
    /// -1 when the field is unbound or its bound column id is absent from the file's columns.
    /// </summary>
    private int ColumnIndexOf(ImportMasterField field)
    {
        if (!Bind.TryGetValue(field.Id, out var columnId) || !_columnIndexById.TryGetValue(columnId, out var index))
        {
            return -1;
        }
        return index;
    }

    private bool HasLinks(ImportMasterField field)
        => Link.TryGetValue(field.Id, out var links) && links.Count > 0;

    /// <summary>
    /// Text editing is limited to unlinked, non-classified fields whose bound column exists.
    /// </summary>
    private bool IsTextEditable(ImportMasterField field)
        => !field.IsKubun && !HasLinks(field) && ColumnIndexOf(field) >= 0;

    private bool IsEditable(ImportMasterField field)
        => IsTextEditable(field) || IsKubunEditable(field);

    /// <summary>
    /// Returns a tooltip only for locked cells that have links; other cells get no title attribute.
    /// </summary>
    private string LockedTooltip(ImportMasterField field)
    {
        if (IsEditable(field) || !HasLinks(field))
        {
            return null;
        }
        return "連結を設定した項目は、この表では修正できません。";
    }

    /// <summary>
    /// Errors are keyed by the row number shown to the user, not the list index, and by the field
    /// label.
    /// </summary>
    private bool HasError(int rowIndex, ImportMasterField field)
        => _errorKeys.Contains((FileData.RowNumberAt(rowIndex), field.Label));

    private bool IsEditing(int rowIndex, ImportMasterField field)
        => _editingRowIndex == rowIndex && _editingFieldId == field.Id;

    /// <summary>
    /// Builds the class list in a fixed order: editable or locked, then pickable, error and
    /// editing. Example: an editable classified cell with an error gives "import-done-td
    /// import-done-td--editable import-done-td--pickable import-done-td--error".
    /// </summary>
    private string CellCss(int rowIndex, ImportMasterField field)
    {
        var css = "import-done-td";
        css += IsEditable(field) ? " import-done-td--editable" : " import-done-td--locked";
        if (IsKubunEditable(field))
        {
            css += " import-done-td--pickable";
        }
        if (HasError(rowIndex, field))
        {
            css += " import-done-td--error";
        }
        if (IsEditing(rowIndex, field))
        {
            css += " import-done-td--editing";
        }
        return css;
    }

    /// <summary>
    /// Clicking the cell already being edited does nothing, so the editor is not reset. Classified
    /// fields take the option-loading path whatever their editability; BeginKubunEditAsync does its
    /// own check.
    /// </summary>
    private async Task BeginEditAsync(int rowIndex, ImportMasterField field)
    {
        if (IsEditing(rowIndex, field))
        {
            return;
        }
        if (field.IsKubun)
        {
            await BeginKubunEditAsync(rowIndex, field);
            return;
        }
        if (!IsTextEditable(field))
        {
            return;
        }
        // Both the working value and the fixed seed start from the raw cell text, so committing
        // without typing writes back the same text and WriteRawCell reports no change.
        _editValue = _editSeed = RawValue(rowIndex, field);
        _editingKubun = false;
        _editingRowIndex = rowIndex;
        _editingFieldId = field.Id;
        _focusPending = true;
    }

    /// <summary>
    /// Short rows give empty text instead of failing when the bound column lies past their end.
    /// </summary>
    private string RawValue(int rowIndex, ImportMasterField field)
    {
        var index = ColumnIndexOf(field);
        if (index < 0)
        {
            return "";
        }
        var row = FileData.Rows[rowIndex];
        if (index >= row.Length)
        {
            return "";
        }
        return row[index];
    }

    /// <summary>
    /// Only records the typed text; the input keeps its own content, so no render is needed.
    /// </summary>
    private void HandleEditInput(ChangeEventArgs e)
    {
        _editValue = e.Value?.ToString() ?? "";
        _skipNextRender = true;
    }

    /// <summary>
    /// Blazor asks this after each event handler, so a set flag cancels exactly one render and is
    /// then cleared.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (!_skipNextRender)
        {
            return true;
        }
        _skipNextRender = false;
        return false;
    }

    /// <summary>
    /// Enter commits, Escape discards, and any other key just skips the render caused by the
    /// keydown event.
    /// </summary>
    private async Task HandleEditKeyDownAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await CommitEditAsync();
        }
        else if (e.Key == "Escape")
        {
            CancelEdit();
        }
        else
        {
            _skipNextRender = true;
        }
    }

    private void CancelEdit()
    {
        _editingRowIndex = -1;
        _editingFieldId = null;
        _editingKubun = false;
    }

    /// <summary>
    /// Does nothing when no edit is open. For a select it only closes the editor, because select
    /// changes are applied in HandleKubunSelectedAsync. For text it copies the target and clears
    /// edit state before writing, so a later blur cannot commit the same edit twice.
    /// </summary>
    private async Task CommitEditAsync()
    {
        if (_editingFieldId == null)
        {
            return;
        }
        if (_editingKubun)
        {
            CancelEdit();
            return;
        }
        var field = MappedFields.FirstOrDefault(f => f.Id == _editingFieldId);
        var rowIndex = _editingRowIndex;
        CancelEdit();
        if (field == null)
        {
            return;
        }
        if (!WriteRawCell(rowIndex, field, _editValue))
        {
            return;
        }
        await ResolvePreviewsAsync();
        await OnCellEdited.InvokeAsync();
    }

    /// <summary>
    /// Returns true only when the stored text actually changed. A row shorter than the bound column
    /// is first replaced by a padded copy. Example: length 3 and index 5 give a 6-element array
    /// whose slots 3 to 5 are empty strings.
    /// </summary>
    private bool WriteRawCell(int rowIndex, ImportMasterField field, string value)
    {
        var index = ColumnIndexOf(field);
        if (index < 0)
        {
            return false;
        }
        var row = FileData.Rows[rowIndex];
        if (index >= row.Length)
        {
            var widened = new string[index + 1];
            Array.Copy(row, widened, row.Length);
            for (var i = row.Length; i < widened.Length; i++)
            {
                widened[i] = "";
            }
            FileData.Rows[rowIndex] = widened;
            row = widened;
        }
        if (row[index] == value)
        {
            return false;
        }
        row[index] = value;
        return true;
    }

    /// <summary>
    /// Turns a raw cell into the text shown in the table and passed to preview resolution.
    /// Classified fields with a label map show the label, or empty text when the raw value has no
    /// label.
    /// </summary>
    private string GetDisplayValue(ImportMasterField field, string[] row)
    {
        if (!Bind.TryGetValue(field.Id, out var columnId))
        {
            return "";
        }
        var index = _columnIndexById.TryGetValue(columnId, out var found) ? found : -1;
        var value = index < 0 || index >= row.Length ? "" : row[index] ?? "";

        if (field.IsKubun && ChoiceLabels.TryGetValue(field.Id, out var labels))
        {
            return labels.TryGetValue(value, out var label) ? label : "";
        }

        // Linked fields append each linked column's value after a separator chosen by the link
        // method. Example: value "03" with a Sub link to a column holding "1234" shows "03-1234".
        // An unknown method adds no separator, and a missing linked column appends empty text.
        if (Link.TryGetValue(field.Id, out var links) && links.Count > 0)
        {
            var sb = new StringBuilder(value);
            foreach (var link in links)
            {
                var linkIndex = _columnIndexById.TryGetValue(link.ColId, out var li) ? li : -1;
                var linkValue = linkIndex >= 0 && linkIndex < row.Length ? row[linkIndex] : "";
                var separator = link.Method switch
                {
                    ImportLinkMethod.Add => "+",
                    ImportLinkMethod.Sub => "-",
                    ImportLinkMethod.Slash => "/",
                    _ => "",
                };
                sb.Append(separator).Append(linkValue);
            }
            return sb.ToString();
        }

        return value;
    }

    /// <summary>
    /// Commits any open text edit first, so the value being typed is included. _processing is reset
    /// in finally even if the confirm handler throws.
    /// </summary>
    private async Task HandleConfirm()
    {
        await CommitEditAsync();
        _processing = true;
        try
        {
            await OnConfirm.InvokeAsync();
        }
        finally
        {
            _processing = false;
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals per source position, so Blazor's diff matches elements
    /// across renders; elements inside loops reuse the same numbers each iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "import-done-root");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "import-done-header");
        builder.AddMarkupContent(6, "<div class=\"import-done-subtitle\">結び付け設定が完了しました。以下の内容でインポートします。よろしければ「取込開始」を押下し、インポートを実行してください。</div>");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "import-done-count");
        builder.AddAttribute(9, "data-testid", "import-done-count");
        // Shows the total row count followed by the number of rows selected for import.
        builder.AddContent(11, FileData.Rows.Count);
        builder.AddMarkupContent(12, " 件中 ");
        builder.AddContent(13, SelectedCount);
        builder.AddMarkupContent(14, " 件を取込");
        builder.CloseElement();
        if (HasErrors)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "import-done-error-note");
            builder.AddAttribute(17, "data-testid", "import-done-error-note");
            builder.AddContent(19, "赤く示したセルを修正してから、再度「取込開始」を押してください。");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "import-done-body");
        // While processing, the table is not rendered at all and only the loading overlay remains
        // in the body.
        if (!_processing)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "import-done-table-wrapper");
            builder.OpenElement(27, "table");
            builder.AddAttribute(28, "class", "import-done-table");

            builder.OpenElement(30, "thead");
            builder.OpenElement(32, "tr");
            builder.OpenElement(34, "th");
            builder.AddAttribute(35, "class", "import-done-th-check");
            builder.AddAttribute(36, "title", "取込対象");
            builder.OpenElement(38, "span");
            // The partial modifier is added only when some but not all rows are selected.
            builder.AddAttribute(39, "class", "import-done-check-wrap " + (AllCheckState.HasValue ? null : "import-done-check-wrap--partial"));
            builder.AddAttribute(40, "data-testid", "import-done-check-all");
            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "type", "checkbox");
            builder.AddAttribute(44, "class", "import-done-check-row");
            // A partial state renders unchecked, so clicking it runs ToggleAll, which clears all
            // exclusions.
            builder.AddAttribute(45, "checked", AllCheckState.GetValueOrDefault());
            builder.AddAttribute(46, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleAll()));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            foreach (var field in MappedFields)
            {
                builder.OpenElement(48, "th");
                builder.AddAttribute(49, "class", "import-done-th");
                builder.AddContent(51, field.Label);
                builder.CloseElement();
                foreach (var previewIndex in PreviewColumnsAfter(field.Id))
                {
                    builder.OpenElement(52, "th");
                    builder.AddAttribute(53, "class", "import-done-th");
                    builder.AddContent(55, _previewColumns[previewIndex].Label);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "tbody");
            for (var r = 0; r < FileData.Rows.Count; r++)
            {
                // Copied per iteration so each event lambda captures its own row index instead of
                // the loop variable.
                var rowIndex = r;
                var row = FileData.Rows[r];
                var rowNumber = FileData.RowNumberAt(r);
                var selected = IsRowSelected(rowIndex);

                builder.OpenElement(59, "tr");
                builder.AddAttribute(60, "class", selected ? null : "import-done-tr--excluded");
                // Keying by row index keeps each row's element identity stable when rows are
                // toggled.
                builder.SetKey(rowIndex);

                builder.OpenElement(62, "td");
                builder.AddAttribute(63, "class", "import-done-td-check");
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "import-done-rowhead");
                builder.OpenElement(68, "input");
                builder.AddAttribute(69, "type", "checkbox");
                builder.AddAttribute(70, "class", "import-done-check-row");
                builder.AddAttribute(71, "checked", selected);
                builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleRow(rowIndex)));
                builder.CloseElement();
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "import-done-rownum");
                builder.AddContent(78, rowNumber);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                foreach (var cellField in MappedFields)
                {
                    builder.OpenElement(79, "td");
                    builder.AddAttribute(80, "class", CellCss(rowIndex, cellField));
                    builder.AddAttribute(81, "title", LockedTooltip(cellField));
                    builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BeginEditAsync(rowIndex, cellField)));
                    // While editing, the display text stays as a ghost underneath the editor, and
                    // the editor element follows it inside the same cell.
                    if (IsEditing(rowIndex, cellField))
                    {
                        builder.OpenElement(84, "span");
                        builder.AddAttribute(85, "class", "import-done-cell-ghost");
                        builder.AddContent(87, GetDisplayValue(cellField, row));
                        builder.CloseElement();
                        if (_editingKubun)
                        {
                            builder.OpenElement(88, "select");
                            builder.AddAttribute(89, "class", "import-done-cell-select");
                            builder.AddAttribute(90, "data-testid", "import-done-cell-select");
                            builder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleKubunSelectedAsync));
                            builder.AddAttribute(92, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, HandleKubunBlur));
                            builder.AddAttribute(93, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKubunKeyDown));
                            builder.AddElementReferenceCapture(95, value => _editInput = value);
                            var currentCode = CurrentKubunCode(rowIndex, cellField);
                            // The unset entry has an empty value, which reaches
                            // HandleKubunSelectedAsync as the selected code.
                            if (ShowKubunUnsetOption(cellField))
                            {
                                builder.OpenElement(96, "option");
                                builder.AddAttribute(97, "value");
                                builder.AddAttribute(98, "selected", currentCode == null);
                                builder.AddContent(100, "（未設定）");
                                builder.CloseElement();
                            }
                            foreach (var option in _editOptions)
                            {
                                builder.OpenElement(101, "option");
                                builder.AddAttribute(102, "value", option.Code);
                                builder.AddAttribute(103, "selected", option.Code == currentCode);
                                builder.AddContent(105, KubunOptionLabel(cellField, option));
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(106, "input");
                            builder.AddAttribute(107, "class", "import-done-cell-input");
                            builder.AddAttribute(108, "data-testid", "import-done-cell-input");
                            // Bound to the fixed seed, not to _editValue, so re-renders during
                            // typing do not reset the caret or the text.
                            builder.AddAttribute(109, "value", _editSeed);
                            builder.AddAttribute(110, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleEditInput));
                            // Leaving the text input commits the edit, unlike the select, where
                            // blur discards.
                            builder.AddAttribute(111, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CommitEditAsync));
                            builder.AddAttribute(112, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleEditKeyDownAsync));
                            builder.AddElementReferenceCapture(114, value => _editInput = value);
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        builder.AddContent(115, GetDisplayValue(cellField, row));
                    }
                    builder.CloseElement();

                    // Preview cells follow their anchor field in every row, in the same order as
                    // the header.
                    foreach (var previewIndex in PreviewColumnsAfter(cellField.Id))
                    {
                        var preview = PreviewCell(previewIndex, rowIndex);
                        builder.OpenElement(116, "td");
                        builder.AddAttribute(117, "class", "import-done-td import-done-td--locked " + (preview.Missing ? "import-done-td--preview-missing" : null));
                        builder.AddContent(119, preview.Text);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<NsLoading>(120);
        builder.AddComponentParameter(121, "Visible", _processing);
        builder.AddComponentParameter(122, "Message", "インポート処理中...");
        builder.AddComponentParameter(123, "MessageStyle", "font-size:0.875rem;color:#6b7280;margin-top:0.5rem;");
        builder.AddComponentParameter(124, "ScrimOpacity", (double?)0d);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "import-footer");
        builder.OpenComponent<NsButton>(129);
        builder.AddComponentParameter(130, "Text", "キャンセル");
        builder.AddComponentParameter(131, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(132, "Color", MudBlazor.Color.Default);
        builder.AddComponentParameter(133, "Disabled", _processing);
        builder.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.CloseComponent();
        builder.AddMarkupContent(135, "<div style=\"flex:1;\"></div>");
        builder.OpenComponent<NsButton>(136);
        builder.AddComponentParameter(137, "Text", "戻る");
        builder.AddComponentParameter(138, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(139, "Color", MudBlazor.Color.Default);
        builder.AddComponentParameter(140, "Disabled", _processing);
        builder.AddComponentParameter(141, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddComponentParameter(142, "Width", "5rem");
        builder.CloseComponent();
        builder.OpenComponent<NsButton>(144);
        builder.AddComponentParameter(145, "Text", "取込開始");
        builder.AddComponentParameter(146, "Variant", MudBlazor.Variant.Filled);
        builder.AddComponentParameter(147, "Color", MudBlazor.Color.Primary);
        // Importing is blocked while processing or when every row is excluded.
        builder.AddComponentParameter(148, "Disabled", _processing || SelectedCount == 0);
        builder.AddComponentParameter(149, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleConfirm));
        builder.AddComponentParameter(150, "Width", "5rem");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
