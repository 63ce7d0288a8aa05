/*
 * Expands each labour insurance union master row into several rows of the union labour insurance
 * TSV, each holding an insurance number split into four parts plus a suffix and a setting kind.
 * Three sources feed it in turn. Numbered insurance numbers 0 to 8 give kind "0" with the digit as
 * suffix. Nonzero declared premiums 0 to 8, padded to eleven digits, give kind "1" with suffixes A
 * to I. Bank-name slots 18 and 19 give kinds "2" and "3" when they hold ten digits that are not
 * all zero, each producing a common row plus nine branch rows. AddRow builds every row, and Mid
 * does the one-based slicing.
 */
using System.Data;
using System.Globalization;
using Lanletro.Domain.DataMigration.Shaping;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 「事務組合労働保険情報.tsv」書き出し。
/// </summary>
public sealed class JimuUnionRohoExporter : ITableExporter
{
    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事務組合コード", "事務組合労働保険末尾区分", "事務組合労働保険設定区分",
        "労保番号1", "労保番号2", "労保番号3", "労保番号4",
        "労保最終枝番号", "保険料延納回数", "保険料支払口座", "申告済保険料",
    };

    /// <summary>申告済保険料 0～8 に対応する末尾区分。</summary>
    private static readonly string[] ExtDeclaredSuffix = { "A", "B", "C", "D", "E", "F", "G", "H", "I" };
    /// <summary>
    /// Suffixes for the nine branch rows of the slot 18 block, which follow its common "@" row;
    /// ExtBank19Suffix serves slot 19 after its "$" row.
    /// </summary>
    private static readonly string[] ExtBank18Suffix = { "J", "K", "L", "M", "N", "O", "P", "Q", "R" };
    private static readonly string[] ExtBank19Suffix = { "S", "T", "U", "V", "W", "X", "Y", "Z", "#" };

    public string LogicalTable => "事務組合労働保険情報";
    public int Order => 52;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default) =>
        BuildTsv(await reader.ReadTableAsync("SHMSTR00.DB", "労保事務組合マスター", ct));

    /// <summary>DataTable だけから TSV を組み立てる業務ロジック本体(決定論テスト用)。</summary>
    public static string BuildTsv(DataTable src)
    {
        var w = new TsvWriter(Columns);

        foreach (DataRow r in src.Rows)
        {
            string code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "事務組合コード"));
            if (code.Length == 0) continue;

            // ---- 労働保険番号0～8 ----
            for (int i = 0; i <= 8; i++)
            {
                string number = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "労働保険番号" + i));

                // 11 桁かつ全桁 0 でない番号のみ出力する。
                if (number.Length != 11 || number == "00000000000") continue;

                // The 11 digits split 2, 1, 2, 6: "12345678901" gives "12", "3", "45" and
                // "678901".
                AddRow(w, code,
                    suffix: i.ToString(CultureInfo.InvariantCulture),
                    settei: "0",
                    num1: Mid(number, 1, 2),
                    num2: Mid(number, 3, 1),
                    num3: Mid(number, 4, 2),
                    num4: Mid(number, 6, 6),
                    lastBranch: MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "最終枝番号" + i)),
                    deferCount: MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "保険料延納回数" + i)),
                    payAccount: MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "保険料支払口座" + i)),
                    declared: "0");
            }

            // ---- 末尾区分A～I(申告済保険料が 0 以外なら書き出し) ----
            for (int i = 0; i <= 8; i++)
            {
                // ToLong truncates decimals and maps unparsable or out-of-range values to 0, so
                // those slots are skipped like a true zero.
                long num = ToLong(AccessRow.Cell(r, "申告済保険料" + i));
                if (num == 0) continue;

                // A premium of 123 pads to "00000000123" and splits into "00", "0", "00" and
                // "000123". The premium goes into the number columns, while 申告済保険料 itself is
                // written as "0".
                string padded = num.ToString("00000000000", CultureInfo.InvariantCulture);
                AddRow(w, code,
                    suffix: ExtDeclaredSuffix[i],
                    settei: "1",
                    num1: Mid(padded, 1, 2),
                    num2: Mid(padded, 3, 1),
                    num3: Mid(padded, 4, 2),
                    num4: Mid(padded, 6, 6),
                    lastBranch: "0", deferCount: "0", payAccount: "", declared: "0");
            }

            // ---- 末尾区分J～R(銀行名18)/S～#(銀行名19) ──────────────────────────
            ExpandBankBlock(w, code,
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "銀行名18")),
                "@", ExtBank18Suffix, "2");
            ExpandBankBlock(w, code,
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "銀行名19")),
                "$", ExtBank19Suffix, "3");
        }
        return w.ToTsv();
    }

    /// <summary>
    /// The ten digits split 2, 1, 2, 5. The common row carries the five-digit tail, and each branch
    /// row appends its index as a sixth digit, so "1234567890" gives "67890" and then "678900" to
    /// "678908", ten rows in all.
    /// </summary>
    private static void ExpandBankBlock(TsvWriter writer, string code,
        string bankNum, string commonSuffix, string[] suffixChars, string settei)
    {
        // 10 桁かつ全桁 0 でない場合のみ展開する。
        if (bankNum.Length != 10 || bankNum == "0000000000") return;

        string num1 = Mid(bankNum, 1, 2);
        string num2 = Mid(bankNum, 3, 1);
        string num3 = Mid(bankNum, 4, 2);
        string num4 = Mid(bankNum, 6, 5);

        // 共通部分の行
        AddRow(writer, code, commonSuffix, settei, num1, num2, num3, num4, "0", "0", "", "0");

        // 枝番 0～8 の行
        for (int i = 0; i <= 8; i++)
        {
            AddRow(writer, code, suffixChars[i], settei,
                num1, num2, num3,
                num4 + i.ToString(CultureInfo.InvariantCulture),
                "0", "0", "", "0");
        }
    }

    /// <summary>
    /// Every row in this file goes through here; the strings are positional, so swapping two
    /// arguments still compiles but writes them into the wrong columns.
    /// </summary>
    private static void AddRow(TsvWriter writer, string code, string suffix, string settei,
        string num1, string num2, string num3, string num4,
        string lastBranch, string deferCount, string payAccount, string declared)
    {
        var vals = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
        {
            ["事務組合コード"] = code,
            ["事務組合労働保険末尾区分"] = suffix,
            ["事務組合労働保険設定区分"] = settei,
            ["労保番号1"] = num1,
            ["労保番号2"] = num2,
            ["労保番号3"] = num3,
            ["労保番号4"] = num4,
            ["労保最終枝番号"] = lastBranch,
            ["保険料延納回数"] = deferCount,
            ["保険料支払口座"] = payAccount,
            ["申告済保険料"] = declared,
        };
        writer.AddRow(c => vals.TryGetValue(c, out var v) ? v : "");
    }

    /// <summary>VB の Mid 相当: (string, start (1 始まり), length)。範囲外は空文字。</summary>
    private static string Mid(string s, int start1, int len)
    {
        // Mid("12345", 4, 5) gives "45" because take is clamped to what remains, and Mid("12", 3,
        // 1) gives "" since the start lies past the end.
        if (string.IsNullOrEmpty(s) || start1 < 1 || len <= 0) return "";
        int si = start1 - 1;
        if (si >= s.Length) return "";
        int take = Math.Min(len, s.Length - si);
        return s.Substring(si, take);
    }

    /// <summary>
    /// 半角化した値を整数に変換する。小数は切り捨て、変換できなければ 0。
    /// </summary>
    private static long ToLong(object? value)
    {
        string s = MigrationFieldUtil.ConvertNarrow(value);
        if (s.Length == 0) return 0;
        // "12.9" fails the integer parse, passes the decimal parse and truncates to 12; "-3.7"
        // gives -3.
        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v)) return v;
        if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d))
        {
            // Values outside the long range give 0, as unparsable ones do.
            var t = decimal.Truncate(d);
            return t >= long.MinValue && t <= long.MaxValue ? (long)t : 0;
        }
        return 0;
    }
}
