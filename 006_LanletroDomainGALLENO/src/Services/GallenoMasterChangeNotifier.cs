/*
 * Raises Changed synchronously with the given message for each NotifyChanged call. Nothing happens
 * when there are no subscribers.
 */
namespace Lanletro.Domain.GALLENO.Services;

/// <summary>マスターの変更を通知するサービスの既定実装。</summary>
public sealed class GallenoMasterChangeNotifier : IGallenoMasterChangeNotifier
{
    /// <inheritdoc />
    public event Action<string?>? Changed;

    /// <inheritdoc />
    public void NotifyChanged(string? message = null)
    {
        Changed?.Invoke(message);
    }
}
