using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.JobPost;

public interface IJobPostService
{
    Task<IReadOnlyList<JobPostDto>> GetListAsync(GallenoSeq gallenoSeq);

    Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<JobPostBatchItem> adds,
        IReadOnlyList<JobPostBatchItem> updates,
        IReadOnlyList<JobPostSeq> deleteSeqs);

    /// <summary>
    /// The office key here is a nullable int, not the GallenoSeq used by the list and save methods.
    /// </summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<JobPostImportRowDto> rows,
        int? gallenoSeq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}
