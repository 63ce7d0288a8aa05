using System.Data;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 移行元 Access の行から列値を <b>例外なしで</b> 引くための取得経路。
/// </summary>
/// <remarks>
/// Access は作成バージョンで列が足し引きされるため、列が存在しない場合は
/// <b>黙って落とさず</b> <see cref="MigrationColumnAuditScope.Current"/> へ記録する。
/// </remarks>
public static class AccessRow
{
    /// <summary>
    /// <paramref name="row"/> の <paramref name="column"/> を返す。
    /// </summary>
    /// <param name="row">移行元 Access の行 (<c>null</c> 不可。呼び出し側の責任)。</param>
    /// <param name="column">Access 側の列名。</param>
    /// <returns>列値 (NULL は <see cref="DBNull.Value"/>)、または 列が存在しない場合 <c>null</c>。</returns>
    public static object Cell(this DataRow row, string column)
    {
        // Column lookup goes through Contains first so an absent column never throws.
        if (row.Table.Columns.Contains(column))
        {
            return row[column];
        }

        // Recorded only while a scope is open. Outside Begin the miss is silent.
        MigrationColumnAuditScope.Current?.RecordMissing(row.Table.TableName, column);
        // A missing column returns null, unlike a present NULL which returns DBNull.Value. Callers
        // can tell the two apart.
        return null!;
    }
}
