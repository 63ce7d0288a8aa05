/*
 * Body shapes for creating a memo through the API; the repeat rule and its options are sent as
 * plain strings and numbers.
 */
namespace Lanletro.Domain.NsMemoConverter.Services.Api.Dtos;

/// <summary>
/// メモ新規登録の要求（POST api/customerdb/memos）。GallenoSeq が無いものは利用者個人のメモ。
/// </summary>
public sealed class CreateMemoRequest
{
    public int? GroupId { get; set; }
    public int? GallenoSeq { get; set; }
    public string UserId { get; set; } = "";
    public bool IsShared { get; set; }
    public DateTime StartDate { get; set; }

    /// <summary>日数（開始日を含む）。</summary>
    public int Duration { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    /// <summary>
    /// Optional; null sends no repeat rule.
    /// </summary>
    public CreateRepeatRuleRequest? RepeatRule { get; set; }
}

/// <summary>
/// 繰り返し条件の登録要求（Frequency は MemoFrequencyType の Description）。
/// </summary>
public sealed class CreateRepeatRuleRequest
{
    public string Frequency { get; set; } = "";
    /// <summary>
    /// Defaults to 1, as MemoRepeatSetting does.
    /// </summary>
    public int Interval { get; set; } = 1;
    public DateTime? UntilDate { get; set; }
    public DateTime StartDate { get; set; }
    public int? ActiveContextId { get; set; }
    /// <summary>
    /// Starts empty rather than null, so a rule with no options serializes an empty list.
    /// </summary>
    public List<RepeatRuleOptionItem> Options { get; set; } = new();
}

/// <summary>
/// 繰り返し条件の 1 項目（OptionType は MemoRepeatRuleOptionType の Description）。
/// </summary>
public sealed record RepeatRuleOptionItem(string OptionType, int OptionValue);
