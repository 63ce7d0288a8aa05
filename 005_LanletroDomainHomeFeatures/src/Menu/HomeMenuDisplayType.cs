namespace Lanletro.Domain.Home.Features.Menu;

/// <summary>
/// Homeメニュー項目の表示方式
/// </summary>
public enum HomeMenuDisplayType
{
    /// <summary>
    /// 大項目のアコーディオン表示
    /// </summary>
    Accordion,

    /// <summary>
    /// タイル表示
    /// </summary>
    Tile
}
