/*
 * Resolves each window axis independently through the same priority chain, normalising the scale
 * once so both axes share it; an axis with no usable input comes back null.
 */
namespace Lanletro.Shared.SubWindows;

/// <summary>
/// 子ウィンドウの幅と高さを、軸ごとに外枠・クライアント領域・母ウィンドウ比率のいずれかの指定から
/// 解決する純粋ロジック。
/// </summary>
public static class SubWindowSizeResolver
{
    /// <summary>
    /// 0 以下または NaN の倍率は 1 に丸める。
    /// </summary>
    public static double NormalizeScale(double scale)
    {
        // For example 0 or -2 becomes 1, while 1.25 passes through unchanged.
        return scale is > 0 and not double.NaN ? scale : 1;
    }

    /// <summary>
    /// 外枠の指定があれば最優先し、無ければクライアント領域の指定をアプリ倍率で換算して枠の寸法を足し、
    /// それも無ければ母ウィンドウの外枠に比率を掛ける。
    /// 解決できなかった軸は null のまま返す。
    /// </summary>
    public static (double? Width, double? Height) Resolve(
        double? width,
        double? height,
        double? clientWidth,
        double? clientHeight,
        double? sizeRatio,
        double? mainOuterWidth,
        double? mainOuterHeight,
        double chromeWidth,
        double chromeHeight,
        double scale = 1)
    {
        var s = NormalizeScale(scale);
        return (
            ResolveDimension(width, clientWidth, sizeRatio, mainOuterWidth, chromeWidth, s),
            ResolveDimension(height, clientHeight, sizeRatio, mainOuterHeight, chromeHeight, s));
    }

    private static double? ResolveDimension(
        double? outer,
        double? client,
        double? sizeRatio,
        double? mainOuter,
        double chrome,
        double scale)
    {
        // An outer value is returned as is, with no scale or chrome added.
        if (outer is { } o)
        {
            return o;
        }

        if (client is { } c)
        {
            // Example: client 400 at scale 1.25 with chrome 16 gives 400 × 1.25 + 16 = 516.
            return c * scale + chrome;
        }

        // Both the ratio and the main window size must be positive; ratio 0.5 on a 1200-wide main
        // window gives 600, with no chrome added because the main size is already an outer size.
        if (sizeRatio is { } r && r > 0 && mainOuter is { } m && m > 0)
        {
            return m * r;
        }

        return null;
    }
}
