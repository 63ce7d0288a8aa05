namespace Lanletro.Menu.Wpf.Models;

/// <summary>
/// レイアウトサイズの選択肢(小さい順)。既定は 4 番目の「標準」(スケール 1.0)。
/// StoredValue は 1 始まりで、0(未保存)はどのプリセットにも当たらない。
/// </summary>
public static class LayoutSizePresets
{
    public static IReadOnlyList<LayoutSizePreset> All { get; } = new[]
    {
        new LayoutSizePreset("極小", 0.7, 1),
        new LayoutSizePreset("小", 0.8, 2),
        new LayoutSizePreset("やや小", 0.9, 3),
        new LayoutSizePreset("標準", 1.0, 4),
        new LayoutSizePreset("やや大", 1.1, 5),
        new LayoutSizePreset("大", 1.2, 6),
    };
}
