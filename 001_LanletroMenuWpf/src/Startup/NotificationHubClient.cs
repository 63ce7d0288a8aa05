/*
 * Keeps one SignalR connection to the system API's notification hub and turns four hub messages
 * into .NET events for the rest of the menu app. ConnectAsync builds the connection once per
 * instance, wires the hub method names to the events plus reconnect and close logging, then starts
 * it. On a failed start the connection is disposed and cleared so a later ConnectAsync can retry.
 * DisconnectAsync stops, disposes and clears the connection, and DisposeAsync delegates to it.
 * With SignalR:Enabled set to false, connecting does nothing.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Shared.Startup;

namespace Lanletro.Menu.Wpf.Startup;

public class NotificationHubClient : INotificationHubClient, IAsyncDisposable
{
    private readonly string _systemDbApiUrl;
    private readonly bool _signalREnabled;
    private readonly ILogger<NotificationHubClient> _logger;
    /// <summary>
    /// Null means never connected or disconnected; ConnectAsync uses it to avoid building a second
    /// connection, and a failed start resets it.
    /// </summary>
    private HubConnection? _connection;

    /// <summary>
    /// False when no connection exists and also while connecting, reconnecting or after the
    /// connection closed.
    /// </summary>
    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    public event Action? OnNotificationReceived;

    /// <summary>
    /// Hub の AccountDeleted ハンドラを受けて発火する。
    /// </summary>
    public event Action? OnAccountDeleted;

    /// <summary>Hub の AdminStatusChanged ハンドラを受けて発火する。</summary>
    public event Action<AdminStatusChangedEvent>? OnAdminStatusChanged;

    /// <summary>Hub の PcUnlinked ハンドラを受けて発火する。</summary>
    public event Action<PcUnlinkedEvent>? OnPcUnlinked;

    public NotificationHubClient(IConfiguration configuration, ILogger<NotificationHubClient> logger)
    {
        // A missing setting becomes an empty string, which turns the hub URL into the bare
        // relative path "/hubs/notification".
        _systemDbApiUrl = configuration["ApiEndpoints:SystemDbApi"] ?? "";
        // Defaults to true when the key is absent.
        _signalREnabled = configuration.GetValue<bool>("SignalR:Enabled", true);
        _logger = logger;
    }

    public async Task ConnectAsync(string accessToken)
    {
        if (!_signalREnabled)
        {
            _logger.LogInformation("SignalR:Enabled=false のため NotificationHub への接続をスキップします。");
            return;
        }

        // Also returns early when an earlier connection was closed by the server, since only
        // DisconnectAsync or a failed start clears _connection.
        if (_connection is not null) { return; } // 既に接続済み

        // TrimEnd removes every trailing slash, so a base of ".../api", ".../api/" or ".../api//"
        // all give ".../api/hubs/notification".
        var hubUrl = _systemDbApiUrl.TrimEnd('/') + "/hubs/notification";

        // The access token is captured once here, so automatic reconnects keep sending the same
        // token; a new token needs DisconnectAsync followed by ConnectAsync.
        _connection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options =>
            {
                options.AccessTokenProvider = () => Task.FromResult(accessToken);
                // WPF(.NET 8)も明示 IPv4 優先
                options.HttpMessageHandlerFactory = _ => Ipv4OnlyConnect.CreateIpv4Handler();
                // WebSocket 経路も IPv4 優先
                options.WebSocketFactory = Ipv4OnlyConnect.CreateSignalRWebSocketFactory();
            })
            .WithAutomaticReconnect()
            .Build();

        // The payload is ignored, so subscribers only learn that a notification arrived. The
        // events are raised from the SignalR client, not the WPF dispatcher, so subscribers
        // touching controls must marshal themselves.
        _connection.On<object>("ReceiveNotification", _ =>
        {
            _logger.LogInformation("お知らせ新着通知を受信しました");
            OnNotificationReceived?.Invoke();
        });

        _connection.On<object>("AccountDeleted", _ =>
        {
            _logger.LogWarning("自アカウントの削除通知を受信しました。ログアウトを案内します。");
            OnAccountDeleted?.Invoke();
        });

        _connection.On<AdminStatusChangedEvent>("AdminStatusChanged", evt =>
        {
            _logger.LogInformation("自アカウントの管理者権限変更通知を受信: IsAdmin={IsAdmin}", evt.IsAdmin);
            OnAdminStatusChanged?.Invoke(evt);
        });

        _connection.On<PcUnlinkedEvent>("PcUnlinked", evt =>
        {
            _logger.LogWarning("自アカウントの PC 紐付け解除通知を受信しました。再登録ダイアログに合流します。");
            OnPcUnlinked?.Invoke(evt);
        });

        _connection.Reconnecting += error =>
        {
            _logger.LogWarning(error, "NotificationHub 再接続中");
            return Task.CompletedTask;
        };

        _connection.Reconnected += connectionId =>
        {
            _logger.LogInformation("NotificationHub 再接続成功: {ConnectionId}", connectionId);
            return Task.CompletedTask;
        };

        // Raised when the connection finally closes; _connection stays set, so IsConnected is
        // false but ConnectAsync returns early until DisconnectAsync runs.
        _connection.Closed += error =>
        {
            _logger.LogWarning(error, "NotificationHub 切断");
            return Task.CompletedTask;
        };

        try
        {
            await _connection.StartAsync();
            _logger.LogInformation("NotificationHub に接続しました");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "NotificationHub 接続失敗: {Url}", hubUrl);
            // Disposal errors are swallowed so that the start exception is the one rethrown.
            try { await _connection.DisposeAsync(); } catch { /* 破棄失敗は無視する */ }
            _connection = null;
            // Callers see the failure, and because _connection is already null they may call
            // ConnectAsync again.
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        // The null check makes this a no-op when nothing is connected, so repeated calls are
        // harmless.
        if (_connection is not null)
        {
            await _connection.StopAsync();
            await _connection.DisposeAsync();
            _connection = null;
            _logger.LogInformation("NotificationHub 切断しました");
        }
    }

    /// <summary>
    /// Disposing is the same as disconnecting, so disposing twice or after DisconnectAsync does
    /// nothing more.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DisconnectAsync();
    }
}
