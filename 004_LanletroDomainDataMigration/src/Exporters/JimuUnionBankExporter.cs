/*
 * Builds the bank-account TSV for labour insurance unions from three SHMSTR00.DB tables: the union
 * master and the bank and branch masters. The async entry only loads the tables, and the static
 * BuildTsv holds all the logic, so tests can drive it with hand-made DataTables. The two masters
 * are first turned into lookups of clearing codes. Then each union row is fanned out into up to
 * twenty account rows, one per numbered bank slot, with the slot's codes resolved through those
 * lookups.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 「事務組合銀行口座情報.tsv」書き出し。
/// </summary>
public sealed class JimuUnionBankExporter : ITableExporter
{
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事務組合コード", "事務組合口座コード", "全銀銀行コード", "全銀支店コード",
        "銀行名称", "支店名称", "預金種別", "口座番号", "口座名義", "口座振替情報",
    };

    public string LogicalTable => "事務組合銀行口座情報";
    /// <summary>
    /// Ordering key: the union master exporter uses 50 and this one uses 51.
    /// </summary>
    public int Order => 51;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        DataTable union = await reader.ReadTableAsync(
            "SHMSTR00.DB", "労保事務組合マスター", ct);
        DataTable bankMst = await reader.ReadTableAsync(
            "SHMSTR00.DB", "銀行マスター", ct);
        DataTable branchMst = await reader.ReadTableAsync(
            "SHMSTR00.DB", "銀行支店マスター", ct);

        return BuildTsv(union, bankMst, branchMst);
    }

    /// <summary>DataTable だけから TSV を組み立てる業務ロジック本体(決定論テスト用)。</summary>
    public static string BuildTsv(DataTable union, DataTable bankMst, DataTable branchMst)
    {
        // 銀行コード → 全銀銀行コード
        var bankCodes = new Dictionary<string, string>(StringComparer.Ordinal);
        // When two master rows share a bank code, the first one kept wins and later rows are
        // ignored.
        foreach (DataRow r in bankMst.Rows)
        {
            string code = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "銀行コード"));
            if (!bankCodes.ContainsKey(code))
                bankCodes[code] = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "全銀銀行コード"), "0000");
        }

        // (銀行コード, 支店コード) → 全銀支店コード
        var branchCodes = new Dictionary<(string Bank, string Branch), string>();
        // Keyed on the bank and branch codes in the same ToIntString form the slot codes take
        // below, so lookups match; the first row for a pair wins.
        foreach (DataRow r in branchMst.Rows)
        {
            var key = (MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "銀行コード")),
                       MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "支店コード")));
            if (!branchCodes.ContainsKey(key))
                branchCodes[key] = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(r, "全銀支店コード"), "000");
        }

        var w = new TsvWriter(Columns);

        foreach (DataRow r in union.Rows)
        {
            // 事務組合コードが空の行は出力しない。
            string code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "事務組合コード"));
            if (code.Length == 0) continue;

            // Each of slots 1 to 20 holds one account, and a slot is skipped when its bank or
            // branch code reads as "0", so a union with three filled slots yields three rows.
            for (int i = 1; i <= 20; i++)
            {
                string bankCode = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "銀行コード" + i));
                string branchCode = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "支店コード" + i));

                if (bankCode == "0" || branchCode == "0") continue;

                // Slot names starting with a marker carry values that JimuUnionExporter reads as
                // spare fields (slots 1 to 3) or a corporate number (slot 20), so only the bank
                // name is blanked and the rest of the slot is still written.
                string bankName = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "銀行名" + i));
                // 先頭 1 文字が「*」「＊」「○」「〇」のいずれかなら銀行名は空とする。
                if (JimuUnionExporter.IsSharedSlotValue(bankName))
                    bankName = "";

                // A code absent from the masters leaves the out value null, which the cells below
                // turn into an empty column rather than failing.
                bankCodes.TryGetValue(bankCode, out var zenBankCode);
                branchCodes.TryGetValue((bankCode, branchCode), out var zenBranchCode);

                // The account code is the slot number in two digits; for example, slot 7 gives
                // "07".
                Dictionary<string, string> cells = new(Columns.Count, StringComparer.Ordinal)
                {
                    ["事務組合コード"] = code,
                    ["事務組合口座コード"] = i.ToString("00"),
                    ["全銀銀行コード"] = zenBankCode ?? "",
                    ["全銀支店コード"] = zenBranchCode ?? "",
                    ["銀行名称"] = bankName,
                    ["支店名称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "本支店名" + i)),
                    ["預金種別"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "種別" + i)),
                    ["口座番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "口座番号" + i)),
                    ["口座名義"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "口座名義" + i)),
                    ["口座振替情報"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "口座振替情報" + i)),
                };
                w.AddRow(c => cells.TryGetValue(c, out var v) ? v : "");
            }
        }
        return w.ToTsv();
    }
}
