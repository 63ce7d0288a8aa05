/*
 * Wraps its children in a layout-neutral div and, after rendering, passes that div once to a
 * JavaScript Enter-navigation setup while Enabled is true. Disposal releases that setup only if it
 * succeeded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// Enter キーを「次の入力ポイントへフォーカス移動」に置き換える予約タグ.
/// display:contents の div で包むため、内側のレイアウトには影響しない。
/// </summary>
public class NsEnterNavScope : ComponentBase, IAsyncDisposable
{
    private ElementReference _root;
    private bool _inited;

    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-enter-nav-scope");
        builder.AddAttribute(2, "style", "display:contents;");
        builder.AddElementReferenceCapture(3, el => _root = el);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _inited is set only after a successful call, so a failure lets the next render try
        // again, and after success later renders skip the call.
        if (Enabled && !_inited)
        {
            try
            {
                await JS.InvokeVoidAsync("nsForm.initEnterNav", _root);
                _inited = true;
            }
            catch { /* JS 実行前の事前レンダーで失敗しても次回描画で再試行の余地を残す */ }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing was registered unless initialisation succeeded, so the release call is skipped
        // otherwise.
        if (_inited)
        {
            try { await JS.InvokeVoidAsync("nsForm.disposeEnterNav", _root); }
            catch { /* 回線切断等は無視 */ }
        }
    }
}
