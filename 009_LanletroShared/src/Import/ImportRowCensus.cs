namespace Lanletro.Shared.Import;

/// <summary>
/// Summary of resolved import rows: whether keys are bound, and how many rows are
/// new or updates.
/// </summary>
/// <param name="KeysBound">
/// True when keys have been resolved for the rows.  When false, every row is
/// treated as a new row.
/// </param>
/// <param name="NewCount">
/// Count of rows that will be inserted.
/// </param>
/// <param name="UpdateCount">
/// Count of rows that will be updated.
/// </param>
public sealed record ImportRowCensus(
    bool KeysBound,
    int  NewCount,
    int  UpdateCount)
{
    /// <summary>
    /// KeysBound is false, so HasNewRows is true here even though both counts are zero; an
    /// unresolved census never counts as a no-op.
    /// </summary>
    public static readonly ImportRowCensus Unknown = new(false, 0, 0);

    /// <summary>True when at least one row will be inserted; False when the file is
    /// pure no-op (KeysBound and NewCount == 0).</summary>
    public bool HasNewRows => !KeysBound || NewCount > 0;
}
