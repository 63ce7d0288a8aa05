/*
 * Contract for one file-format writer: its format, extension, dialog name and an async writer to a
 * stream.
 */
namespace Lanletro.Shared.Export;

/// <summary>1 つのファイル形式で、見出しと行をストリームへ書き出す。</summary>
public interface IDataExporter
{
    ExportFormat Format { get; }

    /// <summary>拡張子（".csv" など）。</summary>
    string Extension { get; }

    /// <summary>保存ダイアログの「ファイルの種類」に出す名前。</summary>
    string FilterName { get; }

    Task WriteAsync(Stream stream, ExportFileEntry entry);
}
