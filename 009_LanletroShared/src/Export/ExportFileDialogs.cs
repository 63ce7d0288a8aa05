/*
 * Wraps the Win32 save-file and browse-for-folder dialogs through P/Invoke. Each public method
 * runs its dialog on a new STA thread via RunOnStaThread and returns a task that completes when
 * the dialog closes, so the caller's thread is not blocked. Native buffers are allocated with
 * AllocHGlobal and freed in finally blocks. Both dialogs use the current foreground window as
 * owner and yield null when cancelled.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Lanletro.Shared.Export;

/// <summary>
/// Windows のコモンダイアログ（名前を付けて保存・フォルダの選択）。ダイアログは専用の STA スレッドで開き、
/// 前面のウィンドウ（アプリの画面）を親にする。
/// </summary>
[SupportedOSPlatform("windows")]
internal static class ExportFileDialogs
{
    /// <summary>
    /// Buffer capacity in characters for paths. Buffers are allocated at twice this many bytes,
    /// because the text is UTF-16.
    /// </summary>
    private const int MaxPath = 32768;
    /// <summary>
    /// Save dialog flags: confirm before overwriting, leave the process current directory
    /// unchanged, require an existing folder, and use the Explorer-style dialog.
    /// </summary>
    private const int OfnOverwritePrompt = 0x2, OfnNoChangeDir = 0x8, OfnPathMustExist = 0x800, OfnExplorer = 0x80000;
    /// <summary>
    /// Folder dialog flags: accept only file-system folders and use the newer dialog style.
    /// </summary>
    private const uint BifReturnOnlyFsDirs = 0x1, BifNewDialogStyle = 0x40;

    /// <summary>保存先と選んだ種類（filters の位置）。取り消したら null。</summary>
    public static Task<(string Path, int FilterIndex)?> ChooseSaveFileAsync(
        string fileName, IReadOnlyList<(string Name, string Extension)> filters)
        => RunOnStaThread<(string, int)?>(() =>
        {
            // Each filter is a display name and a pattern, each ending in a null character, and
            // one more null closes the list. Example: (CSV ファイル, .csv) gives CSV ファイル
            // (*.csv)\0*.csv\0, followed by a final \0.
            var filter = string.Concat(filters.Select(f => $"{f.Name} (*{f.Extension})\0*{f.Extension}\0")) + "\0";
            var filterPtr = Marshal.StringToHGlobalUni(filter);
            var filePtr = Marshal.AllocHGlobal(MaxPath * sizeof(char));
            try
            {
                var initial = (fileName + "\0").ToCharArray();
                // The suggested name seeds the file buffer. Copying at most MaxPath - 1 characters
                // keeps the copy inside the buffer.
                Marshal.Copy(initial, 0, filePtr, Math.Min(initial.Length, MaxPath - 1));
                var ofn = new OpenFileName
                {
                    StructSize = Marshal.SizeOf<OpenFileName>(),
                    Owner = GetForegroundWindow(),
                    Filter = filterPtr,
                    FilterIndex = 1,
                    File = filePtr,
                    MaxFile = MaxPath,
                    DefExt = filters.Count > 0 ? filters[0].Extension.TrimStart('.') : null,
                    Flags = OfnOverwritePrompt | OfnNoChangeDir | OfnPathMustExist | OfnExplorer,
                };
                // A false result covers both a cancelled and a failed dialog, and both return
                // null.
                if (!GetSaveFileNameW(ref ofn)) return null;
                // The dialog reports a 1-based FilterIndex. Subtracting 1 and clamping maps it
                // onto filters, so picking the second type gives index 1.
                return (Marshal.PtrToStringUni(filePtr)!, Math.Clamp(ofn.FilterIndex - 1, 0, Math.Max(0, filters.Count - 1)));
            }
            finally
            {
                Marshal.FreeHGlobal(filePtr);
                Marshal.FreeHGlobal(filterPtr);
            }
        });

    /// <summary>選んだフォルダ。取り消したら null。</summary>
    public static Task<string?> ChooseFolderAsync(string title)
        => RunOnStaThread(() =>
        {
            // Buffer the dialog fills with the display name of the selected folder. Only the full
            // path from SHGetPathFromIDListEx is returned.
            var displayName = Marshal.AllocHGlobal(MaxPath * sizeof(char));
            try
            {
                var info = new BrowseInfo
                {
                    Owner = GetForegroundWindow(),
                    DisplayName = displayName,
                    Title = title,
                    Flags = BifReturnOnlyFsDirs | BifNewDialogStyle,
                };
                // Returns a shell item ID list, or zero when the dialog is cancelled.
                var pidl = SHBrowseForFolderW(ref info);
                if (pidl == IntPtr.Zero) return null;
                try
                {
                    var path = new char[MaxPath];
                    // The path is copied into a fixed buffer, so trailing null characters are
                    // trimmed. A selection with no file-system path yields null.
                    return SHGetPathFromIDListEx(pidl, path, path.Length, 0) ? new string(path).TrimEnd('\0') : null;
                }
                finally
                {
                    // The ID list returned by the shell is freed with the COM task allocator.
                    Marshal.FreeCoTaskMem(pidl);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(displayName);
            }
        });

    private static Task<T> RunOnStaThread<T>(Func<T> show)
    {
        // RunContinuationsAsynchronously keeps awaiting code from continuing on the dialog thread,
        // which ends once show returns.
        var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            // Exceptions from the dialog code fault the task rather than being lost on the
            // background thread.
            try { completion.SetResult(show()); }
            catch (Exception ex) { completion.SetException(ex); }
        });
        // Common dialogs need a single-threaded COM apartment, and the apartment state must be set
        // before Start.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return completion.Task;
    }

    /// <summary>
    /// Field order and types mirror the native OPENFILENAMEW layout, and StructSize tells the
    /// dialog which size it received. Reordering the fields breaks the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int StructSize;
        public IntPtr Owner;
        public IntPtr Instance;
        public IntPtr Filter;
        public IntPtr CustomFilter;
        public int MaxCustomFilter;
        public int FilterIndex;
        public IntPtr File;
        public int MaxFile;
        public IntPtr FileTitle;
        public int MaxFileTitle;
        public string? InitialDir;
        public string? Title;
        public int Flags;
        public short FileOffset;
        public short FileExtension;
        public string? DefExt;
        public IntPtr CustData;
        public IntPtr Hook;
        public IntPtr TemplateName;
        public IntPtr Reserved;
        public int ReservedInt;
        public int FlagsEx;
    }

    /// <summary>
    /// Mirrors the native BROWSEINFOW layout, field for field in order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct BrowseInfo
    {
        public IntPtr Owner;
        public IntPtr Root;
        public IntPtr DisplayName;
        public string? Title;
        public uint Flags;
        public IntPtr Callback;
        public IntPtr Param;
        public int Image;
    }

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetSaveFileNameW(ref OpenFileName ofn);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHBrowseForFolderW(ref BrowseInfo info);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SHGetPathFromIDListEx(IntPtr pidl, [Out] char[] path, int pathLength, int options);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();
}
