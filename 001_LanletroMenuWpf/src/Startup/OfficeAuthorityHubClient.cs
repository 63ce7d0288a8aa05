/*
 * Connects to the customer API's customer-notification hub and raises OnOfficeAuthorityChanged
 * when the server reports an office authority change for the user. ConnectAsync returns without
 * connecting when SignalR is disabled, a connection already exists or the base URL is missing.
 * Otherwise it builds the connection, registers a JSON payload handler plus reconnect and close
 * logging, and starts it, disposing and clearing the connection if the start fails. The token is
 * fetched from the session token service each time SignalR asks, so reconnects use the current
 * token. Small JsonElement helpers parse the payload and yield null or DateTime.MinValue for
 * missing or mistyped fields instead of throwing.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Startup;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Startup;

/// <summary>
/// Customer Hub（customer-notification、CustomerDbApi 配下）への接続クライアント。
/// 事業所権限変更通知を受信して通知する。
/// <para>
/// Connect / Disconnect は冪等に動作する。
/// SignalR:Enabled 既定 true のため他の Hub（NotificationHubClient）と揃える。
/// </para>
/// </summary>
public class OfficeAuthorityHubClient : IOfficeAuthorityHubClient, IAsyncDisposable
{
    private readonly string _customerDbApiUrl;
    private readonly bool _signalREnabled;
    private readonly ISessionTokenService _sessionToken;
    private readonly ILogger<OfficeAuthorityHubClient> _logger;
    /// <summary>
    /// Null until a connection is built; cleared by DisconnectAsync or a failed start, and tested
    /// by ConnectAsync to avoid building a second connection.
    /// </summary>
    private HubConnection? _connection;

    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    public event Action<OfficeAuthorityChangedEvent>? OnOfficeAuthorityChanged;

    public OfficeAuthorityHubClient(
        IConfiguration configuration,
        ISessionTokenService sessionToken,
        ILogger<OfficeAuthorityHubClient> logger)
    {
        _customerDbApiUrl = configuration["ApiEndpoints:CustomerDbApi"] ?? "";
        _signalREnabled = configuration.GetValue<bool>("SignalR:Enabled", true);
        _sessionToken = sessionToken;
        _logger = logger;
    }

    public async Task ConnectAsync(CancellationToken ct = default)
    {
        if (!_signalREnabled)
        {
            _logger.LogInformation("SignalR:Enabled=false のため OfficeAuthorityHub への接続をスキップします。");
            return;
        }
        if (_connection is not null)
        {
            return; // 既に接続済み
        }
        // A missing URL is only logged and returns normally, so callers can tell it apart from a
        // successful connect only through IsConnected.
        if (string.IsNullOrEmpty(_customerDbApiUrl))
        {
            _logger.LogWarning("ApiEndpoints:CustomerDbApi 未設定のため OfficeAuthorityHub に接続できません。");
            return;
        }

        var hubUrl = _customerDbApiUrl.TrimEnd('/') + "/hubs/customer-notification";

        // SignalR calls AccessTokenProvider on each negotiation, including automatic reconnects.
        // CancellationToken.None means the ct passed to ConnectAsync does not cancel these token
        // fetches.
        _connection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options =>
            {
                // セッショントークンサービスから常に最新のトークンを解決する。
                options.AccessTokenProvider = async () => await _sessionToken.GetSessionTokenAsync(CancellationToken.None);        // WPF(.NET 8)も明示 IPv4 優先
                options.HttpMessageHandlerFactory = _ => Ipv4OnlyConnect.CreateIpv4Handler();
                options.WebSocketFactory = Ipv4OnlyConnect.CreateSignalRWebSocketFactory();
            })
            .WithAutomaticReconnect()
            .Build();

        // The payload is read as a raw JsonElement with camelCase field names. A missing userId or
        // changeKind becomes an empty string, and a missing or unparsable changedAt becomes
        // DateTime.MinValue.
        _connection.On<JsonElement>("OfficeAuthorityChanged", payload =>
        {
            // The try also covers the subscriber call, so an exception from a bad payload or from
            // a handler is logged here and does not reach the SignalR client.
            try
            {
                var evt = new OfficeAuthorityChangedEvent(
                    UserId.FromRaw(GetString(payload, "userId") ?? ""),
                    GetDateTime(payload, "changedAt"),
                    GetString(payload, "changeKind") ?? "");
                _logger.LogInformation("自分の事業所権限変更通知を受信: Kind={Kind}", evt.ChangeKind);
                OnOfficeAuthorityChanged?.Invoke(evt);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "OfficeAuthorityChanged の解釈に失敗しました。");
            }
        });

        _connection.Reconnecting += error =>
        {
            _logger.LogWarning(error, "OfficeAuthorityHub 再接続中");
            return Task.CompletedTask;
        };
        _connection.Reconnected += connectionId =>
        {
            _logger.LogInformation("OfficeAuthorityHub 再接続成功: {ConnectionId}", connectionId);
            return Task.CompletedTask;
        };
        // Raised when automatic reconnection gives up; _connection stays set, so ConnectAsync
        // returns early until DisconnectAsync is called.
        _connection.Closed += error =>
        {
            _logger.LogWarning(error, "OfficeAuthorityHub 切断");
            return Task.CompletedTask;
        };

        try
        {
            // ct cancels only the start; once the connection is running it is ignored.
            await _connection.StartAsync(ct);
            _logger.LogInformation("OfficeAuthorityHub に接続しました: {Url}", hubUrl);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "OfficeAuthorityHub 接続失敗: {Url}", hubUrl);
            // Disposal errors are swallowed so that the start exception is the one rethrown, and
            // clearing _connection lets a later ConnectAsync retry.
            try { await _connection.DisposeAsync(); } catch { /* 破棄失敗は無視する */ }
            _connection = null;
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        // A no-op when nothing is connected, which makes repeated calls and DisposeAsync after
        // DisconnectAsync harmless.
        if (_connection is not null)
        {
            await _connection.StopAsync();
            await _connection.DisposeAsync();
            _connection = null;
            _logger.LogInformation("OfficeAuthorityHub を切断しました。");
        }
    }

    public async ValueTask DisposeAsync()
    {
        await DisconnectAsync();
    }

    // ── 軽量 JSON ヘルパー ──
    private static JsonElement? Prop(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) ? p : null;

    /// <summary>
    /// Gives null when the element is not an object, when the property is absent (the lookup is
    /// case-sensitive, so "UserId" does not match "userId"), or when the value is not a string,
    /// e.g. 5 or JSON null.
    /// </summary>
    private static string? GetString(JsonElement e, string name)
        => Prop(e, name) is { ValueKind: JsonValueKind.String } p ? p.GetString() : null;

    /// <summary>
    /// Only strings that TryGetDateTime accepts, such as ISO 8601 forms, parse; a number, JSON null
    /// or free text gives DateTime.MinValue.
    /// </summary>
    private static DateTime GetDateTime(JsonElement e, string name)
        => Prop(e, name) is { ValueKind: JsonValueKind.String } p && p.TryGetDateTime(out var v)
            ? v : DateTime.MinValue;
}
