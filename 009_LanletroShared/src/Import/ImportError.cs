namespace Lanletro.Shared.Import;

/// <summary>
/// Represents a single validation or conversion error encountered while importing data.
///
/// <para>
/// The record is immutable; use the generated <c>with</c> expression to
/// derive modified copies.
/// </para>
/// </summary>
/// <param name="Row">
/// The row number within the source file that produced the error.
/// </param>
/// <param name="Column">
/// The name of the column that produced the error.
/// </param>
/// <param name="Message">
/// A human-readable description of the error.
/// </param>
public record ImportError(int Row, string Column, string Message);
