/*
 * Shows a native Win32 message box with no owner window, either until OK is pressed or until a
 * timeout closes it. Both public methods build the style flags the same way: an OK button, one
 * icon chosen by IconFlag, forced to the foreground and kept topmost. The return value of the
 * native call is discarded.
 */
using System.Runtime.InteropServices;

namespace Lanletro.Menu.Wpf.Platform;

/// <summary>
/// Win32 API でメッセージボックスを表示する。
/// ShowAutoClose は MessageBoxTimeout (user32) を使い、指定時間後に自動で閉じる。
/// </summary>
internal static class Win32MessageBox
{
    private const uint MB_OK = 0x00000000;
    private const uint MB_ICONERROR = 0x00000010;
    private const uint MB_ICONWARNING = 0x00000030;
    private const uint MB_ICONINFORMATION = 0x00000040;
    private const uint MB_SETFOREGROUND = 0x00010000;
    private const uint MB_TOPMOST = 0x00040000;

    public enum Icon
    {
        Error,
        Warning,
        Information
    }

    [DllImport("user32.dll", EntryPoint = "MessageBoxTimeoutW", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxTimeout(
        IntPtr hwnd, string text, string title, uint type, ushort languageId, uint timeoutMs);

    [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
    private static extern int MessageBox(IntPtr hwnd, string text, string title, uint type);

    public static void ShowAutoClose(string text, string title, uint timeoutMs, Icon icon = Icon.Error)
    {
        // Passes 0 as the language id, and timeoutMs is in milliseconds, so 3000 closes the box
        // after three seconds if OK has not been pressed.
        MessageBoxTimeout(IntPtr.Zero, text, title, MB_OK | IconFlag(icon) | MB_SETFOREGROUND | MB_TOPMOST, 0, timeoutMs);
    }

    public static void Show(string text, string title, Icon icon = Icon.Warning)
    {
        MessageBox(IntPtr.Zero, text, title, MB_OK | IconFlag(icon) | MB_SETFOREGROUND | MB_TOPMOST);
    }

    /// <summary>
    /// Only Warning and Information map to their own flag; Error and any other value fall through
    /// to the error icon.
    /// </summary>
    private static uint IconFlag(Icon icon) => icon switch
    {
        Icon.Warning => MB_ICONWARNING,
        Icon.Information => MB_ICONINFORMATION,
        _ => MB_ICONERROR
    };
}
