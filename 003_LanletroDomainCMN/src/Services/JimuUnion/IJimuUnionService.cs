/*
 * Service contract for one master: list, single fetch, create, update and delete by code, plus
 * lookups of its labor insurance numbers and bank accounts, and bulk import. The enums beside it
 * name the bank modal inputs, byte-checked bank fields, detail page fields and tab sections.
 */
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.JimuUnion;

/// <summary>労働保険事務組合マスターのサービス契約。</summary>
public interface IJimuUnionService
{
    Task<IReadOnlyList<JimuUnionDto>> GetListAsync();
    Task<JimuUnionDto> GetAsync(JimuUnionCode code);
    Task CreateAsync(CreateJimuUnionRequest request);
    Task UpdateAsync(JimuUnionCode code, UpdateJimuUnionRequest request);
    Task DeleteAsync(JimuUnionCode code);

    /// <summary>労働保険番号一覧。</summary>
    Task<IReadOnlyList<JimuUnionRohoDto>> GetRohoNumbersAsync(JimuUnionCode code);

    /// <summary>銀行口座一覧。</summary>
    Task<IReadOnlyList<JimuUnionBankAccountDto>> GetBankAccountsAsync(JimuUnionCode code);

    /// <summary>インポート。</summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<JimuUnionImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null);
}

/// <summary>銀行口座モーダルの入力項目。</summary>
public enum JimuUnionBankField { AccountCode, BankCode, BranchCode, DepositType, AccountNumber, AccountHolder }

/// <summary>銀行口座のバイト数検証対象の項目。</summary>
public enum JimuUnionBankByteField { BankCode, BranchCode, BankName, BranchName, AccountNumber, AccountHolder }

/// <summary>事務組合マスター詳細画面の入力項目。</summary>
public enum JimuUnionField
{
    Code,
    Name,
    PostalCode,
    PrefectureCode,
    Address1,
    Address2,
    Tel,
    Fax,
    RepresentativeTitle,
    RepresentativeName,
    ContactName,
    HoujinNumber,
    RegistrationNumber,
    Reserve1,
    Reserve2,
    Reserve3,
}

/// <summary>事務組合詳細画面のタブセクション。</summary>
public enum JimuUnionSection { Basic, Yobi }
