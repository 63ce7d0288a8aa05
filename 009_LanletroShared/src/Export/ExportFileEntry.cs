/*
 * Turns typed rows into plain header and cell lists through an ExportDefinition. Of evaluates
 * every selector immediately, so each row becomes an array indexed like Headers.
 */
namespace Lanletro.Shared.Export;

/// <summary>
/// フォルダ出力の 1 ファイル分。行の型を問わず書けるよう、作成時に列定義で見出しと値へ展開しておく。
/// </summary>
public sealed record ExportFileEntry(string FileName, IReadOnlyList<string> Headers, IReadOnlyList<object?[]> Rows)
{
    public static ExportFileEntry Of<T>(string fileName, IEnumerable<T> rows, ExportDefinition<T> definition) =>
        new(fileName,
            definition.Columns.Select(c => c.Header).ToList(),
            rows.Select(r => definition.Columns.Select(c => c.ValueSelector(r)).ToArray()).ToList());
}
