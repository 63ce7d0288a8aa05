/*
 * Subscribes to the expiry state in the constructor. When the session becomes expired while
 * startup is complete, it switches the startup phase to AuthFailed with ExpiredMessage. Dispose
 * removes the subscription.
 */
namespace Lanletro.Shared.Startup;

/// <summary>
/// 起動完了後のセッション切れを起動フェーズへ反映する。
/// 切れたら起動フェーズを認証失敗へ戻し、メインウィンドウの起動オーバーレイが再サインイン（再試行）を案内する。
/// 起動フローの途中で切れた場合は、そのフロー自身が失敗として扱う。
/// </summary>
public sealed class SessionExpiryPhaseCoordinator : IDisposable
{
    /// <summary>認証失敗フェーズに表示する文言。</summary>
    public const string ExpiredMessage = "セッションの有効期限が切れました。再度サインインしてください。";

    private readonly ISessionExpiryState _sessionExpiry;
    private readonly IStartupPhaseHost _phaseHost;

    public SessionExpiryPhaseCoordinator(ISessionExpiryState sessionExpiry, IStartupPhaseHost phaseHost)
    {
        _sessionExpiry = sessionExpiry;
        _phaseHost = phaseHost;
        _sessionExpiry.Changed += OnSessionExpiryChanged;
    }

    private void OnSessionExpiryChanged()
    {
        // Changed also fires when the state is cleared, so IsExpired is checked. Expiry during any
        // phase other than Ready is ignored here.
        if (_sessionExpiry.IsExpired && _phaseHost.CurrentPhase == StartupPhase.Ready)
        {
            _phaseHost.ApplyPhase(StartupPhase.AuthFailed, ExpiredMessage);
        }
    }

    public void Dispose() => _sessionExpiry.Changed -= OnSessionExpiryChanged;
}
