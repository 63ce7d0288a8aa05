/*
 * Connects a modal list's key handling to JS, following the same pattern as the list shortcut
 * controller. InitAsync registers once, passing the root selector, a self reference and one
 * options object with the enabled actions, the two optional search selectors and the Esc flag. JS
 * reports actions through OnModalGridHotkey, which forwards them to the supplied delegate.
 * DisposeAsync unregisters by root selector and swallows JS failures.
 */
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// モーダル一覧のキー操作を束ねる制御手段。
/// <para><c>nsGrid.initModalGridKeys</c> / <c>disposeModalGridKeys</c> を呼び分ける。</para>
/// </summary>
public sealed class NsModalGridKeysController : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly string _rootSelector;
    private readonly string[] _enable;
    private readonly string? _searchPrimary;
    private readonly string? _searchSecondary;
    private readonly bool _escCloseFromText;
    private readonly Func<string, Task> _onHotkey;

    private DotNetObjectReference<NsModalGridKeysController>? _selfRef;
    private bool _inited;

    /// <summary>
    /// The search selectors default to null and escCloseFromText to false. All three are sent to JS
    /// as given.
    /// </summary>
    public NsModalGridKeysController(
        IJSRuntime js,
        string rootSelector,
        string[] enable,
        Func<string, Task> onHotkey,
        string? searchPrimary = null,
        string? searchSecondary = null,
        bool escCloseFromText = false)
    {
        _js = js;
        _rootSelector = rootSelector;
        _enable = enable;
        _onHotkey = onHotkey;
        _searchPrimary = searchPrimary;
        _searchSecondary = searchSecondary;
        _escCloseFromText = escCloseFromText;
    }

    /// <summary>初回描画後に一度だけ呼ぶ（OnAfterRenderAsync(firstRender) から）。</summary>
    public async Task InitAsync()
    {
        if (_inited)
        {
            return;
        }
        // Marked before the JS call, so a failed registration is still followed by an unregister
        // attempt on dispose.
        _inited = true;
        _selfRef ??= DotNetObjectReference.Create(this);
        await _js.InvokeVoidAsync("nsGrid.initModalGridKeys", _rootSelector, _selfRef,
            new { enable = _enable, searchPrimary = _searchPrimary, searchSecondary = _searchSecondary, escCloseFromText = _escCloseFromText });
    }

    /// <summary>js からの操作の要求。</summary>
    [JSInvokable]
    public Task OnModalGridHotkey(string action) => _onHotkey(action);

    public async ValueTask DisposeAsync()
    {
        if (_inited)
        {
            try
            {
                // Exceptions here are ignored so the reference below is always released.
                await _js.InvokeVoidAsync("nsGrid.disposeModalGridKeys", _rootSelector);
            }
            catch
            {
            }
        }
        // After this, JS can no longer invoke OnModalGridHotkey on this instance.
        _selfRef?.Dispose();
    }
}
