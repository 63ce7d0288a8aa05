/*
 * Builds 個人家族情報 rows from 扶養マスター and marks a dependant as foreign when a row with the same key
 * exists in 個人外国人等. BuildTsvAsync reads both tables one after the other. BuildTsv first collects
 * the foreign keys into a set, then maps every dependant row that has both codes, deriving 配偶者区分
 * and 続柄コード through SpouseAndRelation.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 個人家族情報 ← SHMSTR02 <c>扶養マスター</c>＋<c>個人外国人等</c>。
/// </summary>
public sealed class KjnFamilyInfoExporter : ITableExporter
{
    public string LogicalTable => "個人家族情報";
    public int Order => 112;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var fuyo = await reader.ReadTableAsync("SHMSTR02.DB", "扶養マスター", ct);
        var foreigner = await reader.ReadTableAsync("SHMSTR02.DB", "個人外国人等", ct);
        return BuildTsv(fuyo, foreigner);
    }

    /// <summary>ヘッダー = Zero 個人家族情報 31 列（住所3/住所カナ1-3 は常に空）。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "家族コード",
        "姓", "名", "カナ姓", "カナ名",
        "生年月日", "性別", "家族区分", "配偶者区分",
        "続柄コード", "続柄名称", "続柄名称_源泉徴収票用", "所得区分",
        "居住区分", "郵便番号", "都道府県コード",
        "住所1", "住所2", "住所3",
        "住所カナ1", "住所カナ2", "住所カナ3",
        "電話番号", "備考",
        "家族手当区分", "外国籍者有無", "Zero家族SEQ",
        "Zero同期区分", "旧システム連番"
    };

    public static string BuildTsv(DataTable fuyo, DataTable foreigner)
    {
        // Keys are cleaned the same way as on the 扶養マスター side (RemoveSpChar for the codes,
        // ToIntString for 連番), and the Contains lookup below depends on that; duplicate foreign
        // rows collapse into one entry.
        var foreignSet = new HashSet<(string, string, string)>();
        foreach (DataRow row in foreigner.Rows)
        {
            foreignSet.Add((
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード")),
                MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "連番"))));
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow row in fuyo.Rows)
        {
            var gallenoCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード"));
            var kjnCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード"));
            // Rows missing either code are skipped, so foreign-set entries with blank codes never
            // match anything.
            if (gallenoCode.Length == 0 || kjnCode.Length == 0)
                continue;

            var renban = MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "連番"));
            var kazokuKbn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "家族区分"));
            var sex = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "性別"));
            var sp = SpouseAndRelation(kazokuKbn, sex);

            // Every column starts out empty, so the columns never assigned below (住所3 and 住所カナ1-3)
            // are written blank.
            var map = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
            foreach (var c in Columns)
                map[c] = "";

            map["事業所コード"] = gallenoCode;
            map["個人コード"] = kjnCode;
            map["家族コード"] = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(row, "被扶養者番号"), "00");
            map["姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "姓"));
            map["名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "名"));
            map["カナ姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "姓フリガナ"));
            map["カナ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "名フリガナ"));
            map["生年月日"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "生年月日"));
            map["性別"] = sex;
            map["家族区分"] = kazokuKbn;
            map["配偶者区分"] = sp.Spouse;
            map["続柄コード"] = sp.Relation;
            map["続柄名称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "続柄１"));
            map["続柄名称_源泉徴収票用"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "続柄２"));
            map["所得区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "所得区分"));
            map["居住区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "居住区分"));
            map["郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "郵便番号"));
            // The prefecture code is looked up from the cleaned 都道府県名 and 都道府県区分 cells joined into
            // one string.
            map["都道府県コード"] = MigrationFieldUtil.PrefectureCode(
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "都道府県名"))
                + MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "都道府県区分")));
            map["住所1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所１"));
            map["住所2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所２"));
            map["電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(row, "電話番号"));
            map["備考"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "備考"));
            map["家族手当区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "手当区分"));
            // The same converted 連番 is part of the foreign-set key and is also the value written
            // to 旧システム連番.
            map["外国籍者有無"] = foreignSet.Contains((gallenoCode, kjnCode, renban)) ? "1" : "0";
            map["Zero家族SEQ"] = "0";
            map["Zero同期区分"] = "0";
            map["旧システム連番"] = renban;

            writer.AddRow(c => map.TryGetValue(c, out var v) ? v : "");
        }
        return writer.ToTsv();
    }

    /// <summary>家族区分 + 性別 から配偶者区分/続柄コードを導出。</summary>
    private static (string Spouse, string Relation) SpouseAndRelation(string kazokuKubun, string sex)
    {
        // Only 家族区分 "1" looks at 性別: sex "1" gives ("1","00"), and any other sex gives ("2","00").
        // The other listed classes give 配偶者区分 "0" with their own 続柄 code, and any unlisted value
        // falls back to ("0","10").
        return kazokuKubun switch
        {
            "1" => (sex == "1" ? "1" : "2", "00"),
            "2" => ("0", "01"),
            "3" => ("0", "03"),
            "4" => ("0", "09"),
            "5" => ("0", "07"),
            _ => ("0", "10")
        };
    }
}
