/*
 * Request records for the fixed-working-hours service: a full create request built from an edit
 * model, a partial update carrying named fields, a name-only bulk row, and the exception for a
 * duplicate code.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>所定労働の登録・行更新リクエスト（SyoteiEdit を入力源とする）。</summary>
public sealed record CreateSyoteiRequest
{
    public SyoteiCode 所定労働コード { get; init; }
    public string 所定労働名称 { get; init; } = "";
    public string 所定労働起算月度 { get; init; } = "";
    public string 所定労働起算日付 { get; init; } = "";
    public string 法定休日曜日 { get; init; } = "";
    public string 所定休日曜日 { get; init; } = "";

    /// <summary>年間休日数は年度ごとの明細が持つため、行からは送らない（null）。</summary>
    public int? 年間休日数 { get; init; }

    /// <summary>1 日の所定時間（分）。</summary>
    public int 一日所定時間 { get; init; }
    /// <summary>
    /// FromInput copies this and the other fields as entered and normalizes only the code; 年間休日数 is
    /// never set there, so it stays null.
    /// </summary>
    public BaseMonthOffset 基準月オフセット区分 { get; init; }

    /// <summary>コードだけ SyoteiCode.FromInput で正規化し、他はそのまま写す。</summary>
    public static CreateSyoteiRequest FromInput(SyoteiEdit e) => new()
    {
        所定労働コード = SyoteiCode.FromInput(e.所定労働コード),
        所定労働名称 = e.所定労働名称,
        所定労働起算月度 = e.所定労働起算月度,
        所定労働起算日付 = e.所定労働起算日付,
        法定休日曜日 = e.法定休日曜日,
        所定休日曜日 = e.所定休日曜日,
        一日所定時間 = e.一日所定時間,
        基準月オフセット区分 = e.基準月オフセット区分,
    };
}

/// <summary>所定労働の部分更新リクエスト。ChangedFields に挙げた項目だけを適用する。</summary>
public sealed record UpdateSyoteiRequest
{
    /// <summary>
    /// This list, not the nullability of the values below, says which fields apply; it is empty by
    /// default.
    /// </summary>
    public IReadOnlyList<string> ChangedFields { get; init; } = Array.Empty<string>();
    public SyoteiCode 所定労働コード { get; init; }
    public string? 所定労働名称 { get; init; }
    public string? 所定労働起算月度 { get; init; }
    public string? 所定労働起算日付 { get; init; }
    public string? 法定休日曜日 { get; init; }
    public string? 所定休日曜日 { get; init; }
    public int? 一日所定時間 { get; init; }
    public BaseMonthOffset? 基準月オフセット区分 { get; init; }
}

/// <summary>一覧の一括編集 1 行分（名称だけを更新する）。</summary>
public sealed record BulkSyoteiItem
{
    /// <summary>
    /// Bulk rows are keyed by SEQ rather than by code, and carry only the name.
    /// </summary>
    public SyoteiSeq 所定労働SEQ { get; init; }
    public string 所定労働名称 { get; init; } = "";
}

/// <summary>所定労働コードが既に使われているとき。文言は SyoteiValidation.CodeDuplicateMessage。</summary>
public class SyoteiCodeDuplicateException : Exception
{
    /// <summary>
    /// The message is read from SyoteiValidation when the exception is built, so Message already
    /// holds the display text.
    /// </summary>
    public SyoteiCodeDuplicateException() : base(SyoteiValidation.CodeDuplicateMessage) { }
}
