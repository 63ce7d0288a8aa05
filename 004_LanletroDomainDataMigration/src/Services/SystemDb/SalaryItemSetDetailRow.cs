namespace Lanletro.Domain.DataMigration.Services.SystemDb;

/// <summary>
/// システムDB の項目セット明細テーブルから <b>検査で参照する列のみ</b> を射影した行型。
/// </summary>
public sealed class SalaryItemSetDetailRow
{
    /// <summary>項目セットID（Set 結合キー）。</summary>
    public string 項目セットID { get; set; } = "";

    /// <summary>項目分類（Base と同じ形で比較する）。</summary>
    public string 項目分類 { get; set; } = "";

    /// <summary>項目タイプ（Base と同じ形で比較する）。</summary>
    public string 項目タイプ { get; set; } = "";

    /// <summary>項目セット分類（1=入力なし、2=連番を問わず同一扱い）。</summary>
    public string? 項目セット分類 { get; set; }

    /// <summary>削除フラグ（1=論理削除）。</summary>
    public string? 削除フラグ { get; set; }
}
