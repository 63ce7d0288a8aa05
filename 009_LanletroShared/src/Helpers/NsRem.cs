using System.Globalization;
using System.Text.RegularExpressions;

namespace Lanletro.Shared.Helpers;

/// <summary>
/// px を rem に直す（1rem = 16px）。rem は html の font-size に従うので、nsApp.setScale の拡大縮小に追従する。
/// </summary>
public static partial class NsRem
{
    private const double RootFontSizePx = 16d;

    /// <summary>例: 38.5 → "2.40625rem"。</summary>
    public static string FromPx(double px) =>
        (px / RootFontSizePx).ToString("0.######", CultureInfo.InvariantCulture) + "rem";

    /// <summary>CSS の値や宣言の中の px をすべて rem にする。例: "4px 6px" → "0.25rem 0.375rem"。</summary>
    public static string PxToRem(string? css) =>
        string.IsNullOrEmpty(css)
            ? ""
            : PxPattern().Replace(css, m => FromPx(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)));

    [GeneratedRegex(@"(\d*\.\d+|\d+)px\b", RegexOptions.IgnoreCase)]
    private static partial Regex PxPattern();
}
