/*
 * Highlights the active grid cell through a JS call, then applies an IME mode after a 50 ms delay.
 * It passes both IME helpers a callback that asks JS whether an input element is still focused.
 */
using Microsoft.JSInterop;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Helpers;

public static class CellFocusHelper
{
    /// <summary>
    /// アクティブセルのハイライトとテキスト選択を行い、続けて IME モードを適用する。
    /// </summary>
    public static async Task ApplyAsync(IJSRuntime js, ImeMode mode, bool highlight = true)
    {
        if (highlight)
        {
            await js.InvokeVoidAsync("nsGrid.selectActive");
        }

        if (mode != ImeMode.NoControl)
        {
            // Evaluated on each call, so the helpers can check the current focus rather than the
            // state at the start.
            Func<Task<bool>> stillEditing = () => js.InvokeAsync<bool>("NsTextBoxFocus.activeIsInput").AsTask();
            await Task.Delay(50);
            await ImeHelper.SetImeModeAsync(mode, stillEditing);
            await ImeMouseRefocusHelper.ReapplyAfterMouseFocusAsync(js, mode, stillEditing);
        }
    }
}
