/*
 * Holds the counts and failure details of one bulk master import; ImportRowSkipMerger builds a new
 * instance from a server result plus client-side skips.
 */
namespace Lanletro.Shared.Import;

/// <summary>マスタ一括登録の件数と失敗内容。</summary>
public class MasterImportResult
{
    public int Inserted { get; set; }
    public int Updated { get; set; }
    public int Skipped { get; set; }
    /// <summary>
    /// After a merge this also counts client skips, one per skipped row.
    /// </summary>
    public int Failed { get; set; }

    /// <summary>失敗した行のコード。</summary>
    public List<string> FailedCodes { get; set; } = new();

    /// <summary>行単位の失敗（Index は送信した行の位置）。</summary>
    public List<MasterImportFailedRow> FailedRows { get; set; } = new();
}

/// <summary>
/// 失敗した行。FromClient はサーバへ送る前に画面側で弾いた行で、理由はそのまま集計に使う。
/// </summary>
public record MasterImportFailedRow(int Index, string Reason, bool FromClient = false);
