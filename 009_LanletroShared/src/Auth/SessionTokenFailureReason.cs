/*
 * Reasons a session token fetch failed; None, the first value, is the default.
 */
namespace Lanletro.Shared.Auth;

/// <summary>
/// セッションJWT取得失敗理由
/// </summary>
public enum SessionTokenFailureReason
{
    None,
    Unauthorized,
    ContractInvalid,
    /// <summary>通信断・タイムアウト等の接続失敗（サーバに応答なし）</summary>
    CommunicationError,
    UnknownServerError,
}
