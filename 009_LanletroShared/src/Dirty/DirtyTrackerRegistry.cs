namespace Lanletro.Shared.Dirty;

/// <summary>
/// アプリ全体で 1 つ（シングルトン）。窓ごとに別スレッドで描画されるため、登録の出し入れはロックで守る。
/// </summary>
public sealed class DirtyTrackerRegistry : IDirtyTrackerRegistry
{
    private readonly object _gate = new();
    private readonly HashSet<(IDirtyAware Tracker, Guid WindowId)> _entries = new();

    public void Register(IDirtyAware tracker, Guid windowId)
    {
        lock (_gate) _entries.Add((tracker, windowId));
    }

    public void Unregister(IDirtyAware tracker, Guid windowId)
    {
        lock (_gate) _entries.Remove((tracker, windowId));
    }

    public bool HasAnyDirty()
    {
        // HasUnsavedChanges is read outside the lock: it is the page's own code.
        IDirtyAware[] trackers;
        lock (_gate) trackers = _entries.Select(e => e.Tracker).ToArray();
        return trackers.Any(t => t.HasUnsavedChanges);
    }
}
