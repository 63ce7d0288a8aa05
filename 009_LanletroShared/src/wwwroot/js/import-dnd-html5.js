// ES module: HTML5 drag and drop of the import mapping screen. A file column
// ([data-drag-col-id]) dropped on a field ([data-drop-master-id]) binds them (DropBind); a bound
// field ([data-drag-master-id]) dropped on the unbind area ([data-drop-unbind]) unbinds it (UnbindDrop).
let listeners = null;

function attr(el, name) {
    return el ? el.getAttribute(name) : null;
}

export function init(dotNetRef) {
    dispose();
    const onDragStart = e => {
        const col = e.target.closest && e.target.closest('[data-drag-col-id]');
        const master = e.target.closest && e.target.closest('[data-drag-master-id]');
        if (col) {
            e.dataTransfer.setData('text/plain', 'col:' + attr(col, 'data-drag-col-id'));
            e.dataTransfer.effectAllowed = 'copyMove';
        } else if (master) {
            e.dataTransfer.setData('text/plain', 'master:' + attr(master, 'data-drag-master-id'));
            e.dataTransfer.effectAllowed = 'move';
            // The drag image shows the field's label only, not the whole row.
            const label = attr(master, 'data-drag-master-label');
            if (label) {
                const ghost = document.createElement('div');
                ghost.textContent = label;
                ghost.className = 'import-drag-ghost';
                document.body.appendChild(ghost);
                e.dataTransfer.setDragImage(ghost, 0, 0);
                setTimeout(() => ghost.remove(), 0);
            }
        }
    };
    // Runs first (window, capture) and ends the drop here, so the binding happens once.
    const onDrop = e => {
        const target = e.target.closest && e.target.closest('[data-drop-master-id], [data-drop-unbind]');
        const data = target && e.dataTransfer.getData('text/plain');
        if (!data) return;
        const sep = data.indexOf(':');
        const kind = data.slice(0, sep), id = data.slice(sep + 1);
        if (kind === 'col' && target.hasAttribute('data-drop-master-id')) {
            dotNetRef.invokeMethodAsync('DropBind', id, attr(target, 'data-drop-master-id'));
        } else if (kind === 'master' && target.hasAttribute('data-drop-unbind')) {
            dotNetRef.invokeMethodAsync('UnbindDrop', id);
        } else {
            return;
        }
        e.preventDefault();
        e.stopPropagation();
    };
    window.addEventListener('dragstart', onDragStart, true);
    window.addEventListener('drop', onDrop, true);
    listeners = { onDragStart, onDrop };
}

/** Scrolls the selected field and file column into view. */
export function scrollIntoView(masterSelector, colSelector) {
    for (const sel of [masterSelector, colSelector]) {
        const el = sel && document.querySelector(sel);
        if (el) el.scrollIntoView({ block: 'nearest', inline: 'nearest' });
    }
}

export function dispose() {
    if (!listeners) return;
    window.removeEventListener('dragstart', listeners.onDragStart, true);
    window.removeEventListener('drop', listeners.onDrop, true);
    listeners = null;
}
