namespace Lanletro.Domain.DataMigration.Services.SystemDb;

/// <summary>
/// システムDB の項目セットテーブルから <b>検査で参照する列のみ</b> を射影した行型。
/// </summary>
public sealed class SalaryItemSetRow
{
    /// <summary>項目セットID（Base・SetDetail との結合キー）。</summary>
    public string 項目セットID { get; set; } = "";

    /// <summary>項目セット連番。</summary>
    public int 項目セット連番 { get; set; }

    /// <summary>項目固定有無（1=固定項目）。</summary>
    public string? 項目固定有無 { get; set; }

    /// <summary>複数連番文字（同一セットの複数連番を区別する名称の付加文字）。</summary>
    public string? 複数連番文字 { get; set; }

    /// <summary>削除フラグ（1=論理削除）。</summary>
    public string? 削除フラグ { get; set; }
}
