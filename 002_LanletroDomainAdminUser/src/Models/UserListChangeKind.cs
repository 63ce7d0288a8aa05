namespace Lanletro.Domain.AdminUser.Models;

/// <summary>
/// ユーザ一覧の変更種別（クライアント間 SignalR 通知用）。
/// </summary>
public static class UserListChangeKind
{
    /// Admin 権限付与
    public const string AdminGranted = "AdminGranted";

    /// Admin 権限剥奪
    public const string AdminRevoked = "AdminRevoked";

    /// 2段階認証有効化
    public const string TwoFactorEnabled = "TwoFactorEnabled";

    /// 2段階認証無効化
    public const string TwoFactorDisabled = "TwoFactorDisabled";

    /// PC 連携解除
    public const string PcUnlinked = "PcUnlinked";

    /// アカウント削除
    public const string AccountDeleted = "AccountDeleted";
}
