using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.GALLENO.Services.Syotei;

/// <summary>
/// 所定労働（GALLENO）サービスインターフェース。親記録（SyoteiSeq）と年度（所定労働年度、4 桁の文字列）を受け取る。
/// </summary>
public interface ISyoteiWorkService
{
    /// <summary>親所定労働SEQ配下の登録年度をすべて取得する（並び順は実装側の責務）。</summary>
    Task<IReadOnlyList<SyoteiWorkYearDetailDto>> GetAllAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq);

    /// <summary>
    /// 親所定労働SEQ配下の最新年度の年平均値 + 月度明細を取得する。
    /// 年度が登録されていない <paramref name="syoteiSeq"/> では null を返す。
    /// The result is nullable, so callers must handle an absent latest year.
    /// </summary>
    Task<SyoteiWorkYearDetailDto?> GetLatestAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq);

    /// <summary>年度＋月度の明細を一括保存する。</summary>
    Task SaveAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq, SaveSyoteiWorkRequest request);

    /// <summary>
    /// 指定年度を削除する（所定労働年度を指定する）。
    /// A single year is addressed by its 所定労働年度 string.
    /// </summary>
    Task DeleteYearAsync(GallenoSeq gallenoSeq, SyoteiSeq syoteiSeq, string 所定労働年度);
}
