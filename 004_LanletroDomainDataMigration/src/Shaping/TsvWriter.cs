/*
 * Builds TSV text in one StringBuilder: the constructor writes the header row from the column
 * names. Each AddRow call then asks the cell callback for every column in Columns order and
 * appends the row. Tabs, CR and LF inside any value are removed so they cannot break rows or
 * columns. Every row ends with LF, the layout TsvChunker.Split reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 整形済み TSV テキストを組む (ヘッダ行+タブ区切り、 各列値の改行・タブを除去、 LF改行)。
/// </summary>
public sealed class TsvWriter
{
    private readonly StringBuilder _sb = new();

    public TsvWriter(IReadOnlyList<string> columns)
    {
        Columns = columns ?? throw new ArgumentNullException(nameof(columns));
        _sb.Append(string.Join('\t', Columns.Select(Sanitize)));
        _sb.Append('\n');
    }

    public IReadOnlyList<string> Columns { get; }

    public int RowCount { get; private set; }

    /// <summary>1行追加。 <paramref name="cell"/> は列名を渡したら該当値を返す整形処理。</summary>
    public void AddRow(Func<string, string> cell)
    {
        for (var i = 0; i < Columns.Count; i++)
        {
            if (i > 0)
            {
                _sb.Append('\t');
            }

            // A null returned by the callback becomes an empty cell through Sanitize.
            _sb.Append(Sanitize(cell(Columns[i])));
        }

        _sb.Append('\n');
        RowCount++;
    }

    public string ToTsv() => _sb.ToString();

    private static readonly char[] ControlChars = { '\t', '\r', '\n' };

    private static string Sanitize(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }

        // Values without control characters are returned as they are, skipping the copy.
        if (value.IndexOfAny(ControlChars) < 0)
        {
            return value;
        }

        var sb = new StringBuilder(value.Length);
        foreach (var c in value)
        {
            switch (c)
            {
                case '\t':
                case '\n':
                case '\r':
                    continue;
                default:
                    sb.Append(c);
                    break;
            }
        }

        return sb.ToString();
    }
}
