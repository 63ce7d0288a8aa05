using Lanletro.Menu.Wpf.Models;

namespace Lanletro.Menu.Wpf.LayoutSize;

/// <summary>
/// ヘッダーのレイアウトサイズで選べるプリセット。4 番目（添字 3）が標準（100%）。
/// 保存値は倍率の百分率で、並びを変えても保存済みの値の意味は変わらない。
/// </summary>
public static class LayoutSizePresets
{
    /// <summary>
    /// StoredValue is the percentage, e.g. 1.25 is stored as 125. Index 3 is the default at
    /// start-up.
    /// </summary>
    public static IReadOnlyList<LayoutSizePreset> All { get; } =
    [
        new("最小", 0.7, 70),
        new("小", 0.8, 80),
        new("やや小", 0.9, 90),
        new("標準", 1.0, 100),
        new("やや大", 1.1, 110),
        new("大", 1.25, 125),
    ];
}
