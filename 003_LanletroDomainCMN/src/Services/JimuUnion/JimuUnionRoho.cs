/*
 * Defines four fixed, read-only lists of one-character row IDs, one list per column, each holding
 * nine entries, so a lookup by position must stay within 0 to 8.
 */
namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// 労保番号の4欄の行 ID（事務組合労働保険末尾区分）。各欄 9 行（末尾 0～8）で、ID は欄をまたいで重複しない:
/// 標準 "0"～"8"、拡張① "A"～"I"、拡張② "J"～"R"、拡張③ "S"～"Z","#"。
/// </summary>
public static class JimuUnionRoho
{
    public static readonly IReadOnlyList<string> StandardEndIds = ["0", "1", "2", "3", "4", "5", "6", "7", "8"];
    public static readonly IReadOnlyList<string> Ex1EndIds = ["A", "B", "C", "D", "E", "F", "G", "H", "I"];
    public static readonly IReadOnlyList<string> Ex2EndIds = ["J", "K", "L", "M", "N", "O", "P", "Q", "R"];
    public static readonly IReadOnlyList<string> Ex3EndIds = ["S", "T", "U", "V", "W", "X", "Y", "Z", "#"];
}
