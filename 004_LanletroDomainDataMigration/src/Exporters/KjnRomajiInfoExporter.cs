/*
 * Writes the romaji-name TSV, with one row for each row of the foreigner table that has both an
 * office code and a person code. BuildTsv first builds a lookup from the dependant master, keyed
 * by office, person and serial number, which gives each row its family code. It then copies name,
 * reason and related-form name fields column by column, setting some source names apart from the
 * output names. Finally it maps the resident-register flag to "1" or "0".
 */
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// T422 ローマ字氏名情報のロジックを C# に移植した正本。
/// </summary>
public sealed class KjnRomajiInfoExporter : ITableExporter
{
    /// <summary>
    /// TSV 列定義を表す読み取り専用リストです。
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事業所コード", "個人コード", "家族コード", "ローマ字氏名", "ローマ字カナ氏名",
        "漢字氏名姓", "漢字氏名名", "漢字氏名カナ姓", "漢字氏名カナ名",
        "通称名姓", "通称名名", "通称名カナ姓", "通称名カナ名",
        "理由1", "理由2", "理由3", "理由4", "理由その他", "住民票有無",
        "関連届書使用氏名_ローマ字", "関連届書使用氏名_漢字", "関連届書使用氏名_通称",
    };

    public string LogicalTable => "ローマ字氏名情報";
    public int Order => 114;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        var foreigner = await reader.ReadTableAsync("SHMSTR02.DB", "個人外国人等", ct).ConfigureAwait(false);
        var fuyo = await reader.ReadTableAsync("SHMSTR02.DB", "扶養マスター", ct).ConfigureAwait(false);
        return BuildTsv(foreigner, fuyo);
    }

    /// <summary>
    /// 6：原本 T422 列順に整形して返す（法定帳票なし）。
    /// </summary>
    public static string BuildTsv(System.Data.DataTable foreigner, System.Data.DataTable fuyo)
    {
        // The serial part of the key is normalized with ToIntString, the same way as the foreigner
        // row's 連番, so equal numbers match even when their stored text differs. If a key repeats,
        // the first dependant row wins. The stored value is the dependant number formatted as two
        // digits.
        var fuyoByKey = new Dictionary<(string Galleno, string Kjn, string Ix), string>();
        foreach (System.Data.DataRow row in fuyo.Rows)
        {
            var key = (
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード")),
                MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "連番")));
            // Unlike the foreigner rows, dependant rows are not checked for empty codes, so empty
            // keys can be stored.
            if (!fuyoByKey.ContainsKey(key))
            {
                fuyoByKey[key] = MigrationFieldUtil.ToIntFormat(AccessRow.Cell(row, "被扶養者番号"), "00");
            }
        }

        var writer = new TsvWriter(Columns);
        foreach (System.Data.DataRow src in foreigner.Rows)
        {
            var jgycode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "事業所コード"));
            var kjncode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "個人コード"));
            // Foreigner rows with an empty office or person code produce no output.
            if (jgycode.Length == 0 || kjncode.Length == 0)
            {
                continue;
            }

            var kanren = MigrationFieldUtil.ToIntString(AccessRow.Cell(src, "連番"));
            // When no dependant row has the same office, person and serial number, the family code
            // is written as empty.
            var kazoku = fuyoByKey.TryGetValue((jgycode, kjncode, kanren), out var code) ? code : "";
            var juminhyo = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "住民票有無"));

            // Every column is set to empty first. A column that is not assigned below is therefore
            // written as an empty string and never goes through the lookup fallback.
            var row = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
            foreach (var col in Columns)
            {
                row[col] = "";
            }

            row["事業所コード"] = jgycode;
            row["個人コード"] = kjncode;
            row["家族コード"] = kazoku;
            row["ローマ字氏名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "ローマ字氏名"));
            // Source and output names differ for the kana fields; for example, 氏名カナ in the source
            // becomes カナ氏名 in the output.
            row["ローマ字カナ氏名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "ローマ字氏名カナ"));
            row["漢字氏名姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "漢字氏名姓"));
            row["漢字氏名名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "漢字氏名名"));
            row["漢字氏名カナ姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "漢字氏名姓カナ"));
            row["漢字氏名カナ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "漢字氏名名カナ"));
            row["通称名姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "通称名姓"));
            row["通称名名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "通称名名"));
            row["通称名カナ姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "通称名姓カナ"));
            row["通称名カナ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "通称名名カナ"));
            // The source reason columns use full-width digits, while the output columns use ASCII
            // digits.
            row["理由1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "理由１"));
            row["理由2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "理由２"));
            row["理由3"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "理由３"));
            row["理由4"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "理由４"));
            row["理由その他"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "理由その他"));
            // Only a source value of "2" becomes "1". Every other value, including an empty one,
            // becomes "0".
            row["住民票有無"] = juminhyo == "2" ? "1" : "0";
            // The three related-form name columns are taken from source columns suffixed １, ２ and
            // ３, in that order.
            row["関連届書使用氏名_ローマ字"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "関連届書使用氏名１"));
            row["関連届書使用氏名_漢字"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "関連届書使用氏名２"));
            row["関連届書使用氏名_通称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(src, "関連届書使用氏名３"));

            writer.AddRow(c => row.TryGetValue(c, out var v) ? v : "");
        }

        return writer.ToTsv();
    }
}
