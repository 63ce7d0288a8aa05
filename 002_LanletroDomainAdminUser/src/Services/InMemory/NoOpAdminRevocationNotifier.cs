/*
 * Stands in for the revocation notifier in stub or demo mode: start, stop and dispose only flip
 * IsRunning, none of the four events is ever raised, and broadcasting does nothing.
 */
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.AdminUser.Services.InMemory;

/// <summary>
/// IAdminRevocationNotifier のインメモリ実装（Stub/デモモード用）。
/// 非同期通知は何も行わない。
/// </summary>
internal sealed class NoOpAdminRevocationNotifier : IAdminRevocationNotifier, IAsyncDisposable
{
    /// <inheritdoc/>
    public bool IsRunning { get; private set; }

    /// <inheritdoc/>
    public Task StartAsync(CancellationToken ct = default)
    {
        // Nothing is connected here; only the flag changes.
        IsRunning = true;
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task StopAsync(CancellationToken ct = default)
    {
        // Calling this before StartAsync is harmless; the flag simply stays false.
        IsRunning = false;
        return Task.CompletedTask;
    }

#pragma warning disable CS0067 // InMemory では通知を発火しない
    /// <inheritdoc/>
    public event EventHandler<AdminStatusChangedEvent>? AdminStatusChanged;

    /// <inheritdoc/>
    public event EventHandler<AdminRevocationEvent>? AdminRevoked;

    /// <inheritdoc/>
    public event EventHandler<UserListChangedEvent>? UserListChanged;

    /// <inheritdoc/>
    public event EventHandler<BulkDeleteProgressEvent>? BulkDeleteProgress;
#pragma warning restore CS0067

    /// <inheritdoc/>
    public Task BroadcastUserListChangedAsync(UserListChangedEvent evt, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <inheritdoc/>
    public ValueTask DisposeAsync()
    {
        // Disposing leaves the notifier in the same stopped state as StopAsync.
        IsRunning = false;
        return ValueTask.CompletedTask;
    }
}
