/*
 * Builds a TSV of income tax periods for each person in the basic table. Spouse rows from the
 * year-end table and some payment-method rows are first grouped into year entries by (office code,
 * person code). For each person, those entries plus a fixed 2010 entry are walked newest first.
 * Each entry becomes a row that starts on January 1 of its year and ends the day before the next
 * newer row starts. The tax fields come from the current basic record and are the same on every
 * row.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

public sealed class KjnInTaxInfoExporter : ITableExporter
{
    public static readonly IReadOnlyList<string> Columns =
    [
        "事業所コード", "個人コード", "適用開始日", "適用終了日", "所得税区分", "所得税定額", "所得税定率",
        "所得税定率端数処理区分", "所得税定率計算方法", "寡婦区分", "勤労学生区分", "障害者区分",
        "配偶者控除区分", "配偶者障害者区分"
    ];

    private readonly record struct YearRow(int Year, string SpouseKubun);

    /// <summary>
    /// Read once per person from the basic row and copied unchanged into each of that person's
    /// period rows.
    /// </summary>
    private readonly record struct TaxSnapshot(string Kubun, string Teigaku, string Teiritsu, string Hasu, string Keisan,
        string Kafu, string Gakusei, string Shogai, string HaiguShogai);

    public string LogicalTable => "個人所得税申告情報";
    public int Order => 105;
    private const string Db = "SHMSTR02.DB";

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var basic = await reader.ReadTableAsync(Db, "個人基本", ct);
        var nen = await reader.ReadTableAsync(Db, "年調扶養情報", ct);
        var pay = await reader.ReadTableAsync(Db, "給与支払方法", ct);
        return BuildTsv(basic, nen, pay);
    }

    public static string BuildTsv(DataTable basic, DataTable nen, DataTable pay)
    {
        var spouseByPerson = new Dictionary<(string, string), List<YearRow>>();
        foreach (DataRow r in nen.Rows)
        {
            // Only rows with data kind "1", sequence 0 and a year of 2014 or later are kept. IntOf
            // turns a missing year into 0, so such rows are dropped.
            if (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "データ区分")) != "1") continue;
            if (IntOf(AccessRow.Cell(r, "連番")) != 0) continue;
            var year = IntOf(AccessRow.Cell(r, "年度"));
            if (year < 2014) continue;
            Add(spouseByPerson, Key(r), new YearRow(year, MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "配偶者区分"))));
        }

        var taxByPerson = new Dictionary<(string, string), List<YearRow>>();
        foreach (DataRow r in pay.Rows)
        {
            var no = IntOf(AccessRow.Cell(r, "支払番号"));
            // Only payment numbers 55 to 57 are used, and each becomes a year by adding 1956. So
            // 55 gives 2011 and 57 gives 2013, all earlier than any year kept above.
            if (no is < 55 or > 57) continue;
            Add(taxByPerson, Key(r), new YearRow(no + 1956, MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "預金種別"))));
        }

        var result = new TsvWriter(Columns);
        foreach (DataRow p in basic.Rows)
        {
            var galleno = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(p, "事業所コード"));
            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(p, "個人コード"));
            // People without an office or person code are skipped, so entries keyed by empty codes
            // in the other tables are never written.
            if (galleno.Length == 0 || code.Length == 0) continue;

            var cur = Snapshot(p);
            var personKey = (galleno, code);
            // Spouse years (2014 on) come first, then payment years (2011 to 2013), then 2010, so
            // the list runs newest first; the end-date chain below depends on that order.
            var groups = new List<YearRow>();
            if (spouseByPerson.TryGetValue(personKey, out var spouse))
                groups.AddRange(spouse.OrderByDescending(static x => x.Year));
            if (taxByPerson.TryGetValue(personKey, out var tax))
                groups.AddRange(tax.OrderByDescending(static x => x.Year));
            groups.Add(new YearRow(2010, MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(p, "配偶者区分"))));

            // Holds the start year of the previously written, newer period; null marks the newest
            // row, which stays open-ended.
            int? validToYear = null;
            foreach (var (year, spouseKubun) in groups)
            {
                // Example: years 2015, 2012, 2010 give 20150101-99999999, 20120101-20141231 and
                // 20100101-20111231.
                var to = validToYear ?? 0;
                var endText = validToYear == null ? "99999999"
                    : new DateTime(to, 1, 1).AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                var start = new DateTime(year, 1, 1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                validToYear = year;
                var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
                {
                    ["事業所コード"] = galleno, ["個人コード"] = code, ["適用開始日"] = start, ["適用終了日"] = endText,
                    ["所得税区分"] = cur.Kubun, ["所得税定額"] = cur.Teigaku, ["所得税定率"] = cur.Teiritsu,
                    ["所得税定率端数処理区分"] = cur.Hasu, ["所得税定率計算方法"] = cur.Keisan,
                    ["寡婦区分"] = cur.Kafu, ["勤労学生区分"] = cur.Gakusei, ["障害者区分"] = cur.Shogai,
                    ["配偶者控除区分"] = spouseKubun, ["配偶者障害者区分"] = cur.HaiguShogai
                };
                result.AddRow(c => row.TryGetValue(c, out var v) ? v : "");
            }
        }
        return result.ToTsv();
    }

    private static TaxSnapshot Snapshot(DataRow r)
    {
        var type = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "所得税課税区分"));
        var teigaku = "0";
        var teiritsu = "0";
        var hasu = "0";
        var keisan = "0";
        // Type "3" reads a rate from 所得税額率, and 年調控除額 codes 1, 2 and 3 set the rounding flag, the
        // calculation flag or both. Type "4" reads the same column as a whole-number fixed amount.
        // Any other type leaves all four values at "0".
        if (type == "3")
        {
            teiritsu = MigrationFieldUtil.ToDecimalString(AccessRow.Cell(r, "所得税額率"));
            var koujo = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "年調控除額"));
            switch (koujo)
            {
                case "1": hasu = "1"; break;
                case "2": keisan = "1"; break;
                case "3": hasu = "1"; keisan = "1"; break;
            }
        }
        else if (type == "4")
        {
            teigaku = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "所得税額率"));
        }
        return new TaxSnapshot(type, teigaku, teiritsu, hasu, keisan,
            MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "本人寡婦")),
            MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "勤労学生")),
            MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "本人障害者")),
            MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "配偶者傷害区分")));
    }

    private static (string, string) Key(DataRow r) =>
        (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード")),
         MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "個人コード")));

    private static void Add(Dictionary<(string, string), List<YearRow>> map, (string, string) key, YearRow row)
    {
        if (!map.TryGetValue(key, out var list)) map[key] = list = [];
        list.Add(row);
    }

    /// <summary>
    /// Anything that does not parse becomes 0, which the filters above count as sequence 0 or as a
    /// year too early to keep.
    /// </summary>
    private static int IntOf(object? value)
    {
        return int.TryParse(MigrationFieldUtil.ToIntString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
            ? n : 0;
    }
}
