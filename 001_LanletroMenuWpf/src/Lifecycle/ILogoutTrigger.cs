namespace Lanletro.Menu.Wpf.Lifecycle;

/// <summary>
/// ウィンドウ側（× ボタン）からログアウト処理を起動するための受け渡し口。
/// ログアウト処理を持つ画面部品（ヘッダーのユーザー表示）が <see cref="Subscribe"/> で登録する。
/// </summary>
public interface ILogoutTrigger
{
    /// <summary>ログアウト処理が登録されているか。</summary>
    bool IsHandlerRegistered { get; }

    /// <summary>
    /// 登録されたログアウト処理を実行し、ログアウトが確定したか（ウィンドウを閉じてよいか）を返す。
    /// 未登録なら確認する処理が無いため true を返す。
    /// </summary>
    Task<bool> TriggerAsync();

    /// <summary>ログアウト処理を登録する（後からの登録が前の登録を置き換える）。</summary>
    void Subscribe(Func<Task<bool>> handler);

    /// <summary>登録を解除する。</summary>
    void Unsubscribe();
}

/// <summary><see cref="ILogoutTrigger"/> の実装。メインウィンドウとヘッダーが共有するシングルトン。</summary>
public sealed class LogoutTrigger : ILogoutTrigger
{
    private Func<Task<bool>>? _handler;

    public bool IsHandlerRegistered => _handler is not null;

    public Task<bool> TriggerAsync() => _handler?.Invoke() ?? Task.FromResult(true);

    public void Subscribe(Func<Task<bool>> handler) => _handler = handler;

    public void Unsubscribe() => _handler = null;
}
