/*
 * Writes an export entry as delimited text: a header line, then one line per row. Each cell is
 * converted to invariant text and quoted only when needed. CsvExporter uses a comma, and
 * TxtExporter reuses the same writer with a tab. In CellText, DateTime is matched before
 * IFormattable, so dates get the yyyy/MM/dd form rather than the general formattable text.
 */
using System.Globalization;
using System.Text;

namespace Lanletro.Shared.Export;

/// <summary>CSV（カンマ区切り、UTF-8 BOM 付き、CRLF）。</summary>
public sealed class CsvExporter : IDataExporter
{
    public ExportFormat Format => ExportFormat.Csv;
    public string Extension => ".csv";
    public string FilterName => "CSV ファイル";

    public Task WriteAsync(Stream stream, ExportFileEntry entry) => WriteDelimitedAsync(stream, entry, ',');

    /// <summary>区切り文字・引用符・改行を含む値だけを二重引用符で囲む（中の引用符は二重にする）。</summary>
    internal static async Task WriteDelimitedAsync(Stream stream, ExportFileEntry entry, char delimiter)
    {
        // leaveOpen keeps the caller's stream open. Disposing the writer when the method ends
        // flushes the buffered text, with the BOM written ahead of the first line.
        await using var writer = new StreamWriter(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true), leaveOpen: true)
        {
            NewLine = "\r\n",
        };
        // Headers go through the same quoting as cells.
        await writer.WriteLineAsync(string.Join(delimiter, entry.Headers.Select(h => Quote(h, delimiter))));
        foreach (var row in entry.Rows)
            await writer.WriteLineAsync(string.Join(delimiter, row.Select(v => Quote(CellText(v), delimiter))));
    }

    /// <summary>セルの文字列。null は空、日付は yyyy/MM/dd、数値は書式に依らない表記。</summary>
    internal static string CellText(object? value) => value switch
    {
        null => "",
        DateTime date => date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };

    /// <summary>
    /// Example: the value a,"b" becomes "a,""b""". A value holding only a line break is also
    /// wrapped, so it stays in one cell.
    /// </summary>
    private static string Quote(string text, char delimiter)
        => text.IndexOfAny([delimiter, '"', '\r', '\n']) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
}

/// <summary>タブ区切りテキスト（UTF-8 BOM 付き、CRLF）。</summary>
public sealed class TxtExporter : IDataExporter
{
    public ExportFormat Format => ExportFormat.Txt;
    public string Extension => ".txt";
    public string FilterName => "テキスト ファイル（タブ区切り）";

    public Task WriteAsync(Stream stream, ExportFileEntry entry) => CsvExporter.WriteDelimitedAsync(stream, entry, '\t');
}
