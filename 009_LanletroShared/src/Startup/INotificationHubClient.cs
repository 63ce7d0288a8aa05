namespace Lanletro.Shared.Startup;

/// <summary>
/// 通知ハブクライアントインターフェース。
/// ASP.NET Core SignalR の NotificationHub に接続して、
/// サーバからのブロードキャストイベントをリアルタイムで受信する。
/// </summary>
public interface INotificationHubClient : IAsyncDisposable
{
    /// <summary>
    /// 通知受信イベント
    /// </summary>
    event Action? OnNotificationReceived;

    /// <summary>
    /// アカウント削除通知イベント
    /// </summary>
    event Action? OnAccountDeleted;

    /// <summary>
    /// 管理者権限ブロードキャスト通知イベント
    /// </summary>
    event Action<AdminStatusChangedEvent>? OnAdminStatusChanged;

    /// <summary>
    /// PC 連動解除通知イベント
    /// </summary>
    event Action<PcUnlinkedEvent>? OnPcUnlinked;

    /// <summary>
    /// 接続が確立されているかどうか
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// NotificationHub に接続する。
    /// </summary>
    /// <param name="accessToken">アクセストークン</param>
    Task ConnectAsync(string accessToken);

    /// <summary>
    /// NotificationHub から切断する。
    /// </summary>
    Task DisconnectAsync();
}
