// spreadItemTreeSortable: drag reordering of the spread-item tree (SortableJS, nested lists).
// Nodes are .list-group-item[data-node-id] inside .nested-sortable lists. After a drop the DOM is
// put back and the new order goes to .NET (OnTreeChanged), which re-renders the tree.
(function () {
    'use strict';

    const instances = new Map();
    const flag = (el, name) => !!el && el.getAttribute(name) === 'true';
    const parentNode = list => list.closest('.list-group-item[data-node-id]');

    /** Every node in document order with the id of the node that holds it (null at the top). */
    function treeOrder(root) {
        return Array.from(root.querySelectorAll('.list-group-item[data-node-id]')).map(item => {
            const parent = parentNode(item.parentElement);
            return { parentId: parent && root.contains(parent) ? parent.getAttribute('data-node-id') : null, id: item.getAttribute('data-node-id') };
        });
    }

    /** A move is refused out of the old parent (same-parent-only), into itself, or in a locked folder. */
    function canMove(evt) {
        const locked = list => { const p = parentNode(list); return !!p && p.getAttribute('data-allow-children-move') === 'false'; };
        if (evt.from === evt.to) return !locked(evt.from);
        return !flag(evt.dragged, 'data-same-parent-only') && !locked(evt.from) && !locked(evt.to) && !evt.dragged.contains(evt.to);
    }

    window.spreadItemTreeSortable = {
        init(dotNetRef, root, key) {
            spreadItemTreeSortable.destroy(key);
            if (!root) return;
            const lists = [root, ...root.querySelectorAll('.nested-sortable')];
            let origin = null;
            const sortables = lists.map(list => new Sortable(list, {
                group: 'spread-item-tree:' + key,
                draggable: '.list-group-item[data-move-allowed="true"]',
                forceFallback: true,
                fallbackOnBody: true,
                fallbackClass: 'spread-item-fallback',
                animation: 150,
                swapThreshold: 0.65,
                onStart: evt => { origin = { parent: evt.item.parentNode, next: evt.item.nextSibling }; },
                onMove: canMove,
                onEnd: evt => {
                    const order = treeOrder(root);
                    // Blazor owns these nodes: undo the move and let the re-render apply it.
                    if (origin) origin.parent.insertBefore(evt.item, origin.next);
                    origin = null;
                    dotNetRef.invokeMethodAsync('OnTreeChanged', order).catch(() => { });
                }
            }));
            instances.set(key, sortables);
        },
        destroy(key) {
            (instances.get(key) || []).forEach(s => s.destroy());
            instances.delete(key);
        }
    };
})();
