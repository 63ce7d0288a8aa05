using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.TwoFactor;

/// <summary>
/// 二要素認証の進行を管理する UI 非依存の調整役。
/// プレゼンテーション層がダイアログの表示・非表示を行い、
/// Domain 層がこのクラスを介して任意のタイミングで 2FA を要求できる。
/// </summary>
public class TwoFactorCoordinator
{
    private TaskCompletionSource<bool>? _tcs;

    /// <summary>
    /// ダイアログ表示を要求された際に発火する。
    /// 購読側（プレゼンテーション層）は [UserId] を参照してダイアログを表示する。
    /// </summary>
    public event Action? DialogRequested;

    /// <summary>
    /// ダイアログ処理結果（true = 認証成功）が確定した際に発火する。
    /// 購読側（プレゼンテーション層）はこれを受けてダイアログを非表示にする。
    /// </summary>
    public event Action<bool>? DialogCompleted;

    /// <summary>
    /// ダイアログ処理が完了するまで待機し、認証結果（成功可否）を返す。
    /// <see langword="await" /> の呼び出し元が Domain 層、
    /// 実際の認証処理を呼び出すサブスクライバはプレゼンテーション層に配置する。
    /// </summary>
    /// <param name="userId">認証対象ユーザーID</param>
    /// <returns>認証処理の結果（true = 認証成功）</returns>
    public Task<bool> RequestDialogAsync(UserId userId)
    {
        UserId = userId;
        // RunContinuationsAsynchronously keeps the awaiting code from running inside Complete or a
        // DialogCompleted handler.
        _tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribers read UserId, so it is set before the event fires.
        DialogRequested?.Invoke();
        return _tcs.Task;
    }

    /// <summary>
    /// ダイアログ処理の完了をシグナルする。
    /// プレゼンテーション層のダイアログ処理から直接呼び出す。認証結果を [success] で伝達する。
    /// </summary>
    /// <param name="success">認証に成功した場合 true、失敗・中断などの終了なら false</param>
    public void Complete(bool success)
    {
        DialogCompleted?.Invoke(success);
        // TrySetResult ignores a second call, so completing twice does not throw; after Reset the
        // call only raises the event.
        _tcs?.TrySetResult(success);
    }

    /// <summary>
    /// False when nothing has been requested or after Reset.
    /// </summary>
    public bool IsPending => _tcs?.Task is { IsCompleted: false };

    /// <summary>
    /// UserId とリクエスト状態をクリアする。
    /// </summary>
    public void Reset()
    {
        UserId = UserId.FromRaw(string.Empty);
        // A Complete after this clear no longer reaches the awaited task.
        _tcs = null;
    }

    public UserId UserId { get; private set; } = UserId.FromRaw(string.Empty);
}
