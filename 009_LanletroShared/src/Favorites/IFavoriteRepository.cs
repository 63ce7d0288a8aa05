using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Favorites;

/// <summary>
/// お気に入りの保存先（ホストが実装する）。
/// </summary>
public interface IFavoriteRepository
{
    /// <summary>利用者のお気に入り（必ず non-null）。</summary>
    Task<FavoriteList> FindByUserIdAsync(UserId userId);

    /// <summary>保存し、成否を返す。</summary>
    Task<bool> SaveAsync(UserId userId, FavoriteList list);
}
