/*
 * Builds the non-working master TSV from 不就労テーブル in SHMSTR03.DB. Each source row is expanded into
 * four output rows, one for each pay category from 1 to 4. The source keeps each category's
 * settings in columns ending with the category number, so the loop counter picks the column set.
 * Rows without an office code produce nothing.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 不就労マスタ。不就労テーブルの 1 行を給与区分 1〜4 の 4 行に展開する。
/// </summary>
public sealed class UnemployedExporter : ITableExporter
{
    /// <summary>出力列。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "体系グループコード", "給与区分",
        "欠勤免除", "欠勤上限", "遅早免除", "遅早上限", "遅早変換",
    };

    /// <inheritdoc />
    public string LogicalTable => "不就労マスタ";

    /// <inheritdoc />
    public int Order => 128;

    /// <inheritdoc />
    public async Task<string> BuildTsvAsync(
        IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var src = await reader.ReadTableAsync("SHMSTR03.DB", "不就労テーブル", ct);
        return BuildTsv(src);
    }

    /// <summary>
    /// 不就労テーブルから TSV を組み立てる。列名の末尾 1〜4 が給与区分に当たる。
    /// </summary>
    public static string BuildTsv(DataTable src)
    {
        var writer = new TsvWriter(Columns);
        foreach (DataRow row in src.Rows)
        {
            var jigyouCode = MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード"));
            if (jigyouCode.Length == 0)
            {
                continue;
            }

            // Computed once per source row and shared by its four output rows.
            var taikeiCode = MigrationFieldUtil.ToIntFormat(row.Cell("給与体系コード"), "00");
            // For example, one source row yields 給与区分 1 reading 欠勤免除1 through 遅早変換1, then 給与区分 2
            // reading the columns ending in 2, and so on up to 4.
            for (var kubun = 1; kubun <= 4; kubun++)
            {
                // The suffix is both the written pay category and the column-name ending, so it is
                // formatted invariantly to keep plain ASCII digits.
                var suffix = kubun.ToString(CultureInfo.InvariantCulture);
                var values = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
                {
                    ["事業所コード"] = jigyouCode,
                    ["体系グループコード"] = taikeiCode,
                    ["給与区分"] = suffix,
                    ["欠勤免除"] = MigrationFieldUtil.ToIntString(row.Cell("欠勤免除" + suffix)),
                    ["欠勤上限"] = MigrationFieldUtil.ToIntString(row.Cell("欠勤上限" + suffix)),
                    ["遅早免除"] = MigrationFieldUtil.ToIntString(row.Cell("遅早免除" + suffix)),
                    ["遅早上限"] = MigrationFieldUtil.ToIntString(row.Cell("遅早上限" + suffix)),
                    ["遅早変換"] = MigrationFieldUtil.ToIntString(row.Cell("遅早変換" + suffix)),
                };
                // values is declared inside the loop, so each lambda reads only the dictionary for
                // its own pay category.
                writer.AddRow(c => values.TryGetValue(c, out var value) ? value : "");
            }
        }

        return writer.ToTsv();
    }
}
