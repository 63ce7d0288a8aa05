namespace Lanletro.Shared.Auth.PcRegistration;

/// <summary>
/// 利用登録フローの結果。
/// </summary>
public enum PcRegistrationOutcome
{
    /// <summary>登録済み（または登録に成功した）。</summary>
    Registered = 0,
    /// <summary>サインアウトが必要。</summary>
    LogoutRequired = 1,
    /// <summary>本フローでは扱わない状態。</summary>
    NotHandled = 2,
}
