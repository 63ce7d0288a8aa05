/*
 * Produces sort keys as value tuples whose first element ranks a group, so element-wise tuple
 * comparison orders numeric codes, then text, then blanks.
 */
namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// Grid 列の自然順 / 空欄を後ろへ回す並べ替えキー。
/// </summary>
public static class NsSortKeys
{
    /// <summary>
    /// 自然順のキー。数値として読めるコードを先に数値順、次にそれ以外を文字列順、空欄を最後にする。
    /// </summary>
    public static object NaturalCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return (2, 0L, "");
        }
        var c = code.Trim();
        // Example: "9", "10", "A" and "" give keys of groups 0, 0, 1 and 2, sorting as 9, 10, A,
        // blank.
        return long.TryParse(c, out var n) ? (0, n, c) : (1, 0L, c);
    }

    /// <summary>文字列順で比較し、空欄を最後にするキー。</summary>
    public static object CodeNullLast(string? code)
        => string.IsNullOrWhiteSpace(code) ? (1, "") : (0, code.Trim());

    /// <summary>
    /// <c>0</c> だけの値 / 空欄を最後にする自然順のキー。
    /// </summary>
    public static object NaturalZeroLast(string? value)
        => IsZeroOrEmpty(value)
            ? (2, 0L, "")
            : NaturalCode(value);

    /// <summary>
    /// "000" counts as zero and sorts last.
    /// </summary>
    private static bool IsZeroOrEmpty(string? c)
        => string.IsNullOrWhiteSpace(c) || c.Trim().All(ch => ch == '0');
}
