/*
 * Keeps one user's favourites in memory and routes every edit through Change, which compares the
 * menu-id order before and after the edit. When the order changed, Change raises OnStateChanged
 * and starts a background save. LoadAsync replaces the list from the repository and records the
 * user; until then, edits change memory only. SaveAsync reports the repository result through
 * OnSaveCompleted, or false when the call throws.
 */
using Microsoft.Extensions.Logging;
using Lanletro.Shared.Diagnostics;
using Lanletro.Shared.Models;
using Lanletro.Shared.ValueObjects;

namespace Lanletro.Shared.Favorites;

/// <summary>
/// <see cref="IFavoritesService"/> の実装。読み込んだ利用者のお気に入りを保持し、
/// 追加・削除・並べ替えのたびに <see cref="IFavoriteRepository"/> へ保存して結果を <see cref="OnSaveCompleted"/> で知らせる。
/// </summary>
public sealed class FavoritesService : IFavoritesService
{
    private readonly IFavoriteRepository _repository;
    private readonly ILogger<FavoritesService> _logger;
    private FavoriteList _list = new();
    private UserId? _userId;

    public FavoritesService(IFavoriteRepository repository, ILogger<FavoritesService> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public IReadOnlyList<FavoriteItem> Items => _list.Items;

    public event Action? OnStateChanged;

    public event Action<bool>? OnSaveCompleted;

    public Task LoadAsync() => _userId is { } userId ? LoadAsync(userId) : Task.CompletedTask;

    public async Task LoadAsync(UserId userId, bool forceRefresh = false)
    {
        if (!forceRefresh && _userId == userId)
        {
            return;
        }
        // _userId is set only after the fetch returns, so a failed fetch leaves the previous user
        // and list in place.
        _list = await _repository.FindByUserIdAsync(userId);
        _userId = userId;
        OnStateChanged?.Invoke();
    }

    public void Add(string menuId) => Change(list => list.Add(menuId));

    public void Remove(string menuId) => Change(list => list.Remove(menuId));

    public void ApplyOrder(IEnumerable<string> orderedMenuIds) => Change(list => list.ApplyOrder(orderedMenuIds));

    private void Change(Action<FavoriteList> edit)
    {
        // Snapshot of the menu ids in order, so a reorder counts as a change just like an add or
        // remove.
        var before = _list.Items.Select(x => x.MenuId).ToList();
        edit(_list);
        // An edit that changes nothing (a duplicate, a beta menu, the same order) is neither
        // announced nor saved.
        if (before.SequenceEqual(_list.Items.Select(x => x.MenuId)))
        {
            return;
        }
        OnStateChanged?.Invoke();
        // Nothing is saved before a user's favourites have been loaded.
        if (_userId is { } userId)
        {
            // Captured into a local so the background save uses the list of this edit even if
            // LoadAsync later replaces _list.
            var list = _list;
            FireAndForget.Run(() => SaveAsync(userId, list), _logger, "Favorites", "Save");
        }
    }

    private async Task SaveAsync(UserId userId, FavoriteList list)
    {
        var saved = false;
        try
        {
            saved = await _repository.SaveAsync(userId, list);
        }
        finally
        {
            OnSaveCompleted?.Invoke(saved);
        }
    }
}
