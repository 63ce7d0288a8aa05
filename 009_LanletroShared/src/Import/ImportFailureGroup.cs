namespace Lanletro.Shared.Import;

/// <summary>
/// Groups per-row import failures that share the same cause at the same column, so the
/// UI can render a single line for a whole class of failure instead of one error line
/// per failing row.
/// </summary>
/// <param name="Column">The column (or parse context) the failures share.</param>
/// <param name="Reason">The reason text shared by the failures.</param>
/// <param name="Count">Total rows in this group.</param>
/// <param name="SampleRows">A few file rows, for quick cross-reference against the source file.</param>
public sealed record ImportFailureGroup(
    string                    Column,
    string                    Reason,
    int                       Count,
    IReadOnlyList<int>        SampleRows);
