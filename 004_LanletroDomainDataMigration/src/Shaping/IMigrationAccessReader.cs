using System.Data;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 移送元テーブルを DataTable として読み取るリーダー。
/// </summary>
public interface IMigrationAccessReader
{
    /// <summary>
    /// 指定の移送元テーブルを列名付き DataTable で取得する。
    /// </summary>
    /// <param name="dbName">DB ファイル名（SHMSTR01.DB／SHMSTR03.DB／SHMSTR00.DB など）</param>
    /// <param name="tableName">テーブル名</param>
    Task<DataTable> ReadTableAsync(string dbName, string tableName, CancellationToken ct = default);
}
