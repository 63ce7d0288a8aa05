namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 列を親グリッドへ登録するための契約。
/// </summary>
public interface INsGridColumnSink<TRow>
{
    /// <summary>
    /// 列を親グリッドへ登録する。
    /// </summary>
    void AddColumn(NsGridColumn<TRow> column);
}
