namespace Lanletro.Shared.TwoFactor;

/// <summary>
/// メールワンタイムパスワードの仕様値
/// </summary>
public static class MailOtpPasscode
{
    /// <summary>パスコードの桁数</summary>
    public const int Length = 6;
}
