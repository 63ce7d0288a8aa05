/*
 * Builds the 事業所社保情報 TSV, with one row for each 事業所基本 row whose cleaned code is non-empty. Two
 * other tables of the same database are first reduced to one row per office: for 事業所社会保険, the
 * first row with a code; for 住民税納付先, the first row whose 市町村コード is 999997. Fields from 事業所社会保険 are
 * read through local helpers that return "" when the office has no such row. The 協会けんぽ整理記号 halves
 * come from the matching 住民税納付先 row, and the remaining fields come from the basic row itself.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

// 事業所社保情報（Zero=事業所社保情報）。MMPX14.MIG Format1-事業所社保情報TBL.cs +
// MigrationFileCreator.CreateGallenoSyaFile（業務ロジック）。主元=SHMSTR01.DB 事業所基本 1行と
// 事業所社会保険・住民税納付先の事業所単位の先頭行。
public sealed class GallenoSyahoMstExporter : ITableExporter
{
    /// <summary>
    /// Aliases the master's database name so that all three tables are read from the same file.
    /// </summary>
    public const string Db = GallenoMasterExporter.DbName;
    // 協会けんぽ整理記号を持つ住民税納付先の市町村コード
    private const string JuminKyokaiKenpoCityCode = "999997";

    public string LogicalTable => "事業所社保情報";
    public int Order => 169;  // 親は事業所マスタ=10

    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード","健保組合コード","基金団体コード","業態分類コード","健保_保険者区分",
        "健保_適用年月日","厚年_適用区分","厚年_適用年月日","健保_自動採番","健保_最終番号",
        "健保_社会保険事業所整理記号_漢字","健保_社会保険事業所整理記号_カナ",
        "健保_社会保険事業所整理記号_協会けんぽ_前","健保_社会保険事業所整理記号_協会けんぽ_後",
        "健保_社会保険事業所整理記号_CSV用_数字","健保_社会保険事業所整理記号_CSV用_カナ",
        "健保_社会保険事業所番号","管轄年金事務所コード","特定適用事業所区分",
        "健組_社会保険事業所整理記号_前","健組_社会保険事業所整理記号_後","健組_編入年月日","健組_社会保険事業所番号",
        "基金_事業所整理記号_前","基金_事業所整理記号_後","基金_加入年月日","基金_事業所番号",
    };

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        DataTable kihon = await reader.ReadTableAsync(Db, "事業所基本", ct);
        DataTable syaho = await reader.ReadTableAsync(Db, "事業所社会保険", ct);
        DataTable jumin = await reader.ReadTableAsync(Db, "住民税納付先", ct);
        return BuildTsv(kihon, syaho, jumin);
    }

    public static string BuildTsv(DataTable kihon, DataTable syaho, DataTable jumin)
    {
        // 事業所社会保険 = 事業所コードありの先頭行を取る
        var syahoByCode = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow r in syaho.Rows)
        {
            string c = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            // The ContainsKey check keeps the first row per code, and rows whose code cleans to
            // empty are dropped.
            if (c.Length > 0 && !syahoByCode.ContainsKey(c)) syahoByCode[c] = r;
        }
        var juminByCode = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow r in jumin.Rows)
        {
            // 市町村コード="999997" の行だけを採り、事業所コードごとに先頭行
            if (MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "市町村コード")) != JuminKyokaiKenpoCityCode)
                continue;
            // The city-code filter runs before the code check, so a row with another city code
            // never takes the first-row slot for its office.
            string c = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            if (c.Length > 0 && !juminByCode.ContainsKey(c)) juminByCode[c] = r;
        }

        var w = new TsvWriter(Columns);
        foreach (DataRow k in kihon.Rows)
        {
            string code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "事業所コード"));
            if (code.Length == 0) continue;

            // s is null when there is no row, and each helper tests hasSyaho before the s!
            // dereference.
            bool hasSyaho = syahoByCode.TryGetValue(code, out DataRow? s);
            // 事業所社会保険の行が無い事業所は空白。
            string Uj(string col) => hasSyaho ? MigrationFieldUtil.ToDateString(AccessRow.Cell(s!, col)) : "";
            // Uk cleans and then truncates to b bytes; it is called with 4 for the 前 halves and 8
            // for the 後 halves.
            string Uk(string col, int b) => hasSyaho ? MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(s!, col)), b) : "";
            string Ul(string col) => hasSyaho ? MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(s!, col)) : "";

            string kenpoKbn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "健保適用区分"));
            // The 健保組合コード is taken only when 健保適用区分 is "2". In every other case it is "", whatever
            // 健組団体所属コード holds.
            string kumiai = kenpoKbn == "2" ? MasterCode(AccessRow.Cell(k, "健組団体所属コード")) : "";

            // 協会けんぽ整理記号の前/後は住民税納付先の指定番号/委託者コードを採用する。
            bool hasJumin = juminByCode.TryGetValue(code, out DataRow? j);
            // 前 is limited to 2 bytes and 後 to 6 after spaces are removed; both are "" when no
            // 999997 row exists.
            string sinStFd = hasJumin ? MigrationFieldUtil.ByteLeft(MigrationFieldUtil.CodeWithoutSpaces(AccessRow.Cell(j!, "指定番号")), 2) : "";
            string sinNuFd = hasJumin ? MigrationFieldUtil.ByteLeft(MigrationFieldUtil.CodeWithoutSpaces(AccessRow.Cell(j!, "委託者コード")), 6) : "";
            // 健保_社会保険事業所整理記号_漢字 = 健保都市記号の先頭6バイト。
            string kenpoKeyKan = MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "健保都市記号")), 6);

            // 健保_適用年月日 and 厚年_適用年月日 both read the same 適用年月日 cell. 健保_自動採番 is "0" only when 家族登録有無
            // is "2" and "1" otherwise, even when blank. 業態分類コード is always "".
            var v = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = code,
                ["健保組合コード"] = kumiai,
                ["基金団体コード"] = MasterCode(AccessRow.Cell(k, "基金団体所属コード")),
                ["業態分類コード"] = "",
                ["健保_保険者区分"] = kenpoKbn,
                ["健保_適用年月日"] = Uj("適用年月日"),
                ["厚年_適用区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "厚年適用区分")),
                ["厚年_適用年月日"] = Uj("適用年月日"),
                ["健保_自動採番"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "家族登録有無")) == "2" ? "0" : "1",
                ["健保_最終番号"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(k, "健保最終番号")),
                ["健保_社会保険事業所整理記号_漢字"] = kenpoKeyKan,
                ["健保_社会保険事業所整理記号_カナ"] = MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "健保かな記号")), 8),
                ["健保_社会保険事業所整理記号_協会けんぽ_前"] = sinStFd,
                ["健保_社会保険事業所整理記号_協会けんぽ_後"] = sinNuFd,
                ["健保_社会保険事業所整理記号_CSV用_数字"] = MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "群市区符号")), 2),
                ["健保_社会保険事業所整理記号_CSV用_カナ"] = MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "事業所記号")), 4),
                ["健保_社会保険事業所番号"] = Ul("事業所番号"),
                ["管轄年金事務所コード"] = MigrationFieldUtil.SearchCode(AccessRow.Cell(k, "社会保険事務所コード")),
                ["特定適用事業所区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(k, "特定適用事業所区分")),
                ["健組_社会保険事業所整理記号_前"] = Uk("健組記号前", 4),
                ["健組_社会保険事業所整理記号_後"] = Uk("健組記号後", 8),
                ["健組_編入年月日"] = Uj("健組編入年月日"),
                ["健組_社会保険事業所番号"] = Ul("健組事業所番号"),
                ["基金_事業所整理記号_前"] = Uk("基金記号前", 4),
                ["基金_事業所整理記号_後"] = Uk("基金記号後", 8),
                ["基金_加入年月日"] = Uj("基金加入年月日"),
                ["基金_事業所番号"] = Ul("基金事業所番号"),
            };

            w.AddRow(c => v.TryGetValue(c, out string? val) ? val : "");
        }
        return w.ToTsv();
    }

    // VT96("00") 空白除去→半角0のみなら空白 (MMPX14.MIG Format_x_98.cs OutTextCtrl.VT96)
    private static string MasterCode(object value)
    {
        // Blank input gives "". A value whose narrowed form is all '0', such as "00", also gives
        // "". Any other value is returned in its cleaned but not narrowed form, so "01" stays
        // "01".
        string t = MigrationFieldUtil.RemoveSpChar(value);
        if (t.Length == 0) return "";
        return MigrationFieldUtil.ConvertNarrow(t).All(ch => ch == '0') ? "" : t;
    }
}
