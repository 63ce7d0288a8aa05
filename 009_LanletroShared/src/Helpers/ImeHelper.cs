/*
 * Resolve maps an ImeMode to an open flag and an optional conversion mode, which are then applied
 * through Win32. GetGUIThreadInfo with thread 0 finds the focused window of the foreground thread,
 * and ImmGetDefaultIMEWnd gives its IME window. WM_IME_CONTROL messages then set the open state
 * and, when a conversion is given, the conversion bits. SetImeModeAsync runs a focus check first;
 * any failed lookup ends the call silently.
 */
using System.Runtime.InteropServices;
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Helpers;

/// <summary>
/// 入力欄にフォーカスが入ったときの IME 状態をホスト側（Windows の IME）から切り替える。
/// フォーカスのある窓（WebView2 の入力窓）の既定 IME 窓へ WM_IME_CONTROL を送る。Windows 以外では何もしない。
/// </summary>
public static class ImeHelper
{
    private const int WM_IME_CONTROL = 0x0283;
    private const int IMC_GETCONVERSIONMODE = 0x0001;
    private const int IMC_SETCONVERSIONMODE = 0x0002;
    private const int IMC_SETOPENSTATUS = 0x0006;
    private const int IME_CMODE_NATIVE = 0x0001;
    private const int IME_CMODE_KATAKANA = 0x0002;
    private const int IME_CMODE_FULLSHAPE = 0x0008;
    private const int IME_CMODE_ROMAN = 0x0010;

    /// <summary>mode に応じて IME を開閉し、入力モードを切り替える。NoControl などは何もしない。</summary>
    public static void SetImeMode(ImeMode mode)
    {
        if (!OperatingSystem.IsWindows() || Resolve(mode) is not { } target) return;
        var (open, conversion) = target;
        // cbSize must hold the struct size before the call, or GetGUIThreadInfo fails.
        var info = new GuiThreadInfo { cbSize = Marshal.SizeOf<GuiThreadInfo>() };
        if (!GetGUIThreadInfo(0, ref info) || info.hwndFocus == IntPtr.Zero) return;
        var imeWnd = ImmGetDefaultIMEWnd(info.hwndFocus);
        if (imeWnd == IntPtr.Zero) return;

        SendMessage(imeWnd, WM_IME_CONTROL, IMC_SETOPENSTATUS, open ? 1 : 0);
        if (conversion is int conv)
        {
            // ローマ字入力／かな入力の別は利用者の設定のまま残す。
            var current = (int)SendMessage(imeWnd, WM_IME_CONTROL, IMC_GETCONVERSIONMODE, 0);
            // For Hiragana conv is 0x0009; if the current mode has the roman bit 0x0010 set, the
            // mode sent is 0x0019.
            SendMessage(imeWnd, WM_IME_CONTROL, IMC_SETCONVERSIONMODE, conv | (current & IME_CMODE_ROMAN));
        }
    }

    /// <summary>フォーカスがまだ入力欄にあるときだけ切り替える。</summary>
    public static async Task SetImeModeAsync(ImeMode mode, Func<Task<bool>> stillFocused)
    {
        if (await stillFocused()) SetImeMode(mode);
    }

    /// <summary>
    /// Off and Disabled only close the IME, and On only opens it, leaving the conversion as is;
    /// unlisted modes return null, so SetImeMode does nothing.
    /// </summary>
    private static (bool Open, int? Conversion)? Resolve(ImeMode mode) => mode switch
    {
        ImeMode.Off or ImeMode.Disabled => (false, null),
        ImeMode.On => (true, null),
        ImeMode.Hiragana => (true, IME_CMODE_NATIVE | IME_CMODE_FULLSHAPE),
        ImeMode.Katakana => (true, IME_CMODE_NATIVE | IME_CMODE_KATAKANA | IME_CMODE_FULLSHAPE),
        ImeMode.KatakanaHalf => (true, IME_CMODE_NATIVE | IME_CMODE_KATAKANA),
        _ => null,
    };

    /// <summary>
    /// Sequential layout mirrors the Win32 GUITHREADINFO struct, with its caret RECT as four ints,
    /// so size and offsets match.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct GuiThreadInfo
    {
        public int cbSize;
        public int flags;
        public IntPtr hwndActive;
        public IntPtr hwndFocus;
        public IntPtr hwndCapture;
        public IntPtr hwndMenuOwner;
        public IntPtr hwndMoveSize;
        public IntPtr hwndCaret;
        public int rcCaretLeft, rcCaretTop, rcCaretRight, rcCaretBottom;
    }

    [DllImport("user32.dll")]
    private static extern bool GetGUIThreadInfo(uint idThread, ref GuiThreadInfo info);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

    [DllImport("imm32.dll")]
    private static extern IntPtr ImmGetDefaultIMEWnd(IntPtr hWnd);
}
