/*
 * Carries out a scoped update or delete of a repeating memo as a fixed sequence of IMemoService
 * calls, each awaited before the next. An update to one occurrence or to the rest of the series
 * first cuts the old series and then creates a new memo. An update to the whole series rewrites
 * the memo in place and then replaces or drops its rule. No earlier step is undone if a later one
 * throws.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// 繰返しメモのスコープ指定の更新・削除を <see cref="IMemoService"/> の操作に分解して実行する。
/// この予定のみ: その日の発生を取り消し、新しい単発メモを作る。
/// 以降の予定: その日以降の繰返しを終え、その日から新しい系列を作る。
/// すべての予定: メモ本体と繰返しルールを書き換える（削除はメモごと）。
/// </summary>
public class MemoScopeExecutor : IMemoScopeExecutor
{
    private readonly IMemoService _memoService;

    public MemoScopeExecutor(IMemoService memoService)
    {
        _memoService = memoService;
    }

    public async Task ExecuteUpdateAsync(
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
        MemoCustomRepeatSetting? customRepeatSetting)
    {
        // A blank or whitespace-only body is sent as null in every branch.
        var bodyOrNull = string.IsNullOrWhiteSpace(body) ? null : body;
        switch (scope)
        {
            case MemoUpdateScopeType.Single:
                await _memoService.CancelMemoOccurrenceAsync(memoId, occurrenceDate);
                // No RepeatRule is set, so the replacement is a one-off memo on the edited start
                // date.
                await _memoService.CreateMemoAsync(new CreateMemoRequest
                {
                    GallenoSeq = gallenoSeq, StartDate = startDate, Duration = duration, Title = title, Body = bodyOrNull,
                });
                break;
            case MemoUpdateScopeType.Future:
                await _memoService.TerminateMemoFromDateAsync(memoId, occurrenceDate);
                // The new series' rule is built from the edited start date, so its weekday and
                // day-of-month options follow that date.
                await _memoService.CreateMemoAsync(new CreateMemoRequest
                {
                    GallenoSeq = gallenoSeq, StartDate = startDate, Duration = duration, Title = title, Body = bodyOrNull,
                    RepeatRule = RepeatRuleBuilder.Build(selectedRepeat, customRepeatSetting, startDate),
                });
                break;
            // Covers All and any other scope value.
            default:
                // The memo keeps baseStartDate rather than the edited start date, and the rule
                // below is built from that same date.
                await _memoService.UpdateMemoAsync(memoId, new UpdateMemoRequest
                {
                    GallenoSeq = gallenoSeq, StartDate = baseStartDate, Duration = duration, Title = title, Body = bodyOrNull,
                });
                var rule = RepeatRuleBuilder.Build(selectedRepeat, customRepeatSetting, baseStartDate);
                if (rule != null)
                    await _memoService.UpdateRepeatRuleAsync(memoId, rule);
                else if (wasRepeat)
                    await _memoService.RemoveRepeatRuleAsync(memoId);
                break;
        }
    }

    public Task ExecuteDeleteAsync(MemoDeleteScopeType scope, MemoId memoId, DateTime occurrenceDate) => scope switch
    {
        MemoDeleteScopeType.Single => _memoService.CancelMemoOccurrenceAsync(memoId, occurrenceDate),
        MemoDeleteScopeType.Future => _memoService.TerminateMemoFromDateAsync(memoId, occurrenceDate),
        _ => _memoService.DeleteMemoAsync(memoId),
    };
}
