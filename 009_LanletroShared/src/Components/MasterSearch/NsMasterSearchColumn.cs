namespace Lanletro.Shared.Components.MasterSearch;

/// <summary>
/// MasterSearch の列定義。
/// </summary>
/// <typeparam name="TRow">結果行の型。</typeparam>
public sealed class NsMasterSearchColumn<TRow>
{
    /// <summary>
    /// 列の項目 ID。
    /// </summary>
    public required string ItemId { get; init; }

    /// <summary>列タイトル（UI 表示）。</summary>
    public required string Title { get; init; }

    /// <summary>
    /// この列が表すデータ項目名。
    /// </summary>
    public required string FieldName { get; init; }

    /// <summary>行から表示文字列を取り出す。</summary>
    public required Func<TRow, string> Get { get; init; }

    /// <summary>
    /// ソート用キー（null なら <see cref="Get"/> をそのまま使う）。
    /// </summary>
    public Func<TRow, object>? SortBy { get; init; }

    /// <summary>
    /// Without SortBy, rows sort by their displayed text, so "10" sorts before "9".
    /// </summary>
    internal Func<TRow, object> EffectiveSortBy =>
        SortBy ?? (row => Get(row));
}
