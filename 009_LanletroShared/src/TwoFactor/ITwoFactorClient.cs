/*
 * Fetches a user's two-factor settings by UserId.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.TwoFactor;

/// <summary>
/// 二段階認証設定取得クライアント
/// </summary>
public interface ITwoFactorClient
{
    Task<TwoFactorSettingDto> GetSettingAsync(UserId userId);
}
