/*
 * Builds sub-window titles by joining non-blank segments with a full-width bar. Entity forms one
 * segment from a code and names separated by spaces. Office picks the office window's context or
 * the selected office. Detail and Search feed their segments into Join.
 */
using Lanletro.Shared.Context;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// サブウィンドウのタイトルを組み立てる。部分は「 ｜ 」で区切り、空の部分は飛ばす。
/// 例: 取引銀行詳細 ｜ 000123 〇〇商事 ｜ 0001 〇〇銀行 本店
/// </summary>
public static class SubWindowTitle
{
    private const string Separator = " ｜ ";

    /// <summary>「{コード} {名称}…」の部分。すべて空なら null。</summary>
    public static string? Entity(object? code, params string?[] names)
    {
        // The code comes first, and null or whitespace-only parts are dropped. Example:
        // Entity(123, "X", null) gives "123 X".
        var parts = names.Prepend(code?.ToString()).Where(p => !string.IsNullOrWhiteSpace(p));
        var text = string.Join(" ", parts);
        // Returns null rather than an empty string; Join drops blank parts either way.
        return text.Length == 0 ? null : text;
    }

    /// <summary>詳細画面: 画面名 ｜ 事業所 ｜ 対象レコード。</summary>
    public static string Detail(string title, string? officeSegment = null, string? recordSegment = null) =>
        Join(title, officeSegment, recordSegment);

    /// <summary>事業所の部分。事業所窓（ctx あり）ならその事業所、無ければ選択中の事業所。</summary>
    public static string? Office(OfficeWindowContext? ctx, ISelectedGallenoSeqService selected) =>
        ctx is not null
            ? Entity(ctx.OfficeCode, ctx.OfficeName)
            : Entity(selected.SelectedGallenoCode, selected.SelectedGallenoName);

    /// <summary>親画面から開く検索等の子画面: 親画面のタイトル ｜ 続き…。</summary>
    public static string Search(string parentTitle, params string[] tail) =>
        Join([parentTitle, .. tail]);

    /// <summary>
    /// If every part is blank, the result is an empty string.
    /// </summary>
    public static string Join(params string?[] parts) =>
        string.Join(Separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
}
