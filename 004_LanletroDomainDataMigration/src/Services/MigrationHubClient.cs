/*
 * Connects to the SignalR hub under the configured CustomerDbApi base URL and turns four migration
 * messages into typed events for subscribers. Nothing is received until ConnectAsync builds and
 * starts the connection, which is kept in _connection and shared by IsConnected, DisconnectAsync
 * and DisposeAsync. Each payload arrives as a raw JsonElement and is read field by field by the
 * static getters, which fall back to default values instead of throwing.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.DataMigration.Services.Abstractions;
using Lanletro.Shared.Auth;
using System.Text.Json;

namespace Lanletro.Domain.DataMigration.Services;

/// <summary>
/// データ移行進捗用 SignalR クライアント。
/// 接続先: {customerDbApiBase}/hubs/customer-notification
/// </summary>
internal sealed class MigrationHubClient : IMigrationHubClient, IAsyncDisposable
{
    private readonly string _customerDbApiUrl;
    private readonly bool _signalREnabled;
    private readonly ISessionTokenService _sessionToken;
    private readonly MigrationHubTransportOptions _transport;
    private readonly ILogger<MigrationHubClient> _logger;
    /// <summary>
    /// Null until ConnectAsync builds a connection, and set back to null when starting fails or on
    /// disconnect, so ConnectAsync can run again.
    /// </summary>
    private HubConnection? _connection;

    public MigrationHubClient(
        IConfiguration configuration,
        ISessionTokenService sessionToken,
        MigrationHubTransportOptions transport,
        ILogger<MigrationHubClient> logger)
    {
        // A missing key becomes an empty string, which ConnectAsync treats as unconfigured: it
        // logs a warning and returns without throwing.
        _customerDbApiUrl = configuration["ApiEndpoints:CustomerDbApi"] ?? "";
        // Treated as enabled when the key is absent.
        _signalREnabled = configuration.GetValue("SignalR:Enabled", true);
        _sessionToken = sessionToken;
        _transport = transport;
        _logger = logger;
    }

    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    public event Action<MigrationStartedEvent>? OnStarted;
    public event Action<MigrationCancelledEvent>? OnCancelled;
    public event Action<MigrationProgressEvent>? OnProgress;
    public event Action<MigrationCompletedEvent>? OnCompleted;

    public async Task ConnectAsync(CancellationToken ct = default)
    {
        if (!_signalREnabled)
        {
            _logger.LogInformation("SignalR:Enabled=false のため移行用 Hub への接続をスキップします。");
            return;
        }

        // If a connection already exists, the call returns at once whatever that connection's
        // current state is.
        if (_connection != null) return;

        if (string.IsNullOrEmpty(_customerDbApiUrl))
        {
            _logger.LogWarning("ApiEndpoints:CustomerDbApi 未設定のため移行用 Hub に接続できません。");
            return;
        }

        // Trimming first means a base ending in a slash does not produce a double slash before the
        // hub path.
        var hubUrl = _customerDbApiUrl.TrimEnd('/') + "/hubs/customer-notification";

        _connection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options =>
            {
                // The SignalR client calls this whenever it opens a transport, so a fresh session
                // token is fetched for reconnects too.
                options.AccessTokenProvider = async () => await _sessionToken.GetSessionTokenAsync();
                // Runs after the token provider is set, so an injected delegate can override any
                // option, including AccessTokenProvider.
                _transport.Configure?.Invoke(options);
            })
            .WithAutomaticReconnect()
            .Build();

        // The try also wraps the subscriber call, so an exception thrown by an OnStarted handler
        // is logged as a parse failure and does not reach the SignalR client.
        _connection.On<JsonElement>("MigrationStarted", payload =>
        {
            try { OnStarted?.Invoke(new MigrationStartedEvent(GetGuid(payload, "jobId"))); }
            catch (Exception ex) { _logger.LogWarning(ex, "MigrationStarted の解釈に失敗しました。"); }
        });

        _connection.On<JsonElement>("MigrationCancelled", payload =>
        {
            try { OnCancelled?.Invoke(new MigrationCancelledEvent(GetGuid(payload, "jobId"))); }
            catch (Exception ex) { _logger.LogWarning(ex, "MigrationCancelled の解釈に失敗しました。"); }
        });

        _connection.On<JsonElement>("MigrationProgress", payload =>
        {
            try
            {
                // Missing or mistyped fields still produce an event: a payload with only jobId "x"
                // and completedTables 3 gives Guid.Empty, 3, 0 and null.
                var evt = new MigrationProgressEvent(
                    GetGuid(payload, "jobId"),
                    GetInt(payload, "completedTables"),
                    GetInt(payload, "totalTables"),
                    GetString(payload, "currentTable"));
                OnProgress?.Invoke(evt);
            }
            catch (Exception ex) { _logger.LogWarning(ex, "MigrationProgress の解釈に失敗しました。"); }
        });

        _connection.On<JsonElement>("MigrationCompleted", payload =>
        {
            try
            {
                // An absent or non-boolean success field reads as false, so such a payload is
                // reported as a failed migration.
                var evt = new MigrationCompletedEvent(
                    GetGuid(payload, "jobId"),
                    GetBool(payload, "success"),
                    GetString(payload, "error"));
                _logger.LogInformation("移行完了通知を受信: Success={Success}", evt.Success);
                OnCompleted?.Invoke(evt);
            }
            catch (Exception ex) { _logger.LogWarning(ex, "MigrationCompleted の解釈に失敗しました。"); }
        });

        _connection.Reconnecting += error =>
        {
            _logger.LogWarning(error, "移行 Hub 再接続中");
            return Task.CompletedTask;
        };

        _connection.Reconnected += id =>
        {
            _logger.LogInformation("移行 Hub 再接続成功: {Id}", id);
            return Task.CompletedTask;
        };

        _connection.Closed += error =>
        {
            _logger.LogWarning(error, "移行 Hub 切断");
            return Task.CompletedTask;
        };

        try
        {
            // All handlers are registered before starting, so no message that arrives after the
            // connection opens is missed.
            await _connection.StartAsync(ct);
            _logger.LogInformation("移行 Hub に接続しました: {Url}", hubUrl);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "移行 Hub 接続失敗: {Url}", hubUrl);
            // Any error during disposal is ignored, so the start exception is the one rethrown.
            // Clearing the field lets a later ConnectAsync retry.
            try { await _connection.DisposeAsync(); } catch { }
            _connection = null;
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        if (_connection != null)
        {
            // The connection is stopped first and then released. Clearing the field afterwards
            // makes a repeated call do nothing.
            await _connection.StopAsync();
            await _connection.DisposeAsync();
            _connection = null;
            _logger.LogInformation("移行 Hub を切断しました。");
        }
    }

    public async ValueTask DisposeAsync() => await DisconnectAsync();

    /// <summary>
    /// Returns null for a non-object payload or a missing property, which sends every getter to its
    /// default.
    /// </summary>
    private static JsonElement? Prop(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v : null;

    private static Guid GetGuid(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.String } v && Guid.TryParse(v.GetString(), out var g) ? g : Guid.Empty;

    /// <summary>
    /// Fractional numbers and numbers outside the int range also give 0.
    /// </summary>
    private static int GetInt(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.Number } v && v.TryGetInt32(out var i) ? i : 0;

    /// <summary>
    /// Only JSON true or false is accepted, so the string "true" gives false.
    /// </summary>
    private static bool GetBool(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.True or JsonValueKind.False } v && v.GetBoolean();

    private static string? GetString(JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;
}
