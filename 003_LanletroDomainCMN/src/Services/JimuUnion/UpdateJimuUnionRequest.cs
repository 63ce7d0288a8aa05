using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>
/// Init-only record. Record equality compares the list properties by reference, so requests holding
/// equal items in separate lists are unequal.
/// </summary>
public sealed record UpdateJimuUnionRequest
{
    /// <summary>
    /// Defaults to empty rather than null, unless a caller sets null explicitly.
    /// </summary>
    public IReadOnlyList<string> ChangedFields { get; init; } = [];
    public JimuUnionCode 事務組合コード { get; init; }
    public string 事務組合名称 { get; init; } = string.Empty;
    public string? 都道府県コード { get; init; }
    public string? 郵便番号 { get; init; }
    public string? 住所1 { get; init; }
    public string? 住所2 { get; init; }
    public string? 住所3 { get; init; }
    public string? 電話番号 { get; init; }
    public string? FAX番号 { get; init; }
    public string? 代表者職名 { get; init; }
    public string? 代表者氏名 { get; init; }
    public string? 担当者氏名 { get; init; }
    public string? 法人番号登録有無 { get; init; }
    public string? 法人番号 { get; init; }
    public string? 登録番号 { get; init; }
    public string? 予備欄01 { get; init; }
    public string? 予備欄02 { get; init; }
    public string? 予備欄03 { get; init; }
    /// <summary>
    /// Both collections default to null, which the services read as "unchanged"; a list (even an
    /// empty one) replaces the stored rows.
    /// </summary>
    public IReadOnlyList<JimuUnionRohoDto>? RohoNumbers { get; init; }
    public IReadOnlyList<JimuUnionBankAccountDto>? BankAccounts { get; init; }
}
