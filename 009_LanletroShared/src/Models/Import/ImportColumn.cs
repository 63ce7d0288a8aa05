namespace Lanletro.Shared.Models.Import;

/// <summary>
/// Columna de una tabla de importación.
/// </summary>
public class ImportColumn
{
    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public string Id { get; init; } = "";
    public string Header { get; init; } = "";
}
