/*
 * Records a login by posting an empty body to a path relative to the injected HttpClient's
 * BaseAddress. It skips the post with a debug log when no base address is configured.
 */
using Microsoft.Extensions.Logging;

namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// ログイン実績を Web API へ送るクライアント (MsgId=3608110133)。
/// BaseAddress 未設定のときは送信しない。
/// </summary>
public sealed class LoginActivityClient : ILoginActivityClient
{
  public const string RelativePath = "api/login-activity";

  private readonly HttpClient _httpClient;
  private readonly ILogger<LoginActivityClient> _logger;

  /// <summary>DI が渡す IHttpClientFactory 経由インスタンス。</summary>
  public LoginActivityClient(
      HttpClient httpClient,
      ILogger<LoginActivityClient> logger)
  {
    _httpClient = httpClient;
    _logger = logger;
  }

  public async Task RecordAsync(CancellationToken ct = default)
  {
    // A relative path cannot be resolved without a BaseAddress, so the method returns without
    // sending.
    if (_httpClient.BaseAddress is null)
    {
      _logger.LogDebug("LoginActivity: BaseAddress 未設定のため記録をスキップします。");
      return;
    }

    using var response = await _httpClient.PostAsync(RelativePath, content: null, ct);
    // A non-success status throws back to the caller; LoginActivityNotifier turns that into a
    // warning.
    response.EnsureSuccessStatusCode();
  }
}
