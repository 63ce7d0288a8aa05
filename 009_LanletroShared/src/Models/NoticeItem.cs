/*
 * One notice in the notice list, with its category, release date, read flag and an optional HTML
 * body.
 */
using Lanletro.Shared.Enums;

namespace Lanletro.Shared.Models;

/// <summary>お知らせ 1 件。既読管理は NoticeId と SourceType の組で行う。</summary>
public class NoticeItem
{
    public int NoticeId { get; set; }
    public NoticeSourceType SourceType { get; set; }
    public NoticeCategory Category { get; set; }
    public DateTime ReleaseDate { get; set; }
    /// <summary>
    /// Title and Body may both be null.
    /// </summary>
    public string? Title { get; set; }
    public bool IsRead { get; set; }

    /// <summary>本文（HTML）。お知らせを開くと NoticeHtmlRenderer がページに組み込む。</summary>
    public string? Body { get; set; }
}
