/*
 * Expands the re-employment history rows of the SHMSTR11.DB save table into one output line per
 * row. Each row carries two comma-separated blocks, the current data in データ1 and the previous data
 * in データ2. BuildTsv filters rows by marker, number and codes, splits both blocks and lets
 * FillBlock map the same 24 positional items into the plain columns and into the "変更前"-prefixed
 * columns. BuildColumns derives the header from BlockColumns, so the two field initializers depend
 * on their order in the file.
 */
using System.Globalization;
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>個人再雇用履歴取込ファイル。
/// SHMSTR11.DB.個人保存テーブル（識別コード='SAIKOYO' かつ 番号≠0）の
/// データ1（再雇用後）とデータ2（変更前）を ',' で分割し、2 ブロックに展開する。
/// ・事業所コードか個人コードが空の行は出力しない。
/// ・どちらのデータも 24 項目未満なら出力しない。
/// ・所定労働コードは両ブロックとも固定値「01」。</summary>
public sealed class KjnReEmplHistExporter : ITableExporter
{
    /// <summary>
    /// Unlike the master exporter, the database name here is private.
    /// </summary>
    private const string SaveDb = "SHMSTR11.DB";

    // 個人保存テーブルの再雇用履歴を表す識別コード。
    private const string IdMarker = "SAIKOYO";

    // ブロック共通の項目（所定労働コードを除く）。
    private static readonly string[] BlockColumns =
    [
        "再雇用年月日", "入社年月日", "退職年月日",
        "健保加入区分", "健保資格取得年月日", "健保資格喪失年月日",
        "厚年加入区分", "厚年資格取得年月日", "厚年資格喪失年月日",
        "社保資格取得時_賃金", "社保資格取得時_現物", "社保資格取得時_賞与",
        "健保標準報酬月額", "厚年標準報酬月額",
        "社保改訂理由", "社保適用年月日",
        "給与区分", "基本給", "所定区分",
        "日所定労働時間数", "月所定労働日数", "月所定労働時間数",
    ];

    /// <summary>ファイル列順（再雇用後ブロック、変更前ブロック、所定労働コード 2 列）。</summary>
    public static readonly IReadOnlyList<string> Columns = BuildColumns();

    /// <summary>
    /// Produces 2 + 22 + 22 + 2 = 48 columns. It runs during static initialization and reads
    /// BlockColumns, so BlockColumns must stay declared above Columns, or it would still be null
    /// here.
    /// </summary>
    private static IReadOnlyList<string> BuildColumns()
    {
        var list = new List<string> { "事業所コード", "個人コード" };
        list.AddRange(BlockColumns);
        list.AddRange(BlockColumns.Select(c => "変更前" + c));
        list.Add("所定労働コード");
        list.Add("変更前所定労働コード");
        return list;
    }

    /// <inheritdoc/>
    public string LogicalTable => "個人再雇用履歴";

    /// <inheritdoc/>
    public int Order => 116;

    /// <inheritdoc/>
    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        // Only the save table is needed. BuildTsv can also be called directly with a prepared
        // DataTable.
        var save = await reader.ReadTableAsync(SaveDb, "個人保存テーブル", ct);
        return BuildTsv(save);
    }

    /// <summary>個人保存テーブルから個人再雇用履歴取込ファイル本文を組み立てる（純粋変換・試験用に公開）。</summary>
    public static string BuildTsv(DataTable save)
    {
        var tsv = new TsvWriter(Columns);
        foreach (DataRow row in save.Rows)
        {
            // Rows whose number normalizes to "0" are dropped. Any other result, including a blank
            // one, passes.
            if (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "識別コード")) != IdMarker
                || MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "番号")) == "0")
            {
                continue;
            }

            var jCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード"));
            var kCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード"));
            // Unlike the master export, an empty person code also skips the row.
            if (jCode.Length == 0 || kCode.Length == 0)
            {
                continue;
            }

            // An empty data cell splits into a one-element array, which counts as fewer than 24
            // items.
            var current = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "データ1")).Split(',');
            var previous = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "データ2")).Split(',');

            // どちらのブロックも 24 項目未満なら出力しない。
            if (current.Length < 24 && previous.Length < 24)
            {
                // A row is kept if at least one block has 24 or more items. The short block is
                // still filled, with At supplying "" for missing positions.
                continue;
            }

            var cells = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
            foreach (var h in Columns)
            {
                cells[h] = "";
            }

            cells["事業所コード"] = jCode;
            cells["個人コード"] = kCode;
            // The empty prefix targets the plain column names. "変更前" targets the names
            // BuildColumns generated with that prefix.
            FillBlock(cells, "", current);
            FillBlock(cells, "変更前", previous);
            // Both fixed values are written regardless of the block contents.
            cells["所定労働コード"] = "01";
            cells["変更前所定労働コード"] = "01";

            tsv.AddRow(c => cells.TryGetValue(c, out var v) ? v : "");
        }

        return tsv.ToTsv();
    }

    /// <summary>',' 分割済みのブロックを列名（接頭辞付き）へ展開する。</summary>
    private static void FillBlock(Dictionary<string, string> cells, string prefix, string[] data)
    {
        // Source positions do not follow output column order; for example, position 3 is 入社年月日 but
        // position 1 is 健保加入区分. Items after position 23 are ignored.
        cells[prefix + "再雇用年月日"] = MigrationFieldUtil.ToDateString(At(data, 0));
        cells[prefix + "健保加入区分"] = MigrationFieldUtil.RemoveSpChar(At(data, 1));
        cells[prefix + "厚年加入区分"] = MigrationFieldUtil.RemoveSpChar(At(data, 2));
        cells[prefix + "入社年月日"] = MigrationFieldUtil.ToDateString(At(data, 3));
        cells[prefix + "健保資格取得年月日"] = MigrationFieldUtil.ToDateString(At(data, 4));
        cells[prefix + "厚年資格取得年月日"] = MigrationFieldUtil.ToDateString(At(data, 5));
        cells[prefix + "退職年月日"] = MigrationFieldUtil.ToDateString(At(data, 6));
        cells[prefix + "健保資格喪失年月日"] = MigrationFieldUtil.ToDateString(At(data, 7));
        cells[prefix + "厚年資格喪失年月日"] = MigrationFieldUtil.ToDateString(At(data, 8));
        cells[prefix + "社保資格取得時_賃金"] = MigrationFieldUtil.ToIntString(At(data, 9));
        cells[prefix + "社保資格取得時_現物"] = MigrationFieldUtil.ToIntString(At(data, 10));
        cells[prefix + "社保資格取得時_賞与"] = MigrationFieldUtil.ToIntString(At(data, 11));
        cells[prefix + "健保標準報酬月額"] = MigrationFieldUtil.ToIntString(At(data, 12));
        cells[prefix + "厚年標準報酬月額"] = MigrationFieldUtil.ToIntString(At(data, 13));
        cells[prefix + "社保適用年月日"] = MigrationFieldUtil.ToDateString(At(data, 14));
        cells[prefix + "社保改訂理由"] = MigrationFieldUtil.RemoveSpChar(At(data, 15));
        cells[prefix + "給与区分"] = MigrationFieldUtil.RemoveSpChar(At(data, 16));
        cells[prefix + "基本給"] = MigrationFieldUtil.ToIntString(At(data, 17));
        cells[prefix + "所定区分"] = MigrationFieldUtil.RemoveSpChar(At(data, 18));
        // Positions 19 and 20 are combined into minutes. Because HourMinute always returns a
        // number, this column is never blank, even for a missing block.
        cells[prefix + "日所定労働時間数"] = HourMinute(At(data, 19), At(data, 20));
        cells[prefix + "月所定労働日数"] = MigrationFieldUtil.ToDecimalString(At(data, 21));
        cells[prefix + "月所定労働時間数"] = HourMinute(At(data, 22), At(data, 23));
    }

    /// <summary>時・分を分単位の合計へ換算する。</summary>
    private static string HourMinute(string hour, string minute) =>
        (IntOf(hour) * 60 + IntOf(minute)).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns 0 whenever the ToIntString result does not parse, so blank or non-numeric parts
    /// count as zero.
    /// </summary>
    private static int IntOf(string s) =>
        int.TryParse(MigrationFieldUtil.ToIntString(s), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)
            ? v
            : 0;

    /// <summary>
    /// Indexes past the end of a short split yield "" instead of throwing.
    /// </summary>
    private static string At(string[] data, int index) => index >= data.Length ? "" : data[index];
}
