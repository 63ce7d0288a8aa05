/*
 * Turns two dependant tables from the SHMSTR02 Access file into TSV rows of per-period tax
 * information for each dependant. Year-end rows from 2014 onward are grouped by office, person and
 * sequence number. Each dependant-master row then becomes a newest-first series of periods: its
 * grouped year-end rows, up to three yearly slices unpacked from the 事由 string (2013 back to
 * 2011), and a final 2010 row from the master's own columns. Each period ends on the day before
 * the next newer period starts.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// SHMSTR02 Access の 扶養マスター、年調扶養情報 を
/// <c>扶養家族所得税申告情報</c> へ出力する。
/// </summary>
public sealed class KjnFamilyInTaxInfoExporter : ITableExporter
{
    private const string Db = "SHMSTR02.DB";

    public string LogicalTable => "扶養家族所得税申告情報";
    public int Order => 113;

    /// <summary>
    /// Fixes the TSV column order and is also the set of keys looked up from each row's rowMap.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns =
    [
        "事業所コード", "個人コード", "家族コード", "適用開始日", "適用終了日",
        "同一生計区分", "同居区分", "年少扶養区分", "特定扶養区分", "老人扶養区分",
        "障害者区分", "控除対象区分"
    ];

    private readonly record struct NenRow(int Year, string Nensho, string Tokutei, string Rojin, string Kojo);

    /// <summary>
    /// Dokei is set to "1" only for rows built from year-end data and is empty otherwise.
    /// </summary>
    private readonly record struct OutRow(int Year, string Dokei, string Dokyo, string Nensho, string Tokutei,
        string Rojin, string Shogai, string Kojo);

    /// <summary>
    /// Both tables are read one after the other from the same file before the pure BuildTsv step
    /// runs.
    /// </summary>
    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var fuyo = await reader.ReadTableAsync(Db, "扶養マスター", ct);
        var nen = await reader.ReadTableAsync(Db, "年調扶養情報", ct);
        return BuildTsv(fuyo, nen);
    }

    public static string BuildTsv(DataTable fuyo, DataTable nen)
    {
        var nenMap =
            new Dictionary<(string Jgs, string Kj, string Ren), List<NenRow>>();
        foreach (DataRow nr in nen.Rows)
        {
            // Only year-end rows whose data kind is "2" take part.
            if (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "データ区分")) != "2")
            {
                continue;
            }

            // An unparseable year becomes 0 in IntOf, so the row is dropped by the 2014 cut-off
            // below.
            int year = IntOf(AccessRow.Cell(nr, "年度"));
            if (year < 2014)
            {
                continue;
            }

            // The sequence number is normalised with ToIntString on both sides so that the master
            // rows can find their group.
            var key = (
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "個人コード")),
                MigrationFieldUtil.ToIntString(AccessRow.Cell(nr, "連番")));
            if (!nenMap.TryGetValue(key, out var list))
            {
                nenMap[key] = list = [];
            }

            list.Add(new NenRow(
                year,
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "年少扶養者区分")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "特定扶養者区分")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "老人区分")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(nr, "源泉区分"))));
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow fr in fuyo.Rows)
        {
            string jgsCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "事業所コード"));
            string kjCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "個人コード"));
            // Master rows without an office or person code produce no output at all.
            if (string.IsNullOrEmpty(jgsCode) || string.IsNullOrEmpty(kjCode))
            {
                continue;
            }

            string ren = MigrationFieldUtil.ToIntString(AccessRow.Cell(fr, "連番"));
            string kazo = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(fr, "被扶養者番号"), "00");
            string jusho = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "居住区分"));
            string shogai = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "障害者区分"));

            var outs = new List<OutRow>();

            if (nenMap.TryGetValue((jgsCode, kjCode, ren), out var nenRows))
            {
                // Sorting newest first keeps the end-date chaining below correct, since every
                // later entry has an older year.
                foreach (var ny in nenRows.OrderByDescending(static x => x.Year))
                {
                    outs.Add(new OutRow(ny.Year, "1", jusho, ny.Nensho, ny.Tokutei, ny.Rojin, shogai, ny.Kojo));
                }
            }

            string jiyu = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "事由"));
            // Each four-character slice of 事由 is one year, so 8 and 12 characters give two and
            // three years; a 3-character value counts as one year and is padded with "0" so the
            // fourth position exists.
            int ryoOw = jiyu.Length switch
            {
                3 => 1,
                4 => 1,
                8 => 2,
                12 => 3,
                _ => 0
            };
            if (jiyu.Length == 3)
            {
                jiyu += "0";
            }

            // Slice ryo covers characters ryo*4-3 to ryo*4 for year 2010+ryo. For example, slice
            // "0121" gives 控除 "0", 特定 "1", 老人 "2", and 年少 "1", because the first character is "0";
            // any other first character forces 年少 to "0".
            for (int ryo = ryoOw; ryo >= 1; ryo--)
            {
                int start = ryo * 4;
                string shokan = Mid1(jiyu, start - 3, 1);
                string dokei2 = shokan == "0" ? Mid1(jiyu, start, 1) : "0";
                outs.Add(new OutRow(
                    2011 + (ryo - 1),
                    "",
                    jusho,
                    dokei2,
                    Mid1(jiyu, start - 2, 1),
                    Mid1(jiyu, start - 1, 1),
                    shogai,
                    shokan));
            }

            // The 2010 row is always last and takes its values directly from the master columns,
            // with 年少 fixed at "0".
            outs.Add(new OutRow(
                2010,
                "",
                jusho,
                "0",
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "特定扶養者区分")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "老人区分")),
                shogai,
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(fr, "源泉区分"))));

            int? prevYear = null;
            foreach (var ro in outs)
            {
                // For years 2016, 2015, 2012, the rows span 20160101–99999999, 20150101–20151231
                // and 20120101–20141231.
                string endDate = prevYear is { } py
                    ? new DateTime(py, 1, 1).AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                    : "99999999";
                string startDate = new DateTime(ro.Year, 1, 1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                prevYear = ro.Year;

                var rowMap = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
                {
                    ["事業所コード"] = jgsCode,
                    ["個人コード"] = kjCode,
                    ["家族コード"] = kazo,
                    ["適用開始日"] = startDate,
                    ["適用終了日"] = endDate,
                    ["同一生計区分"] = ro.Dokei,
                    ["同居区分"] = ro.Dokyo,
                    ["年少扶養区分"] = ro.Nensho,
                    ["特定扶養区分"] = ro.Tokutei,
                    ["老人扶養区分"] = ro.Rojin,
                    ["障害者区分"] = ro.Shogai,
                    ["控除対象区分"] = ro.Kojo,
                };
                // Columns with no entry in rowMap are written as empty strings.
                writer.AddRow(c => rowMap.TryGetValue(c, out var v) ? v : "");
            }
        }

        return writer.ToTsv();
    }

    /// <summary>
    /// Works like a 1-based Mid. A start outside 1..length returns "", and the length is clipped to
    /// the end of the string.
    /// </summary>
    private static string Mid1(string s, int start1, int len)
    {
        if (start1 < 1 || start1 > s.Length)
        {
            return "";
        }

        int i = start1 - 1;
        return s.Substring(i, Math.Min(len, s.Length - i));
    }

    private static int IntOf(object? value)
    {
        return int.TryParse(
            MigrationFieldUtil.ToIntString(value),
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var n)
            ? n
            : 0;
    }
}
