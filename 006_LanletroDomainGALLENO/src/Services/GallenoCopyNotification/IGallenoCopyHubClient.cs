/*
 * Contract for a disposable hub connection. It raises started, progress and completed copy events,
 * plus a signal on reconnect, and has explicit connect, disconnect and connection-state members.
 */
namespace Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;

/// <summary>GALLENO 事業所複写通知 SignalR Hub クライアント契約。</summary>
public interface IGallenoCopyHubClient : IAsyncDisposable
{
    event Action<GallenoCopyStartedEvent>? OnStarted;

    event Action<GallenoCopyProgressEvent>? OnProgress;

    event Action<GallenoCopyCompletedEvent>? OnCompleted;

    event Action? OnReconnected;

    bool IsConnected { get; }

    Task ConnectAsync(CancellationToken ct = default);

    Task DisconnectAsync();
}
