/*
 * BuildExistingKeys makes the key set from existing rows. Classify builds a key for each
 * non-excluded file row from the bound columns and counts a hit in the set as an update, a miss as
 * new. Each key part is canonicalized with its field's KeyCanonicalizer when one exists, and the
 * parts are joined with a unit separator into one string.
 */
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>
/// 取込行のキーを既存データのキーと照合し、新規・更新の件数に数え分ける。
/// キーはキー項目の値を KeyCanonicalizer で正規化してつないだ文字列。
/// </summary>
public static class ImportRowClassifier
{
    /// <summary>複合キーの区切り（値に現れない制御文字）。</summary>
    private const char KeySeparator = '\u001F';

    /// <summary>既存行のキー集合。keySelectors は keyFieldIds と同じ順に並べる。</summary>
    public static IReadOnlySet<string> BuildExistingKeys<T>(
        IReadOnlyList<ImportMasterField> fields,
        IReadOnlyList<string> keyFieldIds,
        IEnumerable<T> rows,
        params Func<T, string?>[] keySelectors)
    {
        var canonicalizers = keyFieldIds.Select(id => CanonicalizerOf(fields, id)).ToList();
        // Selectors pair with canonicalizers by position; a selector beyond keyFieldIds gets none,
        // and a null selected value becomes an empty part.
        return rows
            .Select(r => KeyOf(keySelectors.Select((select, i) =>
                Canonicalize(i < canonicalizers.Count ? canonicalizers[i] : null, select(r)))))
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>既存行のキー集合（正規化なし）。</summary>
    public static IReadOnlySet<string> BuildExistingKeys<T>(IEnumerable<T> rows, params Func<T, string?>[] keySelectors)
        => rows.Select(r => KeyOf(keySelectors.Select(select => select(r) ?? ""))).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// 除外行を除くファイルの行を数え分ける。キー項目が 1 つでも未束縛、または既存キーが無いときは
    /// <see cref="ImportRowCensus.Unknown"/>（全行を新規とみなす）。
    /// </summary>
    public static ImportRowCensus Classify(
        ImportFileData fileData,
        IReadOnlyDictionary<string, string> bind,
        IReadOnlyList<string> keyFieldIds,
        IReadOnlySet<string>? existingKeys,
        IReadOnlySet<int>? excludedRows,
        IReadOnlyList<ImportMasterField> fields)
    {
        if (existingKeys is null || keyFieldIds.Count == 0) return ImportRowCensus.Unknown;
        var keyColumns = new List<(int Index, Func<string, string>? Canonicalizer)>();
        foreach (var id in keyFieldIds)
        {
            // Field id goes to column id through bind, then to a position in the file's columns;
            // one unmapped key field makes the whole result Unknown.
            var index = bind.TryGetValue(id, out var colId) ? fileData.Columns.FindIndex(c => c.Id == colId) : -1;
            if (index < 0) return ImportRowCensus.Unknown;
            keyColumns.Add((index, CanonicalizerOf(fields, id)));
        }

        int newCount = 0, updateCount = 0;
        for (var i = 0; i < fileData.Rows.Count; i++)
        {
            if (excludedRows?.Contains(i) == true) continue;
            var row = fileData.Rows[i];
            var key = KeyOf(keyColumns.Select(k => Canonicalize(k.Canonicalizer, k.Index < row.Length ? row[k.Index] : "")));
            if (existingKeys.Contains(key)) updateCount++;
            else newCount++;
        }
        return new ImportRowCensus(true, newCount, updateCount);
    }

    private static Func<string, string>? CanonicalizerOf(IReadOnlyList<ImportMasterField> fields, string fieldId)
        => fields.FirstOrDefault(f => f.Id == fieldId)?.KeyCanonicalizer;

    /// <summary>空欄は正規化しない（正規化関数に空の入力を渡さない）。</summary>
    private static string Canonicalize(Func<string, string>? canonicalizer, string? value)
        => string.IsNullOrWhiteSpace(value) || canonicalizer is null ? value ?? "" : canonicalizer(value);

    private static string KeyOf(IEnumerable<string> parts) => string.Join(KeySeparator, parts);
}
