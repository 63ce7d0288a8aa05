/*
 * Builds an in-memory lookup over a 個人社会保険 DataTable, so that a person's row can be found by the
 * cleaned office and person codes.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 個人社会保険を (事業所コード, 個人コード) で引く索引。
/// </summary>
internal static class PersonSyahoJoin
{
    /// <summary>
    /// キーは特殊文字除去後のコード。同じキーの行が複数あれば先頭行を採る。どちらかのコードが空の行は載せない。
    /// </summary>
    public static Dictionary<(string galleno, string kjn), DataRow> IndexByPersonKey(DataTable syaho)
    {
        var index = new Dictionary<(string galleno, string kjn), DataRow>();
        foreach (DataRow row in syaho.Rows)
        {
            var key = (MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード")),
                MigrationFieldUtil.RemoveSpChar(row.Cell("個人コード")));
            if (key.Item1.Length > 0 && key.Item2.Length > 0)
            {
                // TryAdd keeps the first row and silently skips any later row with the same key,
                // so the table's row order decides which duplicate wins.
                index.TryAdd(key, row);
            }
        }

        return index;
    }
}
