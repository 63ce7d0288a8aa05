using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Housing;

public interface IHousingService
{
    Task<IReadOnlyList<HousingDto>> GetListAsync(GallenoSeq gallenoSeq);

    Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<HousingBatchItem> adds,
        IReadOnlyList<HousingBatchItem> updates,
        IReadOnlyList<HousingSeq> deleteSeqs);

    /// <summary>
    /// Unlike the list and save methods, the office key here is a nullable int rather than GallenoSeq.
    /// </summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<HousingImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}
