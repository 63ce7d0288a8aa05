// Lanletro.Shared/Components/Import/ImportMappingScreen.razor.cs
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Shared.Models.Import;
using Lanletro.Shared.Import;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Models;
using Lanletro.Shared.Services.Import;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Shared.Components.Import;

public partial class ImportMappingScreen : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime              JS             { get; set; } = default!;
    [Inject] private ILogger<ImportMappingScreen>                        Logger         { get; set; } = default!;
    /// <summary>
    /// Supplies the path of the drag-and-drop JS module that is imported on first render; the
    /// module then calls back into DropBind and UnbindDrop.
    /// </summary>
    [Inject] private IImportDndService                                   DndService     { get; set; } = default!;
    [Inject] private Lanletro.Shared.Services.Import.IImportPresetService    PresetService  { get; set; } = default!;
    [Inject] private ISnackbarService                                    Snackbar       { get; set; } = default!;
    [Inject] private IMessageBoxService                                  MessageBox     { get; set; } = default!;

    /// <summary>
    /// Sent as the key for every preset save, load and delete, so presets are stored per master.
    /// </summary>
    [Parameter] public string                                            MasterName        { get; set; } = "";
    [Parameter] public List<ImportMasterTable>                           MasterTables      { get; set; } = [];
    /// <summary>
    /// Outer key is a table's MasterKey and the inner map goes from field id to primary column id;
    /// it is flattened into _bind and rebuilt per table in HandleImportStart.
    /// </summary>
    [Parameter] public Dictionary<string, Dictionary<string, string>>    BindPerTable      { get; set; } = [];
    /// <summary>
    /// Same shape as BindPerTable, but each field maps to the extra columns joined after its
    /// primary column, in join order.
    /// </summary>
    [Parameter] public Dictionary<string, Dictionary<string, List<ImportLink>>> LinkPerTable { get; set; } = [];
    [Parameter] public ImportFileData              FileData          { get; set; } = new();
    [Parameter] public string                                            FileName          { get; set; } = "";
    [Parameter] public ImportHeadMode              HeadMode          { get; set; }
    /// <summary>
    /// Passed with ExistingKeys and ExcludedRows to ImportRowClassifier through Census to count new
    /// and existing rows.
    /// </summary>
    [Parameter] public IReadOnlyList<string>                             KeyFieldIds { get; set; } = Array.Empty<string>();
    [Parameter] public EventCallback                                     OnFileChange      { get; set; }
    /// <summary>
    /// Receives per-table copies of _bind and _link grouped by MasterKey, built only after the
    /// required-field check passes.
    /// </summary>
    [Parameter] public EventCallback<(Dictionary<string, Dictionary<string, string>>, Dictionary<string, Dictionary<string, List<ImportLink>>>)> OnNext { get; set; }
    [Parameter] public EventCallback                                     OnCancel          { get; set; }
    [Parameter] public IReadOnlySet<string>?                             ExistingKeys { get; set; }
    [Parameter] public IReadOnlySet<int>?                                ExcludedRows { get; set; }
    /// <summary>
    /// Widths are in rem; when this is null, no inline width style is written.
    /// </summary>
    [Parameter] public double?                                           NameColumnWidthRem { get; set; }
    [Parameter] public IReadOnlyDictionary<int, double>?                 DataColumnWidthsRem { get; set; }
    /// <summary>
    /// Raised from the JS resize module through SetNameColumnWidth; the new width comes back to
    /// this component through NameColumnWidthRem.
    /// </summary>
    [Parameter] public EventCallback<double>                             OnNameColumnWidthChanged { get; set; }
    [Parameter] public EventCallback<(int Index, double Width)>          OnDataColumnWidthChanged { get; set; }

    /// <summary>
    /// Any HeadMode value without a case shows an empty label.
    /// </summary>
    private string HeadModeLabel => HeadMode switch
    {
        ImportHeadMode.AsName => "項目名称として使用",
        ImportHeadMode.AsData => "1件目のデータとして取り込む",
        ImportHeadMode.Ignore => "無視する",
        _ => "",
    };

    /// <summary>
    /// Rebuilt on every access by flattening the tables in order; the next-field searches walk this
    /// order.
    /// </summary>
    private List<ImportMasterField> AllFields =>
        MasterTables.SelectMany(t => t.Fields).ToList();

    /// <summary>
    /// Counts entries in _bind, while TotalCount leaves out locked fields such as the children of a
    /// bound parent.
    /// </summary>
    private int BoundCount => _bind.Count;

    private int TotalCount => AllFields.Count(f => !IsLocked(f));

    /// <summary>
    /// Reclassifies the file rows on every access, so callers that need it more than once keep it
    /// in a local variable.
    /// </summary>
    private ImportRowCensus Census =>
        ImportRowClassifier.Classify(FileData, _bind, KeyFieldIds, ExistingKeys, ExcludedRows, AllFields);

    /// <summary>
    /// Flat working state from field id to primary column id; field ids must be unique across
    /// tables, since a repeated id makes the ToDictionary in OnParametersSet throw.
    /// </summary>
    private Dictionary<string, string>                                   _bind = [];
    /// <summary>
    /// Holds only the columns joined after the primary one; the primary column of the same field
    /// stays in _bind.
    /// </summary>
    private Dictionary<string, List<ImportLink>>                         _link = [];

    /// <summary>
    /// Created on first render and released in DisposeAsync, along with _resizeModule and _objRef.
    /// </summary>
    private IJSObjectReference?    _dndModule;
    private IJSObjectReference?    _resizeModule;
    private DotNetObjectReference<ImportMappingScreen>? _objRef;
    /// <summary>
    /// Handed to the resize module on init and again on dispose, so the module can find its table.
    /// </summary>
    private ElementReference       _rootElement;
    private const string ColumnResizeModulePath =
        "./_content/Lanletro.Shared/js/import-column-resize.js";
    /// <summary>
    /// Set by ClickBind and ClickUnbind and consumed after the next render, once the new selection
    /// is in the DOM.
    /// </summary>
    private bool _pendingScroll = false;

    private string?   _selMasterId;
    private string?   _selColId;
    /// <summary>
    /// HandleDragStart and HandleMasterDragStart keep at most one of these two drag ids set at a
    /// time.
    /// </summary>
    private string?   _draggingColId;
    private string?   _draggingMasterId;
    /// <summary>
    /// The dialog state holds the field and column that are waiting for a join method until
    /// ConfirmJoinMethod or CancelJoinMethod runs.
    /// </summary>
    private bool      _showJoinMethodDialog;
    private string?   _pendingJoinMasterId;
    private string?   _pendingJoinColId;
    private ImportLinkMethod _selectedJoinMethod = ImportLinkMethod.And;
    /// <summary>
    /// Names the concat field whose column rows are listed in the manage dialog; DeleteLinkRow
    /// works on this field.
    /// </summary>
    private bool      _showManageLinksDialog;
    private string?   _manageLinksMasterId;

    // ── プリセット保存 ────────────────────────────────────────────
    private bool _showSavePresetDialog;
    private string _savePresetName = "";
    private bool _savePresetIsShared;
    /// <summary>
    /// Stops a second save from starting while the first is still awaiting the service.
    /// </summary>
    private bool _savePresetBusy;

    // ── プリセット呼出 ────────────────────────────────────────────
    private bool _showPresetSelectModal;
    private bool _presetsLoading;
    /// <summary>
    /// Cleared each time the select modal opens, and trimmed locally after a delete succeeds.
    /// </summary>
    private List<ImportPresetDto> _loadedPresets = [];

    // パラメータ再設定時に辞書インスタンスを再構築しないよう、
    // 参照同一性で変化を検知する
    private Dictionary<string, Dictionary<string, string>>?                       _seededBindPerTable;
    private Dictionary<string, Dictionary<string, List<ImportLink>>>?             _seededLinkPerTable;

    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(_seededBindPerTable, BindPerTable))
        {
            _seededBindPerTable = BindPerTable;
            _bind = BindPerTable.Values
                                .SelectMany(d => d)
                                .ToDictionary(kv => kv.Key, kv => kv.Value);
        }
        if (!ReferenceEquals(_seededLinkPerTable, LinkPerTable))
        {
            _seededLinkPerTable = LinkPerTable;
            // ToList copies each list, so the Add and RemoveAt calls on _link never change the
            // lists the parent passed in.
            _link = LinkPerTable.Values
                                .SelectMany(d => d)
                                .ToDictionary(kv => kv.Key, kv => kv.Value.ToList());
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Creates the .NET reference before either module is imported, since both modules receive
        // it in their init call.
        if (firstRender)
        {
            _objRef    = DotNetObjectReference.Create(this);
            _dndModule = await JS.InvokeAsync<IJSObjectReference>("import", DndService.JsModulePath);
            await _dndModule.InvokeVoidAsync("init", _objRef);

            // 列幅ドラッグ用JSモジュール。JS側から SetNameColumnWidth /
            // SetDataColumnWidth が rem 単位の値で呼ばれる。
            var resizeModule = await JS.InvokeAsync<IJSObjectReference>(
                "import", ColumnResizeModulePath);
            _resizeModule = resizeModule;
            await resizeModule.InvokeVoidAsync("init", _rootElement, _objRef);
        }

        // Runs on any render after the flag is set, as long as the DnD module has loaded; the flag
        // is cleared before the await, so a render during the call does not scroll again.
        if (_pendingScroll && _dndModule is not null)
        {
            _pendingScroll = false;
            // When nothing is selected, null is passed in place of that selector; for example,
            // master "F1" gives "[data-drop-master-id='F1']".
            var masterSelector = _selMasterId is not null
                ? $"[data-drop-master-id='{_selMasterId}']" : null;
            var colSelector = _selColId is not null
                ? $"[data-drag-col-id='{_selColId}']" : null;
            await _dndModule.InvokeVoidAsync("scrollIntoView", masterSelector, colSelector);
        }
    }

    /// <summary>
    /// Called from JS when a column is dropped on a field row; calls from JS do not re-render the
    /// component on their own, so StateHasChanged is queued here.
    /// </summary>
    [JSInvokable]
    public void DropBind(string colId, string masterId)
    {
        TryBind(masterId, colId);
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// NaN and infinite widths are ignored and return a finished task; finite values go to the
    /// parent, which stores them.
    /// </summary>
    [JSInvokable]
    public Task SetNameColumnWidth(double rem) =>
        double.IsFinite(rem) ? InvokeAsync(() => OnNameColumnWidthChanged.InvokeAsync(rem)) : Task.CompletedTask;

    /// <summary>
    /// A negative index is dropped in the same way as a non-finite width.
    /// </summary>
    [JSInvokable]
    public Task SetDataColumnWidth(int index, double rem) =>
        index >= 0 && double.IsFinite(rem) ? InvokeAsync(() => OnDataColumnWidthChanged.InvokeAsync((index, rem))) : Task.CompletedTask;

    /// <summary>
    /// Sets a CSS custom property on the root element instead of a fixed width, so a single value
    /// can reach every name cell.
    /// </summary>
    private string? ColumnWidthStyle => NameColumnWidthRem is { } width
        ? $"--import-name-w:{Rem(width)};" : null;

    private string? DataColumnWidthStyle(int index) =>
        DataColumnWidthsRem is not null && DataColumnWidthsRem.TryGetValue(index, out double width)
            ? $"width:{Rem(width)};" : null;

    /// <summary>
    /// Uses the invariant culture so the decimal mark is always a dot, with at most three decimals:
    /// 12.34567 gives "12.346rem" and 10 gives "10rem".
    /// </summary>
    private static string Rem(double value) =>
        value.ToString("0.###", CultureInfo.InvariantCulture) + "rem";

    /// <summary>
    /// Each JS call is wrapped on its own, so a failure while disposing one module still lets the
    /// other module and the .NET reference be released; _objRef is disposed last, after the modules
    /// have been told to let it go.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_dndModule is not null)
        {
            try { await _dndModule.InvokeVoidAsync("dispose"); } catch { }
            try { await _dndModule.DisposeAsync(); } catch { }
        }
        if (_resizeModule is not null)
        {
            try { await _resizeModule.InvokeVoidAsync("dispose", _rootElement); } catch { }
            try { await _resizeModule.DisposeAsync(); } catch { }
        }
        _objRef?.Dispose();
    }

    /// <summary>
    /// A field counts as bound in three cases: it is bound directly, its parent is bound, or it is
    /// a parent and all of its children are bound. For example, a parent P with children C1 and C2
    /// is bound only once both C1 and C2 are; a parent with no children needs a direct binding.
    /// </summary>
    private bool IsBound(ImportMasterField f)
    {
        if (_bind.ContainsKey(f.Id)) return true;
        if (f.IsChild && f.ParentId is not null && _bind.ContainsKey(f.ParentId)) return true;
        if (f.IsParent)
        {
            var children = AllFields.Where(x => x.IsChild && x.ParentId == f.Id).ToList();
            if (children.Count > 0 && children.All(c => _bind.ContainsKey(c.Id))) return true;
        }
        return false;
    }

    /// <summary>
    /// A column is in use when it is any field's primary column or any field's joined column.
    /// </summary>
    private bool IsColUsed(string colId) =>
        _bind.ContainsValue(colId) || _link.Values.Any(links => links.Any(l => l.ColId == colId));

    /// <summary>
    /// Keeps a parent and its children mutually exclusive: a child locks when its parent is bound
    /// directly, and a parent locks as soon as any one child is bound directly.
    /// </summary>
    private bool IsLocked(ImportMasterField f)
    {
        if (f.IsChild && f.ParentId is not null) return _bind.ContainsKey(f.ParentId);
        if (f.IsParent) return AllFields.Any(x => x.IsChild && x.ParentId == f.Id && _bind.ContainsKey(x.Id));
        return false;
    }

    /// <summary>
    /// Reads only direct bindings, so a child bound through its parent shows an empty label. A
    /// missing header falls back to the column id; for example, primary "姓" plus an And link to "名"
    /// gives "姓 ＆ 名".
    /// </summary>
    private string GetBoundLabel(ImportMasterField f)
    {
        if (!_bind.TryGetValue(f.Id, out var colId)) return "";

        var colName = FileData.Columns.FirstOrDefault(c => c.Id == colId)?.Header ?? colId;

        if (!_link.TryGetValue(f.Id, out var links) || links.Count == 0)
            return colName;

        var parts = new List<string> { colName };
        parts.AddRange(links.Select(l =>
        {
            var ld = FileData.Columns.FirstOrDefault(c => c.Id == l.ColId);
            var symbol = l.Method switch
            {
                ImportLinkMethod.And   => " ＆ ",
                ImportLinkMethod.Add   => " ＋ ",
                ImportLinkMethod.Sub   => " － ",
                ImportLinkMethod.Slash => " ／ ",
                _                      => " ＆ ",
            };
            return symbol + (ld?.Header ?? l.ColId);
        }));
        return string.Concat(parts);
    }

    /// <summary>
    /// Checked in priority order: selected, then locked, then bound, then unset.
    /// </summary>
    private string GetRowClass(ImportMasterField f)
    {
        if (f.Id == _selMasterId)                        return "import-master-row--selected";
        if (IsLocked(f))                                 return "import-master-row--locked";
        if (IsBound(f))                                  return "import-master-row--bound";
        return "import-master-row--unset";
    }

    /// <summary>
    /// A bound field shows the bound dot even when it is also required.
    /// </summary>
    private string GetDotClass(ImportMasterField f)
    {
        if (IsBound(f))         return "import-dot--bound";
        if (IsRequiredNow(f))   return "import-dot--required";
        return "import-dot--unset";
    }

    /// <summary>
    /// Returns an empty string when the column is neither used nor selected.
    /// </summary>
    private string GetColHeaderClass(ImportColumn col)
    {
        var classes = new List<string>();
        if (IsColUsed(col.Id))      classes.Add("import-col-used");
        if (col.Id == _selColId)    classes.Add("import-col-selected");
        return string.Join(" ", classes);
    }

    /// <summary>
    /// 件数に紐づく必須判定（業務ルール ImportBindingGate）のプレゼンテーション層呼び出しラッパー。
    /// </summary>
    private bool IsRequiredNow(ImportMasterField f) =>
        ImportBindingGate.IsRequiredNow(f, Census.HasNewRows);
    // ── 操作 ──────────────────────────────────────
    private void SelectMaster(string masterId)
    {
        var f = AllFields.FirstOrDefault(x => x.Id == masterId);
        if (f is null || IsLocked(f)) return;
        _selMasterId = _selMasterId == masterId ? null : masterId;
    }

    private void SelectColumn(string colId)
        => _selColId = _selColId == colId ? null : colId;

    /// <summary>
    /// Unknown and locked fields are ignored, the same as in SelectMaster.
    /// </summary>
    private void TryBind(string masterId, string colId)
    {
        var f = AllFields.FirstOrDefault(x => x.Id == masterId);
        if (f is null || IsLocked(f)) return;

        // 連結結合項目への2列目以降：ダイアログを表示して結合方式を選択させる
        if (f.IsConcat && _bind.ContainsKey(masterId))
        {
            // The field and column are held until the dialog closes, and the method choice starts
            // at And.
            _pendingJoinMasterId = masterId;
            _pendingJoinColId    = colId;
            _selectedJoinMethod  = ImportLinkMethod.And;
            _showJoinMethodDialog = true;
            return;
        }

        // 他の項目から同じ列を外してから登録
        var prev = _bind.FirstOrDefault(kv => kv.Value == colId).Key;
        if (prev is not null && prev != masterId)
        {
            _bind.Remove(prev);
            _link.Remove(prev);
        }

        // Replaces any earlier primary column of this field and clears both selections.
        _bind[masterId]  = colId;
        _selMasterId      = null;
        _selColId         = null;
    }

    private void ConfirmJoinMethod()
    {
        // Without a pending pair there is nothing to join, so the call does nothing.
        if (_pendingJoinMasterId is null || _pendingJoinColId is null) return;

        if (!_link.ContainsKey(_pendingJoinMasterId))
            _link[_pendingJoinMasterId] = [];

        // Appends at the end, so the list keeps the order in which columns were joined;
        // BuildPresetDetails later saves that order as LinkOrder.
        _link[_pendingJoinMasterId].Add(new ImportLink(_pendingJoinColId, _selectedJoinMethod));
        _showJoinMethodDialog = false;
        _pendingJoinMasterId  = null;
        _pendingJoinColId     = null;
        _selMasterId          = null;
        _selColId             = null;
    }

    /// <summary>
    /// Drops only the pending pair; both selections are kept.
    /// </summary>
    private void CancelJoinMethod()
    {
        _showJoinMethodDialog = false;
        _pendingJoinMasterId  = null;
        _pendingJoinColId     = null;
    }

    /// <summary>
    /// Returns true when it opened the manage dialog instead of unbinding; ClickUnbind uses this to
    /// decide whether to move the selection.
    /// </summary>
    private bool TryUnbind(string masterId)
    {
        var fieldMaster = AllFields.FirstOrDefault(f => f.Id == masterId);

        // 連結結合項目：結付済み列が2件以上あるとき管理ダイアログを表示
        if (fieldMaster?.IsConcat == true && _link.TryGetValue(masterId, out var links) && links.Count > 0)
        {
            _manageLinksMasterId = masterId;
            _showManageLinksDialog = true;
            return true;
        }

        // An id with no matching field still has its entries removed here.
        ForceUnbind(masterId);
        return false;
    }

    private void ForceUnbind(string masterId)
    {
        _bind.Remove(masterId);
        _link.Remove(masterId);
        var fieldMaster = AllFields.FirstOrDefault(f => f.Id == masterId);
        // LoadPreset writes bindings without lock checks, so a parent and its children can both be
        // present; removing a parent clears its children as well.
        if (fieldMaster?.IsParent == true)
        {
            foreach (var child in AllFields.Where(f => f.IsChild && f.ParentId == masterId))
            {
                _bind.Remove(child.Id);
                _link.Remove(child.Id);
            }
        }
    }

    /// <summary>
    /// The index is a row of GetManageLinkRows: row 0 is the primary column from _bind, and row n
    /// is _link[n-1]. An index beyond the list makes RemoveAt throw.
    /// </summary>
    private void DeleteLinkRow(int index)
    {
        if (_manageLinksMasterId is null) return;

        if (index == 0)
        {
            // 先頭行を削除。連結列が残っている場合は2行目を繰り上げる
            if (_link.TryGetValue(_manageLinksMasterId, out var links) && links.Count > 0)
            {
                // Promotes the first joined column to primary and drops its join method; for
                // example, rows [A, ＋B, ／C] with row 0 deleted become primary B with links [／C].
                _bind[_manageLinksMasterId] = links[0].ColId;
                links.RemoveAt(0);
                // An emptied list is removed so that TryUnbind stops opening the dialog for this
                // field; the dialog itself stays open after a normal delete.
                if (links.Count == 0) _link.Remove(_manageLinksMasterId);
            }
            else
            {
                // 主列のみだった場合（念のため）
                _bind.Remove(_manageLinksMasterId);
                // The dialog closes only on this path, where the primary column is the last one
                // left.
                _showManageLinksDialog = false;
                _manageLinksMasterId = null;
                return;
            }
        }
        else
        {
            // 2行目以降を削除（index-1 が _link の添字）
            if (_link.TryGetValue(_manageLinksMasterId, out var links))
            {
                links.RemoveAt(index - 1);
                if (links.Count == 0) _link.Remove(_manageLinksMasterId);
            }
        }
    }

    private void CloseManageLinksDialog()
    {
        _showManageLinksDialog = false;
        _manageLinksMasterId   = null;
    }

    /// <summary>
    /// Returns no rows for an unbound field; the primary row uses a dash where the join method
    /// would be.
    /// </summary>
    private List<(string method, string col)> GetManageLinkRows(string masterId)
    {
        var rows = new List<(string method, string col)>();
        if (!_bind.TryGetValue(masterId, out var primaryColId)) return rows;

        var primaryCol = FileData.Columns.FirstOrDefault(c => c.Id == primaryColId);
        rows.Add(("—", primaryCol?.Header ?? primaryColId));

        if (_link.TryGetValue(masterId, out var links))
        {
            foreach (var link in links)
            {
                var col = FileData.Columns.FirstOrDefault(c => c.Id == link.ColId);
                rows.Add((LinkMethodLabel(link.Method), col?.Header ?? link.ColId));
            }
        }

        return rows;
    }

    /// <summary>
    /// Any method without its own case is shown as 連結, matching the symbol fallback in
    /// GetBoundLabel.
    /// </summary>
    private static string LinkMethodLabel(ImportLinkMethod method) => method switch
    {
        ImportLinkMethod.And   => "連結",
        ImportLinkMethod.Add   => "加算",
        ImportLinkMethod.Sub   => "減算",
        ImportLinkMethod.Slash => "スラッシュ",
        _                      => "連結",
    };

    /// <summary>
    /// Clears the field drag, so a column drop and an unbind drop can never both respond to one
    /// drag.
    /// </summary>
    private void HandleDragStart(DragEventArgs _, string colId)
    {
        _draggingColId = colId;
        _draggingMasterId = null;
    }

    private void HandleMasterDragStart(DragEventArgs _, string masterId)
    {
        _draggingMasterId = masterId;
        _draggingColId = null;
    }

    private void HandleDragEnter(DragEventArgs _) { }
    private void HandleDragOver(DragEventArgs _)  { }

    private void HandleDrop(DragEventArgs _, string masterId)
    {
        // Acts only when a column is being dragged, and clears the drag id after binding.
        if (_draggingColId is null) return;
        TryBind(masterId, _draggingColId);
        _draggingColId = null;
    }

    private void HandleDropUnbind(DragEventArgs _)
    {
        // The result of TryUnbind is ignored here, so dropping a concat field with joined columns
        // opens the manage dialog instead.
        if (_draggingMasterId is null) return;
        TryUnbind(_draggingMasterId);
        _draggingMasterId = null;
    }

    /// <summary>
    /// JS entry point for unbinding by drop; it queues a render for the same reason as DropBind.
    /// </summary>
    [JSInvokable]
    public void UnbindDrop(string masterId)
    {
        TryUnbind(masterId);
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Clears only the column drag id.
    /// </summary>
    private void HandleDragEnd(DragEventArgs _) => _draggingColId = null;

    // ── 外部から呼ばれるメソッド ──────────────────

    internal void UnbindAll()
    {
        _bind.Clear();
        _link.Clear();
        _selMasterId = null;
        _selColId    = null;
    }

    /// <summary>
    /// Needs both a field and a column selected; otherwise it does nothing.
    /// </summary>
    internal void ClickBind()
    {
        if (_selMasterId == null || _selColId == null) return;

        // The next targets are found before binding, searching onward from the current selections;
        // they then replace the selection that TryBind cleared. For example, with fields A, B, C
        // and only B bound, binding A moves the selection to C.
        var nextMaster = NextUnboundMasterAfter(_selMasterId);
        var nextCol    = NextUnboundColAfter(_selColId);

        TryBind(_selMasterId, _selColId);
        _selMasterId = nextMaster;
        _selColId    = nextCol;
        _pendingScroll = true;
    }

    internal void ClickUnbind()
    {
        if (_selMasterId == null) return;

        var next = NextBoundMasterAfter(_selMasterId);

        // When the manage dialog opens instead, the selection stays on the current field.
        if (!TryUnbind(_selMasterId))
        {
            _selMasterId   = next;
            _pendingScroll = true;
        }
    }

    // ── ヘルパー ──────────────────────────────────

    private string? NextUnboundMasterAfter(string currentId)
    {
        var all     = AllFields;
        var curIdx  = all.FindIndex(f => f.Id == currentId);
        return all.Skip(curIdx + 1).Concat(all.Take(curIdx))
                  .FirstOrDefault(f => !IsBound(f) && !IsLocked(f))?.Id;
    }

    /// <summary>
    /// Searches forward without wrapping, then falls back to the nearest bound field before the
    /// current one; with A, B, C, D and B, D bound, starting at D gives B.
    /// </summary>
    private string? NextBoundMasterAfter(string currentId)
    {
        var all    = AllFields;
        var curIdx = all.FindIndex(f => f.Id == currentId);
        var next   = all.Skip(curIdx + 1).FirstOrDefault(f => IsBound(f) && !IsLocked(f));
        if (next is not null) return next.Id;
        return all.Take(curIdx).LastOrDefault(f => IsBound(f) && !IsLocked(f))?.Id;
    }

    /// <summary>
    /// The same wrap-around search as NextUnboundMasterAfter, run over the file's columns and
    /// skipping any column in use.
    /// </summary>
    private string? NextUnboundColAfter(string currentId)
    {
        var all     = FileData.Columns;
        var curIdx  = all.FindIndex(c => c.Id == currentId);
        return all.Skip(curIdx + 1).Concat(all.Take(curIdx))
                  .FirstOrDefault(c => !IsColUsed(c.Id))?.Id;
    }

    /// <summary>
    /// Passes IsBound and IsLocked as predicates, so the gate uses the same child and parent rules
    /// as the screen.
    /// </summary>
    private List<string> GetAlwaysUnbound()
        => ImportBindingGate.MissingAlways(AllFields, IsBound, IsLocked);

    /// <summary>新規取込時のみ必須となる項目の未設定一覧（常時必須との差分）。</summary>
    private List<string> GetInsertOnlyUnbound()
        => ImportBindingGate.MissingRequired(AllFields, hasNewRows: true, IsBound, IsLocked)
                            .Except(GetAlwaysUnbound()).ToList();

    private async Task HandleImportStart()
    {
        // Missing always-required fields stop the import with an error, and OnNext is not raised.
        var always = GetAlwaysUnbound();
        if (always.Count > 0)
        {
            await MessageBox.Error("未設定の必須項目があります。", "エラー",
                new Lanletro.Shared.Models.MessageBoxOptions
                {
                    Detail = new MarkupString(ImportFailureDetail.ForUnboundRequiredFields(always)),
                });
            return;
        }

        // 新件数がある場合のみ、新規取込時の必須項目の未設定を警告する。
        var census = Census;
        var insertOnly = GetInsertOnlyUnbound();
        if (census.HasNewRows && insertOnly.Count > 0)
        {
            // Only a warning: once it closes, the import carries on. The count shown is NewCount
            // when keys are bound, and otherwise every row in the file.
            await MessageBox.Warning(
                MsgText.ImportInsertBindingWarning(
                    census.KeysBound ? census.NewCount : FileData.Rows.Count), "警告",
                new Lanletro.Shared.Models.MessageBoxOptions
                {
                    Detail = new MarkupString(ImportFailureDetail.ForUnboundRequiredFields(insertOnly)),
                });
        }

        // Regroups the flat state by table, putting each field id under the table that owns it.
        var allBind = MasterTables.ToDictionary(
            t => t.MasterKey,
            t => _bind.Where(kv => t.Fields.Any(f => f.Id == kv.Key))
                      .ToDictionary(kv => kv.Key, kv => kv.Value));

        // The dictionaries are new, but the link lists inside them are the same lists this
        // component holds in _link.
        var allLink = MasterTables.ToDictionary(
            t => t.MasterKey,
            t => _link.Where(kv => t.Fields.Any(f => f.Id == kv.Key))
                      .ToDictionary(kv => kv.Key, kv => kv.Value));

        await OnNext.InvokeAsync((allBind, allLink));
    }

    // ── プリセット保存 ────────────────────────────────────────────
    private void OpenSavePresetDialog()
    {
        // Resets the dialog each time it opens, so an earlier name or shared flag is not carried
        // over.
        _savePresetName   = "";
        _savePresetIsShared = false;
        _savePresetBusy   = false;
        _showSavePresetDialog = true;
    }

    private async Task ConfirmSavePresetAsync()
    {
        // A blank name or a save already running makes this a no-op.
        if (string.IsNullOrWhiteSpace(_savePresetName) || _savePresetBusy) return;
        _savePresetBusy = true;

        try
        {
            var details = BuildPresetDetails();
            await PresetService.SavePresetAsync(MasterName, new SaveImportPresetRequest
            {
                PresetName = _savePresetName.Trim(),
                IsShared = _savePresetIsShared,
                Details = details,
            });

            // The dialog closes only on success; after a failure it stays open so the save can be
            // retried.
            _showSavePresetDialog = false;
            SnackbarPresets.SavedFor(Snackbar, "結付設定");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "結付設定の保存に失敗しました (MasterName={MasterName})", MasterName);
            SnackbarPresets.ErrorSaveFailed(Snackbar);
        }
        finally
        {
            _savePresetBusy = false;
        }
    }

    /// <summary>
    /// Stores column headers instead of column ids, and LoadPreset matches on header, so a preset
    /// can be applied to a different file whose headers match.
    /// </summary>
    private List<ImportPresetDetailDto> BuildPresetDetails()
    {
        var details = new List<ImportPresetDetailDto>();

        foreach (var (fieldId, colId) in _bind)
        {
            var col = FileData.Columns.FirstOrDefault(c => c.Id == colId);
            if (col is null) continue;

            // The primary column is saved with LinkOrder 0 and method And; for example, F bound to
            // "姓" with a ＋ link to "名" gives (F, "姓", 0, "And") and (F, "名", 1, "Add").
            details.Add(new ImportPresetDetailDto
            {
                FieldId = fieldId,
                ColHeader = col.Header,
                LinkOrder = 0,
                LinkMethod = ImportLinkMethod.And.ToString(),
            });

            if (_link.TryGetValue(fieldId, out var links))
            {
                for (int i = 0; i < links.Count; i++)
                {
                    var linkCol = FileData.Columns.FirstOrDefault(c => c.Id == links[i].ColId);
                    // A joined column no longer in the file is skipped, which leaves a gap in the
                    // LinkOrder values that follow.
                    if (linkCol is null) continue;

                    details.Add(new ImportPresetDetailDto
                    {
                        FieldId = fieldId,
                        ColHeader = linkCol.Header,
                        LinkOrder = i + 1,
                        LinkMethod = links[i].Method.ToString(),
                    });
                }
            }
        }

        return details;
    }

    // ── プリセット呼出 ────────────────────────────────────────────
    private async Task OpenPresetSelectModalAsync()
    {
        // The modal opens at once in its loading state; if the fetch fails, the list stays empty.
        _presetsLoading = true;
        _showPresetSelectModal = true;
        _loadedPresets = [];

        try
        {
            var result = await PresetService.GetPresetsAsync(MasterName);
            _loadedPresets = result.Presets;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "結付設定の取得に失敗しました (MasterName={MasterName})", MasterName);
            SnackbarPresets.ErrorLoadFailedFor(Snackbar, "設定");
        }
        finally
        {
            _presetsLoading = false;
        }
    }

    private void LoadPreset(ImportPresetDto preset)
    {
        _bind.Clear();
        _link.Clear();

        // Sorting by LinkOrder within each field puts the primary column before its joined columns
        // and keeps the joined columns in their saved order.
        foreach (var detail in preset.Details.OrderBy(d => d.FieldId).ThenBy(d => d.LinkOrder))
        {
            // The first column with a matching header is used; headers not found in the file are
            // skipped, so a joined column can be loaded even when its primary column is missing.
            var col = FileData.Columns.FirstOrDefault(c => c.Header == detail.ColHeader);
            if (col is null) continue;

            if (detail.LinkOrder == 0)
            {
                _bind[detail.FieldId] = col.Id;
            }
            else
            {
                if (!_link.ContainsKey(detail.FieldId))
                    _link[detail.FieldId] = [];

                // A method name that does not parse is skipped, which can leave an empty list for
                // that field.
                if (Enum.TryParse<ImportLinkMethod>(detail.LinkMethod, out var method))
                    _link[detail.FieldId].Add(new ImportLink(col.Id, method));
            }
        }

        _showPresetSelectModal = false;
        _selMasterId = null;
        _selColId = null;
        Snackbar.Success($"「{preset.PresetName}」を読み込みました。");
    }

    /// <summary>
    /// Removes the preset from the local list only after the service succeeds, matching on both
    /// creator and Seq; on failure the list is left as it was.
    /// </summary>
    private async Task DeletePresetFromModalAsync(ImportPresetDto preset)
    {
        try
        {
            await PresetService.DeletePresetAsync(MasterName, preset.Seq);
            _loadedPresets = _loadedPresets
                .Where(p => !(p.CreatorUserId == preset.CreatorUserId && p.Seq == preset.Seq))
                .ToList();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "結付設定の削除に失敗しました (MasterName={MasterName} Seq={Seq})",
                MasterName, preset.Seq);
            SnackbarPresets.ErrorDeleteFailed(Snackbar);
        }
    }
}
