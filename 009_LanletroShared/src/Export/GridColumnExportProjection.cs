using Lanletro.Shared.Components.Grid;

namespace Lanletro.Shared.Export;

/// <summary>一覧の列定義から、画面の表示どおりの文字を出力する列定義を作る。</summary>
public static class GridColumnExportProjection
{
    public static ExportDefinition<T> FromColumns<T>(IEnumerable<NsGridColumn<T>> columns)
    {
        var definition = new ExportDefinition<T>();
        foreach (var column in columns)
        {
            definition.AddColumn(column.Title, row => column.Display(row));
        }
        return definition;
    }
}
