/*
 * Builds one TSV row per office. It reads the office-basic, office-calendar and
 * health-insurance-union tables. Each row starts from the fixed BasicColumns values. Two calendar
 * entries, keyed by office code and year-month, then replace four of those values. Last, a
 * matching union row replaces the care-premium adjustment method, so it wins over the calendar.
 * Rows with a blank office code are dropped, and only the names in BasicColumns reach the output.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>事業所基本設定マスタ（1事業所=1行）。
/// 事業所基本は1レコード/事業所で固定列を写し、カレンダーを (事業所コード, 年月) で
/// 引いて多列化する:
///   年月=180001 (給与締日)      → 給与現金支払初期値設定区分, 社保_健保_介護保険料調整方法（= 労働時間28/4）
///   年月=190210 (有給帳簿基準日) → 有給_管理簿作成区分, 有給_基準日区分（= 日区分1/2）
/// 健保組合マスターが引ければ、その計算区分で社保_健保_介護保険料調整方法を上書きする。</summary>
public sealed class GallenoBasicSetExporter : ITableExporter
{
    public const string Db = "SHMSTR01.DB";
    public const string SourceTable = "事業所基本";
    public const string CalendarTable = "事業所カレンダー";
    public const string CalendarKeyColumn = "年月";
    /// <summary>
    /// Calendar year-months are normalized with ToIntString before being compared with these two
    /// keys; calendar rows with any other month are never indexed.
    /// </summary>
    public const string PayCalendarKey = "180001";      // 給与締日
    public const string PaidLeaveCalendarKey = "190210"; // 有給帳簿基準日

    /// <summary>
    /// Codes that DeriveRound returns. "1" means the rounding follows the law; "0" means a
    /// specified rounding. "0" is also compared against the round-up amount.
    /// </summary>
    public const string LegalFollowCode = "1";
    public const string LegalSiteiCode = "0";
    public const string LegacySiteiKiriageCode = "2";
    public const int LegalRoundUpSen = 51;

    /// <summary>
    /// These are defaults. The literal "0", "1" and "2" values for the cash-payment, care-premium
    /// and paid-leave ledger columns stand only when no calendar or union row replaces them in
    /// BuildTsv.
    /// </summary>
    private static readonly IReadOnlyList<ExportColumn> BasicColumns = new[]
    {
        ExportColumn.RemoveSp("事業所コード", "事業所コード"),
        ExportColumn.RemoveSp("給与計算有無", "給与処理区分"),
        ExportColumn.RemoveSp("給与体系使用区分", "給与体系使用有無"),
        ExportColumn.RemoveSp("賃金入力方法区分", "賃金入力方法"),
        ExportColumn.RemoveSp("部門使用有無", "部門コード使用有無"),
        ExportColumn.Literal("給与現金支払初期値設定区分", "0"),
        ExportColumn.RemoveSp("社保_控除月区分", "社保控除月区分"),
        ExportColumn.Custom("社保_健保_端数処理法令区分", r => KenkoRound(r).Kubun),
        ExportColumn.Custom("社保_健保_端数処理区分", r => KenkoRound(r).Shori),
        ExportColumn.Custom("社保_健保_切上額", r => KenkoRound(r).Kirage),
        ExportColumn.Literal("社保_健保_介護保険料調整方法", "0"),
        ExportColumn.Custom("社保_厚年_端数処理法令区分", r => KonenRound(r).Kubun),
        ExportColumn.Custom("社保_厚年_端数処理区分", r => KonenRound(r).Shori),
        ExportColumn.Custom("社保_厚年_切上額", r => KonenRound(r).Kirage),
        ExportColumn.RemoveSp("所得税_年末調整有無", "年末調整処理区分"),
        ExportColumn.RemoveSp("所得税_計算区分", "所得税計算区分"),
        ExportColumn.SearchCode("所得税_税務署コード", "税務署コード"),
        ExportColumn.RemoveSp("所得税_徴収義務者番号", "源泉事業所番号"),
        ExportColumn.RemoveSp("労保_端数処理区分", "労保端数処理区分"),
        ExportColumn.RemoveSp("雇保_計算区分", "雇保計算区分"),
        // 有給_管理
        ExportColumn.Custom("有給_有給管理区分", r => MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "有給管理有無")) == "0" ? "1" : "0"),
        ExportColumn.RemoveSp("有給_繰越区分", "有給残繰越有無"),
        ExportColumn.Literal("有給_管理簿作成区分", "1"),
        ExportColumn.Literal("有給_基準日区分", "2"),
        // 有給_付与
        ExportColumn.RemoveSp("有給_付与月_区分", "有給付与方法"),
        ExportColumn.IntStr("有給_付与月_開始月_事業所単位", "有給付与月度"),
        ExportColumn.RemoveSp("有給_付与月_初年度", "有給付与経過月数"),
        ExportColumn.RemoveSp("有給_付与日数_区分", "有給付与設定区分"),
        ExportColumn.DecStr("有給_付与日数_初年度", "初年度有給日数"),
        ExportColumn.DecStr("有給_付与日数_次年度増加日数", "次年度有給増加日数"),
        ExportColumn.DecStr("有給_付与日数_次次年度増加日数", "次次年度有給増加日数"),
        ExportColumn.DecStr("有給_付与日数_上限", "有給最高付与日数"),
        ExportColumn.Literal("日付入力形式", ""),
        ExportColumn.Literal("住民税指定番号", ""),
    };

    /// <summary>
    /// Header order equals BasicColumns order. An override written in BuildTsv under a name not in
    /// this list is never emitted, because rows are filled by asking for each header name.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = BasicColumns.Select(c => c.Name).ToList();

    public string LogicalTable => "事業所基本設定マスタ";
    public int Order => 41; // マッピング登場順 No.41

    /// <summary>
    /// Each of the three health-insurance columns calls this again, so the derivation runs three
    /// times per row from the same two cells.
    /// </summary>
    private static (string Kubun, string Shori, string Kirage) KenkoRound(DataRow r) =>
        DeriveRound(AccessRow.Cell(r, "社保端数処理区分"), AccessRow.Cell(r, "健保料切上額"));

    private static (string Kubun, string Shori, string Kirage) KonenRound(DataRow r) =>
        DeriveRound(AccessRow.Cell(r, "厚年端数処理区分"), AccessRow.Cell(r, "厚年料切上額"));

    /// <summary>健保/厚年端数の切り分け:
    ///   端数処理区分 空                  → 法令1 / 空 / 空          （法改正追従）
    ///   端数処理区分 "2"+切上額 0 or 51  → 法令1 / 空 / 空          （法改正追従）
    ///   端数処理区分 "2"+切上額それ以外  → 法令0 / 2 / 切上額値     （指定の切上）
    ///   端数処理区分 その他              → 法令0 / そのまま / 空    （指定のそのまま）</summary>
    public static (string Kubun, string Shori, string Kirage) DeriveRound(object? 端数処理区分, object? 切上額)
    {
        // Both inputs are normalized first, so a padded code or a numeric round-up amount compares
        // as a plain string.
        var shori = MigrationFieldUtil.RemoveSpChar(端数処理区分);
        var kirage = MigrationFieldUtil.ToIntString(切上額);
        if (shori.Length == 0)
        {
            return (LegalFollowCode, "", "");           // 空 → 法令1（法改正に従う）
        }
        if (string.Equals(shori, LegacySiteiKiriageCode, StringComparison.Ordinal))
        {
            // Examples: code "2" with amount 51 or 0 gives ("1","",""), following the law. Code
            // "2" with amount 30 gives ("0","2","30"). Code "1" gives ("0","1",""), whatever the
            // amount.
            var legalCase = string.Equals(kirage, LegalSiteiCode, StringComparison.Ordinal) ||
                            string.Equals(kirage, LegalRoundUpSen.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
            return legalCase ? (LegalFollowCode, "", "") : (LegalSiteiCode, LegacySiteiKiriageCode, kirage);
        }
        return (LegalSiteiCode, shori, "");              // その他のコード → 法令0 指定、切上額は空
    }

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        // The three tables are awaited one after another with the same token; the union table
        // comes from SHMSTR00.DB, not from Db.
        var basic = await reader.ReadTableAsync(Db, SourceTable, ct);
        var calendar = await reader.ReadTableAsync(Db, CalendarTable, ct);
        var kenpoUnion = await reader.ReadTableAsync("SHMSTR00.DB", "健保組合マスター", ct);
        return BuildTsv(basic, calendar, kenpoUnion);
    }

    /// <summary>
    /// Works only on already-loaded tables, so it needs no reader.
    /// </summary>
    public static string BuildTsv(DataTable basic, DataTable calendar, DataTable kenpoUnion)
    {
        // Both indexes are built once, before the row loop, and are shared by every office row.
        var cal = IndexCalendar(calendar);
        var kenpo = IndexKenpoUnion(kenpoUnion);
        var writer = new TsvWriter(Columns);
        foreach (DataRow r in basic.Rows)
        {
            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            // An office with no code produces no output row at all.
            if (code.Length == 0)
            {
                continue;
            }

            var values = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
            foreach (var col in BasicColumns)
            {
                values[col.Name] = col.Get(r);
            }

            // The pay-closing calendar row replaces the cash-payment default with 労働時間28 and the
            // care-premium method with 労働時間4.
            if (cal.TryGetValue((code, PayCalendarKey), out var pay))
            {
                values["給与現金支払初期値設定区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(pay, "労働時間28"));
                values["社保_健保_介護保険料調整方法"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(pay, "労働時間4"));
            }
            // The paid-leave base-date row replaces the ledger and base-date defaults with 日区分1
            // and 日区分2.
            if (cal.TryGetValue((code, PaidLeaveCalendarKey), out var paid))
            {
                values["有給_管理簿作成区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(paid, "日区分1"));
                values["有給_基準日区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(paid, "日区分2"));
            }
            var kenpoGroup = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健組団体所属コード"));
            // Runs after the calendar step, so a found union's 計算区分 replaces even a
            // calendar-supplied value. A blank or unmatched group code leaves the earlier value.
            if (kenpoGroup.Length > 0 && kenpo.TryGetValue(kenpoGroup, out var union))
            {
                values["社保_健保_介護保険料調整方法"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(union, "計算区分"));
            }

            // Any header name not found in the dictionary is written as an empty string.
            writer.AddRow(c => values.TryGetValue(c, out var v) ? v : "");
        }
        return writer.ToTsv();
    }

    /// <summary>健保組合マスターを健保組合コードで引く索引。事業所の団体所属コードで引き当てる。</summary>
    private static Dictionary<string, DataRow> IndexKenpoUnion(DataTable kenpoUnion)
    {
        var map = new Dictionary<string, DataRow>(StringComparer.Ordinal);
        foreach (DataRow r in kenpoUnion.Rows)
        {
            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健保組合コード"));
            if (code.Length > 0)
            {
                // With duplicate union codes, the first row is kept and later ones are ignored.
                map.TryAdd(code, r);
            }
        }
        return map;
    }

    private static Dictionary<(string Code, string Key), DataRow> IndexCalendar(DataTable calendar)
    {
        // Tuple keys compare their strings by default equality, which is ordinal and
        // case-sensitive.
        var map = new Dictionary<(string, string), DataRow>();
        foreach (DataRow r in calendar.Rows)
        {
            var code = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            if (code.Length == 0)
            {
                continue;
            }
            // The year-month is normalized as an integer string, so a numeric or padded 180001
            // still matches PayCalendarKey, as far as ToIntString yields plain digits.
            var key = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, CalendarKeyColumn));
            if (key != PayCalendarKey && key != PaidLeaveCalendarKey)
            {
                continue;
            }
            // With duplicate (office, month) pairs, the first row wins.
            map.TryAdd((code, key), r);
        }
        return map;
    }
}
