/*
 * Turns each row of the 健保組合マスター table in SHMSTR00.DB into one or two TSV rows of
 * health-insurance-union rates. BuildTsvAsync reads the table and hands it to BuildTsv, which
 * skips rows without a code and always writes the current rate block. It writes the 前回 block only
 * when that block's employer rate is nonzero. AddRate derives the combined and total columns from
 * each employer/individual pair, and Dec and D parse and format with the invariant culture so the
 * output text does not depend on the machine's culture.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>健保組合料率マスタ ← 健保組合マスター。</summary>
public sealed class KenpoUnionRateExporter : ITableExporter
{
    public string LogicalTable => "健保組合料率マスタ";
    /// <summary>
    /// 166 places this between KikinOrgExporter (165) and KikinOrgRateExporter (167).
    /// </summary>
    public int Order => 166;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
        => BuildTsv(await reader.ReadTableAsync("SHMSTR00.DB", "健保組合マスター", ct));

    /// <summary>
    /// Header names and column order; AddRate keys its map by these same strings, so a name changed
    /// here but not there is written as an empty field through the TryGetValue fallback.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "健保組合コード","適用開始日",
        "健保組合_健保料率","健保組合_健保料率_事業主","健保組合_健保料率_個人",
        "健保組合_調整料率","健保組合_調整料率_事業主","健保組合_調整料率_個人",
        "健保組合_小計料率","健保組合_小計料率_事業主","健保組合_小計料率_個人",
        "健保組合_介護料率","健保組合_介護料率_事業主","健保組合_介護料率_個人",
        "健保組合_支援料率_事業主","健保組合_支援料率_個人",
        "健保組合_合計料率","健保組合_合計料率_事業主","健保組合_合計料率_個人",
        "健保組合_特定料率_個人",
        "健保組合_賞与料率","健保組合_賞与料率_事業主","健保組合_賞与料率_個人",
        "健保組合_賞与介護料率","健保組合_賞与介護料率_事業主","健保組合_賞与介護料率_個人",
        "健保組合_賞与支援料率_事業主","健保組合_賞与支援料率_個人"
    };

    public static string BuildTsv(DataTable src)
    {
        var writer = new TsvWriter(Columns);
        foreach (DataRow row in src.Rows)
        {
            var code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "健保組合コード"));
            // A code that is empty after ConvertNarrow drops the whole source row, so neither
            // generation is written for it.
            if (code.Length == 0)
                continue;

            var startDate = MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "料率開始日付"));

            // Parameter order matters here: the 合計率 pair fills the 小計 slot (sEmp/sKojin), 健組料率１
            // fills 特定料率_個人, and the 特別保険料率 pair fills the 賞与 slot.
            AddRate(writer, code, startDate, Dec(row, "事業主負担料率"), Dec(row, "被保険者負担率"),
                    Dec(row, "事業主負担調整率"), Dec(row, "被保険者負担調整率"),
                    Dec(row, "事業主負担合計率"), Dec(row, "被保険者負担合計率"),
                    Dec(row, "事業主介護料率"), Dec(row, "被保険者介護料率"),
                    Dec(row, "事業主子ども子育て支援金料率"), Dec(row, "被保険者子ども子育て支援金率"),
                    Dec(row, "健組料率１"),
                    Dec(row, "事業主特別保険料率"), Dec(row, "特別保険料率"),
                    Dec(row, "賞与事業主介護率"), Dec(row, "賞与被保険者介護率"),
                    Dec(row, "賞与事業主子ども子育て支援金料率"), Dec(row, "賞与被保険者子ども子育て支援金率"));

            // 前回料率（前回事業主負担料率 が 0 以外なら）
            if (Dec(row, "前回事業主負担料率") != 0)
            {
                // The prior generation gets a fixed start-date literal rather than a source date.
                // Because Dec returns 0 for a blank or unparseable cell, a missing prior employer
                // rate also suppresses this row.
                AddRate(writer, code, "18000101", Dec(row, "前回事業主負担料率"), Dec(row, "前回被保険者負担率"),
                        Dec(row, "前回事業主負担調整率"), Dec(row, "前回被保険者負担調整率"),
                        Dec(row, "前回事業主負担合計率"), Dec(row, "前回被保険者負担合計率"),
                        Dec(row, "前回事業主介護料率"), Dec(row, "前回被保険者介護料率"),
                        Dec(row, "前回事業主子ども子育て支援金料率"), Dec(row, "前回被保険者子ども子育て支援金率"),
                        Dec(row, "健組料率２"),
                        Dec(row, "前回事業主特別保険料率"), Dec(row, "前回特別保険料率"),
                        Dec(row, "前回賞与事業主介護率"), Dec(row, "前回賞与被保険者介護率"),
                        Dec(row, "賞与前回事業主子ども子育て支援金料率"), Dec(row, "賞与前回被保険者子ども子育て支援金率"));
            }
        }
        return writer.ToTsv();
    }

    private static void AddRate(TsvWriter writer, string code, string startDate,
                                decimal kEmp, decimal kKojin, decimal aEmp, decimal aKojin,
                                decimal sEmp, decimal sKojin, decimal cEmp, decimal cKojin,
                                decimal shEmp, decimal shKojin, decimal tokuteiKojin,
                                decimal bEmp, decimal bKojin, decimal bcEmp, decimal bcKojin,
                                decimal bshEmp, decimal bshKojin)
    {
        // On each side, 合計 is 小計 plus 介護. For example, sEmp 4.50 and cEmp 0.80 give 5.30 for
        // 合計料率_事業主, and 合計料率 adds the two sides together.
        var subtotalEmp = sEmp + cEmp;
        var subtotalKojin = sKojin + cKojin;

        var map = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
        {
            ["健保組合コード"] = code,
            ["適用開始日"] = startDate,
            ["健保組合_健保料率"] = D(kEmp + kKojin),
            ["健保組合_健保料率_事業主"] = D(kEmp),
            ["健保組合_健保料率_個人"] = D(kKojin),
            ["健保組合_調整料率"] = D(aEmp + aKojin),
            ["健保組合_調整料率_事業主"] = D(aEmp),
            ["健保組合_調整料率_個人"] = D(aKojin),
            ["健保組合_小計料率"] = D(sEmp + sKojin),
            ["健保組合_小計料率_事業主"] = D(sEmp),
            ["健保組合_小計料率_個人"] = D(sKojin),
            ["健保組合_介護料率"] = D(cEmp + cKojin),
            ["健保組合_介護料率_事業主"] = D(cEmp),
            ["健保組合_介護料率_個人"] = D(cKojin),
            ["健保組合_支援料率_事業主"] = D(shEmp),
            ["健保組合_支援料率_個人"] = D(shKojin),
            ["健保組合_合計料率"] = D(subtotalEmp + subtotalKojin),
            ["健保組合_合計料率_事業主"] = D(subtotalEmp),
            ["健保組合_合計料率_個人"] = D(subtotalKojin),
            ["健保組合_特定料率_個人"] = D(tokuteiKojin),
            ["健保組合_賞与料率"] = D(bEmp + bKojin),
            ["健保組合_賞与料率_事業主"] = D(bEmp),
            ["健保組合_賞与料率_個人"] = D(bKojin),
            ["健保組合_賞与介護料率"] = D(bcEmp + bcKojin),
            ["健保組合_賞与介護料率_事業主"] = D(bcEmp),
            ["健保組合_賞与介護料率_個人"] = D(bcKojin),
            ["健保組合_賞与支援料率_事業主"] = D(bshEmp),
            ["健保組合_賞与支援料率_個人"] = D(bshKojin)
        };
        // TsvWriter asks for each column by name, and any name missing from the map becomes an
        // empty field.
        writer.AddRow(k => map.TryGetValue(k, out var v) ? v : "");
    }

    /// <summary>
    /// Any cell that fails invariant NumberStyles.Number parsing, blanks included, reads as 0
    /// instead of throwing.
    /// </summary>
    private static decimal Dec(DataRow row, string column)
        => decimal.TryParse(MigrationFieldUtil.ToDecimalString(AccessRow.Cell(row, column)), NumberStyles.Number,
            CultureInfo.InvariantCulture, out var v) ? v : 0m;

    /// <summary>
    /// Invariant formatting always uses '.' as the decimal separator, and decimal keeps its scale,
    /// so 4.50m prints as 4.50.
    /// </summary>
    private static string D(decimal v) => v.ToString(CultureInfo.InvariantCulture);
}
