/*
 * Splits TSV text into pieces whose UTF-8 size stays within a byte limit, cutting only between
 * lines and putting the header line only at the top of the first piece. Line endings are
 * normalized to LF and each line is re-terminated with LF. A running byte count decides when the
 * local Flush closes the current piece.
 */
using System.Collections.Generic;
using System.Text;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// TSVテキストを UTF-8 バイト数上限ごとに行単位で分割する。 ヘッダ行は先頭チャンクにのみ含める。
/// </summary>
public static class TsvChunker
{
    /// <summary>既定のチャンク上限 (4MB)。</summary>
    public const int DefaultMaxChunkBytes = 4 * 1024 * 1024;

    public static IReadOnlyList<string> Split(string tsv, int maxChunkBytes = DefaultMaxChunkBytes)
    {
        if (string.IsNullOrEmpty(tsv))
        {
            return System.Array.Empty<string>();
        }

        if (maxChunkBytes <= 0)
        {
            // A non-positive limit returns the input untouched, without newline normalization.
            return new[] { tsv };
        }

        // Trailing LFs are trimmed so no empty last row appears; a lone CR is not converted.
        var normalized = tsv.Replace("\r\n", "\n").TrimEnd('\n');
        var lines = normalized.Split('\n');
        if (lines.Length == 0)
        {
            return System.Array.Empty<string>();
        }

        var header = lines[0] + "\n";
        var headerBytes = Encoding.UTF8.GetByteCount(header);

        var chunks = new List<string>();
        var sb = new StringBuilder();
        var bytes = 0;

        var first = true;
        for (var i = 1; i < lines.Length; i++)
        {
            var lineText = lines[i] + "\n";
            var lineBytes = Encoding.UTF8.GetByteCount(lineText);

            if (sb.Length == 0)
            {
                if (first)
                {
                    sb.Append(header);
                    bytes += headerBytes;
                    first = false;
                }
            }
            else if (bytes + lineBytes > maxChunkBytes)
            {
                Flush(sb, chunks, ref bytes);
            }

            sb.Append(lineText);
            bytes += lineBytes;
        }

        if (chunks.Count == 0 && sb.Length == 0)
        {
            // Header-only input still returns one piece holding the header.
            return new[] { header };
        }

        Flush(sb, chunks, ref bytes);

        return chunks;

        static void Flush(StringBuilder sb, List<string> chunks, ref int bytes)
        {
            if (sb.Length == 0)
            {
                return;
            }

            chunks.Add(sb.ToString());
            sb.Clear();
            bytes = 0;
        }
    }
}
