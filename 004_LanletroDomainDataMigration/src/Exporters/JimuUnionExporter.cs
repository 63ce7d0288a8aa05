/*
 * Converts each row of the labour insurance union master into one row of the union master TSV,
 * skipping rows without a union code. Most columns are copies after narrowing or removal of
 * special characters, but several are derived. The address is split by byte length, and its
 * prefecture code is taken from it. The bank-name slots double as storage: slot 20 for a corporate
 * number and slots 1 to 3 for three spare fields. IsSharedSlotValue exposes the same marker
 * characters to JimuUnionBankExporter, which blanks those slot names.
 */
using System.Data;
using Lanletro.Domain.DataMigration.Shaping;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.DataMigration.Exporters;

/// <summary>
/// 「事務組合マスタ.tsv」書き出し。
/// </summary>
public sealed class JimuUnionExporter : ITableExporter
{
    public const string Db = "SHMSTR00.DB";
    public const string SourceTable = "労保事務組合マスター";

    /// <summary>
    /// Sets of leading marker characters; each is searched with Contains, so any one of its
    /// characters matches.
    /// </summary>
    private const string SpareMarkers = "*＊";
    private const string CorpNoMarkers = "○〇";

    public static readonly IReadOnlyList<string> Columns = new[]
    {
        "事務組合コード", "事務組合名称", "郵便番号", "都道府県コード",
        "住所1", "住所2", "住所3",
        "電話番号", "FAX番号",
        "代表者職名", "代表者氏名", "担当者氏名",
        "法人番号登録有無", "法人番号", "登録番号",
        "予備欄01", "予備欄02", "予備欄03",
        "振込第１期", "振込第２期", "振込第３期", "振替第１期", "振替第２期", "振替第３期",
        "口座振替選択行番号", "口座振替並び順",
    };

    public string LogicalTable => "事務組合マスタ";
    public int Order => 50;

    public async Task<string> BuildTsvAsync(IMigrationAccessReader reader, CancellationToken ct = default) =>
        BuildTsv(await reader.ReadTableAsync(Db, SourceTable, ct));

    /// <summary>DataTable だけから TSV を組み立てる業務ロジック本体(決定論テスト用)。</summary>
    public static string BuildTsv(DataTable src)
    {
        var writer = new TsvWriter(Columns);

        foreach (DataRow r in src.Rows)
        {
            // 事務組合コードが空の行は出力しない。
            string code = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "事務組合コード"));
            if (code.Length == 0) continue;

            // Split by ByteLenSplit with byte widths 50 and 40; its first two parts fill 住所1 and
            // 住所2, and 住所3 is always written empty.
            string[] addr = MigrationFieldUtil.ByteLenSplit(
                MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "住所")),
                new[] { 50, 40 }, " ");
            string bank20 = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "銀行名20"));
            // Either circle character "○" or "〇" marks a corporate number here, as in
            // IsSharedSlotValue; the rest of the bank 20 name is the number itself.
            bool isCorp = bank20.Length > 0 && CorpNoMarkers.Contains(bank20[0]);

            // With a 銀行名20 of "○1234567890123", the flag is "1" and 法人番号 is the text after the
            // marker. A lone marker gives flag "1" with an empty number, and no marker gives "0"
            // with an empty number.
            var vals = new Dictionary<string, string>(Columns.Count, StringComparer.Ordinal)
            {
                ["事務組合コード"] = code,
                ["事務組合名称"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事務組合名称")),
                ["郵便番号"] = MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "郵便番号")),
                ["都道府県コード"] = MigrationFieldUtil.PrefectureCode(
                                         MigrationFieldUtil.GetPrefectureFromAddr(AccessRow.Cell(r, "住所"))),
                ["住所1"] = addr[0],
                ["住所2"] = addr[1],
                ["住所3"] = "",
                ["電話番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(r, "電話番号")),
                ["FAX番号"] = MigrationFieldUtil.ConvertTelNo(AccessRow.Cell(r, "ＦＡＸ番号")),
                ["代表者職名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "代表者職名")),
                ["代表者氏名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "代表者氏名")),
                ["担当者氏名"] = MigrationFieldUtil.RemoveSpChar(AccessRow.Cell(r, "事務担当者氏名")),
                ["法人番号登録有無"] = isCorp ? "1" : "0",
                ["法人番号"] = isCorp && bank20.Length > 1 ? bank20[1..] : "",
                // 先頭の "T" を除いた登録番号を出力する。
                ["登録番号"] = InvoiceRegistrationNumberRules.StripTPrefix(
                                   MigrationFieldUtil.ConvertNarrow(AccessRow.Cell(r, "登録番号"))),
                ["予備欄01"] = Spare(AccessRow.Cell(r, "銀行名1")),
                ["予備欄02"] = Spare(AccessRow.Cell(r, "銀行名2")),
                ["予備欄03"] = Spare(AccessRow.Cell(r, "銀行名3")),
                ["振込第１期"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(r, "振込第１期")),
                ["振込第２期"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(r, "振込第２期")),
                ["振込第３期"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(r, "振込第３期")),
                ["振替第１期"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(r, "振替第１期")),
                ["振替第２期"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(r, "振替第２期")),
                ["振替第３期"] = MigrationFieldUtil.ToDateString(AccessRow.Cell(r, "振替第３期")),
                ["口座振替選択行番号"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "口座振替選択行番号")),
                ["口座振替並び順"] = MigrationFieldUtil.ToIntString(AccessRow.Cell(r, "口座振替並び順")),
            };
            // Each column is looked up by name, and any column missing from vals is written empty.
            writer.AddRow(c => vals.TryGetValue(c, out var v) ? v : "");
        }
        return writer.ToTsv();
    }

    /// <summary>
    /// 先頭 1 文字が予備欄マーカー(「*」「＊」)または法人番号マーカー(「○」「〇」)かを判定する。
    /// </summary>
    internal static bool IsSharedSlotValue(string? value) =>
        value is { Length: > 0 } v && (SpareMarkers.Contains(v[0]) || CorpNoMarkers.Contains(v[0]));

    /// <summary>
    /// The byte cut comes before the marker strip, so the marker counts toward the 12 bytes. "*ABC"
    /// gives "ABC", while a lone "*" stays as it is because removal needs at least two characters.
    /// </summary>
    private static string Spare(object? value)
    {
        // 12 バイトで切り詰め、2 文字以上で先頭が「*」「＊」ならその 1 文字を除く。
        string s = MigrationFieldUtil.ByteLeft(MigrationFieldUtil.RemoveSpChar(value), 12);
        return s.Length > 1 && SpareMarkers.Contains(s[0]) ? s[1..] : s;
    }
}
