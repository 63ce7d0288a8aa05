/*
 * Subscribes to the hub client's authority-changed event during initialization and shows an
 * informational toast for each event, then unsubscribes on async disposal. The _subscribed flag
 * pairs the two steps, so the handler is attached at most once per instance and removed only if it
 * was attached.
 */
using Microsoft.AspNetCore.Components;
using Lanletro.Shared.Messages;
using Lanletro.Shared.Services.Snackbar;
using Lanletro.Shared.Startup;

namespace Lanletro.Shared.Components.Galleno;

/// <summary>
/// 事業所権限統合ハブ購読コンポーネント。レイアウトに子として配置し、購読と破棄を管理する。
///
/// <para>
/// 通知を受けたら <see cref="ISnackbarService"/> でトーストを表示する。
/// </para>
/// </summary>
public class OfficeAuthorityNotifier : ComponentBase, IAsyncDisposable
{
    [Inject] private ISnackbarService Snackbar { get; set; } = null!;
    [Inject] private IOfficeAuthorityHubClient OfficeAuthorityHub { get; set; } = null!;

    private bool _subscribed;

    /// <summary>
    /// 購読を即時開始（重複防止ガードあり）。
    /// 購読解除は <c>DisposeAsync</c> で実施。
    /// </summary>
    protected override void OnInitialized()
    {
        if (_subscribed)
        {
            return;
        }
        _subscribed = true;
        OfficeAuthorityHub.OnOfficeAuthorityChanged += OnOfficeAuthorityChanged;
    }

    private void OnOfficeAuthorityChanged(OfficeAuthorityChangedEvent e)
    {
        // 購読ハンドラは別スレッドから呼ばれる可能性があるため Dispatcher を介す
        _ = InvokeAsync(() =>
        {
            // The toast text is fixed and does not use any field of the event.
            Snackbar.Info(MsgText.UpdatedFor("事業所権限"));
        });
    }

    public ValueTask DisposeAsync()
    {
        if (_subscribed)
        {
            // Detaching stops the hub client from keeping this disposed component alive and
            // calling into it.
            OfficeAuthorityHub.OnOfficeAuthorityChanged -= OnOfficeAuthorityChanged;
            _subscribed = false;
        }
        return ValueTask.CompletedTask;
    }
}
