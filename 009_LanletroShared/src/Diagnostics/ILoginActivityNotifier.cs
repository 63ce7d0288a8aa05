/*
 * Declares the call that reports a login outcome after authentication.
 */
namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// 認証成功後にログイン実績を送る。失敗は起動処理へ投げ返さない。
/// </summary>
public interface ILoginActivityNotifier
{
  Task NotifyAsync(LoginOutcome outcome, CancellationToken ct = default);
}
