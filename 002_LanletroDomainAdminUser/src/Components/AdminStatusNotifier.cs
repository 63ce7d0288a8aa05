/*
 * Shows a snackbar each time the admin status changes, choosing the kind of message from the
 * event's IsAdmin flag. The component subscribes in OnInitialized and unsubscribes in
 * DisposeAsync, but never calls StartAsync itself.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Domain.AdminUser.Models;

namespace Lanletro.Domain.AdminUser.Components;

/// <summary>
/// 管理者権限の付与・解除通知を購読し、ユーザーに snackbar で告知するための非表示コンポーネント。
/// </summary>
public class AdminStatusNotifier : ComponentBase, IAsyncDisposable
{
    [Inject] private ISnackbarService Snackbar { get; set; } = default!;
    [Inject] private IAdminRevocationNotifier Notifier { get; set; } = default!;

    private bool _subscribed;

    protected override void OnInitialized()
    {
        if (_subscribed) return;
        // The flag blocks double subscription on re-initialization and tells DisposeAsync whether
        // there is a handler to remove.
        _subscribed = true;
        Notifier.AdminStatusChanged += OnAdminStatusChanged;
    }

    private void OnAdminStatusChanged(object? sender, Lanletro.Shared.Startup.AdminStatusChangedEvent e)
    {
        // InvokeAsync moves the snackbar call onto the component's renderer context. The task is
        // discarded and not awaited.
        _ = InvokeAsync(() =>
        {
            // A true flag shows a success message for a grant, and false shows a warning for a
            // removal.
            if (e.IsAdmin)
            {
                Snackbar.Success("管理者権限が付与されました。");
            }
            else
            {
                Snackbar.Warning("管理者権限が解除されました。");
            }
        });
    }

    public ValueTask DisposeAsync()
    {
        if (_subscribed)
        {
            Notifier.AdminStatusChanged -= OnAdminStatusChanged;
            _subscribed = false;
        }
        return ValueTask.CompletedTask;
    }
}
