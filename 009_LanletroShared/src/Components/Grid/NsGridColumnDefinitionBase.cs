/*
 * The base for column-definition components. They render nothing themselves; on initialization
 * they build their column, copy the shared help and export parameters onto it, and add it to the
 * cascaded grid sink.
 */
using Microsoft.AspNetCore.Components;

namespace Lanletro.Shared.Components.Grid;

/// <summary>
/// 列定義コンポーネントの基底。自分は何も描画せず、初期化時に <see cref="BuildColumn"/> の列へ
/// 共通パラメータを写して親グリッド（cascade された <see cref="INsGridColumnSink{TRow}"/>）へ登録する。
/// 列がそろった後の再描画はグリッド側が行う。
/// </summary>
public abstract class NsGridColumnDefinitionBase<TRow> : ComponentBase
{
    [CascadingParameter] public INsGridColumnSink<TRow>? Sink { get; set; }

    /// <summary>列ヘッダのヘルプキー（指定があればヘッダにヘルプアイコンを出す）。</summary>
    [Parameter] public string? HelpKey { get; set; }

    /// <summary>ヘルプのページ ID。</summary>
    [Parameter] public string? HelpPage { get; set; }

    /// <summary>エクスポートで表示文字の代わりに書く分割値。</summary>
    [Parameter] public IReadOnlyList<NsGridExportPart<TRow>>? ExportParts { get; set; }

    /// <summary>エクスポートで表示文字を書くか。</summary>
    [Parameter] public bool ExportUsesDisplay { get; set; }

    protected abstract NsGridColumn<TRow> BuildColumn();

    /// <summary>
    /// Runs once per component. Without a cascaded sink, no column is built or registered.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Sink is null)
        {
            return;
        }

        var column = BuildColumn();
        // Copied after BuildColumn, so these parameters overwrite whatever the subclass set on the
        // column.
        column.HelpKey = HelpKey;
        column.HelpPage = HelpPage;
        column.ExportParts = ExportParts;
        column.ExportUsesDisplay = ExportUsesDisplay;
        Sink.AddColumn(column);
    }
}
