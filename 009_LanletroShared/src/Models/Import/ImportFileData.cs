using System.Collections.Generic;
using System.Linq;

namespace Lanletro.Shared.Models.Import;

/// <summary>
/// Tabla en memoria leída de un archivo de importación.
/// </summary>
public class ImportFileData
{
    /// <summary>
    /// Each array in Rows is read against these columns by position.
    /// </summary>
    public List<ImportColumn> Columns { get; init; } = new();
    public List<string[]> Rows { get; init; } = new();

    // Primera fila de datos (tras la cabecera)
    public int FirstDataRowNumber { get; init; } = 2;

    /// <summary>
    /// Fila 1 = cabecera, 2 = primera fila de datos... Si falta o no cuadra con <see cref="Rows"/>, se asume
    /// <see cref="FirstDataRowNumber"/> + i para la fila i de la lista de datos.
    /// </summary>
    public List<int> RowNumbers { get; init; } = new();

    public int RowNumberAt(int index)
    {
        // An index outside RowNumbers falls back to FirstDataRowNumber + index, so a short or
        // empty list still yields numbers; index 3 with the default 2 gives 5.
        if (index < 0 || index >= RowNumbers.Count)
        {
            return FirstDataRowNumber + index;
        }

        return RowNumbers[index];
    }

    public IReadOnlyList<int> DataRowNumbers()
    {
        // The stored list is returned only when it covers every row; a mismatched or empty list is
        // rebuilt per index.
        if (RowNumbers.Count == Rows.Count && Rows.Count > 0)
        {
            return RowNumbers;
        }

        return Enumerable.Range(0, Rows.Count).Select(RowNumberAt).ToList();
    }
}
