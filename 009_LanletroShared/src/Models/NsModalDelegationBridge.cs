/*
 * Lets a modal's frame ask its body whether to confirm, cancel or delete, and tell it to close.
 * Each Request method calls the matching delegate if one is set. Otherwise confirm, cancel and
 * delete are allowed, and close does nothing.
 */
namespace Lanletro.Shared.Models;

/// <summary>
/// モーダルの枠（NsModal のボタン・外枠・親ウィンドウの閉じる操作）からボディへ処理を委ねる橋渡し。
/// ボディが表示中だけ各 *Requested に自分の処理を入れ、破棄時に null へ戻す。
/// </summary>
public class NsModalDelegationBridge
{
    public Func<Task<bool>>? ConfirmRequested { get; set; }
    public Func<Task<bool>>? CancelRequested { get; set; }
    public Func<Task<bool>>? DeleteRequested { get; set; }
    public Func<Task>? CloseRequested { get; set; }

    /// <summary>ボディ未登録なら確定を許す。</summary>
    public Task<bool> RequestConfirmAsync() => ConfirmRequested?.Invoke() ?? Task.FromResult(true);

    /// <summary>ボディ未登録なら閉じるのを許す。</summary>
    public Task<bool> RequestCancelAsync() => CancelRequested?.Invoke() ?? Task.FromResult(true);

    /// <summary>
    /// As with confirm and cancel, deletion is allowed when no body handler is registered.
    /// </summary>
    public Task<bool> RequestDeleteAsync() => DeleteRequested?.Invoke() ?? Task.FromResult(true);

    /// <summary>外からの閉じる要求。ボディ未登録なら何もしない。</summary>
    public Task RequestCloseAsync() => CloseRequested?.Invoke() ?? Task.CompletedTask;
}
