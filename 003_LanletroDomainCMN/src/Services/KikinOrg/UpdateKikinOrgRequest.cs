/*
 * One immutable request carries the fund's header values together with its optional rate edits.
 * SaveKikinOrgRateChanges holds the per-row diff form of those edits.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.KikinOrg;

/// <summary>
/// 基金団体の更新。ChangedFields に挙げた項目だけを書き換える。料率は RateChanges（差分）か
/// Rates（全置換）で送り、どちらも null なら料率には触れない。
/// </summary>
public sealed record UpdateKikinOrgRequest
{
    /// <summary>
    /// Defaults to empty, which under the rule in the summary leaves every header field untouched.
    /// </summary>
    public IReadOnlyList<string> ChangedFields { get; init; } = [];
    public KikinOrgCode 基金団体コード { get; init; }
    public string 基金団体名称 { get; init; } = "";
    public string? 基金番号 { get; init; }
    public string? 都道府県コード { get; init; }
    public string? 郵便番号 { get; init; }
    public string? 住所1 { get; init; }
    public string? 住所2 { get; init; }
    public string? 住所3 { get; init; }
    public string? 電話番号 { get; init; }
    public string? FAX番号 { get; init; }
    public string? 共済区分 { get; init; }
    public SaveKikinOrgRateChanges? RateChanges { get; init; }
    public IReadOnlyList<KikinOrgRateDto>? Rates { get; init; }
}

/// <summary>料率の差分（追加・変更・削除する SEQ）。</summary>
public sealed class SaveKikinOrgRateChanges
{
    public List<KikinOrgRateDto> Adds { get; init; } = [];
    public List<KikinOrgRateDto> Updates { get; init; } = [];
    /// <summary>
    /// Rows to delete are named by integer SEQ alone, whereas Adds and Updates carry whole
    /// KikinOrgRateDto rows.
    /// </summary>
    public List<int> DeleteSeqs { get; init; } = [];
}
