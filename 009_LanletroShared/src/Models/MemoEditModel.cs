/*
 * Edit model for the memo detail screen, holding the memo's own fields and its repeat settings.
 * IsFirstOccurrence compares only the date part of StartDate with the given occurrence, so time of
 * day never matters.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Models;

/// <summary>メモ詳細画面の編集モデル。</summary>
public class MemoEditModel
{
    public MemoId MemoId { get; set; }
    public int? GallenoSeq { get; set; }
    public string Category { get; set; } = "";
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool IsRepeat { get; set; }
    public string? RepeatDescription { get; set; }
    public string? RepeatFrequency { get; set; }
    /// <summary>
    /// Defaults to 1, the same default as CreateRepeatRuleRequest.Interval.
    /// </summary>
    public int RepeatInterval { get; set; } = 1;
    public DateTime? RepeatUntilDate { get; set; }
    public List<MemoRepeatOptionData>? RepeatOptions { get; set; }

    /// <summary>
    /// 指定日が繰り返しの初回（系列の開始日）か。日付の指定が無いときは系列そのものを開いたものとして初回扱い。
    /// </summary>
    public bool IsFirstOccurrence(DateTime? occurrenceDate) =>
        occurrenceDate is null || occurrenceDate.Value.Date == StartDate.Date;
}
