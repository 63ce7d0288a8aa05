/*
 * Builds the 厚年 TSV by looking up each 個人基本 person in a 個人社会保険 index from
 * PersonSyahoJoin.IndexByPersonKey. A person with both codes present gets a current-period row. A
 * history row comes first when a match exists, 厚年適用区分前 is non-empty and the acquisition date
 * passes IsDbDate. Pension numbers and fund fields come from 個人基本 and repeat on both rows, while
 * dates, acquisition class and loss reason come from the matched row. AddRow turns the values into
 * a dictionary and writes it in Columns order.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>厚年基本ファイル。個人社会保険をキー参照し有効期間を分割する。</summary>
public sealed class KjnKonenInfoExporter : ITableExporter
{
    public string LogicalTable => "個人厚年情報";
    public int Order => 161;

    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "適用開始日", "適用終了日", "厚年加入区分", "厚年資格取得区分",
        "基礎年金番号1", "基礎年金番号2", "厚年基金記号", "厚年基金番号", "厚年資格喪失原因",
    };

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var kihon = await reader.ReadTableAsync("SHMSTR02.DB", "個人基本", ct);
        var syaho = await reader.ReadTableAsync("SHMSTR02.DB", "個人社会保険", ct);
        return BuildTsv(kihon, syaho);
    }

    public static string BuildTsv(DataTable kihon, DataTable syaho)
    {
        // Looked up below with (事業所コード, 個人コード) tuples cleaned by RemoveSpChar.
        var index = PersonSyahoJoin.IndexByPersonKey(syaho);

        var writer = new TsvWriter(Columns);
        foreach (DataRow r in kihon.Rows)
        {
            var galleno = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            var kjn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "個人コード"));
            if (galleno.Length == 0 || kjn.Length == 0) continue;

            var kihonNum1 = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "基礎年金番号１"));
            var kihonNum2 = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "基礎年金番号２"));
            // The fund symbol goes through ByteLeft with 4 here. The fund number goes through
            // ByteLeft with 6 at each AddRow call.
            var kikinKigo = MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "厚年基金記号")), 4);
            var kikinNo = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "厚年基金番号"));

            var exists = index.TryGetValue((galleno!, kjn!), out var s);
            var beforeKubun = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "厚年適用区分前"));
            if (exists && beforeKubun.Length > 0 && SyahoDateUtil.IsDbDate(AccessRow.Cell(s!, "厚年資格取得年月日")))
            {
                // The history start stays 18000101 unless the first acquisition date is a DB date
                // that differs from the current acquisition date. Example: a first date of
                // 20150401 and a current date of 20200401 give a history start of 20150401.
                var rireki = "18000101";
                if (SyahoDateUtil.IsDbDate(AccessRow.Cell(s!, "厚年最初資格取得日"))
                    && MigrationFieldUtil.ToDateString(AccessRow.Cell(s!, "厚年最初資格取得日"))
                       != MigrationFieldUtil.ToDateString(AccessRow.Cell(s!, "厚年資格取得年月日")))
                    rireki = MigrationFieldUtil.GetDateString(AccessRow.Cell(s!, "厚年最初資格取得日"), false, false);
                // The history row uses 厚年適用区分前 as 厚年加入区分, but it still takes 厚年資格取得区分 and 厚年資格喪失原因
                // from the matched row.
                AddRow(writer, galleno!, kjn!, rireki, SyahoDateUtil.PrevDay(AccessRow.Cell(s!, "厚年資格取得年月日")), beforeKubun,
                    MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(s!, "厚年資格取得区分")),
                    kihonNum1, kihonNum2, kikinKigo, MigrationFieldUtil.ByteLeft(kikinNo, 6),
                    MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(s!, "厚年資格喪失原因")));
            }

            // Defaults for a person with no 個人社会保険 row: an open period and empty acquisition class
            // and loss reason.
            var start = "18000101"; var end = "99999999";
            var shutoku = ""; var lossReason = "";
            if (exists)
            {
                start = MigrationFieldUtil.GetDateString(AccessRow.Cell(s!, "厚年資格取得年月日"), false, false);
                // The loss date is used only when IsDbDate accepts it. Otherwise the end stays
                // 99999999.
                end = SyahoDateUtil.IsDbDate(AccessRow.Cell(s!, "厚年資格喪失年月日"))
                    ? MigrationFieldUtil.GetDateString(AccessRow.Cell(s!, "厚年資格喪失年月日"), true, false) : "99999999";
                shutoku = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(s!, "厚年資格取得区分"));
                lossReason = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(s!, "厚年資格喪失原因"));
            }
            // The current row takes 厚年加入区分 from 個人基本's 厚年適用区分.
            AddRow(writer, galleno!, kjn!, start, end,
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "厚年適用区分")), shutoku,
                kihonNum1, kihonNum2, kikinKigo, MigrationFieldUtil.ByteLeft(kikinNo, 6), lossReason);
        }
        return writer.ToTsv();
    }

    /// <summary>
    /// Parameters follow Columns order after the two codes. Any column missing from the dictionary
    /// would be written as "".
    /// </summary>
    private static void AddRow(TsvWriter writer, string galleno, string code, string startDate, string endDate,
        string kubun, string shutoku, string nenkin1, string nenkin2, string kikinKigo, string kikinNo, string lossReason)
    {
        var v = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
        {
            ["事業所コード"] = galleno,
            ["個人コード"] = code,
            ["適用開始日"] = startDate,
            ["適用終了日"] = endDate,
            ["厚年加入区分"] = kubun,
            ["厚年資格取得区分"] = shutoku,
            ["基礎年金番号1"] = nenkin1,
            ["基礎年金番号2"] = nenkin2,
            ["厚年基金記号"] = kikinKigo,
            ["厚年基金番号"] = kikinNo,
            ["厚年資格喪失原因"] = lossReason,
        };
        writer.AddRow(c => v.TryGetValue(c, out var x) ? x : "");
    }
}
