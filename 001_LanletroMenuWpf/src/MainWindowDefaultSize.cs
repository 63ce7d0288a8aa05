namespace Lanletro.Menu.Wpf;

/// <summary>
/// メインウィンドウの既定クライアントサイズ(論理ピクセル)。スケール 1.0 で 1280 x 720、スケールに比例する。
/// </summary>
public static class MainWindowDefaultSize
{
    private const double BaseClientWidth = 1280d;
    private const double BaseClientHeight = 720d;

    /// <summary>
    /// E.g. scale 1.25 gives 1600 x 900 logical pixels.
    /// </summary>
    public static double ClientWidthFor(double scale) => BaseClientWidth * scale;

    public static double ClientHeightFor(double scale) => BaseClientHeight * scale;
}
