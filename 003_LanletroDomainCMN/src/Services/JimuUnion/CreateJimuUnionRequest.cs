/*
 * Carries everything needed to register a new 事務組合 in one call: the header fields, the roho number
 * rows and the bank accounts. Apart from the code and the name, every header field is optional.
 * Both lists default to empty, so a request can be built without them.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>事務組合の新規登録。労保番号と銀行口座も一緒に登録する。</summary>
public sealed record CreateJimuUnionRequest
{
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
    public IReadOnlyList<JimuUnionRohoDto> RohoNumbers { get; init; } = [];
    public IReadOnlyList<JimuUnionBankAccountDto> BankAccounts { get; init; } = [];
}
