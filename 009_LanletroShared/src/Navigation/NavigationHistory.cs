/*
 * Keeps a thread-safe list of visited locations with a current index and a pending flag. Every
 * change is made under one lock, and HistoryChanged is raised after the lock is released. A Push
 * made while the last Push, replace or move is still pending reuses that slot instead of
 * advancing.
 */
namespace Lanletro.Shared.Navigation;

/// <summary>
/// ページ遷移の履歴。
/// 記録（Push / ReplaceCurrent / GoBack / GoForward）は遷移の前に行い、その位置は到着するまで「保持中」となる。
/// 到着（<see cref="CommitPending"/>）しないまま次の Push が来たら、届かなかった位置は新しい位置で上書きされ、
/// 戻る履歴には残らない。
/// </summary>
public sealed class NavigationHistory : INavigationHistory
{
    private readonly object _gate = new();
    private readonly List<NavigationLocation> _entries = [];
    /// <summary>
    /// -1 means the history is empty; otherwise it points at Current.
    /// </summary>
    private int _index = -1;
    /// <summary>
    /// Set by every recording call and cleared by CommitPending or Clear; while it is set, the next
    /// Push overwrites the entry at _index.
    /// </summary>
    private bool _pending;

    public NavigationLocation? Current
    {
        get { lock (_gate) return _index >= 0 ? _entries[_index] : null; }
    }

    public bool CanGoBack
    {
        get { lock (_gate) return _index > 0; }
    }

    public bool CanGoForward
    {
        get { lock (_gate) return _index < _entries.Count - 1; }
    }

    public IReadOnlyList<NavigationLocation> History
    {
        // Returns a copy, so callers can enumerate it without holding the lock.
        get { lock (_gate) return _entries.ToArray(); }
    }

    public event Action? HistoryChanged;

    public void Push(NavigationLocation location)
    {
        lock (_gate)
        {
            // An entry that never arrived is overwritten rather than kept for Back.
            if (!_pending || _index < 0)
            {
                _index++;
            }
            // Drops every entry from _index on, so pushing after a move back discards the forward
            // history. Example: with [A, B, C] committed at B, Push D gives [A, B, D], and a
            // second Push E before commit gives [A, B, E].
            _entries.RemoveRange(_index, _entries.Count - _index);
            _entries.Add(location);
            _pending = true;
        }
        HistoryChanged?.Invoke();
    }

    public void ReplaceCurrent(NavigationLocation location)
    {
        lock (_gate)
        {
            // On an empty history the replacement becomes the only entry, at index 0.
            if (_index < 0)
            {
                _entries.Add(location);
                _index = 0;
            }
            else
            {
                // Forward entries are kept; only the current slot changes.
                _entries[_index] = location;
            }
            _pending = true;
        }
        HistoryChanged?.Invoke();
    }

    public NavigationLocation? GoBack() => Move(-1);

    public NavigationLocation? GoForward() => Move(+1);

    private NavigationLocation? Move(int step)
    {
        NavigationLocation target;
        lock (_gate)
        {
            var next = _index + step;
            // A move out of range, or on an empty history, returns null without changing state or
            // raising HistoryChanged.
            if (next < 0 || next >= _entries.Count || _index < 0)
            {
                return null;
            }
            _index = next;
            // The move is pending, so a Push before arrival replaces the entry just moved to.
            // Example: [A, B, C] at C, then GoBack and Push D, gives [A, D].
            _pending = true;
            target = _entries[next];
        }
        // Raised outside the lock, so handlers run without holding _gate.
        HistoryChanged?.Invoke();
        return target;
    }

    public void CommitPending()
    {
        lock (_gate)
        {
            // A commit with nothing pending changes nothing and raises no event.
            if (!_pending) return;
            _pending = false;
        }
        HistoryChanged?.Invoke();
    }

    public void Clear()
    {
        lock (_gate)
        {
            _entries.Clear();
            _index = -1;
            _pending = false;
        }
        HistoryChanged?.Invoke();
    }
}
