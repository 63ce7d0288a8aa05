using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.TwoFactor;

/// <summary>
/// メールアドレスによるワンタイムパスワードクライアント
/// </summary>
public interface IMailOtpClient
{
    /// <summary>
    /// メールワンタイムパスワードを作成し、送信する
    /// </summary>
    Task<bool> CreateOtpAsync(UserId userId);

    /// <summary>
    /// メールワンタイムパスワードを検証する
    /// </summary>
    Task<bool> VerifyOtpAsync(UserId userId, string otp);
}
