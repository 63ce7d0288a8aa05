/*
 * Polls the left mouse button every 20 ms until it is released or 150 polls (about 3 seconds)
 * pass. It then passes the mode and the focus check to ImeHelper.SetImeModeAsync.
 */
using System.Runtime.InteropServices;
using Microsoft.JSInterop;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Helpers;

/// <summary>
/// マウスのクリックでフォーカスが入ったとき、ボタンを離した時点でブラウザが IME を切り替え直すことがあるため、
/// 離すのを待って IME モードをもう一度適用する。キーボードでのフォーカス移動（ボタンが押されていない）では何もしない。
/// </summary>
public static class ImeMouseRefocusHelper
{
    private const int VK_LBUTTON = 0x01;
    private const int PollMs = 20;
    private const int MaxWaitMs = 3000;

    /// <summary>js は呼び出し側の形に合わせた引数で、判定はホスト側のマウス状態で行う。</summary>
    public static async Task ReapplyAfterMouseFocusAsync(IJSRuntime js, ImeMode mode, Func<Task<bool>> stillFocused)
    {
        if (!OperatingSystem.IsWindows() || !IsLeftButtonDown()) return;
        for (var waited = 0; IsLeftButtonDown() && waited < MaxWaitMs; waited += PollMs)
        {
            await Task.Delay(PollMs);
        }
        await ImeHelper.SetImeModeAsync(mode, stillFocused);
    }

    /// <summary>
    /// The high bit 0x8000 of the returned short is set while the key is down.
    /// </summary>
    private static bool IsLeftButtonDown() => (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);
}
