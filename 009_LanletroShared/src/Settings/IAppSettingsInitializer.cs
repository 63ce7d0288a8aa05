/*
 * Write side of app settings: set the scale and customer at start, then the login flag and the
 * user's identity.
 */
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Settings;

/// <summary>
/// アプリ設定の初期化・ログイン情報設定を担うインターフェース
/// </summary>
public interface IAppSettingsInitializer
{
    void Initialize(double scale, CustomerId customerId);

    void SetLoggedIn(bool isLoggedIn);

    /// <summary>
    /// This also takes a CustomerId, so the customer can be given again here as well as in
    /// Initialize.
    /// </summary>
    void SetUserInfo(CustomerId customerId, UserId userId, string displayName);
}
