/*
 * Abstract Blazor base for list pages that wires keyboard row navigation and list shortcuts to the
 * page. During initialization it creates a cursor controller and a shortcut controller, whose JS
 * callbacks reach back into the derived page through the abstract hooks. After every render it
 * runs the derived hook, warns about duplicate row keys and then syncs the cursor. Selection is a
 * set of row objects that is replaced rather than changed in place. It is re-matched by row key
 * when the list is reloaded. Disposal runs the derived cleanup before releasing both controllers.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Lanletro.Shared.Context;
using Lanletro.Shared.Filtering;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 上部一覧ページ共通基底（コンパクト一覧と拡張一覧の共通部分）。
/// <para>行カーソル（↑↓・Home・End・Enter・Space）と一覧ショートカットの制御手段を束ねる。</para>
/// </summary>
public abstract class NsListPageBase<TRow> : ComponentBase, IAsyncDisposable
    where TRow : class
{
    #region パラメータ

    /// <summary>
    /// Only whether this is present matters here. It sets Embedded, which in turn stops the cursor
    /// from taking browser focus.
    /// </summary>
    [CascadingParameter] protected OfficeWindowContext? Ctx { get; set; }

    /// <summary>Office 窓に置かれたインスタンス = 窓モード（Ctx の有無で判定する）。</summary>
    protected bool Embedded => Ctx is not null;

    /// <summary>窓 ID。</summary>
    [CascadingParameter] public Guid WindowId { get; set; }

    #endregion

    #region サービス / 状態

    /// <summary>
    /// Handed to both controllers in CreateListControllers.
    /// </summary>
    [Inject] protected IJSRuntime JS { get; set; } = null!;

    [Inject] private IServiceProvider? Services { get; set; }

    private ILogger? _logger;
    /// <summary>
    /// Separate flag so the service lookup runs once even when it yields null.
    /// </summary>
    private bool _loggerResolved;

    /// <summary>遅延解決する。</summary>
    private ILogger? Logger
    {
        get
        {
            if (!_loggerResolved)
            {
                // The flag is set before the lookup, so a missing provider or logger factory
                // leaves the logger null and is not retried.
                _loggerResolved = true;
                // The category is the runtime type's full name, so warnings name the derived page
                // rather than this base.
                _logger = Services?.GetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!);
            }
            return _logger;
        }
    }

    #endregion

    #region 検索まわり

    /// <summary>キーワード検索のモード（AND / OR）。</summary>
    protected NsKeywordMode _searchMode;

    /// <summary>検索欄の文言。</summary>
    protected string _searchText = "";

    /// <summary>選択モードで選択された行。</summary>
    protected HashSet<TRow> _selectedItems = [];

    /// <summary>選択モードで選択された行。</summary>
    protected HashSet<TRow> SelectedItems
    {
        // Reads and writes the same field as _selectedItems, with no copy made.
        get => _selectedItems;
        set => _selectedItems = value;
    }

    /// <summary>実行ボタンのセレクタ（既定なし）。</summary>
    protected virtual string? ExecButtonSelector => null;

    #endregion

    #region 再取得で行キーの集合が変わっても選択状態を保つ

    /// <summary>
    /// 外部の変更を受けて一覧を再取得する。
    /// 選択モードでは再取得前の選択行の行キーを控え、再取得後の行集合に残っている行だけを選択に残す。
    /// 未確定の一括編集を持つあいだは再取得しない。
    /// </summary>
    protected async Task ReloadFromExternalChangeAsync(Func<Task> reload)
    {
        // The reload delegate is required even when the call is skipped below.
        ArgumentNullException.ThrowIfNull(reload);
        // 未確定の一括編集を持つ場合は再取得しない。
        if (HasUncommittedBulkEdit)
        {
            // Returns without reloading, and the selection stays untouched.
            return;
        }
        if (!IsSelectMode)
        {
            // Outside select mode there is no selection to carry over.
            await reload();
            return;
        }
        // Keys are captured before the reload because matching afterwards is done by key, not by
        // row object. This keeps rows selected when the reload replaces them with new instances.
        var keys = _selectedItems.Select(RowKeyOf).ToHashSet(StringComparer.Ordinal);
        await reload();
        // Example: selected keys A and B, with reloaded rows A and C, leave only the new A row
        // selected. Unmatched keys are dropped silently.
        _selectedItems = CursorRows.Where(r => keys.Contains(RowKeyOf(r))).ToHashSet();
    }

    #endregion

    #region 行集合 / 行キー

    /// <summary>選択モードかどうか。</summary>
    protected abstract bool IsSelectMode { get; }

    /// <summary>行カーソルが参照する行集合。</summary>
    protected abstract IEnumerable<TRow> CursorRows { get; }

    /// <summary>行の行キー。</summary>
    protected abstract string RowKeyOf(TRow row);

    /// <summary>行キーから行集合のなかの行を引く。引けない場合は <c>null</c>。</summary>
    protected abstract TRow? FindByKey(string key);

    #endregion

    #region 行カーソル制御

    /// <summary>行カーソルの制御手段。</summary>
    protected NsRecordCursorController _cursor = null!;

    /// <summary>行カーソルのチェック移動の受け先（チェック行を選択に加え、カーソル行を移し、必要なら実行ボタンへのフォーカスを要求する）。</summary>
    private void ApplyRecordCheckMove(string checkKey, string cursorKey, bool focusExec)
    {
        // Check-moves from JS are ignored outside select mode.
        if (!IsSelectMode)
        {
            return;
        }
        // 行キーで行を引き直す
        var row = FindByKey(checkKey);
        // A key that no longer resolves is skipped, but the cursor move and focus request below
        // still happen.
        if (row is not null && !_selectedItems.Contains(row))
        {
            // A new set is built so the previous set instance is not changed.
            _selectedItems = [.. _selectedItems, row];
        }
        if (_cursor is not null)
        {
            // The key is stored only. The JS side picks it up on the next SyncAsync, which the
            // render requested below triggers.
            _cursor.CursorKey = cursorKey;
        }
        if (focusExec)
        {
            // Only a request. The focus itself is applied in the cursor sync after the next
            // render.
            _cursor?.RequestExecFocus();
        }
        // Re-render so OnAfterRenderAsync syncs the cursor and carries out any pending focus.
        StateHasChanged();
    }

    /// <summary>Space による選択切り替えの受け先。</summary>
    private void ApplyRecordToggle(string key)
    {
        if (!IsSelectMode)
        {
            return;
        }
        var row = FindByKey(key);
        if (row is null)
        {
            return;
        }
        // Copy first, so the old set instance stays unchanged.
        var next = new HashSet<TRow>(_selectedItems);
        // Remove returns false when the row was not selected, so the same key alternately adds and
        // removes the row.
        if (!next.Remove(row))
        {
            next.Add(row);
        }
        _selectedItems = next;
        StateHasChanged();
    }

    #endregion

    #region 上部一覧ショートカット

    /// <summary>一覧ショートカットの制御手段。</summary>
    protected NsListShortcutController _shortcuts = null!;

    /// <summary>直前に警告した重複キーの組の署名（同じ組を再警告しないためのもの）。</summary>
    private string? _warnedDuplicateSignature;

    /// <summary>検索欄のセレクタ。</summary>
    protected virtual string ShortcutSearchSelector => ".ns-fkw-collapsible";

    /// <summary>有効にするショートカット操作。</summary>
    protected virtual string[] ShortcutActions => ["search", "new"];

    /// <summary>行カーソル制御を有効にするか。</summary>
    protected virtual bool CursorEnabled => true;

    /// <summary>
    /// 未確定の一括編集を持つかどうか。true のあいだ <see cref="ReloadFromExternalChangeAsync"/> は再取得を抑止する。
    /// </summary>
    protected virtual bool HasUncommittedBulkEdit => false;

    /// <summary>一覧ルート要素のセレクタ。</summary>
    protected abstract string ListRootSelector { get; }

    /// <summary>行カーソルのキー操作を受ける要素のセレクタ。</summary>
    protected abstract string GridRootSelector { get; }

    #endregion

    #region 列

    /// <summary>現在の列一覧。</summary>
    protected IReadOnlyList<NsGridColumn<TRow>> _columns = [];

    /// <summary>現在の列順。</summary>
    protected IReadOnlyList<string> _columnOrder = [];

    /// <summary>現在の列一覧から作るカタログ。</summary>
    protected IReadOnlyList<SpreadCatalogItemDto> _catalog = [];

    /// <summary>列一覧を受け取り、カタログを作り直す。</summary>
    protected void OnColumnsCollected(IReadOnlyList<NsGridColumn<TRow>> columns)
    {
        _columns = columns;
        // The catalog is rebuilt from scratch on each delivery, with SortOrder following the order
        // of the columns received.
        _catalog = SpreadCatalogProjector.ToCatalog(columns);
        StateHasChanged();
    }

    /// <summary>適用された列順を受け取る。</summary>
    protected void OnAppliedOrderChanged(IReadOnlyList<string> order)
    {
        _columnOrder = order;
        StateHasChanged();
    }

    #endregion

    #region 読込状態

    /// <summary>読込中フラグ（読込中は行カーソルの初期配置を見送る）。</summary>
    protected bool _loading;

    #endregion

    #region ライフサイクル

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Controllers are created before the derived hook, so OnListInitializedAsync can already
        // use _cursor and _shortcuts. The selectors and actions are read once here; later
        // overrides that change value are not seen.
        CreateListControllers();
        await OnListInitializedAsync();
    }

    /// <summary>派生側の初期化フック。</summary>
    protected virtual Task OnListInitializedAsync() => Task.CompletedTask;

    /// <summary>行カーソルと一覧ショートカットの制御手段を作る。</summary>
    private void CreateListControllers()
    {
        _cursor = new NsRecordCursorController(JS, new NsRecordCursorOptions
        {
            ListRootSelector = ListRootSelector,
            GridRootSelector = GridRootSelector,
            ExecButtonSelector = ExecButtonSelector,
            // 行集合の最初の行を初期カーソル行にする
            InitialKey = () =>
            {
                // Runs lazily whenever the cursor needs an initial key. An empty row set yields
                // null.
                var first = CursorRows.FirstOrDefault();
                return first is null ? null : RowKeyOf(first);
            },
            // 窓モードではフォーカスを奪わない
            SuppressFocus = Embedded,
            OnActivate = OnRecordActivateAsync,
            OnCheckMove = ApplyRecordCheckMove,
            OnToggle = ApplyRecordToggle
        });
        // ShortcutActions and ShortcutSearchSelector are read only at this point.
        _shortcuts = new NsListShortcutController(JS, ListRootSelector, ShortcutSearchSelector, ShortcutActions, OnListHotkey);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // InitAsync also guards itself, so a repeated call does nothing.
            await _shortcuts.InitAsync();
        }

        // The derived hook runs before the duplicate check and the cursor sync, so rows it changes
        // are included in both.
        await OnListAfterRenderAsync(firstRender);
        WarnIfRowKeysDuplicated();
        // While _loading is true, a pending initial placement waits, but the current cursor key is
        // still reapplied.
        await _cursor.SyncAsync(CursorEnabled, _loading);
        await OnListAfterCursorSyncAsync(firstRender);
    }

    /// <summary>派生側の描画後フック（行カーソル同期の前）。</summary>
    protected virtual Task OnListAfterRenderAsync(bool firstRender) => Task.CompletedTask;

    /// <summary>派生側の描画後フック（行カーソル同期の後）。</summary>
    protected virtual Task OnListAfterCursorSyncAsync(bool firstRender) => Task.CompletedTask;

    #endregion

    #region 破棄 / 警告

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Derived cleanup runs first. The null checks cover a component disposed before
        // OnInitializedAsync created the controllers.
        await DisposeCoreAsync();
        if (_cursor is not null)
        {
            await _cursor.DisposeAsync();
        }
        if (_shortcuts is not null)
        {
            await _shortcuts.DisposeAsync();
        }
        GC.SuppressFinalize(this);
    }

    /// <summary>派生側の後処理フック。</summary>
    protected virtual ValueTask DisposeCoreAsync() => ValueTask.CompletedTask;

    /// <summary>
    /// 行集合の行キーの重複を警告する（同じ組は一度だけ）。
    /// </summary>
    private void WarnIfRowKeysDuplicated()
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var dup = new HashSet<string>(StringComparer.Ordinal);
        List<string>? dupKeys = null;
        var count = 0;
        foreach (var r in CursorRows)
        {
            count++;
            var key = RowKeyOf(r);
            // A key enters dupKeys only on its first repeat. Example: keys A, B, A, A, C, B give
            // dupKeys [A, B] and count 6.
            if (!seen.Add(key) && dup.Add(key))
            {
                (dupKeys ??= []).Add(key);
            }
        }
        if (dupKeys is null)
        {
            // Clearing the signature means the same duplicates warn again if they disappear and
            // later return.
            _warnedDuplicateSignature = null;
            return;
        }
        // 同じ組なら再描画ごとに再警告しない
        var signature = string.Join(",", dupKeys);
        // The signature follows first-repeat order, so the same keys repeating in a different
        // order count as a new set and are logged.
        if (signature == _warnedDuplicateSignature)
        {
            return;
        }
        _warnedDuplicateSignature = signature;
        // Only the first five keys are listed. DuplicateCount still reports the full number.
        var sample = string.Join(", ", dupKeys.Take(5));
        // When no logger could be resolved, nothing is logged.
        Logger?.LogWarning(
            "一覧の行キーが重複しています。↑↓ の見た目は動きますが、Enter で開く行 / 選択モードのチェック行がカーソル位置と一致しません (キーで行を引き直す経路が先に一致した行を返すため)。行キーの元になる列 (SEQ 等) が一覧 API の応答に載っていない可能性があります。一覧={List} 行数={RowCount} 重複キー数={DuplicateCount} 重複キー={DuplicateKeys}",
            GetType().Name, count, dupKeys.Count, sample);
    }

    /// <summary>行カーソルの Enter の受け先。</summary>
    protected abstract Task OnRecordActivateAsync(string key);

    /// <summary>一覧ショートカットが頼む操作の受け先。</summary>
    protected abstract Task OnListHotkey(string action);

    #endregion
}
