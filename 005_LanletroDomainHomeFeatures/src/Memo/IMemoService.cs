using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Domain.Home.Features.Memo;

/// <summary>
/// メモサービスのインターフェース
/// TOPページでメモを管理するために使用するサービスの抽象化
/// </summary>
public interface IMemoService
{
    /// <summary>
    /// メモを新規作成する
    /// </summary>
    Task<MemoId> CreateMemoAsync(CreateMemoRequest request);

    /// <summary>
    /// メモを更新する
    /// </summary>
    Task UpdateMemoAsync(MemoId memoId, UpdateMemoRequest request);

    /// <summary>
    /// 繰り返しルールを更新する（ルール変更 or 新規追加）
    /// </summary>
    /// <param name="memoId">メモID</param>
    /// <param name="request">繰り返しルールリクエスト</param>
    Task UpdateRepeatRuleAsync(MemoId memoId, CreateRepeatRuleRequest request);

    /// <summary>
    /// 繰り返しルールを解除する
    /// </summary>
    /// <param name="memoId">メモID</param>
    Task RemoveRepeatRuleAsync(MemoId memoId);

    /// <summary>
    /// メモを削除する
    /// </summary>
    Task DeleteMemoAsync(MemoId memoId);

    /// <summary>
    /// メモの指定日発生分のみキャンセルする
    /// </summary>
    /// <param name="memoId">メモID</param>
    /// <param name="targetDate">キャンセルする発生日</param>
    Task CancelMemoOccurrenceAsync(MemoId memoId, DateTime targetDate);

    /// <summary>
    /// メモの指定日以降の繰り返しを終了する
    /// </summary>
    /// <param name="memoId">メモID</param>
    /// <param name="fromDate">終了開始日</param>
    Task TerminateMemoFromDateAsync(MemoId memoId, DateTime fromDate);

    /// <summary>
    /// 週間のメモ（ラベル）を取得する
    /// </summary>
    Task<IReadOnlyList<MemoListLabel>> GetWeeklyMemosAsync();

    /// <summary>
    /// メモ詳細を取得する
    /// </summary>
    Task<MemoEditModel> GetMemoDetailAsync(MemoId memoId);

    /// <summary>
    /// 指定範囲のカレンダー表示データを取得する
    /// </summary>
    Task<IReadOnlyList<MemoCalendarItem>> GetMemoCalendarItemsAsync(DateTime rangeStart, DateTime rangeEnd);

    /// <summary>
    /// フィルタアイテムを取得する
    /// </summary>
    Task<IReadOnlyList<MemoFilterItem>> GetMemoFilterItemsAsync();

    /// <summary>
    /// 色パレットを取得する
    /// </summary>
    Task<IReadOnlyList<string>> GetColorPaletteAsync();

    /// <summary>
    /// フィルタの色を保存する
    /// </summary>
    Task UpdateFilterColorAsync(string filterKey, string color);

    /// <summary>
    /// Saves whether the filter identified by filterKey is shown or hidden.
    /// </summary>
    Task UpdateFilterVisibilityAsync(string filterKey, bool isVisible);
}
