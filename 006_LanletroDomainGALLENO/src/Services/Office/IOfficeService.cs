/*
 * Office maintenance contract. It covers listing, duplicate-code checks, detail load and save,
 * option lists for unions and organisations, bulk save, delete and import. Copying is asynchronous
 * and job-based: StartCopyAsync returns a Guid job id, GetCopyJobStatusAsync reads that job's
 * status, and GetActiveCopyJobsAsync lists the jobs still running. Detail editing passes an
 * OfficeDetailWork and, on save, a baseline of the same type along with the location changes.
 */
using Lanletro.Domain.GALLENO.Services.Location;
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Office;

public interface IOfficeService
{
    Task<IReadOnlyList<OfficeDto>> GetListAsync();

    /// <summary>
    /// excludeSeq names the office whose own code should not count as a duplicate, so editing an
    /// office does not clash with itself.
    /// </summary>
    Task<bool> IsCodeDuplicateAsync(
        string 事業所コード,
        GallenoSeq excludeSeq);

    Task<IReadOnlyList<OfficeCalcClassification>> GetCalcClassificationsAsync();

    /// <summary>
    /// The nullable return type allows no result for an unknown sequence, so callers must handle
    /// null before editing.
    /// </summary>
    Task<OfficeDetailWork?> GetDetailAsync(GallenoSeq 事業所SEQ);

    Task<string> GetAddressPrefCodeAsync(GallenoSeq 事業所SEQ);

    Task<IReadOnlyList<OfficeCodeOption<KenpoUnionSeq>>> GetKenpoUnionOptionsAsync();

    Task<IReadOnlyList<OfficeCodeOption<KikinOrgSeq>>> GetKikinOrgOptionsAsync();

    Task<IReadOnlyList<OfficeCodeOption<JimuUnionSeq>>> GetJimuUnionOptionsAsync();

    /// <summary>
    /// Keyed by the union code string, not a sequence value.
    /// </summary>
    Task<IReadOnlyList<JimuUnionRohoNumber>> GetJimuUnionRohoNumbersAsync(
        string 事務組合コード);

    Task<IReadOnlyList<JimuUnionBankAccountDto>> GetJimuUnionBankAccountsAsync(
        string 事務組合コード);

    /// <summary>
    /// Receives the edited work and a baseline of the same type. Location changes come in three
    /// separate lists: provisional new rows, updates to existing rows, and deletions given as plain
    /// int ids.
    /// </summary>
    Task<OfficeSaveDetailResult> SaveDetailAsync(
        OfficeDetailWork work,
        OfficeDetailWork baseline,
        IReadOnlyList<LocationDto> provisionalLocations,
        IReadOnlyList<LocationDto> existingLocationUpdates,
        IReadOnlyList<int> existingLocationDeletes);

    Task<BulkOfficeSaveResult> SaveBulkAsync(
        IReadOnlyList<BulkOfficeItem> items);

    /// <summary>
    /// Returns only a job id. The copy's outcome must be read later through GetCopyJobStatusAsync,
    /// which may return null.
    /// </summary>
    Task<Guid> StartCopyAsync(GallenoSeq sourceSeq, OfficeCopyRequest request);

    Task<OfficeCopyJobStatus?> GetCopyJobStatusAsync(Guid jobId);

    Task<IReadOnlyList<OfficeActiveCopyJob>> GetActiveCopyJobsAsync();

    Task DeleteAsync(GallenoSeq 事業所SEQ);

    /// <summary>
    /// Imports four related row sets in one call, each with its own optional list of bound field
    /// ids. Duplicate handling defaults to Skip.
    /// </summary>
    Task<MasterImportResult> ImportOfficeAsync(
        IReadOnlyList<OfficeImportRowDto> officeRows,
        IReadOnlyList<OfficeSettingImportRowDto> officeSettingRows,
        IReadOnlyList<OfficeSyahoImportRowDto> officeSyahoRows,
        IReadOnlyList<OfficeRouhoSettingImportRowDto> officeRouhoSettingRows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundOfficeFields = null,
        IReadOnlyList<string>? boundOfficeSettingFields = null,
        IReadOnlyList<string>? boundOfficeSyahoFields = null,
        IReadOnlyList<string>? boundOfficeRouhoSettingFields = null);

    /// <summary>
    /// Imports labour insurance rows separately from ImportOfficeAsync.
    /// </summary>
    Task<MasterImportResult> ImportOfficeRouhoAsync(
        IReadOnlyList<OfficeRouhoImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);

    Task<IReadOnlyList<OfficeRouhoKeyDto>> GetOfficeRouhoKeysAsync();
}

/// <summary>
/// Inputs on the copy form that can carry errors.
/// </summary>
public enum OfficeCopyField
{
    Code,
    Name,
    Kana
}

/// <summary>
/// Three outcomes for the department-use check: Allowed, Configured and Declined.
/// </summary>
public enum OfficeDeptUseGateOutcome
{
    Allowed,
    Configured,
    Declined
}

/// <summary>
/// Detail-screen inputs that validation can point at.
/// </summary>
public enum OfficeDetailField
{
    Code,
    Name,
    NameKana,
    HoujinNumber,
    PostalCode,
    Prefecture,
    Address1,
    Address2,
    Phone,
    Fax,
    RepName,
    RepPostalCode,
    RepAddress2,
    RepPhone,
    RepFax,
    RepMobile,
    RepEmail,
    ProcessCode,
    TaxOffice,
    PensionOffice,
    OfficeNumber,
    RoundUpSenKenpo,
    RoundUpSenKonen,
    RosaiCode
}

/// <summary>
/// Suffixes state the unit. ByteLength limits count bytes, so how many characters fit depends on
/// the encoding used. Digits limits count digits, and MaxLength limits count characters.
/// </summary>
public static class OfficeFieldLimits
{
    public const int NameMaxByteLength = 100;
    public const int ShortNameMaxByteLength = 20;
    public const int AddressMaxByteLength = 50;
    public const int RepNameMaxByteLength = 80;
    public const int RepTitleMaxByteLength = 20;
    public const int RepEmailMaxByteLength = 320;
    public const int DistrictCodeMaxByteLength = 6;
    public const int IndustryClassCodeMaxByteLength = 5;
    public const int MemoMaxByteLength = 256;
    public const int SyahoSeiriKigouPrefixMaxByteLength = 4;
    public const int SyahoSeiriKigouSuffixMaxByteLength = 8;
    public const int SyahoSeiriKigouKanjiMaxLength = 3;
    public const int SyahoSeiriKigouKanaMaxLength = 4;
    public const int SyahoSeiriKigouCsvKanaMaxLength = 4;
    /// <summary>
    /// The prefix has two measures: up to 4 bytes of text, or 2 digits.
    /// </summary>
    public const int SyahoSeiriKigouPrefixDigits = 2;
    public const int SyahoSeiriKigouSuffixDigits = 6;
    public const int SyahoOfficeNumberDigits = 6;
    public const int SyahoLastNumberDigits = 6;
    public const int PensionOfficeCodeDigits = 4;
    public const int RoundUpSenDigits = 2;
    public const int LaborInsurancePrefCodeDigits = 2;
    public const int RosaiCodeDigits = 2;
    public const int PayrollSystemGroupCodeDigits = 5;
    public const int TaxOfficeCodeDigits = 5;
    /// <summary>
    /// PaidGrantMonthMin and PaidGrantMonthMax bound the grant month, from 1 to 99.
    /// </summary>
    public const int PaidGrantMonthMin = 1;
    public const int PaidGrantMonthMax = 99;
    /// <summary>
    /// Two integer digits and two decimal places describe a value of at most 99.99.
    /// </summary>
    public const int PaidDaysIntegerDigits = 2;
    public const int PaidDaysDecimalPlaces = 2;
}

/// <summary>
/// Labour insurance entry inputs that validation can point at.
/// </summary>
public enum RouhoEntryField
{
    Code,
    Name,
    Seiritsu,
    JimuUnion,
    Matsubi,
    Tekiyo,
    Pay,
    Calc,
    SyometsuDate,
    SyometsuRea,
    Kantoku,
    RosaiCode,
    Saimoku,
    KohoGallenoNo,
    KohoKbn,
    Anteijo
}
