/*
 * On a successful login, looks up ILoginActivityClient at call time and records the login. Other
 * outcomes, a missing registration or a failed call end quietly, with a log line in the last two
 * cases.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// 認証成功後にログイン実績 API を叩くアプリケーション層の介入点 (MsgId=3608110133)。
/// 失敗は logger に通知し、起動処理へ投げ返さない。
/// </summary>
public sealed class LoginActivityNotifier : ILoginActivityNotifier
{
  private readonly IServiceProvider _serviceProvider;
  private readonly ILogger<LoginActivityNotifier> _logger;

  /// <summary>DI ルートから取得する（循環依存を避ける）。</summary>
  public LoginActivityNotifier(
      IServiceProvider serviceProvider,
      ILogger<LoginActivityNotifier> logger)
  {
    _serviceProvider = serviceProvider;
    _logger = logger;
  }

  /// <inheritdoc />
  public async Task NotifyAsync(LoginOutcome outcome, CancellationToken ct = default)
  {
    if (outcome != LoginOutcome.Success)
    {
      return;
    }

    // GetService returns null rather than throwing when nothing is registered, so hosts without
    // the client simply skip recording.
    var client = _serviceProvider.GetService<ILoginActivityClient>();
    if (client is null)
    {
      _logger.LogDebug("LoginActivity: ILoginActivityClient 未登録のため記録をスキップします。");
      return;
    }

    // Any exception from RecordAsync, including a non-success HTTP status or a cancellation
    // through ct, becomes a warning and does not reach the caller.
    try
    {
      await client.RecordAsync(ct);
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, "ログイン実績の記録に失敗しました (起動処理は継続)");
    }
  }
}
