/*
 * Records a one-shot create-office request. RequestCreate sets a pending flag and raises
 * CreateRequested, and the first TryConsume after that returns true and clears the flag.
 */
using System;

namespace Lanletro.Shared.OfficeSelect;

/// <summary>
/// 「事業所新規作成」モード突入要求の既定実装。
/// </summary>
public sealed class OfficeCreateIntent : IOfficeCreateIntent
{
    private bool _pending;

    /// <inheritdoc />
    public event Action? CreateRequested;

    /// <inheritdoc />
    public void RequestCreate()
    {
        _pending = true;
        CreateRequested?.Invoke();
    }

    /// <inheritdoc />
    public bool TryConsume()
    {
        if (!_pending) return false;
        _pending = false;
        return true;
    }
}
