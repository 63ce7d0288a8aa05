using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.PayrollSystemGroup;

/// <summary>
/// Implemented against the web API and in memory; both report duplicate codes on save with
/// GallenoMasterSaveDuplicateCodesException.
/// </summary>
public interface IPayrollSystemGroupService
{
    /// <summary>
    /// The list is per office, while the closing-day master below takes no office key.
    /// </summary>
    Task<IReadOnlyList<PayrollSystemGroupDto>> GetListAsync(GallenoSeq gallenoSeq);

    /// <summary>
    /// 締日マスタ一覧を取得する。
    /// 新規行の締日候補用に、事業所に登録済みの締日一覧を取得する。
    /// </summary>
    Task<IReadOnlyList<OfficeClosingDay>> GetClosingDaysAsync();

    Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<PayrollSystemGroupBatchItem> adds,
        IReadOnlyList<PayrollSystemGroupBatchItem> updates,
        IReadOnlyList<PayrollSystemGroupSeq> deleteSeqs);

    /// <summary>
    /// The office key here is a nullable int, not GallenoSeq.
    /// gallenoSeq is typed nullable but both implementations need a value: the API one throws on null.
    /// </summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<PayrollSystemGroupImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Overwrite,
        IReadOnlyList<string>? boundFieldIds = null);
}
