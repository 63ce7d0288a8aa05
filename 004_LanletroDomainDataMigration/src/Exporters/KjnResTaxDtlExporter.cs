/*
 * Builds the monthly resident-tax detail TSV, writing twelve rows for each person in the personal
 * basic table whose office code is found in the office table. BuildTsvAsync reads five tables and
 * passes them to BuildTsv. BuildTsv first turns the office, save and calendar tables into lookups,
 * where the first row for each key wins, and takes one tax-master row. It then calls BuildMonthly
 * for each person. BuildMonthly takes the amounts from the first source that applies: a saved list
 * of twelve values, a pay month worked out from the office calendar, the month flags in the
 * tax-master row, or a default pattern.
 */
using Lanletro.Domain.DataMigration.Shaping;
using Lanletro.Domain.KY;
using System.Data;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// T083 個人住民税詳細のロジックを C# に移植した正本。
/// </summary>
public sealed class KjnResTaxDtlExporter : ITableExporter
{
    /// <summary>
    /// Db00 and Db01 are Access file names, and each is used for more than one table read.
    /// </summary>
    private const string Db00 = "SHMSTR00.DB";
    private const string Db01 = "SHMSTR01.DB";
    /// <summary>
    /// The calendar lookup keeps only rows whose 年月 field, normalized by ToIntString, equals this
    /// exact text.
    /// </summary>
    private const string CalendarMarker = "180001";
    /// <summary>
    /// TaxYear is used three ways: as the 年度 column, as the year of the first seven target months,
    /// and as the value searched for in the tax-master rows.
    /// </summary>
    private const string TaxYear = "2025";

    /// <summary>
    /// TSV 列定義を表す読み取り専用リストです。
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "年度", "対象年月", "月割額",
    };

    public string LogicalTable => "個人住民税詳細";
    public int Order => 107;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var basic = await reader.ReadTableAsync("SHMSTR02.DB", "個人基本", ct).ConfigureAwait(false);
        var gallenoBasic = await reader.ReadTableAsync(Db01, "事業所基本", ct).ConfigureAwait(false);
        var save = await reader.ReadTableAsync("SHMSTR11.DB", "個人保存テーブル", ct).ConfigureAwait(false);
        var calendar = await reader.ReadTableAsync(Db01, "事業所カレンダー", ct).ConfigureAwait(false);
        var master = await reader.ReadTableAsync(Db00, "住民税控除マスター", ct).ConfigureAwait(false);
        return BuildTsv(basic, gallenoBasic, save, calendar, master);
    }

    /// <summary>
    /// 6：原本 T083 列順に整形して返す（法定帳票なし）。
    /// </summary>
    public static string BuildTsv(DataTable basic, DataTable gallenoBasic, DataTable save, DataTable calendar, DataTable taxMaster)
    {
        // Offices with an empty code are skipped. If a code repeats, the first row is kept and
        // later ones are ignored.
        var gallenoByCode = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow row in gallenoBasic.Rows)
        {
            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード"));
            if (code.Length > 0 && !gallenoByCode.ContainsKey(code))
            {
                gallenoByCode[code] = row;
            }
        }

        // This lookup keeps only saved rows with identifier JUUMINZEI and number 1, keyed by
        // office and person. It has no empty-code check, and the first matching row per key wins.
        var saveByKey = new Dictionary<(string Galleno, string Kjn), DataRow>();
        foreach (DataRow row in save.Rows)
        {
            if (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "識別コード")) != "JUUMINZEI")
            {
                continue;
            }

            if (MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "番号")) != "1")
            {
                continue;
            }

            var key = (
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード")));
            if (!saveByKey.ContainsKey(key))
            {
                saveByKey[key] = row;
            }
        }

        // Calendar rows are filtered to the marker year-month and keyed by office code, with the
        // first row kept.
        var calByGalleno = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow row in calendar.Rows)
        {
            if (MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "年月")) != CalendarMarker)
            {
                continue;
            }

            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード"));
            if (code.Length > 0 && !calByGalleno.ContainsKey(code))
            {
                calByGalleno[code] = row;
            }
        }

        // taxRow becomes the first master row in which any cell, after trimming, equals TaxYear.
        // If no row matches it stays null, and BuildMonthly then skips its third source.
        DataRow? taxRow = null;
        foreach (DataRow row in taxMaster.Rows)
        {
            if (RowHasValue(row, TaxYear))
            {
                taxRow = row;
                break;
            }
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow src in basic.Rows)
        {
            var jgycode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "事業所コード"));
            var kjncode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "個人コード"));
            // A person with an empty office or person code produces no rows.
            if (jgycode.Length == 0 || kjncode.Length == 0)
            {
                continue;
            }

            // A person whose office is not in the office table is dropped entirely. This is why
            // the galleno row can be passed to BuildMonthly without a null check.
            if (!gallenoByCode.TryGetValue(jgycode, out var galleno))
            {
                continue;
            }

            // Both amounts are normalized with ToIntString before they are placed in any month
            // slot.
            var hasu = MigrationFieldUtil.ToIntString(AccessRow.Cell(src, "住民税端数控除額"));
            var tsujo = MigrationFieldUtil.ToIntString(AccessRow.Cell(src, "住民税通常控除額"));
            var monthly = BuildMonthly(jgycode, kjncode, galleno, hasu, tsujo, saveByKey, calByGalleno, taxRow);

            for (var i = 0; i < 12; i++)
            {
                var ym = i + 6;
                // Slot i holds month i + 6, and months above 12 roll into 2026. For example, i = 0
                // gives 202506, i = 6 gives 202512, i = 7 gives 202601 and i = 11 gives 202605.
                var targetYm = ym > 12
                    ? "2026" + (ym - 12).ToString("00")
                    : TaxYear + ym.ToString("00");
                var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
                {
                    ["事業所コード"] = jgycode,
                    ["個人コード"] = kjncode,
                    ["年度"] = TaxYear,
                    ["対象年月"] = targetYm,
                    ["月割額"] = monthly[i],
                };
                // Any column missing from the row dictionary is written as an empty string.
                writer.AddRow(c => row.TryGetValue(c, out var v) ? v : "");
            }
        }

        return writer.ToTsv();
    }

    /// <summary>
    /// BuildMonthly returns twelve amount strings, where slot 0 is the first target month written
    /// by BuildTsv. Each branch returns as soon as it fills the array.
    /// </summary>
    private static string[] BuildMonthly(
        string jgycode,
        string kjncode,
        DataRow galleno,
        string hasu,
        string tsujo,
        IReadOnlyDictionary<(string Galleno, string Kjn), DataRow> saveByKey,
        IReadOnlyDictionary<string, DataRow> calByGalleno,
        DataRow? taxRow)
    {
        var monthly = new string[12];

        if (saveByKey.TryGetValue((jgycode, kjncode), out var save))
        {
            var data = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(save, "データ1")).Split(',');
            // A saved value that does not split into exactly twelve comma-separated parts is
            // ignored, and the method falls through to the calendar source.
            if (data.Length == 12)
            {
                for (var i = 0; i < 12; i++)
                {
                    monthly[i] = MigrationFieldUtil.ToIntString(data[i]);
                }

                return monthly;
            }
        }

        if (calByGalleno.TryGetValue(jgycode, out var cal))
        {
            // The pay year-month is made from TaxYear plus the calendar's 労働時間15 field formatted
            // as two digits. Together with the office's cutoff settings, this gives a cutoff date.
            // GetPayDate then uses that cutoff, and only the Month of its result is used below.
            var cutoff = KyDateUtil.GetCutoffDateFromPayYm(
                TaxYear + MigrationFieldUtil.ToIntFormat(AccessRow.Cell(cal, "労働時間15"), "00"),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(galleno, "給与締日")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(galleno, "給与月度表示")));
            var hasuDate = KyDateUtil.GetPayDate(
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(galleno, "給与支払日")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(galleno, "給与支払月区分")),
                cutoff,
                "0");

            for (var i = 0; i < 12; i++)
            {
                // Only the month that matches the pay month of the fractional amount gets hasu,
                // and every other month gets tsujo. Index i is calendar month (i + 5) % 12 + 1, so
                // i = 7 is January of the next year.
                monthly[i] = (i + 5) % 12 + 1 == hasuDate.Month ? hasu : tsujo;
            }

            return monthly;
        }

        if (taxRow is not null)
        {
            for (var m = 1; m <= 12; m++)
            {
                var val = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(taxRow, "月" + m.ToString("00")));
                // Column 月NN fills slot NN - 1. A flag of "1" gives the regular amount, "2" gives
                // the fractional amount, and any other value, including an empty one, gives "0".
                monthly[m - 1] = val == "1" ? tsujo : (val == "2" ? hasu : "0");
            }

            return monthly;
        }

        // When none of the three sources applies, slot 0 gets the fractional amount and slots 1 to
        // 11 get the regular amount.
        monthly[0] = hasu;
        for (var i = 1; i < 12; i++)
        {
            monthly[i] = tsujo;
        }

        return monthly;
    }

    /// <summary>
    /// Cells that are null or DBNull are skipped. Each other cell's ToString result is trimmed and
    /// compared ordinally, and the method returns true on the first match.
    /// </summary>
    private static bool RowHasValue(DataRow row, string value)
    {
        foreach (var item in row.ItemArray)
        {
            if (item is null || item == DBNull.Value)
            {
                continue;
            }

            if (string.Equals(item.ToString()?.Trim(), value, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}
