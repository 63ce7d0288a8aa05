/*
 * Builds the 事業所マスタ TSV from three tables of SHMSTR01.DB, with one output row for each 事業所基本 row
 * whose cleaned 事業所コード is non-empty. 事業所台帳 and 事業所所定労働 rows are first indexed by the same cleaned
 * code, so each basic row can find its partner rows in one lookup. Each row's values are gathered
 * in a dictionary keyed by output column name. TsvWriter then pulls them in Columns order, and any
 * name not set becomes "". A matching ledger row fills the representative's home fields. A
 * matching 所定労働 row decides 事業形態区分 and 法人番号.
 */
namespace Lanletro.Domain.DataMigration.Exporters;

using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Lanletro.Domain.DataMigration.Shaping;

// 事業所情報TBL（Zero=事業所マスタ）。MMPX14.MIG Format1-事業所情報TBL.cs +
// MigrationFileCreator.CreateGallenoMstFile（業務ロジック）。主元=SHMSTR01.DB 事業所基本/台帳/所定労働。
public sealed class GallenoMasterExporter : ITableExporter
{
    /// <summary>
    /// Public so that the other office exporters can read their tables from this same database by
    /// pointing at this constant.
    /// </summary>
    public const string DbName = "SHMSTR01.DB";
    public string LogicalTable => "事業所マスタ";
    public int Order => 10;

    /// <summary>
    /// Fixes the output column order. Keys written into v must match these names exactly, because
    /// lookup is ordinal. A key missing from this list is never written.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード","事業所名称","事業所カナ名","事業所略称","事業所カナ略称","事業開始年月日",
        "事業形態区分","法人番号","郵便番号","都道府県コード","住所1","住所2","住所3","住所カナ1",
        "住所カナ2","住所カナ3","電話番号","FAX番号","代表者氏名","代表者カナ名","代表者職名",
        "代表者郵便番号","代表者都道府県コード","代表者住所1","代表者住所2","代表者住所3",
        "代表者住所1カナ","代表者住所2カナ","代表者住所3カナ","代表者電話番号","代表者携帯電話番号",
        "代表者FAX番号","代表者メールアドレス","処理コード","地区コード","産業分類コード","決算月",
        "メモ","Zeroシステム連携区分","Zero同期区分","代表者生年月日","Zero事業所SEQ",
    };

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        // The three reads run one after another, and the first exception or cancellation stops the
        // build before any TSV is produced.
        DataTable basic = await reader.ReadTableAsync(DbName, "事業所基本", ct);
        DataTable ledger = await reader.ReadTableAsync(DbName, "事業所台帳", ct);
        DataTable syotei = await reader.ReadTableAsync(DbName, "事業所所定労働", ct);
        return BuildTsv(basic, ledger, syotei);
    }

    /// <summary>
    /// Static and free of I/O, so it can be driven with hand-built DataTables. ledger and syotei
    /// are only used through the two indexes.
    /// </summary>
    public static string BuildTsv(DataTable basic, DataTable ledger, DataTable syotei)
    {
        Dictionary<string, DataRow> byCode = IndexByCode(ledger);
        Dictionary<string, DataRow> syoteiByCode = IndexSyotei(syotei);

        var w = new TsvWriter(Columns);
        foreach (DataRow b in basic.Rows)
        {
            // The code is cleaned exactly as in IndexByCode and IndexSyotei; without that, codes
            // that differ only in removed characters would fail to join.
            string code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "事業所コード"));
            // Basic rows without a usable code produce no output row at all.
            if (code.Length == 0) continue;

            var v = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
            v["事業所コード"] = code;
            v["事業所名称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "事業所名称"));
            v["事業所カナ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "名称フリガナ"));
            v["事業所略称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "事業所略称"));
            v["事業所カナ略称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "ソート用カナ名称"));
            v["郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(b, "郵便番号"));
            // The prefecture code is looked up from 都道府県名 and 都道府県区分 joined into one string after
            // each is cleaned.
            v["都道府県コード"] = MigrationFieldUtil.PrefectureCode(
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "都道府県名"))
                + MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "都道府県区分")));
            v["住所1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "住所１"));
            v["住所2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "住所２"));
            v["住所3"] = "";
            v["住所カナ1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "住所１フリガナ"));
            v["住所カナ2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "住所２フリガナ"));
            v["住所カナ3"] = "";
            v["電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(b, "電話番号"));
            v["FAX番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(b, "FAX番号"));
            v["代表者氏名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "代表者氏名"));
            v["代表者カナ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "代表者氏名フリガナ"));
            v["代表者職名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "代表者職名"));
            // 事業開始年月日は 未移行=未登録原則値。
            v["事業開始年月日"] = "";
            v["処理コード"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(b, "処理コード１"));
            v["地区コード"] = MigrationFieldUtil.ConvertNarrowAlnum(AccessRow.Cell(b, "処理コード２"));
            v["産業分類コード"] = MigrationFieldUtil.ConvertNarrowAlnum(AccessRow.Cell(b, "産業分類コード"));
            v["決算月"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(b, "決算月"));
            v["メモ"] = "";
            v["Zeroシステム連携区分"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(b, "Zeroシステム連携区分"));
            v["Zero同期区分"] = "0";
            // ToInt yields 0 for empty or unparseable input, so a blank Zero事業所SEQ is written as
            // "0", not "".
            v["Zero事業所SEQ"] = ToIntString(AccessRow.Cell(b, "Zero事業所SEQ"));

            // 既定の代表者自宅住所（台帳無し時の MIG 初期値）
            v["代表者郵便番号"] = "";
            v["代表者都道府県コード"] = "";
            v["代表者住所1"] = "";
            v["代表者住所2"] = "";
            v["代表者住所3"] = "";
            v["代表者住所1カナ"] = "";
            v["代表者住所2カナ"] = "";
            v["代表者住所3カナ"] = "";
            v["代表者電話番号"] = "";
            v["代表者携帯電話番号"] = "";
            v["代表者FAX番号"] = "";
            v["代表者メールアドレス"] = "";
            v["代表者生年月日"] = "";

            // The lookup uses the first ledger row stored for this code. 代表者住所3, the kana address
            // fields and 代表者メールアドレス stay "" even when a row is found.
            if (byCode.TryGetValue(code, out DataRow? l))
            {
                // The prefecture is taken from the raw cell, but it is stripped only from the
                // front of the cleaned address, with an ordinal match. If pref is P and addr is P
                // followed by a rest, only the rest is split; if pref is empty or not a prefix,
                // the whole address is split.
                string addr = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(l, "代表者自宅住所"));
                string pref = MigrationFieldUtil.GetPrefectureFromAddr(AccessRow.Cell(l, "代表者自宅住所"));
                // Only split[0] and split[1] are read, so this call must return at least two
                // pieces for the widths { 50, 50 }.
                string[] split = MigrationFieldUtil.ByteLenSplit(
                    pref.Length > 0 && addr.StartsWith(pref, StringComparison.Ordinal) ? addr.Substring(pref.Length) : addr,
                    new[] { 50, 50 }, " ");
                v["代表者郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(l, "代表者自宅郵便番号"));
                v["代表者都道府県コード"] = MigrationFieldUtil.PrefectureCode(pref);
                v["代表者住所1"] = split[0];
                v["代表者住所2"] = split[1];
                v["代表者電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(l, "代表者自宅電話番号"));
                v["代表者携帯電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(l, "代表者携帯電話番号"));
                v["代表者FAX番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(l, "代表者自宅ＦＡＸ番号"));
                v["代表者生年月日"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(l, "代表者生年月日"));
            }

            // Reset before the lookup so that offices without a 所定労働 row, or with a 月日数 other than
            // 1 or 2, export both fields as "".
            v["事業形態区分"] = "";
            v["法人番号"] = "";
            if (syoteiByCode.TryGetValue(code, out DataRow? sy))
            {
                // When 月日数 is 1, 事業形態区分 becomes "2" and 法人番号 becomes the 13-digit form of 月間労働日数.
                // When it is 2, only 事業形態区分 becomes "1". An unparseable value counts as 0 and sets
                // nothing.
                int day = ToInt(AccessRow.Cell(sy, "月日数"));
                if (day == 1) { v["事業形態区分"] = "2"; v["法人番号"] = ToDecimal13(AccessRow.Cell(sy, "月間労働日数")); }
                else if (day == 2) { v["事業形態区分"] = "1"; }
            }

            // Called once per column name. The fallback "" covers any column this method never
            // assigned.
            w.AddRow(c => v.TryGetValue(c, out string? val) ? val : "");
        }

        return w.ToTsv();
    }

    private static Dictionary<string, DataRow> IndexByCode(DataTable table)
    {
        var map = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow r in table.Rows)
        {
            string code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            // TryAdd keeps the first row seen for each code and ignores later duplicates silently.
            // Rows whose code cleans to empty are never indexed.
            if (code.Length > 0) map.TryAdd(code, r);
        }
        return map;
    }

    private static Dictionary<string, DataRow> IndexSyotei(DataTable table)
    {
        var map = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow r in table.Rows)
        {
            string code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            if (code.Length == 0) continue;
            // Only rows whose cleaned 年月 passes SyoteiPseudoKey.IsPseudo are indexed. The first
            // such row per code wins, and all other 年月 rows are ignored.
            if (!SyoteiPseudoKey.IsPseudo(MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "年月")))) continue;
            map.TryAdd(code, r);
        }
        return map;
    }

    /// <summary>
    /// Parsing uses the invariant culture after narrowing. Empty, non-numeric or out-of-range input
    /// yields 0 rather than throwing.
    /// </summary>
    private static int ToInt(object value) =>
        int.TryParse(MigrationFieldUtil.ConvertNarrow(value), NumberStyles.Integer,
            CultureInfo.InvariantCulture, out int n) ? n : 0;

    private static string ToIntString(object value) => ToInt(value).ToString(CultureInfo.InvariantCulture);

    private static string ToDecimal13(object value)
    {
        // ItemToDecimal().GetString("0000000000000")
        decimal n = decimal.TryParse(MigrationFieldUtil.ConvertNarrow(value),
            NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) ? d : 0m;
        // The custom format pads to at least 13 digits and rounds away any fraction: 12 gives
        // "0000000000012" and 12.5 gives "0000000000013". Unparseable input gives thirteen zeros,
        // and longer integers are not cut.
        return n.ToString("0000000000000", CultureInfo.InvariantCulture);
    }
}
