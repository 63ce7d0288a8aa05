/*
 * Shows a file-open dialog for CSV or Excel files on the WPF UI thread and returns the chosen
 * file's name and contents. If the user cancels, it returns null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Lanletro.Shared.Services.Import;

namespace Lanletro.Menu.Wpf.Import;

/// <summary>
/// クイック・インポート取込ツールのファイル読み込みサービス (WPF版)
/// </summary>
public sealed class WpfFileOpenService : IFileOpenService
{
    public async Task<FileOpenResult?> OpenAsync()
    {
        var dialog = new OpenFileDialog
        {
            Title = "取込ファイルを選択してください",
            Filter = "取込ファイル (*.csv;*.xlsx;*.xls)|*.csv;*.xlsx;*.xls|CSVファイル (*.csv)|*.csv|Excelファイル (*.xlsx;*.xls)|*.xlsx;*.xls",
            FilterIndex = 1,
            CheckFileExists = true,
            CheckPathExists = true,
        };

        // ShowDialog returns bool?, so both false and null count as a cancel.
        var result = await Application.Current.Dispatcher.InvokeAsync(() => dialog.ShowDialog());
        if (result != true)
        {
            return null;
        }

        // Reads the whole file into memory. The result keeps only the file name, without its
        // directory.
        var bytes = await File.ReadAllBytesAsync(dialog.FileName);
        return new FileOpenResult(Path.GetFileName(dialog.FileName), bytes);
    }
}
