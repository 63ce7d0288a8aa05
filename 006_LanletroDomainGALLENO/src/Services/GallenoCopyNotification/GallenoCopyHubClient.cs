/*
 * Receives office-copy job notifications from a SignalR hub and raises them as typed .NET events.
 * ConnectAsync builds the connection once, registers three handlers that turn loosely typed JSON
 * payloads into event records, and wires a HubReconnectSupervisor behind the built-in automatic
 * reconnect. The helper readers at the bottom never throw on missing or mistyped fields; they fall
 * back to defaults instead. _connection and _supervisor are the shared state: ConnectAsync sets
 * both, and DisconnectAsync or a failed start clears both so a later ConnectAsync can rebuild from
 * scratch.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Realtime;

namespace Lanletro.Domain.GALLENO.Services.GallenoCopyNotification;

/// <summary>
/// 事業所複写完了を CustomerDb の CustomerNotification ハブ経由で受信する SignalR クライアント。
/// Configuration["ApiEndpoints:CustomerDbApi"] を使い、ConnectAsync で /hubs/customer-notification へ接続。
/// ネットワーク切断からの再接続は Lanletro.Shared.Realtime.HubReconnectSchedule のバックオフ列で行う。
/// </summary>
public sealed class GallenoCopyHubClient : IGallenoCopyHubClient, IAsyncDisposable
{
    private readonly string _customerDbApiUrl;
    private readonly bool _signalREnabled;
    private readonly ISessionTokenService _sessionToken;
    private readonly ILogger<GallenoCopyHubClient> _logger;

    /// <summary>
    /// Null means no connection has been built; a non-null value makes ConnectAsync a no-op,
    /// whatever its current State.
    /// </summary>
    private HubConnection? _connection;
    private HubReconnectSupervisor? _supervisor;

    /// <summary>
    /// Passed to the supervisor as the name it uses for this hub.
    /// </summary>
    internal const string HubDisplayName = "事業所複写通知 Hub";

    public GallenoCopyHubClient(IConfiguration configuration, ISessionTokenService sessionToken, ILogger<GallenoCopyHubClient> logger)
    {
        // A missing key becomes an empty string, which ConnectAsync treats as unconfigured: it
        // logs a warning and returns without throwing.
        _customerDbApiUrl = configuration["ApiEndpoints:CustomerDbApi"] ?? "";
        // Defaults to true when the key is absent, so only an explicit false disables connecting.
        _signalREnabled = configuration.GetValue("SignalR:Enabled", true);
        _sessionToken = sessionToken;
        _logger = logger;
    }

    /// <summary>SignalR の HubConnectionState が Connected のとき true。切断や接続失敗で false へ。</summary>
    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    /// <inheritdoc />
    public event Action<GallenoCopyStartedEvent>? OnStarted;
    /// <inheritdoc />
    public event Action<GallenoCopyProgressEvent>? OnProgress;
    /// <inheritdoc />
    public event Action<GallenoCopyCompletedEvent>? OnCompleted;
    /// <inheritdoc />
    public event Action? OnReconnected;

    /// <summary>/hubs/customer-notification へ HubConnection を構築・登録し StartAsync で接続する。</summary>
    public async Task ConnectAsync(CancellationToken ct = default)
    {
        if (!_signalREnabled)
        {
            _logger.LogInformation("SignalR:Enabled=false のため事業所複写通知用 Hub への接続をスキップします。");
            return;
        }

        // Repeat calls after a successful build do nothing, including while the connection is
        // reconnecting.
        if (_connection is not null) return;

        if (string.IsNullOrEmpty(_customerDbApiUrl))
        {
            _logger.LogWarning("ApiEndpoints:CustomerDbApi 未設定のため事業所複写通知用 Hub に接続できません。");
            return;
        }

        // Trimming the slash means "base/" and "base" both yield
        // "base/hubs/customer-notification".
        var hubUrl = _customerDbApiUrl.TrimEnd('/') + "/hubs/customer-notification";

        _connection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options =>
            {
                // 接続のたびに AccessTokenProvider からセッショントークンを取得する。
                options.AccessTokenProvider = async () => await _sessionToken.GetSessionTokenAsync(CancellationToken.None);
            })
            .WithAutomaticReconnect(Lanletro.Shared.Realtime.HubReconnectSchedule.AutomaticReconnectDelays())
            .Build();

        // ---- GallenoCopyStarted オン ----
        _connection.On<JsonElement>("GallenoCopyStarted", payload =>
        {
            try
            {
                // The payload may be any JSON; a non-object or missing field still produces an
                // event, with Guid.Empty for the id and empty strings from the ?? fallbacks.
                var evt = new GallenoCopyStartedEvent(
                    JobId:      GetGuid(payload, "jobId"),
                    UserName:   GetString(payload, "userName") ?? "",
                    SourceCode: GetString(payload, "sourceCode") ?? "",
                    SourceName: GetString(payload, "sourceName") ?? "",
                    TargetCode: GetString(payload, "targetCode") ?? "",
                    TargetName: GetString(payload, "targetName") ?? "");
                // The catch below also catches exceptions thrown by subscribers, which are then
                // logged as a parse failure.
                OnStarted?.Invoke(evt);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GallenoCopyStarted の解釈に失敗しました。");
            }
        });

        // ---- GallenoCopyProgress オン ----
        _connection.On<JsonElement>("GallenoCopyProgress", payload =>
        {
            try
            {
                var evt = new GallenoCopyProgressEvent(
                    JobId:          GetGuid(payload, "jobId"),
                    CompletedSteps: GetInt(payload, "completedSteps"),
                    TotalSteps:     GetInt(payload, "totalSteps"),
                    CurrentStep:    GetString(payload, "currentStep"));
                OnProgress?.Invoke(evt);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GallenoCopyProgress の解釈に失敗しました。");
            }
        });

        // ---- GallenoCopyCompleted オン ----
        _connection.On<JsonElement>("GallenoCopyCompleted", payload =>
        {
            try
            {
                var evt = new GallenoCopyCompletedEvent(
                    JobId:    GetGuid(payload, "jobId"),
                    UserName: GetString(payload, "userName") ?? "",
                    Success:  GetBool(payload, "success"),
                    Error:    GetString(payload, "error"));

                // Only Success is logged; the error text is passed to subscribers but not written
                // here.
                _logger.LogInformation("事業所複写完了通知を受信: Success={Success}", evt.Success);
                OnCompleted?.Invoke(evt);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "GallenoCopyCompleted の解釈に失敗しました。");
            }
        });

        // ---- 能動再接続ループを WithAutomaticReconnect の後段に配線 ----
        // 受動経路（WithAutomaticReconnect）が Closed に到達した後に Supervisor が
        // StartAsync を再試行し、再接続後は OnReconnected を通知する。
        var supervisor = new HubReconnectSupervisor(
            HubDisplayName,
            async session =>
            {
                // The field is read when the supervisor calls this delegate, not when the delegate
                // is created, so after DisconnectAsync or a failed start has nulled it the retry
                // fails with InvalidOperationException instead of starting a disposed connection.
                await (_connection ?? throw new InvalidOperationException("接続オブジェクトが破棄済みです。"))
                    .StartAsync(session);
            },
            () =>
            {
                // OnReconnected is raised only through this callback handed to the supervisor; the
                // Reconnected handler below does not invoke the event itself.
                OnReconnected?.Invoke();
                return Task.CompletedTask;
            },
            _logger);
        // Kept in a field so DisconnectAsync and the failure path can stop it; the handlers
        // capture the local variable instead.
        _supervisor = supervisor;

        _connection.Reconnecting += error =>
        {
            _logger.LogWarning(error, "事業所複写通知 Hub 再接続中");
            return Task.CompletedTask;
        };

        _connection.Reconnected += async id =>
        {
            _logger.LogInformation("事業所複写通知 Hub 再接続成功: {Id}", id);
            await supervisor.NotifyReconnectedAsync();
        };

        _connection.Closed += error =>
        {
            _logger.LogWarning(error, "事業所複写通知 Hub 切断");
            supervisor.NotifyClosed();
            return Task.CompletedTask;
        };

        try
        {
            await _connection.StartAsync(ct);
            _logger.LogInformation("事業所複写通知 Hub に接続しました: {Url}", hubUrl);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "事業所複写通知 Hub 接続失敗: {Url}", hubUrl);
            // 失敗したコネクションと再接続ループは破棄する。
            supervisor.Stop();
            _supervisor = null;
            try { await _connection.DisposeAsync(); } catch { /* 破棄失敗は無視 */ }
            _connection = null;
            // 失敗を呼び出し側へ伝搬させる。ナビ経由再訪時に _connection == null のままだと
            // ConnectAsync の早期リターンで再接続が永久に発生しないため。
            throw;
        }
    }

    /// <summary>StopAsync 後に DisposeAsync して接続を解放する。接続前はスーパーバイザのみ停止。</summary>
    public async Task DisconnectAsync()
    {
        // The supervisor is stopped and dropped before the connection is stopped. Calling this
        // twice, or before ConnectAsync, passes through the null checks without doing anything
        // else.
        _supervisor?.Stop();
        _supervisor = null;
        if (_connection is not null)
        {
            await _connection.StopAsync();
            await _connection.DisposeAsync();
            // Clearing the field lets a later ConnectAsync build a fresh connection.
            _connection = null;
            _logger.LogInformation("事業所複写通知 Hub を切断しました。");
        }
    }

    /// <summary>DisconnectAsync と同じ処理を非同期 Dispose に流用する。</summary>
    public async ValueTask DisposeAsync()
    {
        await DisconnectAsync();
    }

    // ---- ヘルパー ----

    private static JsonElement? Prop(JsonElement e, string name)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v : null;

    private static Guid GetGuid(JsonElement e, string name)
    {
        var v = Prop(e, name);
        // Only a JSON string that parses is accepted: "jobId": 123 or "jobId": "abc" both give
        // Guid.Empty.
        return v.HasValue && v.Value.ValueKind == JsonValueKind.String && Guid.TryParse(v.Value.GetString(), out var g) ? g : Guid.Empty;
    }

    private static int GetInt(JsonElement e, string name)
    {
        var v = Prop(e, name);
        // Non-integral or out-of-range numbers fail TryGetInt32: 3.5 or 5000000000 give 0, as does
        // the string "5".
        return v.HasValue && v.Value.ValueKind == JsonValueKind.Number && v.Value.TryGetInt32(out var i) ? i : 0;
    }

    private static bool GetBool(JsonElement e, string name)
    {
        var v = Prop(e, name);
        // Only JSON true yields true; false, a missing field, or the string "true" all give false.
        return v.HasValue && (v.Value.ValueKind == JsonValueKind.True || v.Value.ValueKind == JsonValueKind.False) && v.Value.GetBoolean();
    }

    private static string? GetString(JsonElement e, string name)
    {
        var v = Prop(e, name);
        // JSON null and non-string values give null, which the Started and Completed handlers
        // replace with "".
        return v.HasValue && v.Value.ValueKind == JsonValueKind.String ? v.Value.GetString() : null;
    }
}
