namespace Lanletro.Shared.Startup;

/// <summary>
/// <see cref="ISessionExpiryState"/> の実装。状態が変わった時だけ Changed を発火する。
/// </summary>
public sealed class SessionExpiryState : ISessionExpiryState
{
    private readonly object _gate = new();
    private bool _isExpired;

    public bool IsExpired
    {
        get { lock (_gate) return _isExpired; }
    }

    public event Action? Changed;

    public void MarkExpired() => Set(true);

    public void Clear() => Set(false);

    private void Set(bool expired)
    {
        // The flag is set under the lock and the event raised outside it, so handlers that read
        // IsExpired never block on the gate.
        lock (_gate)
        {
            if (_isExpired == expired) return;
            _isExpired = expired;
        }
        Changed?.Invoke();
    }
}
