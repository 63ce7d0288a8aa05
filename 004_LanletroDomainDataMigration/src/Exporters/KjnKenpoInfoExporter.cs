/*
 * Builds a TSV of health insurance periods for each person in the basic table, matched to a social
 * insurance record by (office code, person code). A prior enrolment kind plus a valid acquisition
 * date adds a first row from 18000101 to the day before acquisition, with that prior kind. The
 * main row then runs from acquisition to the loss date, or stays open-ended.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

public sealed class KjnKenpoInfoExporter : ITableExporter
{
    public static readonly IReadOnlyList<string> Columns =
    [
        "事業所コード", "個人コード", "適用開始日", "適用終了日", "健保加入区分", "健保番号", "健組健保番号", "健保資格喪失原因"
    ];

    public string LogicalTable => "個人健保情報";

    public int Order => 160;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var kihon = await reader.ReadTableAsync("SHMSTR02.DB", "個人基本", ct);
        var syaho = await reader.ReadTableAsync("SHMSTR02.DB", "個人社会保険", ct);
        return BuildTsv(kihon, syaho);
    }

    public static string BuildTsv(DataTable kihon, DataTable syaho)
    {
        var joined = PersonSyahoJoin.IndexByPersonKey(syaho);
        var writer = new TsvWriter(Columns);
        foreach (DataRow row in kihon.Rows)
        {
            var galleno = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード"));
            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード"));
            if (galleno.Length == 0 || code.Length == 0)
                continue;

            // sy is read only when exists is true, and both uses below check that first.
            var exists = joined.TryGetValue((galleno, code), out var sy);
            var kenpoNo = MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "健保番号"));
            var kumiaiNo = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "健組健保番号"));
            var beforeKubun = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "健保適用区分前"));

            if (exists && beforeKubun.Length > 0 && SyahoDateUtil.IsDbDate(AccessRow.Cell(sy, "健保資格取得年月日")))
            {
                AddRow(writer, galleno, code, "18000101", SyahoDateUtil.PrevDay(AccessRow.Cell(sy, "健保資格取得年月日")),
                    beforeKubun, kenpoNo, kumiaiNo, MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(sy, "厚年種別")));
            }

            // With no matching social insurance record, the single row spans 18000101 to 99999999
            // with an empty loss reason.
            var start = "18000101";
            var end = "99999999";
            var lossReason = "";
            if (exists)
            {
                start = MigrationFieldUtil.GetDateString(AccessRow.Cell(sy, "健保資格取得年月日"), false, false);
                // A loss date that is not a valid date leaves the period open at 99999999.
                end = SyahoDateUtil.IsDbDate(AccessRow.Cell(sy, "健保資格喪失年月日"))
                    ? MigrationFieldUtil.GetDateString(AccessRow.Cell(sy, "健保資格喪失年月日"), true, false)
                    : "99999999";
                lossReason = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(sy, "厚年種別"));
            }

            var kanyuKubun = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "健保適用区分"));
            AddRow(writer, galleno, code, start, end, kanyuKubun, kenpoNo, kumiaiNo, lossReason);
        }
        return writer.ToTsv();
    }

    private static void AddRow(TsvWriter writer, string galleno, string code,
        string startDate, string endDate, string kubun, string kenpoNo, string kumiaiNo, string lossReason)
    {
        var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
        {
            ["事業所コード"] = galleno, ["個人コード"] = code, ["適用開始日"] = startDate,
            ["適用終了日"] = endDate, ["健保加入区分"] = kubun, ["健保番号"] = kenpoNo,
            ["健組健保番号"] = kumiaiNo, ["健保資格喪失原因"] = lossReason
        };
        // TsvWriter asks for each column by name, and all eight names are set above, so no cell
        // falls back to empty.
        writer.AddRow(c => row.TryGetValue(c, out var v) ? v : "");
    }
}
