/*
 * Keeps an optional SignalR connection to the system-DB AdminUser hub and turns hub messages and
 * relayed notification-hub events into .NET events. The constructor resolves the hub URL and
 * subscribes to the notification hub's admin-status event immediately, so status changes are
 * relayed even if StartAsync never runs. StartAsync builds and starts one HubConnection. StopAsync
 * and DisposeAsync dispose it and clear the field, so a later StartAsync builds a new one. When an
 * admin-status notice concerns the signed-in user, the session token is force-refreshed before
 * listeners are told, and a demotion also stops the connection.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.AdminUser.Models;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;

namespace Lanletro.Domain.AdminUser.Services.Api;

/// <summary>
/// systemdb-api の AdminUserHub に SignalR 接続し、AdminUser 系のサーバー→クライアント通知を配信する
/// IAdminRevocationNotifier 実装。受信するメソッド名 ("UserListChanged" / "BulkDeleteProgress") は
/// サーバー側 Hub のメソッド名と一致させる。
/// </summary>
internal sealed class SignalRAdminRevocationNotifier : IAdminRevocationNotifier, IAsyncDisposable
{
    /// <summary>
    /// Null when neither AdminUser:HubUrl nor ApiEndpoints:SystemDbApi is set; StartAsync then logs
    /// a warning and returns without connecting.
    /// </summary>
    private readonly string? _hubUrl;
    private readonly bool _signalREnabled;

    /// <summary>SignalR アクセストークン取得に使用する認証サービス。</summary>
    private readonly IAuthService _authService;

    /// <summary>
    /// ログイン中ユーザーの UserId を保持するユーザー設定。
    /// AdminStatus 変化通知が本人宛てかどうかの判定に使用する。
    /// </summary>
    private readonly IAppSettingsService _appSettings;

    /// <summary>
    /// セッション JWT の強制リフレッシュに使用するサービス。
    /// AdminStatus 変化通知受信時に呼び出す。
    /// </summary>
    private readonly ISessionTokenService _sessionTokenService;

    /// <summary>
    /// NotificationHub シングルトン。
    /// NotificationHub.OnAdminStatusChanged を購読し、本人宛ての AdminStatusChanged を中継する。
    /// </summary>
    private readonly INotificationHubClient _notificationHub;

    private readonly ILogger<SignalRAdminRevocationNotifier> _logger;

    /// <summary>
    /// Null until a start succeeds, and null again after a stop, a failed start or dispose. Whether
    /// it is null is what StartAsync checks to block a second start.
    /// </summary>
    private HubConnection? _connection;

    // 接続中ユーザーへのサーバー→クライアント通知イベント群 (IAdminRevocationNotifier)
    public event EventHandler<AdminStatusChangedEvent>? AdminStatusChanged;
    public event EventHandler<AdminRevocationEvent>? AdminRevoked;
    public event EventHandler<UserListChangedEvent>? UserListChanged;
    public event EventHandler<BulkDeleteProgressEvent>? BulkDeleteProgress;

    /// <summary>
    /// Connecting and Reconnecting also count as running, since automatic reconnect keeps the same
    /// connection object. With no connection, this is false.
    /// </summary>
    public bool IsRunning => _connection?.State is HubConnectionState.Connected
                                                 or HubConnectionState.Connecting
                                                 or HubConnectionState.Reconnecting;

    public SignalRAdminRevocationNotifier(
        IConfiguration config,
        IAuthService authService,
        IAppSettingsService appSettings,
        ISessionTokenService sessionTokenService,
        INotificationHubClient notificationHub,
        ILogger<SignalRAdminRevocationNotifier> logger)
    {
        var hubUrl = config["AdminUser:HubUrl"];
        if (!string.IsNullOrWhiteSpace(hubUrl))
        {
            // 明示指定があればそれを優先
            _hubUrl = hubUrl;
        }
        else
        {
            // 既存の ApiEndpoints:SystemDbApi からパスを組み立て
            var apiBase = config["ApiEndpoints:SystemDbApi"];
            // TrimEnd prevents a double slash: a base of X/ and a base of X both yield
            // X/hubs/adminuser.
            _hubUrl = string.IsNullOrWhiteSpace(apiBase)
                ? null
                : $"{apiBase.TrimEnd('/')}/hubs/adminuser";
        }

        // SignalR 機能の有効化フラグ (既定値 true)
        _signalREnabled = config.GetValue<bool>("SignalR:Enabled", true);
        _authService = authService;
        _appSettings = appSettings;
        _sessionTokenService = sessionTokenService;
        _notificationHub = notificationHub;
        _logger = logger;

        // NotificationHub から転送される AdminStatusChanged をローカル event に中継する
        _notificationHub.OnAdminStatusChanged += OnNotificationHubAdminStatusChanged;
    }

    private void OnNotificationHubAdminStatusChanged(AdminStatusChangedEvent evt)
    {
        // The event delegate returns void, so the handling task is discarded and runs on its own.
        // Refresh errors are caught inside it.
        _ = HandleAdminStatusChangedAsync(evt);
    }

    public async Task StartAsync(CancellationToken ct = default)
    {
        // Returns at once while any connection object exists, even one that is only reconnecting.
        if (_connection is not null) return; // 二重起動抑止

        if (!_signalREnabled)
        {
            _logger.LogInformation("SignalR:Enabled=false のため AdminUser Hub への接続をスキップします。");
            return;
        }

        if (string.IsNullOrEmpty(_hubUrl))
        {
            _logger.LogWarning("AdminUser Hub URL を解決できないため SignalR を起動しません (ApiEndpoints:SystemDbApi または AdminUser:HubUrl のいずれかを設定してください)。");
            return;
        }

        _logger.LogDebug("AdminUser Hub: 接続先 {HubUrl}", _hubUrl);

        _connection = new HubConnectionBuilder()
            .WithUrl(_hubUrl, options =>
            {
                // 接続 (再接続を含む) のたびに API アクセストークンを取得して送る。
                options.AccessTokenProvider = async () =>
                {
                    // The provider runs on every connect and reconnect, so each reconnect sends a
                    // newly obtained token.
                    return await _authService.GetApiAccessTokenAsync();
                };
            })
            .WithAutomaticReconnect()
            .Build();

        // Handlers are attached before the connection starts, so messages that arrive right after
        // connecting already have a receiver.
        _connection.On<UserListChangedEvent>("UserListChanged", evt =>
        {
            _logger.LogDebug("AdminUser Hub: UserListChanged 受信 ChangeKind={Kind} CustomerId={CustomerId} Affected={Count}",
                evt.ChangeKind, evt.CustomerId, evt.AffectedUserIds.Count);
            UserListChanged?.Invoke(this, evt);
        });

        _connection.On<BulkDeleteProgressEvent>("BulkDeleteProgress", evt =>
        {
            _logger.LogDebug("AdminUser Hub: BulkDeleteProgress 受信 RequestQueueId={Id} {Idx}/{Tot} TargetUserId={Target} Succeeded={Ok}",
                evt.RequestQueueId, evt.Index, evt.Total, evt.TargetUserId, evt.Succeeded);
            BulkDeleteProgress?.Invoke(this, evt);
        });

        // A null exception means the connection was closed on purpose, for example by StopAsync,
        // so only abnormal closes are logged.
        _connection.Closed += ex =>
        {
            if (ex is not null)
                _logger.LogWarning(ex, "AdminUser Hub 切断");
            return Task.CompletedTask;
        };

        try
        {
            // A failed start disposes and clears _connection, so a later StartAsync can retry.
            await _connection.StartAsync(ct);
            _logger.LogInformation("AdminUser Hub 接続完了");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AdminUser Hub 接続失敗");
            // 呼び出し側へ例外は伝えず、ログのみ残す
            await _connection.DisposeAsync();
            _connection = null;
        }
    }

    private async Task HandleAdminStatusChangedAsync(AdminStatusChangedEvent evt)
    {
        // 対象ユーザーが本人でなければ何もしない。
        if (string.IsNullOrEmpty(_appSettings.UserId) || evt.UserId != _appSettings.UserId)
            return;

        // セッション JWT を強制リフレッシュする。
        try
        {
            // Listeners below run only after the refresh attempt has finished, whether it
            // succeeded, failed or threw.
            var refreshed = await _sessionTokenService.RefreshAsync(force: true);
            if (!refreshed)
            {
                // The warning leaves out the user ID; it is written only at Debug level on the
                // next line.
                _logger.LogWarning("AdminStatus 変化通知受信時のセッション JWT 強制リフレッシュに失敗: IsAdmin={IsAdmin}", evt.IsAdmin);
                _logger.LogDebug("AdminStatus 変化通知受信時のセッション JWT 強制リフレッシュに失敗: UserId={UserId}, IsAdmin={IsAdmin}", evt.UserId, evt.IsAdmin);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AdminStatus 変化通知受信時のセッション JWT 強制リフレッシュで例外");
        }

        // 本 Notifier の購読者へ転送する。
        AdminStatusChanged?.Invoke(this, evt);

        // Only a demotion raises AdminRevoked, after AdminStatusChanged; a promotion raises just
        // AdminStatusChanged.
        if (!evt.IsAdmin)
        {
            AdminRevoked?.Invoke(this, new AdminRevocationEvent(evt.UserId, evt.ChangedAt, evt.Reason));

            // 管理者から一般利用者に降格した場合は SignalR 接続を切断する。
            // 購読側の処理と循環待ちにならないよう、停止は別タスクで実行する。
            _ = Task.Run(async () =>
            {
                // No token is passed, so nothing from the original notice can cancel this stop.
                try { await StopAsync(); }
                catch (Exception stopEx)
                {
                    _logger.LogWarning(stopEx, "AdminRevoked 後の自動切断に失敗");
                }
            });
        }
    }

    public async Task StopAsync(CancellationToken ct = default)
    {
        // Calling this when no connection exists does nothing.
        if (_connection is null) return;
        try
        {
            await _connection.StopAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AdminUser Hub 停止時にエラー");
        }
        finally
        {
            // The finally block disposes and clears the connection even when the stop threw, so a
            // later StartAsync builds a new one.
            await _connection.DisposeAsync();
            _connection = null;
        }
    }

    /// <summary>
    /// Hub のサーバーメソッド BroadcastUserListChanged を呼び出し、UserListChanged を一斉送信させる。
    /// 接続未確立の場合は何もしない。
    /// 送信失敗は warn で扱い、呼び出し元の処理は継続する。
    /// </summary>
    public async Task BroadcastUserListChangedAsync(UserListChangedEvent evt, CancellationToken ct = default)
    {
        // Sends only in the Connected state, so an event raised while Connecting or Reconnecting
        // is dropped, not queued.
        if (_connection is null || _connection.State != HubConnectionState.Connected)
        {
            _logger.LogDebug("BroadcastUserListChangedAsync: Hub 未接続のため fan-out スキップ State={State}",
                _connection?.State.ToString() ?? "(null)");
            return;
        }

        try
        {
            // Awaits the hub method. A server error or cancellation is caught below and only
            // logged, so the caller carries on.
            await _connection.InvokeAsync(
                "BroadcastUserListChanged", evt, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "BroadcastUserListChanged 呼び出しに失敗");
        }
    }

    public async ValueTask DisposeAsync()
    {
        // 中継購読を解除 (StartAsync 未実行でも解除のみ安全に実行する)
        _notificationHub.OnAdminStatusChanged -= OnNotificationHubAdminStatusChanged;

        // 購読者を切り離す。
        // HubConnection は DisposeAsync 後に再利用できないため _connection = null とし、
        // 以後の StartAsync で新しい HubConnection を構築できるようにする。
        AdminStatusChanged = null;
        // Clearing the events removes every subscriber, so a later restart delivers nothing until
        // handlers are attached again.
        AdminRevoked = null;
        UserListChanged = null;
        BulkDeleteProgress = null;

        // The connection is disposed directly, without a separate StopAsync call first.
        if (_connection is not null)
        {
            await _connection.DisposeAsync();
            _connection = null;
        }
    }
}
