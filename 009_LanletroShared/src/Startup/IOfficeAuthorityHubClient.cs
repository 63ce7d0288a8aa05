namespace Lanletro.Shared.Startup;

/// <summary>
/// 事業所権限ハブクライアントインターフェース。
/// OfficeAuthorityHub へ接続し、事業所別権限の変更通知をリアルタイムで受信する。
/// </summary>
public interface IOfficeAuthorityHubClient : IAsyncDisposable
{
    /// <summary>
    /// 接続が確立されているかどうか
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// サーバから OfficeAuthorityChanged を受信したときに発火する。
    /// </summary>
    event Action<OfficeAuthorityChangedEvent>? OnOfficeAuthorityChanged;

    /// <summary>
    /// OfficeAuthorityHub に接続する。
    /// </summary>
    /// <param name="ct">アンマウント等でキャンセルする</param>
    Task ConnectAsync(CancellationToken ct = default);

    /// <summary>
    /// OfficeAuthorityHub から切断する。
    /// </summary>
    Task DisconnectAsync();
}
