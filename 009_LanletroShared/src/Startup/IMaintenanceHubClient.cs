namespace Lanletro.Shared.Startup;

/// <summary>
/// メンテナンスハブクライアントインターフェース。
/// ASP.NET Core SignalR の MaintenanceHub に接続し、
/// メンテナンス関連のブロードキャストをリアルタイムで受信する。
/// </summary>
public interface IMaintenanceHubClient : IAsyncDisposable
{
    /// <summary>
    /// メンテナンス警告通知
    /// </summary>
    event Action<MaintenanceWarningInfo>? OnWarning;

    /// <summary>
    /// メンテナンス開始通知。スケジュールIDを渡す。
    /// </summary>
    event Action<int>? OnStart;

    /// <summary>
    /// 緊急メンテナンス開始通知
    /// </summary>
    event Action<EmergencyMaintenanceInfo>? OnEmergency;

    /// <summary>
    /// 接続が確立されているかどうか
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// MaintenanceHub に接続する。
    /// </summary>
    /// <param name="accessToken">アクセストークン</param>
    Task ConnectAsync(string accessToken);

    /// <summary>
    /// MaintenanceHub から切断する。
    /// </summary>
    Task DisconnectAsync();
}
