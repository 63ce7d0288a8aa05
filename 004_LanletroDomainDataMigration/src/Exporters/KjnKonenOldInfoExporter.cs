/*
 * Builds the 厚年70歳以上 TSV with one row for each 個人基本 person whose codes are both present. Each
 * person is looked up in 個人社会保険 through PersonSyahoJoin.IndexByPersonKey. The 該当 and 不該当 dates and
 * the three amounts come from the matched row, and 被用者区分 always comes from 個人基本. The period is
 * never split into history and current rows.
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>厚年70歳以上基本ファイル。個人社会保険をキー参照して構築する。</summary>
public sealed class KjnKonenOldInfoExporter : ITableExporter
{
    public string LogicalTable => "個人厚年70歳以上情報";
    public int Order => 162;

    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "該当年月日", "不該当年月日", "七十歳以上被用者区分",
        "七十歳到達時_賃金", "七十歳到達時_現物", "七十歳到達時_4回以上賞与",
    };

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var kihon = await reader.ReadTableAsync("SHMSTR02.DB", "個人基本", ct);
        var syaho = await reader.ReadTableAsync("SHMSTR02.DB", "個人社会保険", ct);
        return BuildTsv(kihon, syaho);
    }

    public static string BuildTsv(System.Data.DataTable kihon, System.Data.DataTable syaho)
    {
        var index = PersonSyahoJoin.IndexByPersonKey(syaho);

        var writer = new TsvWriter(Columns);
        foreach (System.Data.DataRow b in kihon.Rows)
        {
            var galleno = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "事業所コード"));
            var kjn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "個人コード"));
            if (galleno.Length == 0 || kjn.Length == 0) continue;

            // Used when no 個人社会保険 row matches: an open period and zero amounts.
            var applicableDay = "18000101"; var notApplicableDay = "99999999";
            var wage = "0"; var inKind = "0"; var bonus = "0";
            if (index.TryGetValue((galleno!, kjn!), out var s))
            {
                // With a match, both dates go through GetDateString with no validity check first,
                // so its result for an empty cell is written as is. The second flag is false for
                // 該当 and true for 不該当.
                applicableDay = MigrationFieldUtil.GetDateString(AccessRow.Cell(s, "70歳以上被用者該当年月日"), false, false);
                notApplicableDay = MigrationFieldUtil.GetDateString(AccessRow.Cell(s, "70歳以上被用者不該当年月日"), true, false);
                // The amounts go through ToIntString, and they replace the "0" defaults only when
                // a match exists.
                wage = MigrationFieldUtil.ToIntString(AccessRow.Cell(s, "70歳到達時通貨"));
                inKind = MigrationFieldUtil.ToIntString(AccessRow.Cell(s, "70歳到達時現物"));
                bonus = MigrationFieldUtil.ToIntString(AccessRow.Cell(s, "70歳到達時賞与額"));
            }

            var v = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = galleno, ["個人コード"] = kjn,
                ["該当年月日"] = applicableDay, ["不該当年月日"] = notApplicableDay,
                ["七十歳以上被用者区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "被用者区分")),
                ["七十歳到達時_賃金"] = wage, ["七十歳到達時_現物"] = inKind, ["七十歳到達時_4回以上賞与"] = bonus,
            };
            // The lookup falls back to "" for any column absent from v, although every Columns
            // entry is set above.
            writer.AddRow(c => v.TryGetValue(c, out var x) ? x : "");
        }
        return writer.ToTsv();
    }
}
