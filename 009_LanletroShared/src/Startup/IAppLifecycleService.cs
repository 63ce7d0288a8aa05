namespace Lanletro.Shared.Startup;

/// <summary>
/// アプリケーションのライフサイクル（シャットダウン）を管理するサービス。
/// 復帰チェック失敗時の強制シャットダウンと、自動アップデート時の起動で使用する。
/// </summary>
public interface IAppLifecycleService
{
    /// <summary>
    /// アプリケーションを強制的にシャットダウンする。
    /// 復帰チェック失敗時（2FA失敗、メンテナンスへの切り替わり等）に使用。
    /// </summary>
    /// <param name="reason">シャットダウン理由（ログ用）</param>
    Task ForceShutdownAsync(string reason);

    /// <summary>
    /// 自動ダウンロードされたインストーラーを起動し、アプリケーションをシャットダウンする。
    /// 自動アップデート時に使用。
    /// </summary>
    Task LaunchUpdaterAndExitAsync();
}
