/*
 * Exception for one target that has several rate rows with the same start YYYYMM. Its message
 * comes from CmnMsgText.RateStartMonthConflict, and callers can read the duplicate months through
 * DuplicateStarts.
 */
using Lanletro.Domain.CMN.Messages;

namespace Lanletro.Domain.CMN.Services.KenpoUnion;

/// <summary>
/// 料率: 同一対象に同じ適用開始YYYYMM の行が複数登録されている場合に投げる重複例外。
/// </summary>
public class RateStartMonthConflictException : Exception
{
    /// <summary>重複した適用開始YYYYMM。</summary>
    public IReadOnlyList<string> DuplicateStarts { get; }

    /// <param name="targetName">対象呼名（事業所名／健保組合名）。</param>
    /// <param name="duplicateStarts">重複した適用開始YYYYMM。</param>
    public RateStartMonthConflictException(string targetName, IReadOnlyList<string> duplicateStarts)
        : base(CmnMsgText.RateStartMonthConflict(targetName, duplicateStarts))
    {
        DuplicateStarts = duplicateStarts;
    }
}
