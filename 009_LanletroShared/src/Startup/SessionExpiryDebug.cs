/*
 * Debug output switch for session expiry handling.
 */
namespace Lanletro.Shared.Startup;

/// <summary>
/// セッション切れ処理のデバッグ出力切り替え
/// </summary>
internal static class SessionExpiryDebug
{
    /// <summary>
    /// Because this is a const set to false, code guarded by it is off.
    /// </summary>
    public const bool IsEnabled = false;
}
