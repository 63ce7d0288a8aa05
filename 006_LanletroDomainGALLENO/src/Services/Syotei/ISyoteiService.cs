/*
 * Maintains annual prescribed-working records per office. Single records are keyed by GallenoSeq
 * plus SyoteiSeq. It offers plain create and update, variants that save the row with its yearly
 * entries in one call, a bulk save returning an int, delete, and import.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

public interface ISyoteiService
{
    Task<IReadOnlyList<SyoteiDto>> GetListAsync(GallenoSeq gallenoSeq);

    Task<SyoteiSeq> CreateAsync(GallenoSeq gallenoSeq, CreateSyoteiRequest request);

    /// <summary>新規画面 暗黙保存: 行 + 年度
    /// 所定労働をまとめて作成する。</summary>
    Task<SyoteiSeq> CreateWithYearsAsync(
        GallenoSeq gallenoSeq,
        CreateSyoteiRequest request,
        IReadOnlyList<SaveSyoteiWorkRequest> years);

    /// <summary>編集画面 暗黙保存: 行 +
    /// 年度所定労働をまとめて更新する。</summary>
    Task UpdateWithYearsAsync(
        GallenoSeq gallenoSeq,
        SyoteiSeq 所定労働SEQ,
        CreateSyoteiRequest request,
        IReadOnlyList<SaveSyoteiWorkRequest> years);

    /// <summary>
    /// This plain update takes UpdateSyoteiRequest, while UpdateWithYearsAsync reuses
    /// CreateSyoteiRequest for the row.
    /// </summary>
    Task UpdateAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ, UpdateSyoteiRequest request);

    /// <summary>
    /// Returns an int rather than the saved sequences.
    /// </summary>
    Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkSyoteiItem> items);

    Task DeleteAsync(GallenoSeq gallenoSeq, SyoteiSeq 所定労働SEQ);

    /// <summary>
    /// The office key here is a nullable int, unlike the GallenoSeq used elsewhere in this service.
    /// </summary>
    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<SyoteiImportRowDto> rows,
        int? jgyseq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}

/// <summary>
/// Syotei inputs that validation can point at.
/// </summary>
public enum SyoteiField
{
    Code,
    Name,
    StartMonth,
    StartDay,
    BaseMonth,
    WorkHour,
    WorkMinute
}

/// <summary>基準月オフセット (基準となる月からの相対月)。</summary>
public enum BaseMonthOffset
{
    /// <summary>
    /// Each value is a month delta. From a base month of 4, 前月 gives 3, 当月 gives 4, 翌月 gives 5 and
    /// 翌々月 gives 6.
    /// </summary>
    前月 = -1,
    当月 = 0,
    翌月 = 1,
    翌々月 = 2
}
