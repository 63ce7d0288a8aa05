namespace Lanletro.Domain.GALLENO.Services.Office;

using Lanletro.Shared.ValueObjects;

/// <summary>
/// 事業所一括登録の結果件数を保持する結果モデル。
/// </summary>
public class BulkOfficeSaveResult
{
    /// <summary>登録対象として算出した件数。</summary>
    public int Requested { get; set; }

    /// <summary>書き込んだ件数。</summary>
    public int Updated { get; set; }

    /// <summary>取り込まなかった件数。</summary>
    public int Skipped { get; set; }

    /// <summary>失敗した件数。</summary>
    public int Failed { get; set; }

    /// <summary>失敗した行の連番。</summary>
    public List<GallenoSeq> FailedSeqs { get; set; } = new();
}
