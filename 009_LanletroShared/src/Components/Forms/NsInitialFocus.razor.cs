/*
 * Wraps its children in a layout-neutral div and, after a render, asks JavaScript to focus within
 * it, passing TargetSelector. The request is sent once per active period: turning Active off
 * re-arms it, and a failed call is retried on a later render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lanletro.Shared.Components.Forms;

/// <summary>
/// 画面・popup 描画完了後に初期フォーカスを置く予約タグ。呼出側が本タグで
/// <see cref="ChildContent"/> を包むと、描画後に 1 回だけ root 配下の入力欄へ
/// フォーカスを置く。JS 呼び出しに失敗した場合は次回描画で再試行する。
/// </summary>
public class NsInitialFocus : ComponentBase
{
    private ElementReference _root;
    private bool _done;
    private bool _prevActive;

    /// <summary>本文。</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// 対象の CSS セレクタ（既定 null = root 配下の既定の対象）。
    /// </summary>
    [Parameter] public string? TargetSelector { get; set; }

    /// <summary>
    /// 監視対象の在否（既定 true）。true→false の遷移で完了状態を解除し、
    /// 次に true になったとき再度フォーカスを置く（popup open での再初期化用）。
    /// </summary>
    [Parameter] public bool Active { get; set; } = true;

    [Inject] private IJSRuntime JS { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns-initial-focus");
        builder.AddAttribute(2, "style", "display:contents;");
        builder.AddElementReferenceCapture(3, el => _root = el);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _prevActive starts false, so the first render with Active true focuses at once, and a
        // true-to-false change re-arms focusing for the next time Active becomes true.
        if (_prevActive && !Active) _done = false;
        _prevActive = Active;

        if (Active && !_done)
        {
            // Marked done before awaiting, so a render that runs during the call does not send a
            // second request; the catch clears the flag again on failure.
            _done = true;
            try
            {
                await JS.InvokeVoidAsync("nsForm.focusFirst", _root, TargetSelector);
            }
            catch
            {
                // 失敗時は次回描画で再試行する
                _done = false;
            }
        }
    }
}
