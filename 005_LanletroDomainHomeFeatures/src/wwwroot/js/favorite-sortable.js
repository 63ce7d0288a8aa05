// favoriteSortable: drag reordering of the favourite cards (SortableJS). A card carries its menu id
// in data-menu-id. After a drop the DOM is put back and the new order goes to .NET (OnSortEnd),
// which re-renders the cards in that order.
(function () {
    'use strict';

    const instances = new Map();
    const menuId = el => el.getAttribute('data-menu-id') || (el.querySelector('[data-menu-id]') || el).getAttribute('data-menu-id');

    window.favoriteSortable = {
        init(dotNetRef, container, key, delayMs) {
            favoriteSortable.destroy(key);
            if (!container) return;
            let origin = null;
            instances.set(key, Sortable.create(container, {
                animation: 150,
                delay: delayMs,
                forceFallback: true,
                fallbackOnBody: true,
                ghostClass: 'favorite-card-ghost',
                chosenClass: 'favorite-card-chosen',
                dragClass: 'favorite-card-drag',
                fallbackClass: 'favorite-card-fallback',
                onStart: evt => { origin = { parent: evt.item.parentNode, next: evt.item.nextSibling }; },
                onEnd: evt => {
                    const ids = Array.from(container.children).map(menuId).filter(Boolean);
                    // Blazor owns these nodes: undo the move and let the re-render apply it.
                    if (origin) origin.parent.insertBefore(evt.item, origin.next);
                    origin = null;
                    dotNetRef.invokeMethodAsync('OnSortEnd', ids).catch(() => { });
                }
            }));
        },
        setDelay(key, ms) {
            const s = instances.get(key);
            if (s) s.option('delay', ms);
        },
        destroy(key) {
            const s = instances.get(key);
            if (s) s.destroy();
            instances.delete(key);
        }
    };
})();
