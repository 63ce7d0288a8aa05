/*
 * Request bodies for creating and updating memos and for their repeat rules. Only creation can
 * carry a repeat rule; an update changes the memo fields alone.
 */
namespace Lanletro.Shared.Models;

/// <summary>メモ新規登録の要求。GallenoSeq が無いものは利用者個人のメモ。</summary>
public class CreateMemoRequest
{
    public int? GallenoSeq { get; set; }
    public DateTime StartDate { get; set; }

    /// <summary>日数（開始日を含む）。</summary>
    public int Duration { get; set; }
    public string Title { get; set; } = "";
    public string? Body { get; set; }
    public CreateRepeatRuleRequest? RepeatRule { get; set; }
}

/// <summary>メモ更新の要求（繰り返し条件は別の要求で更新する）。</summary>
public class UpdateMemoRequest
{
    public int? GallenoSeq { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// Same day count as in CreateMemoRequest, including the start day, so 1 means the start day
    /// only.
    /// </summary>
    public int Duration { get; set; }
    public string Title { get; set; } = "";
    public string? Body { get; set; }
}

/// <summary>繰り返し条件の登録要求（Frequency は Daily / Weekly / Monthly / Yearly）。</summary>
public class CreateRepeatRuleRequest
{
    public string Frequency { get; set; } = "";
    public int Interval { get; set; } = 1;
    public DateTime? UntilDate { get; set; }
    /// <summary>
    /// The rule carries its own StartDate, separate from the memo's StartDate.
    /// </summary>
    public DateTime StartDate { get; set; }
    public List<MemoRepeatOptionData> Options { get; set; } = new();
}
