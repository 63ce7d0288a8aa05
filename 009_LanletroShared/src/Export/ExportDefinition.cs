/*
 * Collects header and value-selector pairs for a row type. AddColumn returns the definition, so
 * calls can be chained.
 */
namespace Lanletro.Shared.Export;

/// <summary>出力ファイルの列定義。列は追加した順に並ぶ。</summary>
public class ExportDefinition<T>
{
    public List<ExportColumn<T>> Columns { get; } = new();

    public ExportDefinition<T> AddColumn(string header, Func<T, object?> valueSelector)
    {
        Columns.Add(new ExportColumn<T>(header, valueSelector));
        return this;
    }
}
