/*
 * Builds the transaction-bank TSV from 取引銀行 in SHMSTR01.DB. It fills the zengin bank and branch
 * codes from the bank master and branch master in SHMSTR00.DB. Both masters are indexed first by
 * integer-normalised codes, and each bank row then looks them up. A missing entry leaves the code
 * blank instead of failing.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 取引銀行マスタ。取引銀行＋SHMSTR00 の銀行マスター・銀行支店マスター
/// から合成（全銀コード・全銀支店コードは銀行/支店マスターから補完、補完不能はブランク）。
/// </summary>
public sealed class TransBankExporter : ITableExporter
{
    /// <summary>出力列。</summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード",
        "取引銀行コード",
        "全銀コード",
        "全銀支店コード",
        "預金種別",
        "口座番号",
        "口座名義",
        "口座名義カナ",
        "FB会社コード",
    };

    /// <summary>銀行マスター・銀行支店マスターを持つ DB ファイル名。</summary>
    public const string SrMstDb = "SHMSTR00.DB";

    /// <inheritdoc />
    public string LogicalTable => "取引銀行マスタ";

    /// <inheritdoc />
    public int Order => 35;

    /// <inheritdoc />
    public async Task<string> BuildTsvAsync(
        IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var bank = await reader.ReadTableAsync("SHMSTR01.DB", "取引銀行", ct);
        var bankMst = await reader.ReadTableAsync(SrMstDb, "銀行マスター", ct);
        var branchMst = await reader.ReadTableAsync(SrMstDb, "銀行支店マスター", ct);
        return BuildTsv(bank, bankMst, branchMst);
    }

    /// <summary>
    /// 取引銀行・銀行マスター・銀行支店マスターから TSV を組み立てる。
    /// </summary>
    public static string BuildTsv(DataTable bank, DataTable bankMst, DataTable branchMst)
    {
        // Maps the internal bank code to the zengin bank code, keeping the first master row for
        // each code. The value uses the format 0000, so 5 becomes 0005.
        var zenginByBank = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (DataRow row in bankMst.Rows)
        {
            var bankCode = MigrationFieldUtil.ToIntString(row.Cell("銀行コード"));
            if (!zenginByBank.ContainsKey(bankCode))
            {
                zenginByBank[bankCode] = MigrationFieldUtil.ToIntFormat(row.Cell("全銀銀行コード"), "0000");
            }
        }

        // Branches are keyed by the pair of bank and branch, so a branch code matches only within
        // its own bank. The tuple key uses the default value equality.
        var zenginByBranch = new Dictionary<(string Bank, string Branch), string>();
        foreach (DataRow row in branchMst.Rows)
        {
            var key = (
                MigrationFieldUtil.ToIntString(row.Cell("銀行コード")),
                MigrationFieldUtil.ToIntString(row.Cell("支店コード")));
            if (!zenginByBranch.ContainsKey(key))
            {
                // Zengin branch codes use the format 000, so 12 becomes 012.
                zenginByBranch[key] = MigrationFieldUtil.ToIntFormat(row.Cell("全銀支店コード"), "000");
            }
        }

        var writer = new TsvWriter(Columns);
        foreach (DataRow row in bank.Rows)
        {
            var jigyouCode = MigrationFieldUtil.RemoveSpChar(row.Cell("事業所コード"));
            if (jigyouCode.Length == 0)
            {
                continue;
            }

            // Both codes are normalised with ToIntString, as the master keys are, so the two
            // lookups line up.
            var bankCode = MigrationFieldUtil.ToIntString(row.Cell("銀行コード"));
            var branchCode = MigrationFieldUtil.ToIntString(row.Cell("支店コード"));
            var values = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事業所コード"] = jigyouCode,
                ["取引銀行コード"] = MigrationFieldUtil.ToIntFormat(row.Cell("事業所銀行番号"), "00"),
                ["全銀コード"] = zenginByBank.TryGetValue(bankCode, out var zengin) ? zengin : "",
                ["全銀支店コード"] = zenginByBranch.TryGetValue((bankCode, branchCode), out var zenginBranch)
                    ? zenginBranch
                    : "",
                ["預金種別"] = MigrationFieldUtil.RemoveSpChar(row.Cell("預金種別")),
                ["口座番号"] = MigrationFieldUtil.ConvertNarrow(row.Cell("口座番号")),
                ["口座名義"] = MigrationFieldUtil.RemoveSpChar(row.Cell("口座名義")),
                ["口座名義カナ"] = MigrationFieldUtil.RemoveSpChar(row.Cell("口座名義カナ")),
                ["FB会社コード"] = MigrationFieldUtil.CodeWithoutSpaces(row.Cell("ＦＢ会社コード")),
            };
            writer.AddRow(c => values.TryGetValue(c, out var value) ? value : "");
        }

        return writer.ToTsv();
    }
}
