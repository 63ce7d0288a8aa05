namespace Lanletro.Shared.Export;

/// <summary>行を 1 つのファイルへ出力する。形式と保存先は保存ダイアログで選ぶ。</summary>
public interface IExportService
{
    /// <summary>保存したら true、ダイアログを取り消したら false。fileName は拡張子を除いた既定のファイル名。</summary>
    Task<bool> ExportWithFormatChoiceAsync<T>(IEnumerable<T> rows, ExportDefinition<T> definition, string fileName);
}

/// <summary>複数のファイルを 1 つのフォルダへ出力する。</summary>
public interface IFolderExportService
{
    /// <summary>出力先を選ばせ、その下に日時付きのフォルダを作って返す。取り消したら null。</summary>
    Task<string?> PrepareFolderAsync(string folderName, string title);

    /// <summary>各エントリを folder からの相対パス（拡張子が無ければ形式の拡張子を付ける）へ書く。</summary>
    Task WriteAsync(string folder, IEnumerable<ExportFileEntry> entries, ExportFormat format);
}
