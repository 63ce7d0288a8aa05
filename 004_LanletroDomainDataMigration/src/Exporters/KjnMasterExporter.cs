/*
 * Builds the person-master import text from three source tables: the person basic table and the
 * social insurance table in SHMSTR02.DB, and the save table in SHMSTR11.DB. BuildTsvAsync only
 * reads the three tables and passes them to the static BuildTsv, which does the whole conversion
 * with no further reads. BuildTsv first indexes the first-acquisition pension dates and the
 * resident-register rows of the save table by office code plus person code. It then walks the
 * basic rows in table order, fills one cell per column and looks up both indexes with the same
 * trimmed key. Basic rows with an empty office code produce no output line.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>個人マスタ取込ファイル。
/// SHMSTR02.DB.個人基本 を主に、SHMSTR02.DB.個人社会保険（厚生年金最初取得日）と
/// SHMSTR11.DB.個人保存テーブル（住民票住所）を事業所コード＋個人コードで突合する。
/// 事業所コード空の行は **スキップ（continue）** する。</summary>
public sealed class KjnMasterExporter : ITableExporter
{
    /// <summary>
    /// Holds both the basic table and the social insurance table, so both reads in BuildTsvAsync
    /// use this one name.
    /// </summary>
    public const string KjnDb = "SHMSTR02.DB";

    public const string SaveDb = "SHMSTR11.DB";

    // 個人保存テーブルの住民票住所を表す識別コード・番号。
    private const string JuminhyoMarker = "JUMINHYO_JUSHO";

    /// <summary>
    /// Compared with the ToIntString result, not with the raw cell, so the match depends on how
    /// ToIntString normalizes the stored number.
    /// </summary>
    private const string JuminhyoNumber = "1";

    /// <inheritdoc/>
    public string LogicalTable => "個人マスタ";

    /// <inheritdoc/>
    public int Order => 100;

    /// <summary>ファイル列順。値を設定しない列は空のまま出力する。</summary>
    public static readonly IReadOnlyList<string> Columns =
    [
        "事業所コード", "個人コード", "姓", "名", "カナ姓", "カナ名", "ミドル名", "ミドルカナ名",
        "ＦＤ姓", "ＦＤ名", "旧姓", "旧名", "旧カナ姓", "旧カナ名",
        "性別", "生年月日", "郵便番号", "都道府県コード", "住所1", "住所2", "住所3",
        "住所カナ1", "住所カナ2", "住所カナ3", "電話番号", "メールアドレス",
        "市町村コード", "処理コード", "配偶者有無", "被扶養者有無", "外国籍者有無",
        "所定労働コード", "所定区分", "日所定労働時間数", "月所定労働日数", "月所定労働時間数",
        "体系グループコード", "部門コード", "部門内連番", "役職コード", "資格コード", "住居コード",
        "住民票郵便番号", "住民票都道府県コード", "住民票住所1", "住民票住所2", "住民票住所3",
        "住民票住所カナ1", "住民票住所カナ2", "住民票住所カナ3",
        "住民税納付先コード", "住民税納付先適用月度", "住民税指定番号", "住民税受給者番号", "住民税個人番号",
        "厚生年金最初取得日", "備考", "現住所別有無",
        "勤怠システム個人キー", "Zero個人SEQ", "Zero同期区分",
    ];

    /// <inheritdoc/>
    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default)
    {
        // The three tables are awaited one after another, and all of them are fully loaded before
        // any conversion starts.
        var basic = await reader.ReadTableAsync(KjnDb, "個人基本", ct);
        var save = await reader.ReadTableAsync(SaveDb, "個人保存テーブル", ct);
        var syaho = await reader.ReadTableAsync(KjnDb, "個人社会保険", ct);
        return BuildTsv(basic, save, syaho);
    }

    /// <summary>3 テーブルから個人マスタ取込ファイル本文を組み立てる（純粋変換・試験用に公開）。</summary>
    public static string BuildTsv(DataTable basic, DataTable save, DataTable syaho)
    {
        // 個人社会保険（事業所コード＋個人コード → 厚生年金最初取得日）
        var shakaiHokenDate = new Dictionary<(string Galleno, string Kjn), string>();
        // Keys are built with the same RemoveSpChar calls as the basic-row keys, which lets the
        // later TryGetValue match. If the two ever differ, no date is ever found.
        foreach (DataRow row in syaho.Rows)
        {
            var key = (
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード")));
            // Table order decides duplicates. The first row wins even when its date converts to an
            // empty string, because that empty value is still stored under the key.
            if (shakaiHokenDate.ContainsKey(key))
            {
                continue; // 最初の 1 行を採用
            }

            shakaiHokenDate[key] =
                MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "厚年最初資格取得日"));
        }

        // 個人保存テーブル（識別コード='JUMINHYO_JUSHO' AND 番号=1）
        var juminhyo = new Dictionary<(string Galleno, string Kjn), DataRow>();
        foreach (DataRow row in save.Rows)
        {
            // A row is used only when both the marker and the number match. A mismatch in either
            // one skips it.
            if (MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "識別コード")) != JuminhyoMarker
                || MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "番号")) != JuminhyoNumber)
            {
                continue;
            }

            var key = (
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード")),
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード")));
            // As with the pension dates, the first matching row per key is kept and later
            // duplicates are ignored.
            if (!juminhyo.ContainsKey(key))
            {
                juminhyo[key] = row;
            }
        }

        // The writer receives Columns, so the column set and order here must match the keys used
        // for the cells below.
        var tsv = new TsvWriter(Columns);
        foreach (DataRow row in basic.Rows)
        {
            var gallenoCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "事業所コード"));
            // Only the office code is checked below. A row with an empty person code is still
            // written, and its key (office, "") can still match entries in both indexes.
            var kjnCode = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "個人コード"));

            // 事業所コードが空の行は出力しない。
            if (gallenoCode.Length == 0)
            {
                continue;
            }

            // 全列を空文字で初期化し、値を持つ列だけ上書きする。
            var cells = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal);
            foreach (var h in Columns)
            {
                cells[h] = "";
            }

            // Keys must equal a Columns entry exactly (ordinal comparison). A misspelled key would
            // add an extra entry that AddRow never asks for, and the intended column would stay
            // empty.
            cells["事業所コード"] = gallenoCode;
            cells["個人コード"] = kjnCode;
            cells["姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "姓"));
            cells["名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "名"));
            // Output and source names differ here. The kana columns come from the furigana fields.
            cells["カナ姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "姓フリガナ"));
            cells["カナ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "名フリガナ"));
            cells["ＦＤ姓"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "ＦＤ姓"));
            cells["ＦＤ名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "ＦＤ名"));
            cells["性別"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "性別"));
            cells["生年月日"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(row, "生年月日"));
            cells["郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "郵便番号"));
            // The prefecture code is derived from the prefecture name column, not copied from a
            // stored code.
            cells["都道府県コード"] = MigrationFieldUtil.PrefectureCode(AccessRow.Cell(row, "都道府県名"));
            cells["住所1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所１"));
            cells["住所2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所２"));
            cells["住所カナ1"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所１フリガナ"));
            cells["住所カナ2"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "住所２フリガナ"));
            cells["電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(row, "電話番号"));
            cells["メールアドレス"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "メールアドレス"));
            cells["市町村コード"] = MigrationFieldUtil.SearchCode(AccessRow.Cell(row, "市町村コード"));
            cells["処理コード"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "処理コード"));
            cells["配偶者有無"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "配偶者有無"));
            cells["被扶養者有無"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "被扶養者有無"));
            // 介護保険対象区分が B または D なら '1'、他は '0'。
            var careKbn = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "介護保険対象区分"));
            cells["外国籍者有無"] = careKbn is "B" or "D" ? "1" : "0";
            // 所定労働コードは固定値 "01"。
            cells["所定労働コード"] = "01";
            cells["所定区分"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "所定区分"));
            cells["日所定労働時間数"] =
                MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "日所定労働時間数"));
            cells["月所定労働日数"] =
                MigrationFieldUtil.ToDecimalString(AccessRow.Cell(row, "月所定労働日数"));
            cells["月所定労働時間数"] =
                MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "月所定労働時間数"));
            // 給与体系コード → 体系グループコード（2 桁）。
            cells["体系グループコード"] =
                MigrationFieldUtil.ToIntFormat(AccessRow.Cell(row, "給与体系コード"), "00");
            cells["部門コード"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "部門コード"));
            cells["部門内連番"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "部門内連番"));
            cells["勤怠システム個人キー"] =
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "勤怠システム個人キー"));
            cells["Zero個人SEQ"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(row, "Zero個人SEQ"));
            // Always written as "0", whatever the source holds.
            cells["Zero同期区分"] = "0";
            // The output names differ from the sources: 役職コード comes from 職位コード and 住居コード from
            // 住居区分.
            cells["役職コード"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "職位コード"));
            cells["資格コード"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "資格コード"));
            cells["住居コード"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "住居区分"));

            // 市町村コード２が 9 桁なら下 5 桁を納付先コード、先頭 4 桁に "20" を
            // 付けたものを適用月度として出力する。
            var jushoCode2 = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(row, "市町村コード２"));
            // The length test uses the RemoveSpChar value, while the slice uses the ConvertNarrow
            // value. For example, "123456789" gives 納付先コード "56789" and 適用月度 "20"+"1234" =
            // "201234". Any other length leaves both columns empty.
            if (jushoCode2.Length == 9)
            {
                var m2 = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(row, "市町村コード２"));
                // Takes the last five characters of the narrowed value, or the whole value if it
                // is shorter than five.
                cells["住民税納付先コード"] = m2.Length >= 5 ? m2[^5..] : m2;
                cells["住民税納付先適用月度"] = "20" + MigrationFieldUtil.Left(jushoCode2, 4);
            }

            // 住民票情報（SHMSTR11.DB.個人保存テーブル）
            cells["現住所別有無"] = "0";
            // When no register row exists, 現住所別有無 stays "0" and all 住民票 columns stay empty.
            if (juminhyo.TryGetValue((gallenoCode, kjnCode), out var jRow))
            {
                // Set to "1" whenever a register row exists, even if its data fields are blank.
                cells["現住所別有無"] = "1";

                // データ1 は ',' 区切り 4 項目のときだけ郵便番号・都道府県コードを採る。
                var parts = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(jRow, "データ1"))
                    .Split(',');
                // With "a,b,c,d", the postal code is "a" and the prefecture code comes from
                // "b"+"c". An empty cell splits into one element, so it fills neither column.
                if (parts.Length == 4)
                {
                    cells["住民票郵便番号"] = parts[0];
                    cells["住民票都道府県コード"] = MigrationFieldUtil.PrefectureCode(parts[1] + parts[2]);
                }

                // 住所は 50 バイトずつ 2 分割する。
                var addr = MigrationFieldUtil.ByteLenSplit(
                    MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(jRow, "データ2")),
                    [50, 50],
                    " ");
                // Only two pieces are used, so the 住民票住所3 and 住民票住所カナ3 columns are never filled.
                cells["住民票住所1"] = addr[0];
                cells["住民票住所2"] = addr[1];

                var addrKana = MigrationFieldUtil.ByteLenSplit(
                    MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(jRow, "データ3")),
                    [50, 50],
                    " ");
                cells["住民票住所カナ1"] = addrKana[0];
                cells["住民票住所カナ2"] = addrKana[1];
            }

            // 個人社会保険の厚年最初資格取得日。
            if (shakaiHokenDate.TryGetValue((gallenoCode, kjnCode), out var shzDate))
            {
                // Without a matching social insurance row, the pension date column keeps its empty
                // default.
                cells["厚生年金最初取得日"] = shzDate;
            }

            // Every column was pre-filled above, so the "" fallback only matters if Columns and
            // cells ever drift apart.
            tsv.AddRow(c => cells.TryGetValue(c, out var v) ? v : "");
        }

        // The text is produced once, after every basic row has been visited.
        return tsv.ToTsv();
    }
}
