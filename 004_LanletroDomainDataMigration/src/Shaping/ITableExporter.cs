namespace Lanletro.Domain.DataMigration.Shaping;

/// <summary>
/// 移送先テーブル 1 種分の解列＋TSV 化。
/// </summary>
public interface ITableExporter
{
    /// <summary>画面見出しに出す移送先テーブル論理名。</summary>
    string LogicalTable { get; }

    /// <summary>処理順。</summary>
    int Order { get; }

    /// <returns>移送先テーブルの TSV。</returns>
    Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default);
}
