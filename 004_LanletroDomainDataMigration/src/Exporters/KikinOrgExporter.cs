/*
 * Builds the 基金団体マスタ TSV from 厚年基金マスター in SHMSTR00.DB, writing one output row for each source row
 * that has a non-empty 基金団体コード. BuildTsv cleans the text cells and splits the address into two
 * lines. It derives the prefecture code from the raw address and fills the fixed-value columns
 * with "0".
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 基金団体マスタ ← SHMSTR00 <c>厚年基金マスター</c>。
/// </summary>
public sealed class KikinOrgExporter : ITableExporter
{
    /// <summary>
    /// These are public constants, while KikinOrgRateExporter reads the same table through its own
    /// string literals.
    /// </summary>
    public const string Db = "SHMSTR00.DB";
    public const string SourceTable = "厚年基金マスター";

    public string LogicalTable => "基金団体マスタ";
    public int Order => 165;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
        => BuildTsv(await reader.ReadTableAsync(Db, SourceTable, ct));

    /// <summary>ヘッダー = Zero 基金団体マスタ列順。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "基金団体コード", "基金団体名称", "基金番号",
        "都道府県コード", "郵便番号",
        "住所1", "住所2", "住所3",
        "電話番号", "FAX番号",
        "厚年料率設定区分", "六五歳以上設定区分", "賞与設定区分",
        "基金料率パターンSEQ", "共済区分"
    };

    public static string BuildTsv(DataTable src)
    {
        var writer = new TsvWriter(Columns);
        foreach (DataRow row in src.Rows)
        {
            var code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "基金団体コード"));
            if (code.Length == 0)
                continue;

            var address = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所"));
            // The cleaned address is split by byte length into pieces of 50 and 40, with " "
            // passed as the third argument. Only the first two pieces are used, and 住所3 stays
            // empty.
            var lines = MigrationFieldUtil.ByteLenSplit(address, new[] { 50, 40 }, " ");
            var map = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["基金団体コード"] = code,
                ["基金団体名称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "基金団体名称")),
                ["基金番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "基金番号")),
                ["都道府県コード"] = MigrationFieldUtil.PrefectureCode(MigrationFieldUtil.GetPrefectureFromAddr(AccessRow.Cell(row, "住所"))),
                ["郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "郵便番号")),
                ["住所1"] = lines[0],
                ["住所2"] = lines[1],
                ["住所3"] = "",
                ["電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(row, "電話番号")),
                ["FAX番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(row, "ＦＡＸ番号")),
                ["厚年料率設定区分"] = "0",
                ["六五歳以上設定区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "高齢者掛金設定有無")),
                ["賞与設定区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "基金予備１")),
                ["基金料率パターンSEQ"] = "0",
                ["共済区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "共済区分"))
            };
            // Every column is set in the map above, so the empty-string fallback only matters if
            // Columns gains a name the map lacks.
            writer.AddRow(c => map.TryGetValue(c, out var v) ? v : "");
        }
        return writer.ToTsv();
    }
}
