/*
 * Tracks IDirtyAware instances per window id, so one call can check every window for unsaved
 * changes.
 */
namespace Lanletro.Shared.Dirty;

/// <summary>
/// 表示中の IDirtyAware を窓ごとに登録しておき、ログアウト等で未保存の変更が残っていないかを問う。
/// </summary>
public interface IDirtyTrackerRegistry
{
    void Register(IDirtyAware tracker, Guid windowId);
    void Unregister(IDirtyAware tracker, Guid windowId);

    /// <summary>登録中のいずれかに未保存の変更があるか。</summary>
    bool HasAnyDirty();
}
