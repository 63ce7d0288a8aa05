/*
 * Keeps a JS row cursor in step with .NET. SyncAsync is meant to run after each render: it
 * attaches or detaches the JS side according to want, then pushes CursorKey to the page. It also
 * carries out requests queued by RequestInitialCursor and RequestExecFocus, which are only flags
 * until the next sync. JS reports cursor moves, which update CursorKey, and forwards Enter,
 * check-moves and Space to the option delegates. The options object is read on every sync, so its
 * delegates are evaluated late.
 */
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// レコード一覧の行カーソル（↑↓ / Home / End / Enter / Space）の制御を束ねる制御手段。
/// <para><c>nsGrid.initRecordCursor</c> / <c>applyRecordCursor</c> / <c>focusRecordCursorHost</c> / <c>focusRecordExec</c> / <c>disposeRecordCursor</c> を呼び分ける。</para>
/// </summary>
public sealed class NsRecordCursorController : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly NsRecordCursorOptions _opt;
    private DotNetObjectReference<NsRecordCursorController>? _selfRef;
    /// <summary>
    /// True while the JS side is attached. It is cleared when want turns false, so a later sync can
    /// attach again.
    /// </summary>
    private bool _inited;
    /// <summary>
    /// Survives syncs made while loading or detached, and is cleared only once placement is
    /// actually attempted.
    /// </summary>
    private bool _initPending;
    private bool _pendingFocusExec;

    public NsRecordCursorController(IJSRuntime js, NsRecordCursorOptions options)
    {
        _js = js;
        _opt = options;
    }

    /// <summary>
    /// カーソル行の行キー。null の間は初期配置（<see cref="RequestInitialCursor"/>）で初期行キーを使う。
    /// </summary>
    public string? CursorKey { get; set; }

    /// <summary>次の同期で実行ボタンへフォーカスを置く。</summary>
    public void RequestExecFocus() => _pendingFocusExec = true;

    /// <summary>次の同期で初期カーソル配置を行う。</summary>
    public void RequestInitialCursor() => _initPending = true;

    /// <summary>
    /// js の初期化 / 破棄 / 反映（OnAfterRenderAsync から呼ぶ）。
    /// </summary>
    public async Task SyncAsync(bool want, bool loading)
    {
        if (want && !_inited)
        {
            _inited = true;
            // The same reference is reused across detach and re-attach cycles.
            _selfRef ??= DotNetObjectReference.Create(this);
            await _js.InvokeVoidAsync("nsGrid.initRecordCursor", _opt.ListRootSelector, _opt.GridRootSelector, _selfRef,
                new { exec = _opt.ExecButtonSelector });
        }
        else if (!want && _inited)
        {
            // Cleared before the call, so even a failed dispose leaves this side detached.
            _inited = false;
            try
            {
                await _js.InvokeVoidAsync("nsGrid.disposeRecordCursor", _opt.ListRootSelector);
            }
            catch
            {
                // 破棄済み回線等は無視する（再初期化で付け直す）。
            }
        }
        // While detached, nothing else runs and both pending flags are kept for a later sync.
        if (!_inited)
        {
            return;
        }

        // While loading, control falls to the else branch, which only reapplies the current key
        // and keeps the request pending.
        if (_initPending && !loading)
        {
            _initPending = false;
            // カーソル未設定なら初期行キーを使う。
            if (CursorKey is null)
            {
                // A missing InitialKey, or one that returns null, leaves CursorKey null.
                var first = _opt.InitialKey?.Invoke();
                CursorKey = first;
            }
            try
            {
                await _js.InvokeVoidAsync("nsGrid.applyRecordCursor", _opt.ListRootSelector, CursorKey);
            }
            catch
            {
            }
            // Host focus is taken only during initial placement, and never when SuppressFocus is
            // set.
            if (!_opt.SuppressFocus)
            {
                try
                {
                    await _js.InvokeVoidAsync("nsGrid.focusRecordCursorHost", _opt.GridRootSelector);
                }
                catch
                {
                }
            }
        }
        else
        {
            try
            {
                // Every other sync reapplies the current key, which may still be null.
                await _js.InvokeVoidAsync("nsGrid.applyRecordCursor", _opt.ListRootSelector, CursorKey);
            }
            catch
            {
                // 要素が無いときは次の描画で再試行する。
            }
        }

        if (_pendingFocusExec)
        {
            // Cleared before the call, so a failed focus attempt is not retried on the next sync.
            _pendingFocusExec = false;
            try
            {
                // The selector is passed as-is, even when it is null.
                await _js.InvokeVoidAsync("nsGrid.focusRecordExec", _opt.ExecButtonSelector);
            }
            catch
            {
            }
        }
    }

    /// <summary>js からのカーソル移動の通知。</summary>
    [JSInvokable]
    public void OnRecordCursorMoved(string key) => CursorKey = key;

    /// <summary>
    /// With no OnActivate set, Enter completes without doing anything.
    /// </summary>
    [JSInvokable]
    public Task OnRecordActivate(string key) => _opt.OnActivate?.Invoke(key) ?? Task.CompletedTask;

    /// <summary>
    /// With no delegate set, the call is ignored. The list base uses it to add the checked row and
    /// move the cursor.
    /// </summary>
    [JSInvokable]
    public void OnRecordCheckMove(string checkKey, string cursorKey, bool focusExec) => _opt.OnCheckMove?.Invoke(checkKey, cursorKey, focusExec);

    /// <summary>
    /// Ignored when no OnToggle delegate is set.
    /// </summary>
    [JSInvokable]
    public void OnRecordToggle(string key) => _opt.OnToggle?.Invoke(key);

    public async ValueTask DisposeAsync()
    {
        if (_inited)
        {
            try
            {
                // Detaches only when attached. Unlike SyncAsync, this leaves _inited unchanged.
                await _js.InvokeVoidAsync("nsGrid.disposeRecordCursor", _opt.ListRootSelector);
            }
            catch
            {
                // 回線の破棄済み等は無視する。
            }
        }
        _selfRef?.Dispose();
    }
}

/// <summary>行カーソル制御の指定。</summary>
public sealed class NsRecordCursorOptions
{
    /// <summary>一覧ルート要素のセレクタ。</summary>
    public required string ListRootSelector { get; init; }

    /// <summary>行カーソルのキー操作を受ける要素のセレクタ。</summary>
    public required string GridRootSelector { get; init; }

    /// <summary>実行ボタンのセレクタ。</summary>
    public string? ExecButtonSelector { get; init; }

    /// <summary>カーソル未設定時の初期行キー。</summary>
    public Func<string?>? InitialKey { get; init; }

    /// <summary>
    /// ブラウザにフォーカスを奪わせない場合は true。
    /// </summary>
    public bool SuppressFocus { get; init; }

    /// <summary>
    /// Enter の受け先。
    /// </summary>
    public Func<string, Task>? OnActivate { get; init; }

    /// <summary>
    /// チェック移動の受け先 <c>(checkKey, cursorKey, focusExec)</c>。
    /// </summary>
    public Action<string, string, bool>? OnCheckMove { get; init; }

    /// <summary>Space による選択切り替えの受け先。</summary>
    public Action<string>? OnToggle { get; init; }
}
