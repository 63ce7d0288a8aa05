/*
 * Wraps a spreadsheet-style data grid so that one row at a time can be edited in place. A
 * double-click or a public call starts an edit of an existing row, or of a placeholder row for a
 * new record. Changes go into a separate buffer, and an overlay with delete, cancel and save
 * buttons drives validation, commit and delete through delegates supplied by the caller. Dirtiness
 * is found by comparing the buffer's Signature with a baseline taken when the edit began. An
 * optional cascading coordinator is registered on init and asked before an edit starts from idle.
 * After each render, nsGrid JavaScript functions set up the sort UI, row-edit navigation, overlay
 * position and focus, and the script calls back through the JSInvokable methods.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lanletro.Shared.Components.Forms;
using Lanletro.Shared.Enums;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.MessageBox;
using Lanletro.Shared.Services.Snackbar;

namespace Lanletro.Shared.Components.Grid
{
    public class NsInlineEditGrid<TRow> : ComponentBase, IAsyncDisposable, INsInlineEditParticipant where TRow : class
    {
        /// <summary>
        /// The saved rows only. A new row being edited is not in this list; GridItems appends it
        /// for display.
        /// </summary>
        [Parameter, EditorRequired] public IReadOnlyList<TRow> Rows { get; set; } = Array.Empty<TRow>();
        [Parameter, EditorRequired] public string HostId { get; set; } = "";
        [Parameter] public string GridClass { get; set; } = "";
        [Parameter] public RenderFragment ColumnDefinitions { get; set; } = default!;
        /// <summary>
        /// Produces the edit buffer from an existing row. The default returns the row itself, so
        /// buffer and row are then the same object.
        /// </summary>
        [Parameter, EditorRequired] public Func<TRow, TRow> CloneRow { get; set; } = r => r;
        /// <summary>
        /// The string snapshot that decides dirtiness. With the default, baseline and current value
        /// are both empty, so no edit ever counts as dirty.
        /// </summary>
        [Parameter, EditorRequired] public Func<TRow, string> Signature { get; set; } = _ => "";
        /// <summary>
        /// The bool argument tells whether the buffer is a new row. Any non-empty result blocks the
        /// commit and is shown on the cells.
        /// </summary>
        [Parameter, EditorRequired] public Func<TRow, bool, Task<IReadOnlyList<NsInlineEditError>>> ValidateAsync { get; set; }
            = (_, _) => Task.FromResult<IReadOnlyList<NsInlineEditError>>(Array.Empty<NsInlineEditError>());
        /// <summary>
        /// Supplies the object shown as the grid row during a new edit. It is kept apart from the
        /// buffer that PrepareNewEdit returns.
        /// </summary>
        [Parameter, EditorRequired]
        public Func<TRow> CreatePlaceholderRow { get; set; } = default!;
        /// <summary>
        /// Receives the original row (default for a new row), the buffer and the new flag. The edit
        /// closes only when the result reports Success.
        /// </summary>
        [Parameter, EditorRequired] public Func<NsInlineEditCommit<TRow>, Task<NsInlineEditCommitResult>> CommitAsync { get; set; }
            = _ => Task.FromResult(NsInlineEditCommitResult.Committed);

        [Parameter] public Func<TRow, int, string> RowClassFunc { get; set; }
        [Parameter] public Func<TRow, string, string> CellTooltip { get; set; }

        /// <summary>
        /// Builds the buffer for a new row. Its signature becomes the baseline, so a new row starts
        /// out clean.
        /// </summary>
        [Parameter, EditorRequired] public Func<TRow> PrepareNewEdit { get; set; } = default!;
        /// <summary>
        /// When null, no delete button is rendered. A true result ends the edit, and false leaves
        /// it open.
        /// </summary>
        [Parameter] public Func<TRow, Task<bool>> DeleteAsync { get; set; }
        /// <summary>
        /// Invoked without being awaited each time an edit begins or ends.
        /// </summary>
        [Parameter] public EventCallback OnEditStateChanged { get; set; }

        /// <summary>
        /// When absent, edits start immediately without asking anyone.
        /// </summary>
        [CascadingParameter] public NsInlineEditCoordinator Coordinator { get; set; }

        [Parameter] public HashSet<TRow> SelectedItems { get; set; } = new();
        [Parameter] public bool MultiSelection { get; set; }
        [Parameter] public bool SelectOnRowClick { get; set; }
        [Parameter] public EventCallback<HashSet<TRow>> SelectedItemsChanged { get; set; }
        [Parameter] public bool RecordCursor { get; set; }
        [Parameter] public Func<TRow, string> RowKey { get; set; }
        [Parameter] public bool FixedHeader { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public bool Loading { get; set; }
        [Parameter] public MudBlazor.Color LoadingProgressColor { get; set; }

        [Parameter] public bool Bordered { get; set; } = true;
        [Parameter] public bool Striped { get; set; } = true;
        [Parameter] public bool Dense { get; set; } = true;
        [Parameter] public bool HeaderRuled { get; set; } = true;
        [Parameter] public SortMode SortMode { get; set; } = SortMode.Multiple;
        [Parameter] public ResizeMode ColumnResizeMode { get; set; } = ResizeMode.Container;
        /// <summary>
        /// When false, every entry point that starts an edit returns early. An edit already in
        /// progress is not ended.
        /// </summary>
        [Parameter] public bool EditEnabled { get; set; } = true;

        [Inject] private ISnackbarService Snackbar { get; set; } = default!;
        [Inject] private IMessageBoxService MsgBox { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree, so it stays unset until the
        /// first render.
        /// </summary>
        private NsSpreadDataGrid<TRow> _spread = default!;
        /// <summary>
        /// Created on first need and shared by the sort UI and row-edit navigation scripts.
        /// Disposed in DisposeAsync.
        /// </summary>
        private DotNetObjectReference<NsInlineEditGrid<TRow>> _selfRef;

        /// <summary>
        /// The grid row under edit, or the placeholder for a new row. Null means idle, and every
        /// edit check keys off this field.
        /// </summary>
        private TRow _editingRow;
        private TRow _editBuffer;
        /// <summary>
        /// The Signature of the buffer taken right after it was created; IsEditDirty compares
        /// against it.
        /// </summary>
        private string _editBaselineSig = "";
        private bool _isNewEdit;
        /// <summary>
        /// Tracks whether the JS row-edit navigation is set up, so init and dispose each run once
        /// per transition between idle and editing.
        /// </summary>
        private bool _navInited;
        /// <summary>
        /// Set when an edit begins and consumed by the next after-render pass, which moves focus
        /// into the edit row.
        /// </summary>
        private bool _pendingFocusFirst;
        /// <summary>
        /// Horizontal click position from a double-click, used to focus the cell under the pointer.
        /// Null makes focus go through focusRowEditError with null.
        /// </summary>
        private double? _pendingFocusClientX;

        private IReadOnlyList<NsInlineEditError> _errors = Array.Empty<NsInlineEditError>();
        /// <summary>
        /// The row the current errors belong to. Errors show only on this row, by reference.
        /// </summary>
        private TRow _errorRow;

        /// <summary>
        /// Set by ShowCommitErrors so that the next render pass focuses the cell of the first
        /// error.
        /// </summary>
        private bool _hasPendingFocusError;
        private string _pendingFocusError = "";

        /// <summary>
        /// True only for the error row when some error's ColItemId matches the column exactly,
        /// using ordinal comparison.
        /// </summary>
        private bool CellHasError(TRow row, string colItemId)
        {
            if (_errorRow == null || row != _errorRow) return false;
            foreach (var e in _errors)
                if (string.Equals(e.ColItemId, colItemId, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Joins every message for the column with newlines. For example, two errors on one column
        /// give "a\nb". Returns null when there are none or the row is not the error row.
        /// </summary>
        private string CellErrorTextOf(TRow row, string colItemId)
        {
            if (_errorRow == null || row != _errorRow) return null;
            var msgs = _errors.Where(e => string.Equals(e.ColItemId, colItemId, StringComparison.Ordinal))
                              .Select(e => e.Message).ToList();
            return msgs.Count > 0 ? string.Join("\n", msgs) : null;
        }

        private void ClearError()
        {
            _errorRow = null;
            _errors = Array.Empty<NsInlineEditError>();
        }

        private string OverlayId => HostId + "-overlay";
        private string OkButtonId => HostId + "-okbtn";
        private string HostSelector => "#" + HostId;
        private string OverlaySelector => "#" + OverlayId;
        /// <summary>
        /// Targets the button element inside the span that carries OkButtonId, not the span itself.
        /// </summary>
        private string OkButtonSelector => "#" + OkButtonId + " button";

        /// <summary>
        /// Null before the first render captures _spread.
        /// </summary>
        public MudDataGrid<TRow> InnerGrid => _spread?.InnerGrid;

        public bool IsEditing => _editingRow is not null;

        /// <summary>
        /// Yields Rows, then the placeholder during a new edit. For example, 3 rows plus a new edit
        /// yield 4 items.
        /// </summary>
        private IEnumerable<TRow> GridItems
        {
            get
            {
                foreach (var r in Rows) yield return r;
                if (_isNewEdit && _editingRow != null) yield return _editingRow;
            }
        }

        /// <summary>
        /// Uses reference equality, so an equal but distinct instance (for example, after a reload)
        /// is not treated as the edit row until RebindEditingRow is called.
        /// </summary>
        private bool IsEditingRow(TRow row) => _editingRow != null && ReferenceEquals(row, _editingRow);

        private bool IsRowEditing(TRow row) => IsEditingRow(row);

        /// <summary>
        /// Adds the editing class to the caller's class. For example, "warn" becomes "warn
        /// ns-inline-editing"; a null or missing class gives just "ns-inline-editing".
        /// </summary>
        private string RowClassInternal(TRow row, int index)
        {
            var extra = RowClassFunc is null ? "" : RowClassFunc(row, index) ?? "";
            if (IsEditingRow(row))
                extra = Append(extra, "ns-inline-editing");
            return extra;
        }

        private static string Append(string cls, string add) =>
            string.IsNullOrEmpty(cls) ? add : cls + " " + add;

        /// <summary>
        /// Used only when no edit is active. With a coordinator, begin runs only if the coordinator
        /// invokes the callback it is given.
        /// </summary>
        private Task StartEditFromIdleAsync(Action begin)
        {
            if (Coordinator is null)
            {
                begin();
                return Task.CompletedTask;
            }

            return Coordinator.TryBeginEditAsync(this, () =>
            {
                begin();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Starts an edit only on the second click of a double-click (MouseEvent detail of 2). The
        /// click's ClientX is kept so focus lands on the clicked cell.
        /// </summary>
        private async Task OnRowClick(DataGridRowClickEventArgs<TRow> e)
        {
            if (!EditEnabled) return;
            if (e.MouseEventArgs.Detail != 2) return;
            var row = e.Item;
            if (row is null) return;
             _pendingFocusClientX = e.MouseEventArgs.ClientX;
            await BeginEditRowAsync(row);
        }

        /// <summary>
        /// Clicking the row already under edit does nothing. Switching rows first leaves the
        /// current edit, which may prompt, commit or discard. This grid already held the edit, so
        /// it then begins directly without the coordinator.
        /// </summary>
        public async Task BeginEditRowAsync(TRow row)
        {
            if (!EditEnabled) return;
            if (_editingRow is not null)
            {
                if (ReferenceEquals(row, _editingRow)) return;
                if (!await TryLeaveEditAsync()) return;
                BeginEdit(row);
                return;
            }

            await StartEditFromIdleAsync(() => BeginEdit(row));
        }

        /// <summary>
        /// Does nothing if a new-row edit is already open. Otherwise it leaves any existing-row
        /// edit first, just as BeginEditRowAsync does.
        /// </summary>
        public async Task BeginNewEditAsync()
        {
            if (!EditEnabled) return;
            if (_editingRow is not null)
            {
                if (_isNewEdit) return;
                if (!await TryLeaveEditAsync()) return;
                BeginEditNew();
                return;
            }

            await StartEditFromIdleAsync(BeginEditNew);
        }

        /// <summary>
        /// The baseline is taken from the fresh clone, so an untouched buffer compares equal and
        /// counts as clean.
        /// </summary>
        private void BeginEdit(TRow row)
        {
            _editingRow = row;
            _isNewEdit = false;
            _editBuffer = CloneRow(row);
            _editBaselineSig = Signature(_editBuffer);
            _pendingFocusFirst = true;
            ClearError();
            NotifyEditState();
        }

        /// <summary>
        /// Clears any stored click position, because the placeholder row was never clicked. Focus
        /// then goes through focusRowEditError with null.
        /// </summary>
        private void BeginEditNew()
        {
            _editingRow = CreatePlaceholderRow();
            _pendingFocusClientX = null;
            _isNewEdit = true;
            _editBuffer = PrepareNewEdit();
            _editBaselineSig = Signature(_editBuffer);
            _pendingFocusFirst = true;
            ClearError();
            NotifyEditState();
        }

        /// <summary>
        /// Clearing _editingRow removes the overlay and the placeholder on the next render. That
        /// render's after-render pass then disposes the JS navigation.
        /// </summary>
        private void EndEdit()
        {
            _editingRow = null;
            _editBuffer = null;
            _isNewEdit = false;
            ClearError();
            NotifyEditState();
        }

        /// <summary>
        /// Applies only to existing rows. The edit stays open when DeleteAsync returns false.
        /// </summary>
        private async Task RequestDeleteAsync()
        {
            if (_isNewEdit || _editingRow is null || DeleteAsync is null) return;
            if (await DeleteAsync(_editingRow))
                EndEdit();
        }

        /// <summary>
        /// Null during a new-row edit, because the placeholder is not a saved row.
        /// </summary>
        public TRow EditingExistingRow => _isNewEdit ? null : _editingRow;

        /// <summary>
        /// Points the edit at a replacement instance, so reference checks match after Rows is
        /// rebuilt. The buffer and baseline are kept, so dirtiness is kept too, and errors move to
        /// the new instance.
        /// </summary>
        public void RebindEditingRow(TRow row)
        {
            if (_editingRow is null || _isNewEdit) return;
            if (_errorRow is not null && ReferenceEquals(_errorRow, _editingRow))
                _errorRow = row;
            _editingRow = row;
            StateHasChanged();
        }

        /// <summary>
        /// Asks for confirmation only when the buffer differs from its baseline. A declined
        /// confirmation keeps the edit open.
        /// </summary>
        private async Task CancelEdit()
        {
            if (IsEditDirty())
            {
                if (!await MsgBox.ConfirmDiscardChanges()) return;
            }
            EndEdit();
        }

        private bool IsEditDirty() => _editBuffer is not null && Signature(_editBuffer) != _editBaselineSig;

        public bool HasUnsavedEdit => _editingRow is not null && IsEditDirty();

        public Task<bool> TryLeaveEditRequestAsync() => TryLeaveEditAsync();

        /// <summary>
        /// Returns true once the edit is gone. Cancel keeps it and returns false. Yes returns the
        /// commit result, so a failed validation or commit keeps the edit and the caller stays put.
        /// Any other answer discards the changes.
        /// </summary>
        private async Task<bool> TryLeaveEditAsync()
        {
            if (!IsEditDirty())
            {
                EndEdit();
                return true;
            }

            var r = await MsgBox.ConfirmYesNoCancel("編集中の変更を確定しますか？（「いいえ」で破棄します）", "確認");
            switch (r)
            {
                case MessageBoxResult.Cancel:
                    return false;
                case MessageBoxResult.Yes:
                    return await CommitCurrentAsync();
                default:
                    EndEdit();
                    return true;
            }
        }

        /// <summary>
        /// Called from the row-edit navigation script, with the same effect as the save button.
        /// </summary>
        [JSInvokable]
        public Task OnRowEditOk() => RequestOkAsync();

        [JSInvokable]
        public Task OnRowEditCancel() => CancelEdit();

        private async Task RequestOkAsync() => await CommitCurrentAsync();

        /// <summary>
        /// Returns true when nothing is being edited. An unchanged existing row simply closes. A
        /// new row is always validated and committed, even when unchanged. Old errors are cleared
        /// first, so only this attempt's errors show.
        /// </summary>
        private async Task<bool> CommitCurrentAsync()
        {
            if (_editingRow is null || _editBuffer is null) return true;

            ClearError();

            if (!_isNewEdit && !IsEditDirty())
            {
                EndEdit();
                return true;
            }

            var errors = await ValidateAsync(_editBuffer, _isNewEdit);
            // Validation errors stop the commit before CommitAsync is ever called.
            if (errors.Count > 0)
            {
                ShowCommitErrors(errors);
                Snackbar.ErrorInputInvalid();
                return false;
            }

            var commitResult = await CommitAsync(new NsInlineEditCommit<TRow>
            {
                Original = _isNewEdit ? default! : _editingRow,
                Buffer = _editBuffer,
                IsNew = _isNewEdit
            });

            // A failure with no errors keeps the edit open without marking any cell.
            if (!commitResult.Success)
            {
                if (commitResult.Errors.Count > 0)
                    ShowCommitErrors(commitResult.Errors);
                return false;
            }

            EndEdit();
            return true;
        }

        /// <summary>
        /// Callers pass only non-empty lists, since errors[0] is read. A null ColItemId becomes "",
        /// which later sends null to focusRowEditError.
        /// </summary>
        private void ShowCommitErrors(IReadOnlyList<NsInlineEditError> errors)
        {
            _errorRow = _editingRow;
            _errors = errors;
            _pendingFocusError = errors[0].ColItemId ?? "";
            _hasPendingFocusError = true;
            StateHasChanged();
        }

        /// <summary>
        /// Re-renders first, so the overlay and row class change even when no one listens to the
        /// callback.
        /// </summary>
        private void NotifyEditState()
        {
            StateHasChanged();
            if (OnEditStateChanged.HasDelegate)
                _ = OnEditStateChanged.InvokeAsync();
        }

        /// <summary>
        /// Sequence numbers are fixed constants, so Blazor can diff the host div, the grid and the
        /// optional overlay between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", HostId);
            builder.AddAttribute(2, "class", "ns-inline-edit-host");
            builder.AddAttribute(3, "style", "position:relative;");

            builder.OpenComponent<NsSpreadDataGrid<TRow>>(4);
            // GridItems is a lazy iterator over Rows and the placeholder, read by the inner grid
            // on each render.
            builder.AddComponentParameter(5, "Items", GridItems);
            builder.AddComponentParameter(6, "IsRowEditing", new Func<TRow, bool>(IsRowEditing));
            // The column templates read the buffer through this parameter; it is null while idle.
            builder.AddComponentParameter(7, "EditBuffer", _editBuffer);
            builder.AddComponentParameter(8, "IsNew", _isNewEdit);
            builder.AddComponentParameter(9, "SortMode", SortMode);
            builder.AddComponentParameter(10, "ShowColumnOptions", false);
            builder.AddComponentParameter(11, "RecordCursor", RecordCursor);
            builder.AddComponentParameter(12, "RowKey", RowKey);
            builder.AddComponentParameter(13, "FixedHeader", FixedHeader);
            builder.AddComponentParameter(14, "Height", Height);
            builder.AddComponentParameter(15, "ColumnResizeMode", ColumnResizeMode);
            builder.AddComponentParameter(16, "Class", GridClass);
            builder.AddComponentParameter(17, "MultiSelection", MultiSelection);
            builder.AddComponentParameter(18, "SelectOnRowClick", SelectOnRowClick);
            builder.AddComponentParameter(19, "SelectedItems", SelectedItems);
            // Rewrapped with this component as receiver, so a selection change also re-renders
            // this grid.
            builder.AddComponentParameter(20, "SelectedItemsChanged",
                EventCallback.Factory.Create<HashSet<TRow>>(this, SelectedItemsChanged));
            builder.AddComponentParameter(21, "Loading", Loading);
            builder.AddComponentParameter(22, "LoadingProgressColor", LoadingProgressColor);
            builder.AddComponentParameter(23, "Bordered", Bordered);
            builder.AddComponentParameter(24, "Striped", Striped);
            builder.AddComponentParameter(25, "Dense", Dense);
            builder.AddComponentParameter(26, "HeaderRuled", HeaderRuled);
            // The internal wrapper adds the editing-row class on top of the caller's RowClassFunc.
            builder.AddComponentParameter(27, "RowClassFunc", new Func<TRow, int, string>(RowClassInternal));
            builder.AddComponentParameter(28, "CellHasError", new Func<TRow, string, bool>(CellHasError));
            builder.AddComponentParameter(29, "CellErrorText", new Func<TRow, string, string>(CellErrorTextOf));
            builder.AddComponentParameter(30, "CellTooltip", CellTooltip);
            builder.AddComponentParameter(31, "RowClick",
                EventCallback.Factory.Create<DataGridRowClickEventArgs<TRow>>(this, OnRowClick));
            // Wraps the caller's fragment in a new fragment rather than passing it directly.
            builder.AddComponentParameter(32, "ColumnDefinitions",
                (RenderFragment)(inner => inner.AddContent(0, ColumnDefinitions)));
            builder.AddComponentReferenceCapture(33, r => _spread = (NsSpreadDataGrid<TRow>)r);
            builder.CloseComponent();

            // The overlay exists only while editing. It is absolutely positioned, and
            // positionRowEditOverlay places it against the edit row.
            if (_editingRow != null)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "id", OverlayId);
                builder.AddAttribute(36, "class", "ns-inline-edit-overlay");
                builder.AddAttribute(37, "style", "position:absolute; z-index:20;");

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class",
                    "ns-inline-edit-overlay-inner" + (_isNewEdit ? " ns-inline-edit-overlay-inner--compact" : ""));

                // Delete appears only for an existing row when DeleteAsync is set. The flexible
                // spacer after it pushes cancel and save to the far side.
                if (!_isNewEdit && DeleteAsync != null)
                {
                    builder.OpenComponent<NsButton>(40);
                    builder.AddComponentParameter(41, "Text", "削除");
                    builder.AddComponentParameter(42, "Width", "5rem");
                    builder.AddComponentParameter(43, "Variant", Variant.Outlined);
                    builder.AddComponentParameter(44, "Color", MudBlazor.Color.Error);
                    builder.AddComponentParameter(45, "ButtonType", ButtonType.Button);
                    builder.AddComponentParameter(46, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, RequestDeleteAsync));
                    builder.CloseComponent();

                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "style", "flex:1 1 auto;");
                    builder.CloseElement();
                }

                builder.OpenComponent<NsButton>(49);
                builder.AddComponentParameter(50, "Text", "キャンセル");
                builder.AddComponentParameter(51, "Variant", Variant.Outlined);
                builder.AddComponentParameter(52, "Color", MudBlazor.Color.Default);
                builder.AddComponentParameter(53, "ButtonType", ButtonType.Button);
                builder.AddComponentParameter(54, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                builder.CloseComponent();

                builder.AddMarkupContent(55, "\n");

                // The span carries OkButtonId so OkButtonSelector can find the save button.
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "id", OkButtonId);
                builder.OpenComponent<NsButton>(58);
                builder.AddComponentParameter(59, "Text", "保存");
                builder.AddComponentParameter(60, "Variant", Variant.Filled);
                builder.AddComponentParameter(61, "Color", MudBlazor.Color.Primary);
                builder.AddComponentParameter(62, "Class", "ns-enter-nav-submit");
                builder.AddComponentParameter(63, "ButtonType", ButtonType.Button);
                builder.AddComponentParameter(64, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, RequestOkAsync));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Registers with the coordinator, if one cascades in; DisposeAsync unregisters.
        /// </summary>
        protected override void OnInitialized()
        {
            Coordinator?.Register(this);
        }

        /// <summary>
        /// Steps run in order: sort UI on the first render, navigation setup or teardown, overlay
        /// placement, pending focus, then placement again if focus moved. Every JS call swallows
        /// its exceptions, so a failed script never stops the remaining steps.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                _selfRef ??= DotNetObjectReference.Create(this);
                try
                {
                    await JS.InvokeVoidAsync("nsGrid.initSortUi", HostSelector, _selfRef);
                }
                catch { }
            }

            var editing = _editingRow is not null;

            // The navigation init runs on the first render pass after an edit starts, and the
            // teardown on the first pass after it ends.
            if (editing && !_navInited)
            {
                _navInited = true;
                _selfRef ??= DotNetObjectReference.Create(this);
                try
                {
                    await JS.InvokeVoidAsync("nsGrid.initRowEditNav", HostSelector, _selfRef, OkButtonSelector, OverlaySelector);
                }
                catch { }
            }
            else if (!editing && _navInited)
            {
                _navInited = false;
                try { await JS.InvokeVoidAsync("nsGrid.disposeRowEditNav", HostSelector); } catch { }
            }

            if (editing)
            {
                try
                {
                    await JS.InvokeVoidAsync("nsGrid.positionRowEditOverlay", HostSelector, OverlaySelector);
                }
                catch { }
            }

            // A click position focuses the cell at that X. Otherwise focusRowEditError gets null,
            // with no error column.
            bool focusedThisPass = false;
            if (editing && _pendingFocusFirst)
            {
                _pendingFocusFirst = false;
                var clickX = _pendingFocusClientX;
                _pendingFocusClientX = null;
                try
                {
                    if (clickX.HasValue)
                        await JS.InvokeVoidAsync("nsGrid.focusRowEditCellAtX", HostSelector, clickX.Value);
                    else
                        await JS.InvokeVoidAsync("nsGrid.focusRowEditError", HostSelector, null);
                }
                catch { }
                focusedThisPass = true;
            }

            // Runs whether or not the edit is still open. An empty column id is sent as null.
            if (_hasPendingFocusError)
            {
                _hasPendingFocusError = false;
                var tid = _pendingFocusError;
                _pendingFocusError = "";
                try
                {
                    await JS.InvokeVoidAsync("nsGrid.focusRowEditError", HostSelector,
                        string.IsNullOrEmpty(tid) ? null : tid);
                }
                catch { }
                focusedThisPass = true;
            }

            // Focusing can scroll or change the layout, so the overlay is positioned again.
            if (editing && focusedThisPass)
            {
                try
                {
                    await JS.InvokeVoidAsync("nsGrid.positionRowEditOverlay", HostSelector, OverlaySelector);
                }
                catch { }
            }
        }

        /// <summary>
        /// Clears the sort of a column chosen by the JS sort UI. When the title at the index
        /// differs, the first column with that exact title is used. If no title matches, the
        /// indexed column is kept. Columns without a PropertyName are ignored.
        /// </summary>
        [JSInvokable]
        public async Task OnSortClearRequested(int index, string title)
        {
            var grid = _spread?.InnerGrid;
            if (grid is null) return;

            var cols = grid.RenderedColumns;
            if (cols is null || index < 0 || index >= cols.Count) return;

            var col = cols[index];
            if (!string.Equals(col.Title, title, StringComparison.Ordinal))
            {
                col = cols.FirstOrDefault(c => string.Equals(c.Title, title, StringComparison.Ordinal)) ?? col;
            }

            var prop = col.PropertyName;
            if (string.IsNullOrEmpty(prop)) return;

            await grid.RemoveSortAsync(prop);
        }

        /// <summary>
        /// Unregisters from the coordinator, tears down the sort UI, and tears down navigation only
        /// if it is still set up. The JS object reference is disposed last, after the scripts that
        /// hold it are told to let go.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Coordinator?.Unregister(this);
            try { await JS.InvokeVoidAsync("nsGrid.disposeSortUi", HostSelector); } catch { }
            if (_navInited)
            {
                try { await JS.InvokeVoidAsync("nsGrid.disposeRowEditNav", HostSelector); } catch { }
            }
            _selfRef?.Dispose();
        }
    }
}
