/*
 * Builds an employment-insurance TSV by joining each 個人基本 row to the first 個人雇用保険 row that has the
 * same cleaned 事業所コード and 個人コード. A person with both codes present gets a current-period row. When
 * a match exists, 雇保被保険者区分前 is non-empty and the acquisition date passes DateValid, an earlier
 * history row comes first. NewRow fills every column with its default, ApplyKoho copies the
 * insurance fields from the matched row, and Emit writes the dictionary in Columns order.
 * BuildTsvAsync reads both tables from SHMSTR02.DB and then calls the static BuildTsv, which also
 * accepts tables loaded elsewhere.
 */
using System.Globalization;
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>雇保基本ファイル。個人雇用保険をキー参照し有効期間を分割する。</summary>
public sealed class KjnKohoInfoExporter : ITableExporter
{
    public string LogicalTable => "個人雇保情報";
    public int Order => 103;
    private const string Db = "SHMSTR02.DB";

    /// <summary>
    /// Output order handed to TsvWriter. NewRow puts every name here into the row dictionary, so a
    /// column added here is emitted with its default unless ApplyKoho or BuildTsv sets it.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "適用開始日", "適用終了日", "雇保資格取得原因", "雇保資格取得区分",
        "雇保職種", "雇保雇用形態", "雇保被保険者区分", "雇保区分", "被保険者番号1", "被保険者番号2",
        "被保険者番号3", "管轄区分", "取得被保険者種類", "雇保取得時_所定労働時", "雇保取得時_所定労働分",
        "雇保取得時_支払態様", "雇保取得時_賃金月額", "雇保取得時_職種コード", "雇保取得時_就職経路",
        "雇保取得時_雇用期間定め", "雇保取得時_雇用期間開始", "雇保取得時_雇用期間終了", "雇保取得時_契約更新有無",
        "雇保喪失時_所定労働時", "雇保喪失時_所定労働分", "雇保喪失時_原因", "雇保喪失時_事情",
        "事業所労保SEQ",
    };

    /// <summary>
    /// Columns that default to "0" instead of "" when no insurance row matched. Names are compared
    /// ordinally, so they must match the Columns entries exactly.
    /// </summary>
    private static readonly HashSet<string> IntColumns = new(StringComparer.Ordinal)
    {
        "雇保取得時_所定労働時", "雇保取得時_所定労働分", "雇保取得時_賃金月額",
        "雇保喪失時_所定労働時", "雇保喪失時_所定労働分", "事業所労保SEQ",
    };

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var basic = await reader.ReadTableAsync(Db, "個人基本", ct);
        var koho = await reader.ReadTableAsync(Db, "個人雇用保険", ct);
        return BuildTsv(basic, koho);
    }

    public static string BuildTsv(DataTable basic, DataTable koho)
    {
        // Keys are cleaned with RemoveSpChar exactly as the 個人基本 codes are, so the lookup below
        // sees the same normalisation on both sides.
        var index = new Dictionary<(string, string), DataRow>();
        foreach (DataRow row in koho.Rows)
        {
            var key = (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード")));
            // Only the first insurance row for a key is kept. Later rows with the same office and
            // person codes are ignored.
            if (!index.ContainsKey(key)) index[key] = row;
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow b in basic.Rows)
        {
            var galleno = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "事業所コード"));
            var kjn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "個人コード"));
            // A row missing either code produces no output at all.
            if (galleno.Length == 0 || kjn.Length == 0) continue;

            var kohoKubun = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "雇用形態"));
            var kohoKubun1 = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "雇保区分"));
            var found = index.TryGetValue((galleno, kjn), out var k);
            var beforeCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "雇保被保険者区分前"));
            // Split example: with an acquisition date of 20200401, the history row covers 18000101
            // to 20200331 with the prior 区分, and the current row starts from 20200401.
            if (found && beforeCode.Length > 0 && DateValid(AccessRow.Cell(k!, "雇保資格取得年月日")))
            {
                var v = NewRow(galleno, kjn);
                v["適用開始日"] = "18000101";
                // DateValid only checks for an 8-character result. A string that fails yyyyMMdd
                // parsing makes MinusOneDay return "" as the end date.
                v["適用終了日"] = MinusOneDay(AccessRow.Cell(k!, "雇保資格取得年月日"));
                v["雇保雇用形態"] = kohoKubun; v["雇保被保険者区分"] = beforeCode; v["雇保区分"] = kohoKubun1;
                ApplyKoho(v, k!);
                Emit(writer, v);
            }

            var row = NewRow(galleno, kjn);
            // Without a match the period falls back to the open bounds 18000101 and 99999999.
            row["適用開始日"] = found ? MigrationFieldUtil.GetDateString(AccessRow.Cell(k!, "雇保資格取得年月日"), false, false) : "18000101";
            // The loss date is used only when it passes DateValid. Otherwise the period stays open
            // at 99999999.
            row["適用終了日"] = found && DateValid(AccessRow.Cell(k!, "雇保資格喪失年月日"))
                ? MigrationFieldUtil.GetDateString(AccessRow.Cell(k!, "雇保資格喪失年月日"), true, false) : "99999999";
            row["雇保雇用形態"] = kohoKubun;
            row["雇保被保険者区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "雇保被保険者区分"));
            row["雇保区分"] = kohoKubun1;
            // Without a match the insurance columns keep the NewRow defaults: "" or "0".
            if (found) ApplyKoho(row, k!);
            Emit(writer, row);
        }
        return writer.ToTsv();
    }

    private static void ApplyKoho(Dictionary<string, string> v, DataRow k)
    {
        var acquireReason = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "雇保資格取得原因"));
        // Acquisition reason "5" is written as "4". Every other value passes through unchanged.
        v["雇保資格取得原因"] = acquireReason == "5" ? "4" : acquireReason;
        v["雇保資格取得区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "雇保資格取得区分"));
        // The same source column 雇保職種新 also feeds 雇保取得時_職種コード below, but that copy goes through
        // ConvertNarrow instead of RemoveSpChar.
        v["雇保職種"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "雇保職種新"));
        v["被保険者番号1"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(k, "被保険者番号１"));
        v["被保険者番号2"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(k, "被保険者番号２"));
        v["被保険者番号3"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(k, "被保険者番号３"));
        v["管轄区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "管轄区分"));
        // Letters A, B, C and D become 01, 02, 04 and 11. Any other value, including empty,
        // becomes "".
        v["取得被保険者種類"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "取得被保険者種類")) switch
        {
            "A" => "01", "B" => "02", "C" => "04", "D" => "11", _ => "",
        };
        v["雇保取得時_所定労働時"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(k, "取得週所定労働時"));
        v["雇保取得時_所定労働分"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(k, "取得週所定労働分"));
        v["雇保取得時_支払態様"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "支払態様"));
        v["雇保取得時_賃金月額"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(k, "賃金月額"));
        v["雇保取得時_職種コード"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(k, "雇保職種新"));
        v["雇保取得時_就職経路"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "就職経路"));
        // Source value "2" maps to "1". Anything else, including an empty cell, maps to "2".
        v["雇保取得時_雇用期間定め"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "雇用期間定め")) == "2" ? "1" : "2";
        v["雇保取得時_雇用期間開始"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(k, "雇用期間開始"), false, false);
        v["雇保取得時_雇用期間終了"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(k, "雇用期間終了"), true, false);
        v["雇保取得時_契約更新有無"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "契約更新条項有無"));
        v["雇保喪失時_所定労働時"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(k, "喪失週所定労働時"));
        v["雇保喪失時_所定労働分"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(k, "喪失週所定労働分"));
        v["雇保喪失時_原因"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "雇保資格喪失原因"));
        v["雇保喪失時_事情"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "雇保資格喪失事情"));
    }

    private static Dictionary<string, string> NewRow(string galleno, string kjn)
    {
        var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
        // Seeds all columns so that Emit never has to fall back to a missing key for a known
        // column.
        foreach (var c in Columns) row[c] = IntColumns.Contains(c) ? "0" : "";
        row["事業所コード"] = galleno; row["個人コード"] = kjn;
        return row;
    }

    private static void Emit(TsvWriter writer, Dictionary<string, string> v)
        => writer.AddRow(c => v.TryGetValue(c, out var x) ? x : "");

    /// <summary>
    /// Accepts any value whose ToDateString result has length 8. Calendar validity is not checked
    /// here.
    /// </summary>
    private static bool DateValid(object? value)
        => MigrationFieldUtil.ToDateString(value).Length == 8;

    /// <summary>
    /// Example: 20200301 gives 20200229. A value that is not 8 characters or does not parse gives
    /// "".
    /// </summary>
    private static string MinusOneDay(object? value)
    {
        var s = MigrationFieldUtil.ToDateString(value);
        return s.Length == 8 && DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
            ? dt.AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture) : "";
    }
}
