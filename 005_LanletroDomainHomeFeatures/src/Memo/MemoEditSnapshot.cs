/*
 * Take copies its arguments into a new snapshot; HasChanges ORs the title and body comparisons
 * with three narrower checks.
 */
namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモ詳細を開いた時点の入力値。現在値と比べて変更の有無・種類を判定する。
/// </summary>
public sealed record MemoEditSnapshot(string Title, string Body, DateTime? StartDate, DateTime? EndDate, int? GallenoCode, string RepeatLabel)
{
    public static MemoEditSnapshot Take(string title, string body, DateTime? startDate, DateTime? endDate, int? gallenoCode, string repeatLabel)
        => new(title, body, startDate, endDate, gallenoCode, repeatLabel);

    /// <summary>
    /// Title is compared exactly, while a null body counts the same as an empty one.
    /// </summary>
    public bool HasChanges(string title, string body, DateTime? startDate, DateTime? endDate, int? gallenoCode, string repeatLabel)
        => title != Title || (body ?? "") != (Body ?? "") || IsDateChanged(startDate, endDate)
           || IsCategoryChanged(gallenoCode) || IsRepeatPatternChanged(repeatLabel);

    /// <summary>
    /// Only the date part is compared, so a changed time of day alone is not a change, but null
    /// against a date is.
    /// </summary>
    public bool IsDateChanged(DateTime? startDate, DateTime? endDate)
        => startDate?.Date != StartDate?.Date || endDate?.Date != EndDate?.Date;

    public bool IsCategoryChanged(int? gallenoCode) => gallenoCode != GallenoCode;

    public bool IsRepeatPatternChanged(string repeatLabel) => repeatLabel != RepeatLabel;
}
