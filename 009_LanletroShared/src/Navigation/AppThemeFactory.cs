/*
 * Builds a new MudBlazor theme on each Create call. It sets the light palette's main, contrast and
 * status colours, and gives every typography slot the same font-family list. Every other theme
 * setting keeps MudBlazor's defaults.
 */
using MudBlazor;
using MudBlazor.Utilities;

namespace Lanletro.Shared.Navigation;

/// <summary>
/// アプリケーション共通テーマ生成（MudBlazor 向け）
/// </summary>
public class AppThemeFactory : IAppThemeFactory
{
    /// <summary>
    /// All fourteen typography entries share this one array. Editing the font list here changes
    /// every text style at once.
    /// </summary>
    private static readonly string[] MeiryoFontFamily = ["Meiryo", "メイリオ"];

    /// <inheritdoc />
    public MudTheme Create() => new()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#416DBF",
            PrimaryContrastText = "#FFFFFF",
            Secondary = "#739FEE",
            SecondaryContrastText = "#FFFFFF",
            Tertiary = "#E1E6F2",
            TertiaryContrastText = "#6E6E6E",
            Success = "#5EAC72",
            Warning = "#E07727",
            Error = "#DA696B",
        },
        Typography = new Typography
        {
            Default = new DefaultTypography { FontFamily = MeiryoFontFamily },
            H1 = new H1Typography { FontFamily = MeiryoFontFamily },
            H2 = new H2Typography { FontFamily = MeiryoFontFamily },
            H3 = new H3Typography { FontFamily = MeiryoFontFamily },
            H4 = new H4Typography { FontFamily = MeiryoFontFamily },
            H5 = new H5Typography { FontFamily = MeiryoFontFamily },
            H6 = new H6Typography { FontFamily = MeiryoFontFamily },
            Subtitle1 = new Subtitle1Typography { FontFamily = MeiryoFontFamily },
            Subtitle2 = new Subtitle2Typography { FontFamily = MeiryoFontFamily },
            Body1 = new Body1Typography { FontFamily = MeiryoFontFamily },
            Body2 = new Body2Typography { FontFamily = MeiryoFontFamily },
            Button = new ButtonTypography { FontFamily = MeiryoFontFamily, TextTransform = "none" },
            Caption = new CaptionTypography { FontFamily = MeiryoFontFamily },
            Overline = new OverlineTypography { FontFamily = MeiryoFontFamily },
        },
    };
}
