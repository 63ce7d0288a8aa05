/*
 * Builds the monthly prescribed-working TSV from the 事業所所定労働 rows in SHMSTR01.DB. It drops the
 * pseudo year-month 100001 and the rows ending in 00, because SyoteiWorkTableExporter takes those
 * rows instead. Each office's start month is read from 事業所基本 first, so that months before it can
 * be moved into the previous fiscal year. BuildTsv is static and takes both tables directly, so it
 * can run without a reader.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 所定労働月別テーブル。事業所所定労働のうち年月の右 2 文字が「00」以外の行を移送し、
/// 事業所基本の所定労働起算月度より前の月は前年度として扱う。
/// </summary>
public sealed class SyoteiWorkMonthExporter : ITableExporter
{
    /// <summary>出力列。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード",
        "所定労働コード",
        "所定労働年度",
        "所定労働年月",
        "暦日数",
        "月所定労働日数",
        "月所定労働時間",
    };

    /// <inheritdoc />
    public string LogicalTable => "所定労働月別テーブル";

    /// <inheritdoc />
    public int Order => 46;

    /// <inheritdoc />
    public async Task<string> BuildTsvAsync(
        IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var syotei = await reader.ReadTableAsync("SHMSTR01.DB", "事業所所定労働", ct);
        var basic = await reader.ReadTableAsync("SHMSTR01.DB", "事業所基本", ct);
        return BuildTsv(syotei, basic);
    }

    /// <summary>
    /// 事業所所定労働と事業所基本から TSV を組み立てる。
    /// </summary>
    public static string BuildTsv(DataTable syotei, DataTable basic)
    {
        // Maps the integer-normalised office code to its start month. The first row for each code
        // wins. Rows whose start month does not parse are left out, so those offices get no year
        // shift.
        var kisanByJigyou = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (DataRow row in basic.Rows)
        {
            var jigyouCode = MigrationFieldUtil.ToIntString(row.Cell("事業所コード"));
            if (!kisanByJigyou.ContainsKey(jigyouCode)
                && int.TryParse(
                    MigrationFieldUtil.ToIntString(row.Cell("所定労働起算月度")),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out var kisan))
            {
                kisanByJigyou[jigyouCode] = kisan;
            }
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow row in syotei.Rows)
        {
            var yearMonth = MigrationFieldUtil.RemoveSpChar(row.Cell("年月"));
            // Rows ending in 00 belong to 所定労働テーブル, and the pseudo key is never a real month.
            if (SyoteiPseudoKey.IsPseudo(yearMonth) || yearMonth.EndsWith("00", StringComparison.Ordinal))
            {
                continue;
            }

            var jigyouCode = MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード"));
            if (jigyouCode.Length == 0)
            {
                continue;
            }

            var nendo = MigrationFieldUtil.Left(yearMonth, 4);
            // A string shorter than two characters is used whole as the month.
            var month = yearMonth.Length >= 2 ? yearMonth.Substring(yearMonth.Length - 2) : yearMonth;
            // The office code goes through ToIntString so that it matches the dictionary keys. For
            // example, with start month 4, year-month 202402 has month 2 < 4, so the fiscal year
            // becomes 2023, while 202404 keeps 2024. If any part fails to parse, or the office has
            // no start month, the first four characters are used.
            if (int.TryParse(nendo, out var year)
                && int.TryParse(month, out var monthValue)
                && kisanByJigyou.TryGetValue(MigrationFieldUtil.ToIntString(jigyouCode), out var kisan)
                && monthValue < kisan)
            {
                nendo = (year - 1).ToString(CultureInfo.InvariantCulture);
            }

            var values = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = jigyouCode,
                ["所定労働コード"] = "01",
                ["所定労働年度"] = nendo,
                ["所定労働年月"] = yearMonth,
                ["暦日数"] = MigrationFieldUtil.ToIntString(row.Cell("月日数")),
                ["月所定労働日数"] = MigrationFieldUtil.ToIntString(row.Cell("月間労働日数")),
                ["月所定労働時間"] = MigrationFieldUtil.ToIntString(row.Cell("月間労働時間数")),
            };
            // Every column is set in values, so the empty-string fallback is never used here.
            writer.AddRow(c => values.TryGetValue(c, out var value) ? value : "");
        }

        return writer.ToTsv();
    }
}
