/*
 * Provides a connectable source of migration started, cancelled, progress and completed events.
 * Callers connect and subscribe, then disconnect or dispose it asynchronously, and IsConnected
 * reports the link.
 */
namespace Lanletro.Domain.DataMigration.Services.Abstractions;

public interface IMigrationHubClient : IAsyncDisposable
{
    bool IsConnected { get; }

    event Action<MigrationStartedEvent>? OnStarted;
    event Action<MigrationCancelledEvent>? OnCancelled;
    event Action<MigrationProgressEvent>? OnProgress;
    event Action<MigrationCompletedEvent>? OnCompleted;

    Task ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync();
}
