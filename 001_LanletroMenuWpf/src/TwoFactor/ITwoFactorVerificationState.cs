using Lanletro.Shared.ValueObjects;

namespace Lanletro.Menu.Wpf.TwoFactor;

/// <summary>
/// ユーザー単位の二段階認証検証済みフラグを保持する状態ストア。
/// </summary>
public interface ITwoFactorVerificationState
{
    /// <summary>検証済みなら true を返す。</summary>
    Task<bool> IsVerifiedAsync(UserId userId);

    /// <summary>検証済みとして記録する。</summary>
    Task MarkVerifiedAsync(UserId userId);

    /// <summary>全ユーザーの検証済みフラグをクリアする（ログアウト等）。</summary>
    Task ClearAsync();
}
