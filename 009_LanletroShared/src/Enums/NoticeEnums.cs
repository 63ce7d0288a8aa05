namespace Lanletro.Shared.Models;

/// <summary>お知らせの種類。</summary>
public enum NoticeCategory
{
    Info,
    Important,
    Maintenance,
    Update,
    Bug,
    BugFixed,
}

/// <summary>
/// お知らせの出どころ。API からは数値で届き、既読登録では byte で送る。
/// 名前で参照する値はまだない。
/// </summary>
public enum NoticeSourceType : byte
{
}
