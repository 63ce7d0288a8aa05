// ES module: column widths of the import mapping table, dragged on .import-col-resizer handles.
// The name column reports SetNameColumnWidth(rem), a data column SetDataColumnWidth(index, rem).

export function init(root, dotNetRef) {
    if (!root) return;
    dispose(root);
    root.__importResize = e => {
        const handle = e.target.closest && e.target.closest('.import-col-resizer');
        const th = handle && handle.closest('th');
        if (!th || !root.contains(handle)) return;
        e.preventDefault();
        e.stopPropagation();
        const isName = handle.getAttribute('data-import-resize') === 'name';
        const remPx = parseFloat(getComputedStyle(document.documentElement).fontSize) || 16;
        const startX = e.clientX, startWidth = th.getBoundingClientRect().width;
        let rem = startWidth / remPx;
        const move = ev => {
            rem = Math.max(2, (startWidth + ev.clientX - startX) / remPx);
            if (isName) root.style.setProperty('--import-name-w', rem + 'rem');
            else th.style.width = rem + 'rem';
        };
        const up = () => {
            document.removeEventListener('pointermove', move);
            rem = Math.round(rem * 1000) / 1000;
            if (isName) dotNetRef.invokeMethodAsync('SetNameColumnWidth', rem);
            else dotNetRef.invokeMethodAsync('SetDataColumnWidth', parseInt(th.getAttribute('data-import-data-col'), 10), rem);
        };
        document.addEventListener('pointermove', move);
        document.addEventListener('pointerup', up, { once: true });
    };
    root.addEventListener('pointerdown', root.__importResize);
}

export function dispose(root) {
    if (!root || !root.__importResize) return;
    root.removeEventListener('pointerdown', root.__importResize);
    delete root.__importResize;
}
