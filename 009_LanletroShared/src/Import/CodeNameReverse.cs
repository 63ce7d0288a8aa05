/*
 * Resolves a category value that may hold either a code or a display name to its code, trying four
 * matches in turn and stopping at the first that finds anything. ToCode sorts the code-to-name map
 * by ordinal code and hands the list to FindCode, keeping the input when nothing matches.
 * FindCode's passes are: exact code or name, code with its zero padding removed, trimmed name, and
 * finally the name with a leading number such as "3. Tokyo" removed.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Extensions;

namespace Lanletro.Shared.Import;

/// <summary>区分の表示名からコードを解決する。</summary>
/// <remarks>
/// 区分列にはコードではなく名称が入ることがあるため、表示名→コードの逆引きを行う。
/// <para>
/// 照合はコード・名称の完全一致、前ゼロ埋めを外したコード（<c>1</c> ↔ <c>01</c>）の一致、
/// 前後空白を除いた名称の一致、先頭の番号（数字・空白・ピリオド）を外した名称の一致の順に行う。
/// </para>
/// <para>
/// 同じ条件で複数のコードが一致した場合は、常にコードの序数順で最小のものを返す。
/// </para>
/// </remarks>
public static class CodeNameReverse
{
    // 候補はコードの序数順に並べてから照合する。
    public static string ToCode(string value, IReadOnlyDictionary<string, string> codeToName)
    {
        if (string.IsNullOrWhiteSpace(value)) return value;
        if (codeToName == null || codeToName.Count == 0) return value;

        var options = codeToName
            .OrderBy(kv => kv.Key, System.StringComparer.Ordinal)
            .Select(kv => (Code: kv.Key, Name: kv.Value))
            .ToList();
        // A null from FindCode falls back to the original value, so the return alone doesn't tell
        // an unresolved value apart from a resolved code.
        return FindCode(value, options) ?? value;
    }

    /// <summary>
    /// <paramref name="options"/> から <paramref name="value"/> に対応するコードを返す。
    /// 決定的なタイブレーク用に、同じ条件で一致するコードのうち常に序数順で最小のものを返す。
    /// 見つからなければ null。
    /// </summary>
    public static string FindCode(
        string value, IReadOnlyList<(string Code, string Name)> options)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (options == null || options.Count == 0) return null;

        // 完全一致: コード、または名称（大小文字を区別しない）。
        foreach (var opt in options)
        {
            // Returns the first hit in list order; it is the ordinal-smallest code only because
            // ToCode sorted the list before the call.
            if (string.Equals(opt.Name, value, System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(opt.Code, value, System.StringComparison.OrdinalIgnoreCase))
                return opt.Code;
        }

        // ゼロ埋め等価一致: コードはゼロ付与済みかに依らず同じ code 値を引く。
        var canonical = value.UnpaddedNumericCode();
        // Both sides go through UnpaddedNumericCode, and the ignore-case comparison plus the
        // ordinal sort pick the smallest matching code whatever the list order.
        var codeMatch = options
            .Where(o => System.StringComparer.OrdinalIgnoreCase
                .Equals(o.Code.UnpaddedNumericCode(), canonical))
            .Select(o => o.Code)
            .OrderBy(c => c, System.StringComparer.Ordinal)
            .FirstOrDefault();
        if (codeMatch != null) return codeMatch;

        var name = value.Trim();

        // 前後空白を除いた名称での一致。
        var byName = options
            .Where(o => string.Equals(o.Name?.Trim(), name, System.StringComparison.OrdinalIgnoreCase))
            .Select(o => o.Code)
            .OrderBy(c => c, System.StringComparer.Ordinal)
            .FirstOrDefault();
        if (byName != null) return byName;

        // 先頭の番号を外した名称での一致。
        var unnumbered = StripLeadingNumber(name);
        if (unnumbered == null) return null;

        return options
            .Where(o => string.Equals(o.Name?.Trim(), unnumbered,
                System.StringComparison.OrdinalIgnoreCase))
            .Select(o => o.Code)
            .OrderBy(c => c, System.StringComparer.Ordinal)
            .FirstOrDefault();
    }

    /// <summary>先頭の数字＋空白＋ピリオドを除いた名称を返す。番号が無ければ null。</summary>
    private static string StripLeadingNumber(string trimmedValue)
    {
        // Example: "12 . Tokyo" consumes the digits, spaces and period and leaves "Tokyo"; "12
        // Tokyo" has no period and "12." leaves nothing, so both give null.
        var i = 0;
        while (i < trimmedValue.Length && IsDigit(trimmedValue[i])) i++;
        if (i == 0) return null;               // 先頭が数字でない
        while (i < trimmedValue.Length && char.IsWhiteSpace(trimmedValue[i])) i++;
        if (i >= trimmedValue.Length || !IsPeriod(trimmedValue[i])) return null;
        i++;                                    // ピリオドを消費
        var rest = trimmedValue.Substring(i).Trim();
        return rest.Length > 0 ? rest : null;
    }

    /// <summary>
    /// Only ASCII and full-width digits count as part of the number.
    /// </summary>
    private static bool IsDigit(char c) =>
        (c >= '0' && c <= '9') || (c >= '０' && c <= '９');

    private static bool IsPeriod(char c) =>
        c == '.' || c == '。' || c == '．';
}
