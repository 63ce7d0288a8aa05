/*
 * Base for exporters that turn one source table into TSV text. Subclasses supply the database, the
 * table, an ordered column list and optionally a stricter row filter. BuildTsvAsync reads the
 * table, keeps the rows that pass IncludeRow and writes each kept row through the columns.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 事業所配下のテーブルを 1 行ずつ射影する exporter の基底。
/// <see cref="DbName"/> の <see cref="SourceTable"/> を読み、<see cref="IncludeRow"/> を通った行を
/// <see cref="Columns"/> の順（= ヘッダ順）に TSV 化する。
/// </summary>
public abstract class GallenoChildExporter : ITableExporter
{
    /// <summary>事業所コード（特殊文字除去のみ）。</summary>
    public static readonly ExportColumn GallenoCodeColumn = ExportColumn.RemoveSp("事業所コード", "事業所コード");

    public abstract string LogicalTable { get; }
    public abstract int Order { get; }
    protected abstract string DbName { get; }
    protected abstract string SourceTable { get; }
    protected abstract IReadOnlyList<ExportColumn> Columns { get; }

    /// <summary>出力する行か。事業所コードが空の行は出さない。</summary>
    protected virtual bool IncludeRow(DataRow row)
        => MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード")).Length > 0;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var table = await reader.ReadTableAsync(DbName, SourceTable, ct);
        var columns = Columns;
        // Lookup by output name lets the writer ask for each header's value; two columns with the
        // same Name make ToDictionary throw before any row is written.
        var byName = columns.ToDictionary(c => c.Name, StringComparer.Ordinal);
        var writer = new TsvWriter(columns.Select(c => c.Name).ToList());
        foreach (DataRow row in table.Rows)
        {
            if (IncludeRow(row))
            {
                // The callback receives a header name and returns that column's value computed
                // from the current row.
                writer.AddRow(name => byName[name].Get(row));
            }
        }

        return writer.ToTsv();
    }
}
