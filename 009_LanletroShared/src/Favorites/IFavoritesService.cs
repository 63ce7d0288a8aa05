/*
 * Contract for the signed-in user's favourites: a read-only item list, change and save-result
 * events, per-user loading, and edits by menu id.
 */
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Favorites;

/// <summary>
/// サインイン中利用者のお気に入り。変更はその都度リポジトリへ保存する。
/// </summary>
public interface IFavoritesService
{
    IReadOnlyList<FavoriteItem> Items { get; }

    /// <summary>一覧が変わったときに発火。</summary>
    event Action? OnStateChanged;

    /// <summary>保存の完了（true = 成功）。</summary>
    event Action<bool>? OnSaveCompleted;

    /// <summary>直近に読み込んだ利用者のお気に入りを（未読込なら）読み込む。</summary>
    Task LoadAsync();

    /// <summary>利用者のお気に入りを読み込む。同じ利用者で読込済みなら forceRefresh の時だけ再取得する。</summary>
    Task LoadAsync(UserId userId, bool forceRefresh = false);

    void Add(string menuId);

    void Remove(string menuId);

    /// <summary>並び順を反映する。</summary>
    void ApplyOrder(IEnumerable<string> orderedMenuIds);
}
