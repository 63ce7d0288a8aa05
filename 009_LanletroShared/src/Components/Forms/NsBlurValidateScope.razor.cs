/*
 * Wraps its child content in a div that takes no layout space and, after rendering, calls
 * nsForm.initBlurValidate with that div and a DotNetObjectReference to this component.
 * OnFieldBlurred is the JS-invokable entry that passes a field name on to OnFieldBlur.
 * OnAfterRenderAsync registers at most once successfully, tracked by _inited, and only while
 * Enabled is true. DisposeAsync undoes the registration and then releases the reference. The JS
 * call waits for the after-render phase because _root is only filled in during rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// NsBlurValidateScope Component
///
/// 概要:
/// - 子孫の入力要素で blur イベント捕捉 → OnFieldBlur EventCallback 発火
/// - JS 側は wwwroot/js/ns-form.js の nsForm.initBlurValidate / disposeBlurValidate を呼ぶ
///
/// 主な仕様:
/// - ChildContent (RenderFragment): 子の入力要素を内包する div (display:contents) のコンテンツ
/// - OnFieldBlur (EventCallback&lt;string&gt;): blur 時にプロパティ名を受け取るコールバック
/// - Enabled (bool): 既定値 true。false の場合、JS 側の blur 監視を登録しない
/// </summary>
public partial class NsBlurValidateScope : ComponentBase, IAsyncDisposable
{
    //-----------------------------------------------------------------------
    // DI
    //-----------------------------------------------------------------------
    #region DI (JS)
    [Inject]
    private IJSRuntime JS { get; set; } = default!;
    #endregion JS

    //-----------------------------------------------------------------------
    // パラメータ
    //-----------------------------------------------------------------------
    #region パラメータ (ChildContent)
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    #endregion

    #region パラメータ (OnFieldBlur)
    /// <summary>
    /// When no handler is bound, InvokeAsync completes without doing anything, so blur
    /// notifications are then dropped.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnFieldBlur { get; set; }
    #endregion

    #region パラメータ (Enabled)
    /// <summary>
    /// Read only in OnAfterRenderAsync, so switching it to false after a successful registration
    /// does not unregister anything.
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;
    #endregion

    //-----------------------------------------------------------------------
    // Private メンバ
    //-----------------------------------------------------------------------
    private DotNetObjectReference<NsBlurValidateScope>? _selfRef;
    /// <summary>
    /// Filled by the element capture in BuildRenderTree, so it holds no element until the first
    /// render completes.
    /// </summary>
    private ElementReference _root;
    /// <summary>
    /// Set only after initBlurValidate returns without throwing, so a failed attempt leaves it
    /// false and the next render tries again.
    /// </summary>
    private bool _inited;

    //-----------------------------------------------------------------------
    // JSInvokable
    //-----------------------------------------------------------------------
    /// <summary>blur 発火時に JS から呼ばれるコールバック。OnFieldBlur を await する。</summary>
    [JSInvokable]
    public Task OnFieldBlurred(string fieldName)
    {
        // Returning the callback task lets the JS caller await the handler's completion.
        return OnFieldBlur.InvokeAsync(fieldName);
    }

    //-----------------------------------------------------------------------
    // 描画
    //-----------------------------------------------------------------------
    #region render
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ns-blur-validate-scope");
        __builder.AddAttribute(2, "style", "display:contents;");
        // Captures the wrapper div, which OnAfterRenderAsync and DisposeAsync hand to JS as the
        // root element.
        __builder.AddElementReferenceCapture(3, __value => _root = __value);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
    #endregion

    //-----------------------------------------------------------------------
    // ライフサイクル
    //-----------------------------------------------------------------------
    #region OnAfterRenderAsync
    // OnAfterRenderAsync: DOM 確定後に JS へ rootEl と DotNetObjectReference を渡して
    // capture リスナー登録を依頼する。
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!Enabled) return;
        if (_inited) return;
        try
        {
            // The ??= reuses the same reference across retries after a failed registration.
            _selfRef ??= DotNetObjectReference.Create(this);
            await JS.InvokeVoidAsync("nsForm.initBlurValidate", _root, _selfRef);
            _inited = true;
        }
        catch
        {
            // JS 未ロード等の失敗は無視
        }
    }
    #endregion

    //-----------------------------------------------------------------------
    // IAsyncDisposable
    //-----------------------------------------------------------------------
    #region IAsyncDisposable
    public async ValueTask DisposeAsync()
    {
        // The JS cleanup call is made only if registration succeeded.
        if (_inited)
        {
            try
            {
                await JS.InvokeVoidAsync("nsForm.disposeBlurValidate", _root);
            }
            catch
            {
                // 破棄時の JS 呼出は失敗し得る。
                // 例外化すると呼出元の画面破棄を巻き込んで転ばせるため、破棄経路では握る。
            }
        }
        // Runs whether or not registration happened, and after the JS cleanup, so the reference is
        // released last.
        _selfRef?.Dispose();
    }
    #endregion IAsyncDisposable
}
