/*
 * Expands each 厚年基金マスター row that has a 基金団体コード into up to three 基金団体料率マスタ rows. The current block
 * is always written; the 前回 and 前前回 blocks are written only when their start date converts to a
 * non-empty string. All three share AddRate, which derives the 免除 and 合計 columns. Each row repeats
 * two flags that are read once per source row. Dec and IntVal turn unparseable cells into zero, so
 * a missing rate appears as 0 rather than failing the export.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 基金団体料率マスタ ← SHMSTR00 <c>厚年基金マスター</c>。
/// 料率ブロックは最大 3 世代（当回→前回→前前回）を縦持ち化する。
/// </summary>
public sealed class KikinOrgRateExporter : ITableExporter
{
    public string LogicalTable => "基金団体料率マスタ";
    public int Order => 167;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
        => BuildTsv(await reader.ReadTableAsync("SHMSTR00.DB", "厚年基金マスター", ct));

    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "基金団体コード", "適用開始日",
        "厚年保険料率", "厚年基金_免除_料率", "厚年基金_料率", "厚年基金_掛金率",
        "厚年基金_合計", "厚年基金_個人男_料率", "厚年基金_個人男_掛金率",
        "厚年基金_個人男_合計", "厚年基金_個人女_料率", "厚年基金_個人女_掛金率",
        "厚年基金_個人女_合計", "厚年基金_高齢者_掛金率_事業主", "厚年基金_高齢者_掛金率_個人",
        "厚年基金_賞与_料率_事業主", "厚年基金_賞与_料率_個人", "厚年基金_賞与_掛金率_事業主",
        "厚年基金_賞与_掛金率_個人", "厚年基金_賞与_高齢者_事業主", "厚年基金_賞与_高齢者_個人",
        "六五歳以上設定区分", "賞与設定区分"
    };

    public static string BuildTsv(DataTable src)
    {
        var writer = new TsvWriter(Columns);
        foreach (DataRow row in src.Rows)
        {
            var code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "基金団体コード"));
            if (code.Length == 0)
                continue;

            // Read once and passed to every generation, so all rows of one 基金団体 carry the same
            // 高齢者掛金設定有無 and 基金予備１ values.
            var kubun65 = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "高齢者掛金設定有無"));
            var kubunBonus = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "基金予備１"));

            // 当回 → 前回 → 前前回の順に出力（前回/前前回の日付が空なら出力しない）。
            AddRate(writer, code,
                MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "料率開始日付")),
                Dec(row, "厚年保険料率"), Dec(row, "厚年保険全体料率"),
                Dec(row, "厚年基金掛金合計率"), Dec(row, "厚年被保険者負担率"),
                Dec(row, "基金掛金男子負担率"), Dec(row, "厚年被保険者負担率"),
                Dec(row, "基金掛金女子負担率"), Dec(row, "高齢者事業主負担率"),
                Dec(row, "高齢者自己負担率"), Dec(row, "基金料率１"),
                Dec(row, "基金料率２"), Dec(row, "事業主特別保険料率"),
                Dec(row, "特別保険料率"), Dec(row, "賞与高齢者事業主率"),
                Dec(row, "賞与高齢者自己率"), kubun65, kubunBonus);

            // The gate is the converted date, not a rate, so a prior generation that has a date
            // but blank rates still writes a row of zeros.
            if (MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "前回料率開始日付")).Length > 0)
            {
                AddRate(writer, code,
                    MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "前回料率開始日付")),
                    Dec(row, "前回厚年保険料率"), Dec(row, "前回厚年保険全体料率"),
                    Dec(row, "前回厚年基金掛金合計率"), Dec(row, "前回厚年被保険者負担率"),
                    Dec(row, "前回基金掛金男子負担率"), Dec(row, "前回厚年被保険者負担率"),
                    Dec(row, "前回基金掛金女子負担率"), Dec(row, "前回高齢者事業主負担率"),
                    Dec(row, "前回高齢者自己負担率"), Dec(row, "基金料率３"),
                    Dec(row, "基金料率４"), Dec(row, "前回事業主特別保険料率"),
                    Dec(row, "前回特別保険料率"), Dec(row, "前回賞与高齢者事業主率"),
                    Dec(row, "前回賞与高齢者自己率"), kubun65, kubunBonus);
            }

            if (MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "前前回料率開始日付")).Length > 0)
            {
                // For 前前回, the bonus rates come from 基金予備３/４ divided by 1000, and only when their
                // integer reading is positive. A 基金予備３ of 25 gives 0.025, while zero, a negative
                // number or an unparseable value gives 0.
                var rateEmp = IntVal(row, "基金予備３") > 0
                    ? Dec(row, "基金予備３") / 1000m : 0m;
                var rateKojin = IntVal(row, "基金予備４") > 0
                    ? Dec(row, "基金予備４") / 1000m : 0m;

                AddRate(writer, code,
                    MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "前前回料率開始日付")),
                    Dec(row, "前前回厚年保険料率"), Dec(row, "前前回厚年保険全体料率"),
                    Dec(row, "前前回厚年基金掛金合計率"), Dec(row, "前前回厚年被保険者負担率"),
                    Dec(row, "前前回基金掛金男子負担率"), Dec(row, "前前回厚年被保険者負担率"),
                    Dec(row, "前前回基金掛金女子負担率"), Dec(row, "前前回高齢者事業主負担率"),
                    Dec(row, "前前回高齢者自己負担率"), rateEmp,
                    rateKojin, Dec(row, "前前回事業主特別保険料率"),
                    Dec(row, "前前回特別保険料率"), Dec(row, "前前回賞与高齢者事業主率"),
                    Dec(row, "前前回賞与高齢者自己率"), kubun65, kubunBonus);
            }
        }
        return writer.ToTsv();
    }

    /// <summary>料率 1 世代分を 1 行として追加する（値は文字列化して格納）。</summary>
    private static void AddRate(TsvWriter writer, string code, string startDate,
                                decimal konenRate, decimal kikinRate, decimal kakekin, decimal manRate, decimal manKake,
                                decimal womanRate, decimal womanKake, decimal koreiEmp, decimal koreiKojin,
                                decimal bonusRateEmp, decimal bonusRateKojin, decimal bonusKakeEmp, decimal bonusKakeKojin,
                                decimal bonusKoreiEmp, decimal bonusKoreiKojin, string kubun65, string kubunBonus)
    {
        // 免除_料率 is konenRate minus kikinRate; for example, 18.3 and 13.3 give 5.0, and the result
        // is negative if kikinRate is larger. Each 合計 column adds the 料率 and 掛金率 of its side.
        var map = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
        {
            ["基金団体コード"] = code,
            ["適用開始日"] = startDate,
            ["厚年保険料率"] = D(konenRate),
            ["厚年基金_免除_料率"] = D(konenRate - kikinRate),
            ["厚年基金_料率"] = D(kikinRate),
            ["厚年基金_掛金率"] = D(kakekin),
            ["厚年基金_合計"] = D(kikinRate + kakekin),
            ["厚年基金_個人男_料率"] = D(manRate),
            ["厚年基金_個人男_掛金率"] = D(manKake),
            ["厚年基金_個人男_合計"] = D(manRate + manKake),
            ["厚年基金_個人女_料率"] = D(womanRate),
            ["厚年基金_個人女_掛金率"] = D(womanKake),
            ["厚年基金_個人女_合計"] = D(womanRate + womanKake),
            ["厚年基金_高齢者_掛金率_事業主"] = D(koreiEmp),
            ["厚年基金_高齢者_掛金率_個人"] = D(koreiKojin),
            ["厚年基金_賞与_料率_事業主"] = D(bonusRateEmp),
            ["厚年基金_賞与_料率_個人"] = D(bonusRateKojin),
            ["厚年基金_賞与_掛金率_事業主"] = D(bonusKakeEmp),
            ["厚年基金_賞与_掛金率_個人"] = D(bonusKakeKojin),
            ["厚年基金_賞与_高齢者_事業主"] = D(bonusKoreiEmp),
            ["厚年基金_賞与_高齢者_個人"] = D(bonusKoreiKojin),
            ["六五歳以上設定区分"] = kubun65,
            ["賞与設定区分"] = kubunBonus
        };
        writer.AddRow(c => map.TryGetValue(c, out var v) ? v : "");
    }

    private static decimal Dec(DataRow row, string column)
        => decimal.TryParse(MigrationFieldUtil.ToDecimalString(AccessRow.Cell(row, column)), NumberStyles.Number,
            CultureInfo.InvariantCulture, out var v) ? v : 0m;

    /// <summary>
    /// Parses the ToIntString result with NumberStyles.Integer; failures and blanks give 0, which
    /// the caller treats as "no value".
    /// </summary>
    private static int IntVal(DataRow row, string column)
        => int.TryParse(MigrationFieldUtil.ToIntString(AccessRow.Cell(row, column)), NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var v) ? v : 0;

    /// <summary>
    /// Uses the same invariant formatting as the health-union exporter, so a decimal's scale
    /// carries through to the text.
    /// </summary>
    private static string D(decimal v) => v.ToString(CultureInfo.InvariantCulture);
}
