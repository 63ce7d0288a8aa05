/*
 * Provides two export paths over the registered IDataExporter list. ExportService asks for one
 * save path and format through the save dialog and writes a single file. FolderExportService first
 * creates a time-stamped folder under a chosen parent, then writes several entries into it in one
 * format. Both dialog methods throw PlatformNotSupportedException off Windows.
 */
namespace Lanletro.Shared.Export;

/// <summary>
/// 「名前を付けて保存」ダイアログで形式（登録された <see cref="IDataExporter"/> の順）と保存先を選ばせ、
/// 行を 1 つのファイルへ書き出す。
/// </summary>
public sealed class ExportService(IEnumerable<IDataExporter> exporters) : IExportService
{
    private readonly IReadOnlyList<IDataExporter> _exporters = exporters.ToList();

    public async Task<bool> ExportWithFormatChoiceAsync<T>(IEnumerable<T> rows, ExportDefinition<T> definition, string fileName)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("保存ダイアログは Windows でのみ開けます。");
        // The dialog lists file types in registration order. A cancelled dialog returns false
        // without creating a file.
        var chosen = await ExportFileDialogs.ChooseSaveFileAsync(fileName, [.. _exporters.Select(e => (e.FilterName, e.Extension))]);
        if (chosen is not { } choice) return false;

        // 形式は保存先の拡張子で決める（無い・知らない拡張子なら選んだ種類）。
        var exporter = _exporters.FirstOrDefault(e => string.Equals(e.Extension, Path.GetExtension(choice.Path), StringComparison.OrdinalIgnoreCase))
            ?? _exporters[choice.FilterIndex];
        // File.Create replaces an existing file; the dialog has already confirmed the overwrite.
        await using var stream = File.Create(choice.Path);
        await exporter.WriteAsync(stream, ExportFileEntry.Of(Path.GetFileName(choice.Path), rows, definition));
        return true;
    }
}

/// <summary>選んだフォルダの下に日時付きのフォルダを作り、複数のファイルを 1 つの形式で書き出す。</summary>
public sealed class FolderExportService(IEnumerable<IDataExporter> exporters) : IFolderExportService
{
    private readonly IReadOnlyList<IDataExporter> _exporters = exporters.ToList();

    public async Task<string?> PrepareFolderAsync(string folderName, string title)
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("フォルダの選択は Windows でのみ開けます。");
        var parent = await ExportFileDialogs.ChooseFolderAsync(title);
        if (parent is null) return null;
        // The name ends with local time to the second, in the form folderName_yyyyMMdd_HHmmss. Two
        // runs in the same second therefore share one folder.
        return Directory.CreateDirectory(Path.Combine(parent, $"{folderName}_{DateTime.Now:yyyyMMdd_HHmmss}")).FullName;
    }

    public async Task WriteAsync(string folder, IEnumerable<ExportFileEntry> entries, ExportFormat format)
    {
        // First throws InvalidOperationException when no exporter for the format is registered.
        var exporter = _exporters.First(e => e.Format == format);
        foreach (var entry in entries)
        {
            var path = Path.Combine(folder, entry.FileName);
            // An extension is added only when the name has none. With Csv, report becomes
            // report.csv, while report.txt is kept as is and written as CSV.
            if (!Path.HasExtension(path)) path += exporter.Extension;
            // Creates any subfolders named in the entry's file name before the file is opened.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await using var stream = File.Create(path);
            await exporter.WriteAsync(stream, entry);
        }
    }
}
