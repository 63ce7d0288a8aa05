/*
 * Maintains qualification records per office. It lists them and batch-saves adds, updates and
 * deletes in one call. It also imports rows, with duplicate handling defaulting to Skip.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Qualification;

public interface IQualificationService
{
    Task<IReadOnlyList<QualificationDto>> GetListAsync(GallenoSeq gallenoSeq);

    Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<QualificationBatchItem> adds,
        IReadOnlyList<QualificationBatchItem> updates,
        IReadOnlyList<QualificationSeq> deleteSeqs);

    /// <summary>
    /// The office key here is a nullable int, not the GallenoSeq taken by GetListAsync and
    /// SaveBatchAsync.
    /// </summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<QualificationImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}
