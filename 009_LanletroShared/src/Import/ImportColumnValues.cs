/*
 * Looks up the column bound to a field and collects each row's cell from it, with short rows and
 * null cells read as empty strings. HasAny is therefore true whenever the column is bound and
 * found and the file has at least one row.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Models.Import;

namespace Lanletro.Shared.Import;

/// <summary>
/// 取込データの列の値に関する純判定ヘルパー。取込ファイル本文のみを読む。
/// </summary>
public static class ImportColumnValues
{
    /// <summary>
    /// 指定フィールドに束縛された列の値を重複除去・並べ替えして返す。
    /// 空文字は除去せず含める。束縛が無い・列が無い場合は空のリスト。
    /// </summary>
    public static List<string> DistinctWithEmpty(
        ImportFileData fileData, IReadOnlyDictionary<string, string> bind, string fieldId)
    {
        if (!bind.TryGetValue(fieldId, out var colId))
            return new List<string>();
        var colIndex = fileData.Columns.FindIndex(c => c.Id == colId);
        if (colIndex < 0)
            return new List<string>();

        // Distinct compares ordinally, while OrderBy uses the default culture-sensitive string
        // comparer.
        return fileData.Rows
            .Select(r => colIndex < r.Length ? (r[colIndex] ?? "") : "")
            .Distinct()
            .OrderBy(v => v)
            .ToList();
    }

    /// <summary>指定フィールドに束縛された列に値（空文字を含む）が 1 件以上あるかを返す純判定。</summary>
    public static bool HasAny(
        ImportFileData fileData, IReadOnlyDictionary<string, string> bind, string fieldId) =>
        DistinctWithEmpty(fileData, bind, fieldId).Count > 0;
}
