/*
 * Maintains municipality records per office. Records are keyed by GallenoSeq plus a body code. It
 * offers listing, single create, update and delete, a bulk save that returns an int count, and row
 * import whose duplicate handling defaults to Skip.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.LocalGovOrg;

public interface ILocalGovOrgService
{
    Task<IReadOnlyList<LocalGovOrgDto>> GetListAsync(GallenoSeq gallenoSeq);

    Task CreateAsync(GallenoSeq gallenoSeq, CreateLocalGovOrgRequest request);

    Task UpdateAsync(GallenoSeq gallenoSeq, string 団体コード, UpdateLocalGovOrgRequest request);

    Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkLocalGovOrgItem> items);

    Task DeleteAsync(GallenoSeq gallenoSeq, string 団体コード);

    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<LocalGovOrgImportRowDto> rows,
        GallenoSeq 事業所SEQ,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}

/// <summary>
/// Lists the two fields, Code and CollAgentNo, that this service's errors can point at.
/// </summary>
public enum LocalGovOrgErrorField
{
    Code,
    CollAgentNo
}
