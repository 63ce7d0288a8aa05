/*
 * Counts days inclusively by date only; 1st to 3rd gives 3.
 */
namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>メモの日数（開始日を含む）。同じ日なら 1。</summary>
public static class MemoDuration
{
    public static int Calculate(DateTime startDate, DateTime endDate) => (endDate.Date - startDate.Date).Days + 1;
}
