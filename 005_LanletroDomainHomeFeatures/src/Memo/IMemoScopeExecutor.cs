using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモスコープ指定更新/削除実行の抽象化
/// Single/Future/All のスコープ指定で更新・削除を行う
/// </summary>
public interface IMemoScopeExecutor
{
    /// <summary>
    /// スコープ指定の更新を実行
    /// </summary>
    Task ExecuteUpdateAsync(
        MemoUpdateScopeType scope,
        MemoId memoId,
        bool wasRepeat,
        DateTime occurrenceDate,
        DateTime baseStartDate,
        DateTime startDate,
        int duration,
        int? gallenoSeq,
        string title,
        string body,
        RepeatOption selectedRepeat,
        MemoCustomRepeatSetting? customRepeatSetting);

    /// <summary>
    /// スコープ指定の削除を実行
    /// </summary>
    Task ExecuteDeleteAsync(
        MemoDeleteScopeType scope,
        MemoId memoId,
        DateTime occurrenceDate);
}
