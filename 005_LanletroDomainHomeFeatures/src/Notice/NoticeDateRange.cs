/*
 * Gives the earliest release date to show, counted back from midnight today.
 */
namespace Lanletro.Domain.Home.Features.Notice;

/// <summary>お知らせを表示する公開日の下限（ウィジェットは直近、一覧は 1 年分）。</summary>
public static class NoticeDateRange
{
    public static DateTime WidgetStart(DateTime today) => today.Date.AddMonths(-3);

    public static DateTime ListStart(DateTime today) => today.Date.AddYears(-1);
}
