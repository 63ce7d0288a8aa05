namespace Lanletro.Shared.Diagnostics;

/// <summary>
/// ログイン実績 API（POST api/login-activity）のクライアント。
/// </summary>
public interface ILoginActivityClient
{
  Task RecordAsync(CancellationToken ct = default);
}
