using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lanletro.Domain.AdminUser.Services.Abstractions;
using Lanletro.Menu.Wpf.Auth;
using Lanletro.Menu.Wpf.LayoutSize;
using Lanletro.Menu.Wpf.TwoFactor;
using Lanletro.Shared.Auth;
using Lanletro.Shared.Auth.PcRegistration;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Navigation;
using Lanletro.Shared.Settings;
using Lanletro.Shared.Startup;
using Lanletro.Shared.TwoFactor;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.Startup;

/// <summary>
/// 起動フロー。サインイン（セッション・契約・PC 登録・利用者） → メンテナンス確認 → 二段階認証 →
/// 情報取得（利用者・レイアウトサイズ・ハブ・ウォームアップ） → バージョン確認 → 起動完了、の順にフェーズを進め、
/// 失敗したらそのフェーズで止まる。再試行は <see cref="RunStartupAsync"/> をもう一度呼ぶ。
/// <para>
/// メンテナンス・バージョン・レイアウトサイズ・二段階認証設定・管理者通知はウィンドウ単位（scoped）で登録される
/// ことがあるため、1 回の実行ごとにスコープを作って取り出す。
/// </para>
/// </summary>
public sealed class StartupService : IStartupService, IStartupPhaseHost
{
    /// <summary>
    /// These texts are shown to the user with the failed phase.
    /// </summary>
    private const string AuthFailedMessage = "サインインできませんでした。";
    private const string ContractInvalidMessage = "ご契約を確認できませんでした。";
    private const string ConnectionFailedMessage = "サーバーに接続できませんでした。";
    private const string PcUnavailableMessage = "この PC ではご利用いただけません。別のアカウントでサインインし直してください。";
    private const string TwoFactorFailedMessage = "二段階認証を完了できませんでした。";
    private const string UpdateRequiredMessage = "新しいバージョンへの更新が必要です。";
    private const string ErrorMessageText = "起動処理中にエラーが発生しました。";

    private readonly IServiceProvider _services;
    private readonly AuthConfig _authConfig;
    private readonly IAuthService _auth;
    private readonly ISessionTokenService _session;
    private readonly PcRegistrationCoordinator _pcRegistration;
    private readonly ITwoFactorVerificationState _twoFactorState;
    private readonly ITwoFactorPrompt _twoFactorPrompt;
    private readonly IAppSettingsInitializer _settings;
    private readonly ILegacySystemService _legacy;
    private readonly INotificationHubClient _notificationHub;
    private readonly IOfficeAuthorityHubClient _officeAuthorityHub;
    private readonly ILoginActivityNotifier _loginActivity;
    private readonly ILoginMetrics _loginMetrics;
    private readonly IAppLifecycleService _lifecycle;
    private readonly ILogger<StartupService> _logger;

    /// <summary>
    /// _gate and _running together allow only one start-up run at a time.
    /// </summary>
    private readonly object _gate = new();
    private Task? _running;

    public StartupService(
        IServiceProvider services,
        AuthConfig authConfig,
        IAuthService auth,
        ISessionTokenService session,
        PcRegistrationCoordinator pcRegistration,
        ITwoFactorVerificationState twoFactorState,
        ITwoFactorPrompt twoFactorPrompt,
        IAppSettingsInitializer settings,
        ILegacySystemService legacy,
        INotificationHubClient notificationHub,
        IOfficeAuthorityHubClient officeAuthorityHub,
        ILoginActivityNotifier loginActivity,
        ILoginMetrics loginMetrics,
        IAppLifecycleService lifecycle,
        ILogger<StartupService> logger)
    {
        _services = services;
        _authConfig = authConfig;
        _auth = auth;
        _session = session;
        _pcRegistration = pcRegistration;
        _twoFactorState = twoFactorState;
        _twoFactorPrompt = twoFactorPrompt;
        _settings = settings;
        _legacy = legacy;
        _notificationHub = notificationHub;
        _officeAuthorityHub = officeAuthorityHub;
        _loginActivity = loginActivity;
        _loginMetrics = loginMetrics;
        _lifecycle = lifecycle;
        _logger = logger;
    }

    public StartupPhase CurrentPhase { get; private set; } = StartupPhase.NotStarted;

    public string? ErrorMessage { get; private set; }

    public MaintenanceInfo? MaintenanceInfo { get; private set; }

    public VersionCheckResult? VersionInfo { get; private set; }

    public event Action? StateChanged;

    /// <summary>
    /// Also called from outside through IStartupPhaseHost. StateChanged runs on the caller's
    /// thread.
    /// </summary>
    public void ApplyPhase(StartupPhase phase, string? errorMessage)
    {
        _logger.LogInformation("起動フェーズ: {Phase}", phase);
        CurrentPhase = phase;
        ErrorMessage = errorMessage;
        StateChanged?.Invoke();
    }

    public Task RunStartupAsync() => RunAsync(isResume: false);

    /// <summary>
    /// 復帰時も全チェックをやり直し、起動完了に戻れなければアプリを強制終了する。
    /// </summary>
    public async Task RunResumeCheckAsync()
    {
        await RunAsync(isResume: true);
        // Any end other than Ready shuts the app down, including maintenance and a required
        // update.
        if (CurrentPhase != StartupPhase.Ready)
        {
            await _lifecycle.ForceShutdownAsync($"復帰チェック失敗: {CurrentPhase}");
        }
    }

    /// <summary>A call while a run is in progress joins that run instead of starting a second one.</summary>
    private Task RunAsync(bool isResume)
    {
        lock (_gate)
        {
            // A new run starts only if none exists or the last has finished. A resume call during
            // a start-up run joins it, and its isResume is ignored.
            if (_running is not { IsCompleted: false })
            {
                _running = RunCoreAsync(isResume);
            }
            return _running;
        }
    }

    private async Task RunCoreAsync(bool isResume)
    {
        // The coordinator sends a ready app back to sign-in when the session expires; resolving it
        // once subscribes it for the rest of the process.
        _services.GetRequiredService<SessionExpiryPhaseCoordinator>();
        var stopwatch = Stopwatch.StartNew();
        // Scoped services live only for this run and are disposed when it ends, even on failure.
        await using var scope = _services.CreateAsyncScope();
        var scoped = scope.ServiceProvider;
        try
        {
            ApplyPhase(StartupPhase.Authenticating, null);
            if (!isResume)
            {
                // Only the first start sets defaults; index 3 is the standard 1.0 scale. A resume
                // keeps the current settings.
                _settings.Initialize(LayoutSizePresets.All[3].scale, _legacy.CustomerId);
            }
            // Sign-in (interactive when needed). Auth:SkipLogin skips only this step: the session and
            // its contract check below still decide.
            var accessToken = await _auth.GetApiAccessTokenAsync();
            // With SkipLogin a null token is accepted and the session decides.
            if (string.IsNullOrEmpty(accessToken) && !_authConfig.SkipLogin)
            {
                Fail(StartupPhase.AuthFailed, AuthFailedMessage, isResume, stopwatch);
                return;
            }

            // The session server also checks the contract; its refusal stops the start here.
            if (!await _session.RefreshAsync(force: true))
            {
                // Any other or unknown reason is reported as a connection failure.
                var (phase, message) = _session.LastFailureReason switch
                {
                    SessionTokenFailureReason.ContractInvalid => (StartupPhase.ContractInvalid, ContractInvalidMessage),
                    SessionTokenFailureReason.Unauthorized => (StartupPhase.AuthFailed, AuthFailedMessage),
                    _ => (StartupPhase.Error, ConnectionFailedMessage),
                };
                Fail(phase, message, isResume, stopwatch);
                return;
            }
            // This runs after the session refresh, because the PC link status comes from that
            // refresh.
            if (!await EnsurePcRegisteredAsync())
            {
                Fail(StartupPhase.AuthFailed, PcUnavailableMessage, isResume, stopwatch);
                return;
            }
            var claims = await _auth.GetClaimsAsync();
            // The "oid" claim is required as the user id. If it is missing or empty, sign-in
            // fails.
            if (!claims.TryGetValue("oid", out var oid) || string.IsNullOrEmpty(oid))
            {
                Fail(StartupPhase.AuthFailed, AuthFailedMessage, isResume, stopwatch);
                return;
            }
            var userId = UserId.FromRaw(oid);

            // The maintenance server is asked with the signed-in user's token.
            ApplyPhase(StartupPhase.CheckingMaintenance, null);
            var maintenance = await scoped.GetRequiredService<IMaintenanceService>().GetCurrentStatusAsync();
            // The schedule is kept even when maintenance is not ongoing, so an upcoming window can
            // be shown.
            MaintenanceInfo = maintenance.Schedule;
            if (maintenance.IsOngoing)
            {
                // This stops without an error message and without recording metrics.
                ApplyPhase(StartupPhase.MaintenanceOngoing, null);
                return;
            }

            ApplyPhase(StartupPhase.VerifyingTwoFactor, null);
            var twoFactor = await VerifyTwoFactorAsync(scoped, userId);
            // Only Failed stops the start; NotRequired, Remembered and Verified all continue.
            if (twoFactor == TwoFactorDisposition.Failed)
            {
                Fail(StartupPhase.TwoFactorFailed, TwoFactorFailedMessage, isResume, stopwatch, twoFactor);
                return;
            }

            ApplyPhase(StartupPhase.FetchingData, null);
            // The session's customer id wins; the legacy one is used only when that is empty.
            var customerId = string.IsNullOrEmpty(_session.CustomerId.Value) ? _legacy.CustomerId : _session.CustomerId;
            // A missing "name" claim becomes an empty name.
            _settings.SetUserInfo(customerId, userId, claims.TryGetValue("name", out var name) ? name : string.Empty);
            // The steps below only add to a working start; a failure is logged and the start goes on.
            await TryAsync(() => scoped.GetRequiredService<ILayoutSizeService>().ApplyAsync(), "レイアウトサイズ適用");
            await TryAsync(() => _notificationHub.ConnectAsync(accessToken ?? string.Empty), "NotificationHub 接続");
            await TryAsync(() => _officeAuthorityHub.ConnectAsync(), "OfficeAuthorityHub 接続");
            await TryAsync(() => scoped.GetRequiredService<IAdminRevocationNotifier>().StartAsync(), "管理者通知の開始");
            // Distinct runs an instance only once even if it is registered under several
            // registrations.
            foreach (var warmup in scoped.GetServices<IStartupWarmup>().Distinct())
            {
                await TryAsync(() => warmup.WarmUpAsync(), "ウォームアップ");
            }

            ApplyPhase(StartupPhase.CheckingVersion, null);
            // The version is sent with a "Ver." prefix, e.g. version 1.2.3 is sent as "Ver.1.2.3".
            VersionInfo = await scoped.GetRequiredService<IVersionCheckService>().CheckForUpdateAsync($"Ver.{_legacy.Version}");
            if (VersionInfo.IsUpdateRequired)
            {
                // This stops without recording metrics.
                ApplyPhase(StartupPhase.UpdateRequired, UpdateRequiredMessage);
                return;
            }

            // The logged-in flag is set only after every check has passed.
            _settings.SetLoggedIn(true);
            ApplyPhase(StartupPhase.Ready, null);
            _loginMetrics.RecordLoginResult(LoginOutcome.Success, customerId, isResume, isResume, twoFactor, stopwatch.ElapsedMilliseconds);
            await _loginActivity.NotifyAsync(LoginOutcome.Success);
        }
        catch (Exception ex)
        {
            // An unexpected exception ends in Error, and no login metrics are recorded for it.
            _logger.LogError(ex, "起動処理でエラー");
            ApplyPhase(StartupPhase.Error, ErrorMessageText);
        }
    }

    /// <summary>
    /// PC 紐づけが確認できない場合は、常設のゲートに利用登録フローを依頼する。
    /// 登録できたらセッションを取り直し、サインアウトが必要ならサインアウトして false を返す。
    /// </summary>
    private async Task<bool> EnsurePcRegisteredAsync()
    {
        var status = _session.LastPcLinkStatus;
        // Unknown counts as linked, so a status that cannot be determined does not block the
        // start.
        if (status is PcLinkVerificationStatus.Verified or PcLinkVerificationStatus.Unknown)
        {
            return true;
        }
        var outcome = await _pcRegistration.RequestAsync(status);
        if (outcome == PcRegistrationOutcome.Registered)
        {
            // The refresh result is ignored; the start continues either way.
            await _session.RefreshAsync(force: true);
        }
        // Every outcome except LogoutRequired lets the start go on.
        if (outcome != PcRegistrationOutcome.LogoutRequired)
        {
            return true;
        }
        // The next sign-in starts from the account choice, so another account can be used.
        await _auth.SignOutAsync();
        return false;
    }

    /// <summary>設定 → 検証済みの記録 → 入力、の順に確かめ、入力で検証できたら記録する。</summary>
    private async Task<TwoFactorDisposition> VerifyTwoFactorAsync(IServiceProvider scoped, UserId userId)
    {
        // A remembered verification skips the prompt. Verification is recorded only after a
        // successful prompt.
        var setting = await scoped.GetRequiredService<ITwoFactorClient>().GetSettingAsync(userId);
        if (!setting.IsRequired)
        {
            return TwoFactorDisposition.NotRequired;
        }
        if (await _twoFactorState.IsVerifiedAsync(userId))
        {
            return TwoFactorDisposition.Remembered;
        }
        if (!await _twoFactorPrompt.ShowAsync(userId))
        {
            return TwoFactorDisposition.Failed;
        }
        await _twoFactorState.MarkVerifiedAsync(userId);
        return TwoFactorDisposition.Verified;
    }

    private void Fail(StartupPhase phase, string message, bool isResume, Stopwatch stopwatch, TwoFactorDisposition twoFactor = TwoFactorDisposition.NotRequired)
    {
        ApplyPhase(phase, message);
        // Uses the session's customer id, which can still be empty when sign-in fails early.
        _loginMetrics.RecordLoginResult(LoginOutcome.Failed, _session.CustomerId, isResume, isResume, twoFactor, stopwatch.ElapsedMilliseconds);
    }

    private async Task TryAsync(Func<Task> step, string label)
    {
        try
        {
            // Every exception is caught here, so a failed optional step never stops the start.
            await step();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "{Label} に失敗しました。起動は続けます。", label);
        }
    }
}
