/*
 * Keeps an ordered list of favorite menu IDs. Add skips beta menus and duplicates, and ApplyOrder
 * rebuilds the list in the order the caller gives.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletro.Shared.Models;

namespace Lanletro.Shared.Favorites;

public class FavoriteList
{
    private readonly List<FavoriteItem> _items = new();

    public IReadOnlyList<FavoriteItem> Items => _items;

    public void Add(string menuId)
    {
        if (BetaMenuPolicy.IsBeta(menuId)) return;
        if (_items.Any(x => x.MenuId == menuId)) return;
        _items.Add(new FavoriteItem(menuId));
    }

    public void Remove(string menuId) => _items.RemoveAll(x => x.MenuId == menuId);

    public void ApplyOrder(IEnumerable<string> orderedMenuIds)
    {
        var lookup = _items.ToDictionary(x => x.MenuId);
        _items.Clear();
        // IDs not already in the list are skipped, and any current item left out of orderedMenuIds
        // is dropped.
        _items.AddRange(orderedMenuIds.Where(lookup.ContainsKey).Select(id => lookup[id]));
    }
}
