/*
 * Maintains labour insurance locations per office. Single records are keyed by GallenoSeq plus
 * LocationSeq. It offers listing, create, update and delete, a bulk save returning an int, and
 * import defaulting to Skip.
 */
using Lanletro.Shared.Import;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Location;

public interface ILocationService
{
    Task<IReadOnlyList<LocationDto>> GetListAsync(GallenoSeq gallenoSeq);

    /// <summary>
    /// Unlike UpdateAsync, creation returns the new LocationSeq so the caller can keep working with
    /// the record.
    /// </summary>
    Task<LocationSeq> CreateAsync(GallenoSeq gallenoSeq, CreateLocationRequest request);

    Task UpdateAsync(GallenoSeq gallenoSeq, LocationSeq 事業場SEQ, UpdateLocationRequest request);

    Task<int> SaveBulkAsync(GallenoSeq gallenoSeq, IReadOnlyList<BulkLocationItem> items);

    Task DeleteAsync(GallenoSeq gallenoSeq, LocationSeq 事業場SEQ);

    Task<MasterImportResult> ImportAsync(
        IReadOnlyList<LocationImportRowDto> rows,
        GallenoSeq jgyseq,
        DuplicateHandling duplicateHandling = DuplicateHandling.Skip,
        IReadOnlyList<string>? boundFieldIds = null);
}

/// <summary>
/// Location inputs that validation can point at.
/// </summary>
public enum LocationField
{
    Code,
    Name,
    PostalCode,
    Tel,
    Fax
}
