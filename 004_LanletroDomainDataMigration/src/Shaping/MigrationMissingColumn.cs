/*
 * Value-equal record pairing a table name and a column name, printed as Table.Column.
 */
namespace Lanletro.Domain.DataMigration.Shaping;

public readonly record struct MigrationMissingColumn(string Table, string Column)
{
    public override string ToString() => $"{Table}.{Column}";
}
