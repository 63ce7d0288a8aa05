using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Department;

/// <summary>部門マスタ操作</summary>
public interface IDepartmentService
{
    /// <summary>
    /// An empty or null response comes back as an empty list, never null.
    /// </summary>
    Task<IReadOnlyList<DepartmentDto>> GetListAsync(GallenoSeq gallenoSeq);

    /// <summary>追加・更新・削除をまとめて保存する。</summary>
    /// <remarks>
    /// Adds, updates and deletes for one office go in a single call, and deletes are given by
    /// DepartmentSeq only.
    /// </remarks>
    Task<GallenoMasterBatchSaveResult> SaveBatchAsync(
        GallenoSeq gallenoSeq,
        IReadOnlyList<BulkDepartmentItem> adds,
        IReadOnlyList<BulkDepartmentItem> updates,
        IReadOnlyList<DepartmentSeq> deleteSeqs);

    /// <summary>CSV 行群を一括投入する。</summary>
    /// <remarks>
    /// When omitted, duplicateHandling defaults to skipping rows that already exist.
    /// </remarks>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<DepartmentImportRowDto> rows,
        GallenoSeq jgyseq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}
