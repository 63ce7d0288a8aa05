/*
 * Writes the resident-tax information TSV from the personal basic table alone, adding one row per
 * person for each entry in FixedYears. Most columns are fixed empty strings, and 特別徴収額 is always
 * "0". Only the office code, the person code and the submission municipality code come from the
 * source row.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// T081 個人住民税情報のロジックを C# に移植した正本。
/// </summary>
public sealed class KjnResTaxInfoExporter : ITableExporter
{
    /// <summary>
    /// The order of this array sets the order of each person's rows in the output.
    /// </summary>
    private static readonly string[] FixedYears = ["2025", "2026"];

    /// <summary>
    /// TSV 列定義を表す読み取り専用リストです。
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "年度", "指定番号", "個人番号", "受給者番号", "特別徴収額", "提出先市区町村コード",
    };

    public string LogicalTable => "個人住民税情報";
    public int Order => 106;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var basic = await reader.ReadTableAsync("SHMSTR02.DB", "個人基本", ct).ConfigureAwait(false);
        return BuildTsv(basic);
    }

    /// <summary>
    /// 6：原本 T081 列順に整形して返す（法定帳票なし）。
    /// </summary>
    public static string BuildTsv(System.Data.DataTable basic)
    {
        var writer = new TsvWriter(Columns);
        foreach (System.Data.DataRow src in basic.Rows)
        {
            var jgycode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "事業所コード"));
            var kjncode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "個人コード"));
            // Rows with an empty office or person code produce no output.
            if (jgycode.Length == 0 || kjncode.Length == 0)
            {
                continue;
            }

            var muni = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "市町村コード２"));
            // Only a code that is exactly nine characters long after RemoveSpChar is used, and
            // only its last five characters are kept. For example, "123456789" becomes "56789",
            // while any other length gives an empty column.
            var kyoushutsu = muni.Length == 9 ? muni[^5..] : "";

            foreach (var year in FixedYears)
            {
                var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
                {
                    ["事業所コード"] = jgycode,
                    ["個人コード"] = kjncode,
                    ["年度"] = year,
                    ["指定番号"] = "",
                    ["個人番号"] = "",
                    ["受給者番号"] = "",
                    ["特別徴収額"] = "0",
                    ["提出先市区町村コード"] = kyoushutsu,
                };
                // The same row values are written once per year, with only 年度 changing.
                writer.AddRow(c => row.TryGetValue(c, out var v) ? v : "");
            }
        }

        return writer.ToTsv();
    }
}
