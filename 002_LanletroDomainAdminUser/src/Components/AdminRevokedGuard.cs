/*
 * Shows a modal notice and sends the user back to HOME when admin rights are revoked remotely.
 * OnInitializedAsync subscribes to AdminRevoked and starts the notifier. Each notification shows a
 * dialog and then replaces the current page. DisposeAsync detaches the handler but does not call
 * StopAsync on the notifier.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Services.MessageBox;

namespace Lanletro.Domain.AdminUser.Components;

/// <summary>
/// 管理者権限の遠隔解除通知を購読し、ユーザーにモダルダイアログで告知した上で
/// HOME 画面へ遷移するための非表示 guard コンポーネント。
/// 通知チャネルは <c>IAdminRevocationNotifier.AdminRevoked</c>。
/// </summary>
public class AdminRevokedGuard : ComponentBase, IAsyncDisposable
{
    /// <summary>画面遷移制御サービス。</summary>
    [Inject] private ILaunchService LaunchService { get; set; } = default!;

    /// <summary>モダルダイアログ表示サービス。</summary>
    [Inject] private IMessageBoxService MessageBox { get; set; } = default!;

    /// <summary>Revoke 通知の発火源。</summary>
    [Inject] private IAdminRevocationNotifier Notifier { get; set; } = default!;

    /// <summary>
    /// Set on the first initialization, so a repeated OnInitializedAsync cannot attach the handler
    /// twice. DisposeAsync then only unsubscribes when a handler was actually attached.
    /// </summary>
    private bool _subscribed;

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        if (_subscribed) return;
        _subscribed = true;

        // The handler is attached before StartAsync, so events that arrive as soon as the
        // connection opens are not missed.
        Notifier.AdminRevoked += OnAdminRevoked;

        // SignalR 接続を確立する。
        await Notifier.StartAsync();
    }

    private void OnAdminRevoked(object? sender, Models.AdminRevocationEvent e)
    {
        // 通知は別スレッド（コネクション受信スレッド）で来るので、Blazor レンダラースレッドへ戻す
        _ = InvokeAsync(async () =>
        {
            await MessageBox.Information(
                "管理者権限が解除されました。ホーム画面に戻ります。",
                "管理者権限の変更");

            // This runs only after the dialog's task completes, so the user sees the message
            // before the page is replaced.
            await LaunchService.LaunchReplacingCurrentAsync(Lanletro.Shared.Navigation.LaunchTarget.Page("HOME", string.Empty));
        });
    }

    /// <inheritdoc />
    public ValueTask DisposeAsync()
    {
        if (_subscribed)
        {
            Notifier.AdminRevoked -= OnAdminRevoked;
            _subscribed = false;
        }
        return ValueTask.CompletedTask;
    }
}
