/*
 * Connects a list's keyboard shortcuts to JS. InitAsync registers once with the root selector, a
 * reference to this object, and the search selector and enabled actions. JS then calls
 * OnListHotkey, which forwards the action to the delegate supplied at construction. DisposeAsync
 * unregisters only if registration was attempted, ignores JS failures and then releases the
 * reference.
 */
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 上部一覧のショートカットを束ねる制御手段。
/// <para><c>nsGrid.initListShortcuts</c> / <c>disposeListShortcuts</c> を呼び分ける。</para>
/// </summary>
public sealed class NsListShortcutController : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly string _rootSelector;
    private readonly string _searchSelector;
    private readonly string[] _enable;
    private readonly Func<string, Task> _onHotkey;

    private DotNetObjectReference<NsListShortcutController>? _selfRef;
    private bool _inited;

    public NsListShortcutController(IJSRuntime js, string rootSelector, string searchSelector, string[] enable, Func<string, Task> onHotkey)
    {
        _js = js;
        _rootSelector = rootSelector;
        _searchSelector = searchSelector;
        _enable = enable;
        _onHotkey = onHotkey;
    }

    /// <summary>初回描画後に一度だけ呼ぶ。</summary>
    public async Task InitAsync()
    {
        if (_inited)
        {
            return;
        }
        // Set before the await, so a second call cannot register twice. If the JS call throws,
        // DisposeAsync still attempts to unregister.
        _inited = true;
        _selfRef ??= DotNetObjectReference.Create(this);
        await _js.InvokeVoidAsync("nsGrid.initListShortcuts", _rootSelector, _selfRef,
            new { search = _searchSelector, enable = _enable });
    }

    /// <summary>js からの操作の要求。</summary>
    [JSInvokable]
    public Task OnListHotkey(string action) => _onHotkey(action);

    public async ValueTask DisposeAsync()
    {
        if (_inited)
        {
            try
            {
                // Any exception from the JS call is swallowed, so disposal always reaches the
                // release below.
                await _js.InvokeVoidAsync("nsGrid.disposeListShortcuts", _rootSelector);
            }
            catch
            {
            }
        }
        // Disposing the reference stops further JS callbacks from reaching this object.
        _selfRef?.Dispose();
    }
}
