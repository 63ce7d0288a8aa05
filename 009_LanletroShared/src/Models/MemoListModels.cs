/*
 * View data for the memo list and calendar: labelled groups of list rows, per-filter visibility
 * and colour, and calendar entries. Memo rows, calendar entries and filters each carry a FilterKey
 * string and a Color.
 */
namespace Lanletro.Shared.Models;

/// <summary>メモ一覧の日付グループ（期限切れ、または同じ期間のメモ）。</summary>
public class MemoListLabel
{
    public string Label { get; set; } = "";
    public bool IsOverdue { get; set; }
    public List<MemoItem> Items { get; set; } = new();
}

/// <summary>メモ一覧の 1 行。</summary>
public class MemoItem
{
    /// <summary>
    /// A plain int here, whereas MemoEditModel uses the MemoId value object.
    /// </summary>
    public int MemoId { get; set; }
    public string FilterKey { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Category { get; set; } = "";
    public string Title { get; set; } = "";
    public bool IsRepeat { get; set; }
    public string? RepeatDescription { get; set; }
    public string Color { get; set; } = "";
}

/// <summary>メモの表示フィルター（利用者・事業所ごとの表示可否と色）。</summary>
public class MemoFilterItem
{
    public string FilterKey { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Visible { get; set; }
    public string Color { get; set; } = "";
}

/// <summary>カレンダーに渡すメモ 1 件。End は最終日の翌日 0 時。</summary>
public class MemoCalendarItem
{
    public int MemoId { get; set; }
    public string FilterKey { get; set; } = "";
    public string Category { get; set; } = "";
    public string Title { get; set; } = "";
    public DateTime Start { get; set; }
    /// <summary>
    /// Exclusive end: a memo covering only day D has End at D+1 00:00, and a three-day memo
    /// starting on D ends at D+3 00:00.
    /// </summary>
    public DateTime End { get; set; }
    public string Color { get; set; } = "";
}
