/*
 * Service contract for a master that carries rate periods: basic CRUD, per-period rate fetch and
 * save, and combined save of the basic record with its rate list. The error-field enum keys
 * per-field messages, and the section enum names three tabs, one of them for rates.
 */
using Lanletro.Shared.ValueObjects;
using Lanletro.Shared.Import;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

/// <summary>健保組合マスターのサービス契約。</summary>
public interface IKenpoUnionService
{
    Task<IReadOnlyList<KenpoUnionDto>> GetListAsync();
    Task<KenpoUnionDto> GetAsync(KenpoUnionCode code);
    /// <summary>
    /// The optional rateDraft lets a rate be sent along with the new record; a second CreateAsync
    /// overload takes a full rate list instead.
    /// </summary>
    Task CreateAsync(CreateKenpoUnionRequest request, SaveSyahoRateRequest? rateDraft = null);
    Task UpdateAsync(KenpoUnionCode code, UpdateKenpoUnionRequest request);
    Task DeleteAsync(KenpoUnionCode code);

    /// <summary>料率の表示値（開始年月日を指定可）。</summary>
    Task<SyahoRateViewDto> GetRateAsync(KenpoUnionCode code, string? startDate = null);

    /// <summary>料率期間（料率開始年月日）一覧。</summary>
    Task<IReadOnlyList<SyahoRatePeriodDto>> GetRatePeriodsAsync(KenpoUnionCode code);

    /// <summary>料率保存。</summary>
    Task SaveRateAsync(KenpoUnionCode code, SaveSyahoRateRequest request);

    /// <summary>料率一覧。</summary>
    Task<IReadOnlyList<SyahoRateViewDto>> GetRatesAsync(KenpoUnionCode code);

    /// <summary>基本情報と料率の一括登録。</summary>
    Task CreateAsync(KenpoUnionDto dto, IReadOnlyList<SyahoRateViewDto> rates);

    /// <summary>基本情報と料率の一括保存。</summary>
    Task SaveWithRatesAsync(KenpoUnionCode code, KenpoUnionDto dto, IReadOnlyList<SyahoRateViewDto> rates);

    /// <summary>インポート。</summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<KenpoUnionImportRowDto> rows,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null);
}

/// <summary>健保組合のエラー項目キー。</summary>
public enum KenpoUnionErrorField
{
    Code,
    Name,
    InsurerNumber,
    PrefectureCode,
    PostalCode,
    Address1,
    Address2,
    Tel,
    Fax,
    KaigoAdjustMethod,
    ChoseiAdjustMethod,
    ShikakuShutokuName,
    ShikakuSoushitsuName,
    SanteiKisoName,
    GetsugakuHenkouName,
    ShoyoShiharaiName,
    HifuyoshaIdouName,
}

/// <summary>健保組合詳細画面のタブセクション。</summary>
public enum KenpoUnionSection { Basic, Rate, Unique }
