using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

public interface IDepartmentService
{
    Task<IReadOnlyList<DepartmentDto>> GetListAsync(GallenoSeq gallenoSeq);

    /// <summary>
    /// Adds, updates and deletes for one office go in a single call, and deletes are given by
    /// DepartmentSeq only.
    /// </summary>
    Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<BulkDepartmentItem> adds,
        IReadOnlyList<BulkDepartmentItem> updates,
        IReadOnlyList<DepartmentSeq> deleteSeqs);

    /// <summary>CSV 行群を一括投入する。</summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<DepartmentImportRowDto> rows,
        GallenoSeq jgyseq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}
