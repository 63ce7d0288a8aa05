/*
 * Builds the yearly prescribed-working TSV from the 事業所所定労働 rows whose year-month ends in 00,
 * which is the opposite filter to the monthly exporter. It excludes the pseudo key 100001. Annual
 * holidays come from a 事業所基本 lookup built first. Derive decodes the averaging settings from a
 * two-character code in each row.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 所定労働テーブル。年月の右 2 文字が「00」で終わるレコードのみ移送し、残りは捨てる。
/// </summary>
public sealed class SyoteiWorkTableExporter : ITableExporter
{
    /// <summary>出力列。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "所定労働コード", "所定労働年度", "年間休日数",
        "年平均所定労働日数", "年平均所定労働時間", "年平均自動計算有無",
        "年平均端数処理区分", "年平均小数桁数", "所定労働最終設定区分",
    };

    /// <inheritdoc />
    public string LogicalTable => "所定労働テーブル";

    /// <inheritdoc />
    public int Order => 45;

    /// <inheritdoc />
    public async Task<string> BuildTsvAsync(
        IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var syotei = await reader.ReadTableAsync("SHMSTR01.DB", "事業所所定労働", ct);
        var basic = await reader.ReadTableAsync("SHMSTR01.DB", "事業所基本", ct);
        return BuildTsv(syotei, basic);
    }

    /// <summary>
    /// 事業所所定労働と事業所基本（年間休日数）から TSV を組み立てる。
    /// </summary>
    public static string BuildTsv(DataTable syotei, DataTable gallenoBasic)
    {
        // The keys use the RemoveSpChar form of the office code, not the ToIntString form, so a
        // lookup matches only when both tables write the code the same way. The first row for each
        // code wins, and empty codes are not stored.
        var holidaysByJigyou = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (DataRow row in gallenoBasic.Rows)
        {
            var jigyouCode = MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード"));
            if (jigyouCode.Length > 0 && !holidaysByJigyou.ContainsKey(jigyouCode))
            {
                holidaysByJigyou[jigyouCode] = MigrationFieldUtil.ToIntString(row.Cell("年間休日数"));
            }
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow row in syotei.Rows)
        {
            var jigyouCode = MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード"));
            if (jigyouCode.Length == 0)
            {
                continue;
            }

            var yearMonth = MigrationFieldUtil.RemoveSpChar(row.Cell("年月"));
            // The pseudo key 100001 does not end in 00, but it is checked explicitly so the rule
            // does not depend on that.
            if (SyoteiPseudoKey.IsPseudo(yearMonth) || !yearMonth.EndsWith("00", StringComparison.Ordinal))
            {
                continue;
            }

            // Called once per kept row, and its three values fill the averaging columns below.
            var (autoCalc, rounding, decimals) = Derive(row);
            var values = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = jigyouCode,
                ["所定労働コード"] = "01",
                ["所定労働年度"] = MigrationFieldUtil.Left(yearMonth, 4),
                ["年間休日数"] = holidaysByJigyou.TryGetValue(jigyouCode, out var holidays) ? holidays : "0",
                ["年平均所定労働日数"] = MigrationFieldUtil.ToDecimalString(row.Cell("月間労働日数")),
                ["年平均所定労働時間"] = MigrationFieldUtil.ToIntString(row.Cell("月間労働時間数")),
                ["年平均自動計算有無"] = autoCalc,
                ["年平均端数処理区分"] = rounding,
                ["年平均小数桁数"] = decimals,
                ["所定労働最終設定区分"] = "1",
            };
            writer.AddRow(c => values.TryGetValue(c, out var value) ? value : "");
        }

        return writer.ToTsv();
    }

    /// <summary>
    /// 2 桁の区分値から自動計算有無・端数処理区分・小数桁数を導く。
    /// 2 桁でなければ既定値（0, 3, 0）。
    /// </summary>
    private static (string AutoCalc, string Rounding, string Decimals) Derive(DataRow row)
    {
        // The 給与支払日 column of the 所定労働 row is read as a code. Its first character selects
        // auto-calculation and rounding, and its second gives the decimal places.
        var code = MigrationFieldUtil.RemoveSpChar(row.Cell("給与支払日"));
        if (code.Length != 2)
        {
            return ("0", "3", "0");
        }

        // For example, code 12 gives auto-calculation 1 and rounding 2, and code 25 gives 1 and 1.
        // Any first character other than 0, 1 or 2 turns auto-calculation off with rounding 3.
        var (autoCalc, rounding) = MigrationFieldUtil.Left(code, 1) switch
        {
            "0" => ("1", "3"),
            "1" => ("1", "2"),
            "2" => ("1", "1"),
            _ => ("0", "3"),
        };
        // The length check above guarantees a second character. Code 12 takes its decimals from
        // "2".
        var decimals = MigrationFieldUtil.ToIntString(code.Substring(1, 1));
        return (autoCalc, rounding, decimals);
    }
}
