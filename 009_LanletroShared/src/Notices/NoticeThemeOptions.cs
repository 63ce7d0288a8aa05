namespace Lanletro.Shared.Notices;

/// <summary>
/// お知らせテーマ設定
/// </summary>
public class NoticeThemeOptions
{
    /// <summary>
    /// 設定ファイルのセクション名
    /// </summary>
    public const string SectionName = "NoticeTheme";

    /// <summary>
    /// 未読行マーク色
    /// </summary>
    public string UnreadMarkColor { get; init; } = "#DA696B";

    /// <summary>
    /// 未読カウンター色
    /// </summary>
    public string UnreadBadgeColor { get; init; } = "#DA696B";
}
