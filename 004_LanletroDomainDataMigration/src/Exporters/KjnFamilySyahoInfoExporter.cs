/*
 * Converts each row of the dependant master table in SHMSTR02.DB into one TSV line of personal
 * family social-insurance data. BuildTsvAsync only reads the table and passes it to BuildTsv,
 * which can also be called directly with a DataTable. A row is skipped unless its office and
 * personal codes are both non-empty after RemoveSpChar. Otherwise every output column is filled
 * from source cells through MigrationFieldUtil helpers. HaitouReason and HigaitouReason turn the
 * health-insurance start and loss reasons into numbered codes, using lookup lists chosen by
 * whether 家族区分 is "1".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 個人家族社保情報。元の ACCESS テーブルは <c>扶養マスター</c>（SHMSTR02.DB）。
/// 健保開始/失効事由を、家族区分に従って該当/非該当事由コードに変換。
/// </summary>
public sealed class KjnFamilySyahoInfoExporter : ITableExporter
{
    public string LogicalTable => "個人家族社保情報";
    public int Order => 164;

    /// <summary>列名（出力順）</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード","個人コード","家族コード","適用開始日","適用終了日","収入額","被扶養者該当有無",
        "被扶養者該当事由","被扶養者該当事由_その他","被扶養者非該当事由","被扶養者非該当事由_その他",
        "基礎年金番号1","基礎年金番号2","厚年資格喪失年月日",
        "海外特例区分","海外特例該当日","海外特例該当理由","海外特例該当理由_その他",
        "海外特例非該当日","海外特例非該当理由","海外特例非該当理由_その他","海外特例非該当転入日",
        "国内協力者区分","国内協力者郵便番号","国内協力者住所1","国内協力者住所2","国内協力者住所3",
        "国内協力者電話番号区分","国内協力者電話番号","国内協力者氏名","国内協力者続柄",
    };

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
        => BuildTsv(await reader.ReadTableAsync("SHMSTR02.DB", "扶養マスター", ct));

    public static string BuildTsv(DataTable fuyo)
    {
        // The writer is built from Columns, and AddRow later asks for one value per column name,
        // so the row values below are keyed by those same names.
        var tsv = new TsvWriter(Columns);
        foreach (DataRow r in fuyo.Rows)
        {
            var gallenoCd = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事業所コード"));
            var kjnCd = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "個人コード"));
            // Rows missing either key are dropped without any record, rather than being written
            // with blank keys.
            if (gallenoCd.Length == 0 || kjnCd.Length == 0) continue;

            // Only the exact value "1" selects the spouse reason lists; any other value, including
            // empty, uses the non-spouse lists.
            bool isSpouse = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "家族区分")) == "1";
            var (haitouCd, haitouText) = HaitouReason(isSpouse, MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健保開始事由")));
            var (higaitouCd, higaitouText) = HigaitouReason(isSpouse, MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健保失効事由")));

            // Keys must match Columns exactly under ordinal comparison. A misspelt key does not
            // throw; it leaves that column empty through the fallback in AddRow.
            var rec = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = gallenoCd,
                ["個人コード"] = kjnCd,
                ["家族コード"] = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "被扶養者番号"), "00"),
                ["適用開始日"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(r, "健保適用開始日付"), endDate: false, blank: false),
                ["適用終了日"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(r, "健保失効日付"), endDate: true, blank: false),
                ["収入額"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "前年度所得金額")),
                ["被扶養者該当有無"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健保適用有無")),
                ["被扶養者該当事由"] = haitouCd,
                ["被扶養者該当事由_その他"] = haitouText,
                ["被扶養者非該当事由"] = higaitouCd,
                ["被扶養者非該当事由_その他"] = higaitouText,
                ["基礎年金番号1"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "基礎年金番号１")),
                ["基礎年金番号2"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "基礎年金番号２")),
                ["厚年資格喪失年月日"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(r, "資格喪失年月日"), endDate: false, blank: true),
                ["海外特例区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "海外特例区分")),
                ["海外特例該当日"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(r, "海外特例該当日"), endDate: false, blank: true),
                ["海外特例該当理由"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "海外特例該当理由")),
                ["海外特例該当理由_その他"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "海外特例該当理由名称")),
                ["海外特例非該当日"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(r, "海外特例非該当日"), endDate: false, blank: true),
                ["海外特例非該当理由"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "海外特例非該当理由")),
                ["海外特例非該当理由_その他"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "海外特例非該当理由名称")),
                ["海外特例非該当転入日"] = MigrationFieldUtil.GetDateString(AccessRow.Cell(r, "海外特例非該当転入日"), endDate: false, blank: true),
                ["国内協力者区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "国内協力者区分")),
                ["国内協力者郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "国内協力者郵便番号")),
                ["国内協力者住所1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "国内協力者住所１")),
                ["国内協力者住所2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "国内協力者住所２")),
                ["国内協力者住所3"] = "",
                ["国内協力者電話番号区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "国内協力者電話番号区分")),
                ["国内協力者電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(r, "国内協力者電話番号")),
                ["国内協力者氏名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "国内協力者氏名")),
                ["国内協力者続柄"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "国内協力者続柄")),
            };
            // Any column name with no key in rec is written as an empty string.
            tsv.AddRow(c => rec.TryGetValue(c, out var v) ? v : "");
        }
        return tsv.ToTsv();
    }

    /// <summary>健保開始事由 → (事由コード, その他テキスト)。</summary>
    private static (string Code, string Text) HaitouReason(bool isSpouse, string jiyu)
    {
        // An empty reason means none was recorded, so both the code and the free-text part stay
        // blank.
        if (jiyu.Length == 0) return ("", "");
        string[] sp = SpouseReasons, ch = ChildReasons;
        int idx = System.Array.IndexOf(isSpouse ? sp : ch, jiyu);
        // A listed reason maps to its 1-based position, so spouse "婚姻" gives "2" and child "出生"
        // gives "1". Anything unlisted becomes code "5" with the original text kept for the その他
        // column, e.g. a child with "婚姻" gives ("5", "婚姻").
        return idx >= 0 ? ((idx + 1).ToString(), "") : ("5", jiyu);
    }

    /// <summary>健保失効事由 → (事由コード, その他テキスト)。</summary>
    private static (string Code, string Text) HigaitouReason(bool isSpouse, string jiyu)
    {
        if (jiyu.Length == 0) return ("", "");
        // The spouse loss list is built as a local array on each call, unlike the other lists,
        // which are static fields.
        string[] sp = { "死亡", "離婚", "就職・収入増加", "75歳到達", "障害認定" };
        string[] ch = ChildLossReasons;
        int idx = System.Array.IndexOf(isSpouse ? sp : ch, jiyu);
        // The fallback here is "6" rather than "5". For example, spouse "離婚" gives "2", child "就職"
        // gives "2", and "75歳到達" gives "4" for both.
        return idx >= 0 ? ((idx + 1).ToString(), "") : ("6", jiyu);
    }

    // 配偶者/非配偶者で添字の意味が異なる事由リスト
    private static readonly string[] SpouseReasons = { "配偶者の就職", "婚姻", "離職", "収入減少" };
    /// <summary>
    /// The same word can sit at different positions: "離職" becomes code "3" for a spouse but "2"
    /// otherwise, so reordering any of these arrays changes the exported codes.
    /// </summary>
    private static readonly string[] ChildReasons = { "出生", "離職", "収入減", "同居" };
    private static readonly string[] ChildLossReasons = { "死亡", "就職", "収入増加", "75歳到達", "障害認定" };
}
