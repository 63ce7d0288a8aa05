/*
 * Gives fixed client sizes for detail and progress sub-windows, with helpers that multiply a base
 * size by a display scale. NormalizeScale replaces invalid scales with 1 before the
 * multiplication.
 */
namespace Lanletro.Domain.GALLENO.Pages.SubContents;

public static class GallenoSubWindowSize
{
    public const double DetailClientWidth = 640;
    public const double TransBankDetailClientWidth = 800;
    public const double TallDetailClientHeight = 720;
    public const double ShortDetailClientHeight = 360;
    public const double DetailMinClientWidth = 640;
    public const double DetailMinClientHeight = 360;
    public const double ProgressClientWidth = 480;
    public const double ProgressClientHeight = 360;
    public const double ProgressMinClientWidth = 480;
    public const double ProgressMinClientHeight = 360;

    /// <summary>
    /// Only the detail width, the two detail heights and the two progress sizes have scaled forms.
    /// The transfer-bank width and the minimum sizes are used as they stand.
    /// </summary>
    public static double DetailClientWidthFor(double scale)
        => DetailClientWidth * NormalizeScale(scale);

    public static double TallDetailClientHeightFor(double scale)
        => TallDetailClientHeight * NormalizeScale(scale);

    public static double ShortDetailClientHeightFor(double scale)
        => ShortDetailClientHeight * NormalizeScale(scale);

    public static double ProgressClientWidthFor(double scale)
        => ProgressClientWidth * NormalizeScale(scale);

    public static double ProgressClientHeightFor(double scale)
        => ProgressClientHeight * NormalizeScale(scale);

    /// <summary>
    /// A scale of zero, below zero or NaN becomes 1. For example, 1.25 gives a detail width of 640
    /// × 1.25 = 800, while -2 gives 640.
    /// </summary>
    private static double NormalizeScale(double scale)
        => scale > 0 && !double.IsNaN(scale) ? scale : 1;
}
