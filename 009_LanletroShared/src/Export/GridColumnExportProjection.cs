/*
 * FromColumns walks the grid columns in order and adds one export column per grid column, or one
 * per part, each with a getter closure. A whole column's closure calls Value when it runs. Value
 * returns the display text when ExportUsesDisplay is set. Otherwise it returns the first getter
 * present among Get, IntGet and DateGet, and falls back to the display text when none is set.
 */
using Lanletro.Shared.Components.Grid;

namespace Lanletro.Shared.Export;

/// <summary>
/// 一覧の列定義から出力する列定義を作る。分割値（ExportParts）のある列はその値を別々の列に書き、
/// ExportUsesDisplay の列は表示文字、それ以外の列は値（コード）を書く。
/// </summary>
public static class GridColumnExportProjection
{
    public static ExportDefinition<T> FromColumns<T>(IEnumerable<NsGridColumn<T>> columns)
    {
        var definition = new ExportDefinition<T>();
        foreach (var column in columns)
        {
            // A null or empty part list falls through to the single-column path below.
            if (column.ExportParts is { Count: > 0 } parts)
            {
                foreach (var part in parts)
                {
                    definition.AddColumn(part.Header, row => part.Get(row));
                }
                continue;
            }
            definition.AddColumn(column.Title, row => Value(column, row));
        }
        return definition;
    }

    private static object? Value<T>(NsGridColumn<T> column, T row)
    {
        if (column.ExportUsesDisplay) return column.Display(row);
        if (column.Get is not null) return column.Get(row);
        if (column.IntGet is not null) return column.IntGet(row);
        if (column.DateGet is not null) return column.DateGet(row);
        return column.Display(row);
    }
}
