/*
 * Describes the JSON shape of a memo list as System.Text.Json reads or writes it: a response wraps
 * a list of entries, and each entry bundles one memo with its title/body context, an optional
 * repeat rule with its options, and a list of per-memo exceptions. Every property carries an
 * explicit camelCase JSON name, so renaming a C# property leaves the wire format unchanged, while
 * editing a JsonPropertyName string changes it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo.Dtos;

/// <summary>
/// メモ一覧のレスポンス（メモ＋繰り返し状態）。
/// </summary>
public class MemoApiResponse
{
    /// <summary>
    /// Starts as an empty list, so a payload without a "memos" key deserializes to zero entries
    /// rather than null.
    /// </summary>
    [JsonPropertyName("memos")]
    public List<MemoApiEntry> Memos { get; set; } = [];
}

/// <summary>メモ＋コンテキスト＋繰り返しルールエントリ＋例外。</summary>
public class MemoApiEntry
{
    /// <summary>
    /// Nullable, so an entry may arrive without its title and body.
    /// </summary>
    [JsonPropertyName("context")]
    public MemoContextDto? Context { get; set; }

    /// <summary>
    /// Null for a memo that has no repeat rule.
    /// </summary>
    [JsonPropertyName("repeatRule")]
    public RepeatRuleEntry? RepeatRule { get; set; }

    /// <summary>
    /// Initialized to a fresh MemoDto, so a missing "memo" key yields one with MemoId 0 and
    /// DateTime.MinValue dates instead of null.
    /// </summary>
    [JsonPropertyName("memo")]
    public MemoDto Memo { get; set; } = new();

    /// <summary>
    /// Empty by default, like Memos, so a memo with no exceptions needs no "exceptions" key.
    /// </summary>
    [JsonPropertyName("exceptions")]
    public List<MemoExceptionDto> Exceptions { get; set; } = [];
}

/// <summary>メモ本体。</summary>
public class MemoDto
{
    [JsonPropertyName("customerId")]
    public CustomerId? CustomerId { get; set; }

    [JsonPropertyName("memoId")]
    public int MemoId { get; set; }

    [JsonPropertyName("groupId")]
    public int? GroupId { get; set; }

    [JsonPropertyName("gallenoSeq")]
    public int? GallenoSeq { get; set; }

    [JsonPropertyName("userId")]
    public UserId? UserId { get; set; }

    [JsonPropertyName("isShared")]
    public bool IsShared { get; set; }

    [JsonPropertyName("startDate")]
    public DateTime StartDate { get; set; }

    [JsonPropertyName("duration")]
    public int Duration { get; set; }

    [JsonPropertyName("memoContextId")]
    public int MemoContextId { get; set; }

    [JsonPropertyName("isDeleted")]
    public bool IsDeleted { get; set; }

    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }

    [JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [JsonPropertyName("updatedBy")]
    public string? UpdatedBy { get; set; }

    [JsonPropertyName("updatedAt")]
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>メモのコンテキスト（タイトル・本文）。</summary>
public class MemoContextDto
{
    [JsonPropertyName("memoContextId")]
    public int MemoContextId { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; } = string.Empty;

    [JsonPropertyName("body")]
    public string? Body { get; set; }

    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }

    [JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [JsonPropertyName("updatedBy")]
    public string? UpdatedBy { get; set; }

    [JsonPropertyName("updatedAt")]
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>繰り返しルールとそのオプション。</summary>
public class RepeatRuleEntry
{
    /// <summary>
    /// Defaults to a new rule object, so a repeatRule without a "rule" key still gives a non-null
    /// Rule with Interval 0 and an empty Frequency.
    /// </summary>
    [JsonPropertyName("rule")]
    public MemoRepeatRuleDto Rule { get; set; } = new();

    [JsonPropertyName("options")]
    public List<MemoRepeatRuleOptionDto> Options { get; set; } = [];
}

/// <summary>繰り返しルール。</summary>
public class MemoRepeatRuleDto
{
    [JsonPropertyName("repeatRuleId")]
    public int RepeatRuleId { get; set; }

    [JsonPropertyName("memoId")]
    public int MemoId { get; set; }

    [JsonPropertyName("frequency")]
    public string Frequency { get; set; } = string.Empty;

    [JsonPropertyName("interval")]
    public int Interval { get; set; }

    /// <summary>
    /// Nullable like StartDate and ActiveContextId below, so a rule can be sent without them, while
    /// Interval always has a value and defaults to 0.
    /// </summary>
    [JsonPropertyName("untilDate")]
    public DateTime? UntilDate { get; set; }

    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }

    [JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;

    [JsonPropertyName("updatedBy")]
    public string? UpdatedBy { get; set; }

    [JsonPropertyName("updatedAt")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("startDate")]
    public DateTime? StartDate { get; set; }

    [JsonPropertyName("activeContextId")]
    public int? ActiveContextId { get; set; }
}

/// <summary>繰り返しルールのオプション。</summary>
public class MemoRepeatRuleOptionDto
{
    [JsonPropertyName("optionId")]
    public int OptionId { get; set; }

    /// <summary>
    /// Carries the parent rule's repeatRuleId, which ties each option back to its rule inside
    /// RepeatRuleEntry.Options.
    /// </summary>
    [JsonPropertyName("repeatRuleId")]
    public int RepeatRuleId { get; set; }

    [JsonPropertyName("optionType")]
    public string OptionType { get; set; } = string.Empty;

    [JsonPropertyName("optionValue")]
    public int OptionValue { get; set; }
}

/// <summary>メモの例外。</summary>
public class MemoExceptionDto
{
    [JsonPropertyName("exceptionId")]
    public int ExceptionId { get; set; }

    /// <summary>
    /// Carries the memo's memoId, as MemoRepeatRuleDto.MemoId does for rules.
    /// </summary>
    [JsonPropertyName("memoId")]
    public int MemoId { get; set; }

    [JsonPropertyName("actionType")]
    public string ActionType { get; set; } = string.Empty;

    /// <summary>
    /// Unlike OverrideContextId, the start date and duration are non-nullable, so an exception
    /// without them deserializes to DateTime.MinValue and 0.
    /// </summary>
    [JsonPropertyName("overrideStartDate")]
    public DateTime OverrideStartDate { get; set; }

    [JsonPropertyName("overrideDuration")]
    public int OverrideDuration { get; set; }

    [JsonPropertyName("overrideContextId")]
    public int? OverrideContextId { get; set; }

    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }

    [JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; } = string.Empty;
}
