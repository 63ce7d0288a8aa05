/*
 * Describes one output column as a pair: a column name and a function that turns one Access
 * DataRow into a string. Each static factory binds a source field name to one MigrationFieldUtil
 * conversion, applied to the cell read through AccessRow.Cell. Literal ignores the row, and Custom
 * accepts any derivation. Exporters list these columns, and each Get is evaluated per source row.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>バッチ1b 新規 export テーブルのカラム仕様（logical 名 / Access フィールド / 変換）。
/// logical 名はターゲット CSV ヘッダから取る。</summary>
public sealed class ExportColumn
{
    /// <summary>
    /// The name is also used as the lookup key. GallenoBasicSetExporter builds its header and its
    /// per-row value dictionary from these names, so names within one list must not repeat.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Runs once per source row. It captures only the field name and the conversion, so one
    /// instance can be shared across rows and across calls.
    /// </summary>
    public Func<DataRow, string> Get { get; }

    /// <summary>
    /// Private, so columns can only be built through the factories below.
    /// </summary>
    private ExportColumn(string name, Func<DataRow, string> get)
    {
        Name = name;
        Get = get;
    }

    public static ExportColumn RemoveSp(string name, string field) => new(name, row => MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, field)));
    public static ExportColumn Narrow(string name, string field) => new(name, row => MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, field)));
    public static ExportColumn SearchCode(string name, string field) => new(name, row => MigrationFieldUtil.SearchCode(AccessRow.Cell(row, field)));
    public static ExportColumn Tel(string name, string field) => new(name, row => MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(row, field)));
    public static ExportColumn IntStr(string name, string field) => new(name, row => MigrationFieldUtil.ToIntString(AccessRow.Cell(row, field)));
    /// <summary>
    /// The format string is passed unchanged to ToIntFormat, together with the cell.
    /// </summary>
    public static ExportColumn IntFmt(string name, string field, string format) => new(name, row => MigrationFieldUtil.ToIntFormat(AccessRow.Cell(row, field), format));
    public static ExportColumn DecStr(string name, string field) => new(name, row => MigrationFieldUtil.ToDecimalString(AccessRow.Cell(row, field)));
    public static ExportColumn DateStr(string name, string field) => new(name, row => MigrationFieldUtil.ToDateString(AccessRow.Cell(row, field)));
    /// <summary>
    /// endDate and blank default to false and go straight to GetDateString; this class gives them
    /// no meaning of its own.
    /// </summary>
    public static ExportColumn DateKey(string name, string field, bool endDate = false, bool blank = false) => new(name, row => MigrationFieldUtil.GetDateString(AccessRow.Cell(row, field), endDate, blank));
    public static ExportColumn PrefCode(string name, string field) => new(name, row => MigrationFieldUtil.PrefectureCode(AccessRow.Cell(row, field)));

    /// <summary>固定値。</summary>
    public static ExportColumn Literal(string name, string value) => new(name, _ => value);

    /// <summary>任意の導出。</summary>
    public static ExportColumn Custom(string name, Func<DataRow, string> get) => new(name, get);
}
