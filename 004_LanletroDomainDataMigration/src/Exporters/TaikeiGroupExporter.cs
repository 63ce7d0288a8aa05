/*
 * Builds the pay-system group TSV by joining each 給与体系 row from SHMSTR03.DB with its office's
 * 事業所基本 row from SHMSTR01.DB, which supplies the closing day, pay day, pay-month kind and month
 * display. The basic rows are indexed first. An office without a basic row falls back to fixed
 * defaults.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 体系グループ。給与体系＋事業所基本（締日・支払日・支払月区分・月度表示）から合成。
/// </summary>
public sealed class TaikeiGroupExporter : ITableExporter
{
    /// <summary>出力列。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード",
        "体系グループコード",
        "体系グループ名称",
        "締日",
        "支払日",
        "支払月区分",
        "支払休日区分",
        "月度表示",
    };

    /// <summary>給与体系を持つ DB ファイル名。</summary>
    public const string TaikeiDb = "SHMSTR03.DB";

    /// <inheritdoc />
    public string LogicalTable => "体系グループ";

    /// <inheritdoc />
    public int Order => 48;

    /// <inheritdoc />
    public async Task<string> BuildTsvAsync(
        IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var taikei = await reader.ReadTableAsync(TaikeiDb, "給与体系", ct);
        var basic = await reader.ReadTableAsync("SHMSTR01.DB", "事業所基本", ct);
        return BuildTsv(taikei, basic);
    }

    /// <summary>
    /// 給与体系と事業所基本から TSV を組み立てる。事業所基本が無い事業所は既定値を使う。
    /// </summary>
    public static string BuildTsv(DataTable taikei, DataTable basic)
    {
        // The keys are integer-normalised office codes, and only the first row for each code is
        // kept, so later duplicates in 事業所基本 are ignored.
        var basicByJigyou = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow row in basic.Rows)
        {
            var jigyouCode = MigrationFieldUtil.ToIntString(row.Cell("事業所コード"));
            if (!basicByJigyou.ContainsKey(jigyouCode))
            {
                basicByJigyou[jigyouCode] = row;
            }
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow row in taikei.Rows)
        {
            var jigyouCode = MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード"));
            if (jigyouCode.Length == 0)
            {
                continue;
            }

            // These defaults apply only when the office has no 事業所基本 row.
            var closingDay = "01";
            var payDay = "01";
            var payMonthKind = "1";
            var monthDisplay = "1";
            // The lookup key is normalised with ToIntString to match the dictionary, while the
            // written office code keeps its RemoveSpChar form.
            if (basicByJigyou.TryGetValue(MigrationFieldUtil.ToIntString(jigyouCode), out var basicRow))
            {
                // Once a row is found, its cleaned values replace all four defaults, even when a
                // cell comes out empty, so blanks are not filled back in.
                closingDay = MigrationFieldUtil.RemoveSpChar(basicRow.Cell("給与締日"));
                payDay = MigrationFieldUtil.RemoveSpChar(basicRow.Cell("給与支払日"));
                payMonthKind = MigrationFieldUtil.RemoveSpChar(basicRow.Cell("給与支払月区分"));
                monthDisplay = MigrationFieldUtil.RemoveSpChar(basicRow.Cell("給与月度表示"));
            }

            var values = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = jigyouCode,
                ["体系グループコード"] = MigrationFieldUtil.ToIntFormat(row.Cell("体系コード"), "00"),
                ["体系グループ名称"] = MigrationFieldUtil.RemoveSpChar(row.Cell("体系名称")),
                ["締日"] = closingDay,
                ["支払日"] = payDay,
                ["支払月区分"] = payMonthKind,
                ["支払休日区分"] = "0",
                ["月度表示"] = monthDisplay,
            };
            writer.AddRow(c => values.TryGetValue(c, out var value) ? value : "");
        }

        return writer.ToTsv();
    }
}
