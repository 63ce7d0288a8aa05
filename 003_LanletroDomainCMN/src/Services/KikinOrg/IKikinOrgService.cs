/*
 * Service contract for a master saved together with its rate list: create and save-with-rates take
 * the basic DTO and all rates at once, while update takes a request with no rates. It also reads
 * the rates held by one code and the pension rates valid at a given date.
 */
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.KikinOrg;

/// <summary>厚生年金基金マスターのサービス契約。</summary>
public interface IKikinOrgService
{
    Task<IReadOnlyList<KikinOrgDto>> GetListAsync();
    Task<KikinOrgDto> GetAsync(KikinOrgCode code);
    /// <summary>基本情報と料率の一括登録。</summary>
    Task CreateAsync(KikinOrgDto dto, IReadOnlyList<KikinOrgRateDto> rates);
    /// <summary>基本情報と料率の一括保存。</summary>
    Task SaveWithRatesAsync(KikinOrgCode code, KikinOrgDto dto, IReadOnlyList<KikinOrgRateDto> rates);
    /// <summary>
    /// Unlike SaveWithRatesAsync, this overload carries no rates.
    /// </summary>
    Task UpdateAsync(KikinOrgCode code, UpdateKikinOrgRequest request);
    Task DeleteAsync(KikinOrgCode code);

    /// <summary>料率一覧。</summary>
    Task<IReadOnlyList<KikinOrgRateDto>> GetRatesAsync(KikinOrgCode code);

    /// <summary>基準日時点の厚生年金保険料率。</summary>
    Task<IReadOnlyList<KonenRateDto>> GetKonenRateAsync(string asOfDate);

    /// <summary>インポート。</summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<KikinOrgImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null);
}

/// <summary>厚生年金基金詳細画面のタブセクション。</summary>
public enum KikinOrgSection { Basic, Rate }

/// <summary>
/// 厚生年金基金詳細画面の入力項目。
/// </summary>
public enum KikinOrgField
{
    Code,
    Name,
    KikinNumber,
    PostalCode,
    PrefectureCode,
    Address1,
    Address2,
    Tel,
    Fax,
}
