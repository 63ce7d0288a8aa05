/*
 * Reads one whole table from a legacy Access file in the configured data directory into a
 * DataTable, opening and closing a fresh AccessDBAdoHelper on each call so no connection outlives
 * the read.
 */
using System.Data;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Data.AccessDb;
using Lanletro.Shared.Settings;

namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 旧アプリの Access (<c>.mdb</c>) を <b>変更しない</b> 読み取り専用実装
/// 単一窓口 <see cref="AccessDBAdoHelper"/> 経由。
/// </summary>
/// <remarks>
/// <c>dbName</c> は <c>.mdb</c> ファイル名、<c>tableName</c> は Access 内のテーブル名。
/// </remarks>
[SupportedOSPlatform("windows")]
public sealed class AccessMigrationReader : IMigrationAccessReader
{
    private readonly ILegacySystemService _legacy;
    private readonly ILogger<AccessMigrationReader> _logger;

    public AccessMigrationReader(ILegacySystemService legacy, ILogger<AccessMigrationReader> logger)
    {
        _legacy = legacy;
        _logger = logger;
    }

    public async Task<DataTable> ReadTableAsync(string dbName, string tableName, CancellationToken ct = default)
    {
        var folder = _legacy.DataDirectory;
        _logger.LogDebug("移行: Access 読取 開始 DbName={DbName} Table={Table} Folder={Folder}",
            dbName, tableName, folder);

        var db = new AccessDBAdoHelper(folder);
        db.Open(dbName);
        try
        {
            // Doubling any ] in the table name keeps it inside the bracketed identifier, e.g. a]b
            // becomes [a]]b].
            var dt = await db.SelectSql($"SELECT * FROM [{tableName?.Replace("]", "]]")}]");
            // TableName is set so AccessRow.Cell can record missing columns under this table's
            // name; without it the audit would fall back to UnknownTable.
            dt.TableName = tableName;
            _logger.LogDebug("移行: Access 読取 完了 Table={Table} Rows={Rows}", tableName, dt.Rows.Count);
            return dt;
        }
        finally
        {
            // Close runs in finally so the file is released even when the query throws.
            db.Close();
        }
    }
}
