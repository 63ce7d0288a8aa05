/*
 * Converts each health insurance union master row that has a code into one row of the health union
 * master TSV. Address, prefecture and phone fields use the same calls as the labour union export.
 * The care premium adjustment method comes from the first character of 健組予備３: a leading "3" maps
 * to "1", and an empty or unlisted start maps to "2". The ten union-specific items are filled from
 * the comma-separated 健組予備１ and 健組予備２ through FillSpare. The insurer kind is fixed at "2", and the
 * insurer number and memo are empty.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 「健保組合マスタ.tsv」書き出し。
/// </summary>
public sealed class KenpoUnionExporter : ITableExporter
{
    public const string Db = "SHMSTR00.DB";
    public const string SourceTable = "健保組合マスター";

    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "健保組合コード", "健保組合名称", "保険者区分", "保険者番号",
        "都道府県コード", "郵便番号", "住所1", "住所2", "住所3", "電話番号", "FAX番号",
        "健組介護保険料調整方法", "健組調整保険料調整方法",
        "健組固有項目01", "健組固有項目02", "健組固有項目03", "健組固有項目04", "健組固有項目05",
        "健組固有項目06", "健組固有項目07", "健組固有項目08", "健組固有項目09", "健組固有項目10",
        "メモ",
    };

    public string LogicalTable => "健保組合マスタ";
    public int Order => 53;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default) =>
        BuildTsv(await reader.ReadTableAsync(Db, SourceTable, ct));

    /// <summary>DataTable だけから TSV を組み立てる業務ロジック本体(決定論テスト用)。</summary>
    public static string BuildTsv(DataTable src)
    {
        var w = new TsvWriter(Columns);

        foreach (DataRow r in src.Rows)
        {
            string code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "健保組合コード"));
            if (code.Length == 0) continue;

            // This is the same byte split as JimuUnionExporter, widths 50 and 40, with only the
            // first two parts used.
            string[] addr = MigrationFieldUtil.ByteLenSplit(
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "住所")), new[] { 50, 40 }, " ");

            // 介護保険料調整方法を健組予備３の先頭 1 文字から導出する。
            string kubun = MigrationFieldUtil.Left(
                               MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健組予備３")), 1) switch
            {
                "2" => "0",
                "3" => "1",
                "4" => "2",
                "5" => "3",
                _ => "2",   // それ以外は「2」
            };

            // Pre-filled with "" so that items FillSpare does not reach, at least 06 to 10, are
            // written empty rather than null.
            var koyu = new string[10];
            for (int i = 0; i < koyu.Length; i++) koyu[i] = "";
            // 健組予備１ feeds items 01 to 04 and 健組予備２ feeds items 05 and 06; for example, "a,b,c,d,e"
            // in 健組予備１ fills 01 to 04 with a to d and drops e.
            FillSpare(koyu, 0, 4, AccessRow.Cell(r, "健組予備１"));
            FillSpare(koyu, 4, 2, AccessRow.Cell(r, "健組予備２"));

            var vals = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["健保組合コード"] = code,
                ["健保組合名称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "健保組合名称")),
                ["保険者区分"] = "2",
                ["保険者番号"] = "",
                ["都道府県コード"] = MigrationFieldUtil.PrefectureCode(
                                         MigrationFieldUtil.GetPrefectureFromAddr(AccessRow.Cell(r, "住所"))),
                ["郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "郵便番号")),
                ["住所1"] = addr[0],
                ["住所2"] = addr[1],
                ["住所3"] = "",
                ["電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(r, "電話番号")),
                ["FAX番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(r, "ＦＡＸ番号")),
                ["健組介護保険料調整方法"] = kubun,
                ["健組調整保険料調整方法"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "計算区分")),
                ["健組固有項目01"] = koyu[0],
                ["健組固有項目02"] = koyu[1],
                ["健組固有項目03"] = koyu[2],
                ["健組固有項目04"] = koyu[3],
                ["健組固有項目05"] = koyu[4],
                ["健組固有項目06"] = koyu[5],
                ["健組固有項目07"] = koyu[6],
                ["健組固有項目08"] = koyu[7],
                ["健組固有項目09"] = koyu[8],
                ["健組固有項目10"] = koyu[9],
                ["メモ"] = "",
            };
            w.AddRow(c => vals.TryGetValue(c, out var v) ? v : "");
        }
        return w.ToTsv();
    }

    /// <summary>格納値に "," 区切りで複数項目が入り得るため分割して koyu へ束ねる。</summary>
    private static void FillSpare(string[] koyu, int start, int count, object? value)
    {
        // An empty value returns early and leaves its items as they were, and fewer parts than
        // count fill only the leading items. Each part is cleaned again after the split, since the
        // whole-string cleanup ran before it.
        string s = MigrationFieldUtil.RemoveSpChar(value);
        if (s.Length == 0) return;
        string[] parts = s.Split(',');
        for (int i = 0; i < parts.Length && i < count; i++)
            koyu[start + i] = MigrationFieldUtil.RemoveSpChar(parts[i]);
    }
}
