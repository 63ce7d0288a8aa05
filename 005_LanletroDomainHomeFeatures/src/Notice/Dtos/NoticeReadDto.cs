namespace Lanletro.Domain.Home.Features.Notice.Dtos;

/// <summary>既読登録 1 件（GET api/customerdb/notice-reads）。お知らせは SourceType と NoticeId の組で決まる。</summary>
public class NoticeReadDto
{
    public byte SourceType { get; set; }
    public int NoticeId { get; set; }
    public DateTime ReadAt { get; set; }
}

/// <summary>既読登録の要求（POST api/customerdb/notice-reads）。</summary>
public class MarkNoticeReadRequest
{
    public byte SourceType { get; set; }
    public int NoticeId { get; set; }
}
