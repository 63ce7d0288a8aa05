/*
 * Writes the workers' compensation TSV from the personal basic table. Each person gets a current
 * row, which ends at "99999999". That row is preceded by a previous-period row when 前回労災適用開始年月日 is
 * not empty. BuildTsv decides which rows to write, AddRow fills the fixed columns, and ParseDate
 * turns the current start into a date so the previous period can end one day earlier.
 */
using Lanletro.Domain.DataMigration.Shaping;
using System.Globalization;
using System.Data;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// T502 個人労保情報のロジックを C# に移植した正本。
/// </summary>
public sealed class KjnRouhoInfoExporter : ITableExporter
{
    /// <summary>
    /// TSV 列定義を表す読み取り専用リストです。
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "事業場コード", "適用開始日", "適用終了日",
        "労災保険労働者区分", "事業所労保SEQ", "労災業種",
    };

    public string LogicalTable => "個人労保情報";
    public int Order => 111;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var basic = await reader.ReadTableAsync("SHMSTR02.DB", "個人基本", ct).ConfigureAwait(false);
        return BuildTsv(basic);
    }

    /// <summary>
    /// 6：原本 T502 列順に整形して返す（法定帳票なし）。
    /// </summary>
    public static string BuildTsv(DataTable basic)
    {
        var writer = new TsvWriter(Columns);
        foreach (DataRow src in basic.Rows)
        {
            var jgycode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "事業所コード"));
            var kjncode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "個人コード"));
            if (jgycode.Length == 0 || kjncode.Length == 0)
            {
                continue;
            }

            // The two-digit 事業場コード is taken from 労保集計コード and shared by both rows for the person.
            var jigyoba = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(src, "労保集計コード"), "00");
            var zenkaiStart = MigrationFieldUtil.ToDateString(AccessRow.Cell(src, "前回労災適用開始年月日"));

            // The previous-period row is written only when the previous start date converts to a
            // non-empty string.
            if (zenkaiStart.Length > 0)
            {
                var start = ParseDate(AccessRow.Cell(src, "労災適用開始年月日"));
                // The previous period ends the day before the current start; for example, a start
                // of 20240401 gives an end of 20240331. If the current start cannot be parsed, the
                // end is "18000101" instead.
                var endDate = start is null ? "18000101" : start.Value.AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                AddRow(
                    writer,
                    jgycode,
                    kjncode,
                    jigyoba,
                    zenkaiStart,
                    endDate,
                    MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "前回労災被保険者区分")),
                    MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "前回労災業種")));
            }

            // The current row is always written, even when its start date is empty. Its start goes
            // through GetDateString, while the previous start goes through ToDateString.
            AddRow(
                writer,
                jgycode,
                kjncode,
                jigyoba,
                MigrationFieldUtil.GetDateString(AccessRow.Cell(src, "労災適用開始年月日"), false, false),
                "99999999",
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "労災被保険者区分")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "労災業種")));
        }

        return writer.ToTsv();
    }

    /// <summary>
    /// AddRow writes one row. Its 事業所労保SEQ is always "0".
    /// </summary>
    private static void AddRow(
        TsvWriter writer,
        string galleno,
        string kjn,
        string jigyoba,
        string start,
        string end,
        string roudoushaKubun,
        string gyoshu)
    {
        var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
        {
            ["事業所コード"] = galleno,
            ["個人コード"] = kjn,
            ["事業場コード"] = jigyoba,
            ["適用開始日"] = start,
            ["適用終了日"] = end,
            ["労災保険労働者区分"] = roudoushaKubun,
            ["事業所労保SEQ"] = "0",
            ["労災業種"] = gyoshu,
        };
        writer.AddRow(c => row.TryGetValue(c, out var v) ? v : "");
    }

    /// <summary>
    /// ParseDate returns null unless ToDateString yields exactly eight characters that form a real
    /// date in yyyyMMdd. For example, both "2024013" and "20240230" give null.
    /// </summary>
    private static DateTime? ParseDate(object? value)
    {
        var text = MigrationFieldUtil.ToDateString(value);
        if (text.Length != 8 || !DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
        {
            return null;
        }
        return d;
    }
}
