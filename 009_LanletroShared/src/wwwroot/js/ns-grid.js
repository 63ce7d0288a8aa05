// nsGrid: grid and list keyboard behaviour (sort clear, record cursor, list and modal-grid keys,
// bulk-edit navigation, facade hydration, inline row edit), global shortcuts and grid scrolling.
// Elements are found by selector on each event, because Blazor may re-render them.
(function () {
    'use strict';

    const qs = sel => (sel ? document.querySelector(sel) : null);
    const esc = v => CSS.escape(String(v));
    const EDITABLE = 'input:not([type=hidden]):not([type=checkbox]):not([type=radio]), textarea, select';
    const isTyping = t => !!t.closest && (t.matches(EDITABLE) || t.isContentEditable);
    const composing = e => e.isComposing || e.keyCode === 229;
    const shown = el => !!el && el.getClientRects().length > 0 && getComputedStyle(el).visibility !== 'hidden';
    const usable = el => shown(el) && !el.disabled && !(el.readOnly && !el.closest('.mud-select'));

    /** One document keydown listener per registration, removed by its dispose. */
    const keyHandlers = new Map();
    function onKeys(id, handler) {
        offKeys(id);
        keyHandlers.set(id, handler);
        document.addEventListener('keydown', handler);
    }
    function offKeys(id) {
        const h = keyHandlers.get(id);
        if (h) document.removeEventListener('keydown', h);
        keyHandlers.delete(id);
    }

    /** True while a dialog that does not contain el is open above it. */
    function coveredByDialog(el) {
        const dialogs = document.querySelectorAll('.mud-dialog-container');
        return dialogs.length > 0 && !dialogs[dialogs.length - 1].contains(el);
    }

    function focusInput(container) {
        if (!container) return null;
        const el = container.matches(EDITABLE) ? container
            : Array.from(container.querySelectorAll(EDITABLE + ', button, [tabindex]')).find(usable) || null;
        if (el) el.focus();
        return el;
    }

    // ---- sort clear "×" on sorted headers ----
    const sortUis = new Map();
    function refreshSortUi(host, ref) {
        const ths = Array.from(host.querySelectorAll('thead tr:first-child th'));
        ths.forEach((th, index) => {
            const sorted = !!th.querySelector('.mud-direction-asc, .mud-direction-desc');
            let x = th.querySelector(':scope > .ns-sort-clear');
            if (sorted && !x) {
                x = document.createElement('span');
                x.className = 'ns-sort-clear';
                x.textContent = '×';
                x.title = '並べ替えを解除';
                x.addEventListener('mousedown', e => e.stopPropagation());
                x.addEventListener('click', e => {
                    e.stopPropagation();
                    e.preventDefault();
                    const titleEl = th.querySelector('.column-title, .mud-table-sort-label') || th;
                    const title = titleEl.textContent.replace('×', '').trim();
                    ref.invokeMethodAsync('OnSortClearRequested', index, title);
                });
                th.appendChild(x);
            } else if (!sorted && x) {
                x.remove();
            }
        });
    }

    // ---- record cursor ----
    const cursors = new Map();
    function cursorRows(list) {
        return Array.from(list.querySelectorAll('[data-rowkey]')).map(k => ({ key: k.getAttribute('data-rowkey'), row: k.closest('tr') || k }));
    }
    function applyCursor(list, key) {
        list.querySelectorAll('.ns-record-cursor').forEach(r => r.classList.remove('ns-record-cursor'));
        if (key == null) return;
        const k = list.querySelector('[data-rowkey="' + esc(key) + '"]');
        const row = k && (k.closest('tr') || k);
        if (row) {
            row.classList.add('ns-record-cursor');
            row.scrollIntoView({ block: 'nearest' });
        }
    }

    // ---- bulk-edit navigation ----
    function bulkPoints(grid) {
        return Array.from(grid.querySelectorAll('tbody .ns-facade, tbody ' + EDITABLE.split(', ').join(', tbody '))).filter(usable);
    }

    // ---- facade hydration ----
    let hydrating = false;

    function rowEditRow(hostSel) {
        const host = qs(hostSel);
        return host && host.querySelector('tr.ns-inline-editing');
    }

    window.nsGrid = {
        initSortUi(hostSel, ref) {
            nsGrid.disposeSortUi(hostSel);
            const host = qs(hostSel);
            if (!host) return;
            const observer = new MutationObserver(() => refreshSortUi(host, ref));
            observer.observe(host, { subtree: true, childList: true, attributes: true, attributeFilter: ['class'] });
            sortUis.set(hostSel, observer);
            refreshSortUi(host, ref);
        },
        disposeSortUi(hostSel) {
            const o = sortUis.get(hostSel);
            if (o) o.disconnect();
            sortUis.delete(hostSel);
            const host = qs(hostSel);
            if (host) host.querySelectorAll('.ns-sort-clear').forEach(x => x.remove());
        },

        initFacadeHydration(root, ref) {
            if (!root) return;
            nsGrid.disposeFacadeHydration(root);
            root.__nsFacade = e => {
                const cell = e.target.closest('[data-row][data-col]');
                if (!cell || hydrating) return;
                ref.invokeMethodAsync('OnFacadeFocus', parseInt(cell.getAttribute('data-row'), 10), cell.getAttribute('data-col'));
            };
            root.addEventListener('focusin', root.__nsFacade);
        },
        disposeFacadeHydration(root) {
            if (!root || !root.__nsFacade) return;
            root.removeEventListener('focusin', root.__nsFacade);
            delete root.__nsFacade;
        },
        focusLogicalCell(root, row, col) {
            const cell = root && root.querySelector('[data-row="' + esc(row) + '"][data-col="' + esc(col) + '"]');
            if (!cell) return;
            if (cell.matches('.ns-facade')) cell.focus(); else focusInput(cell);
        },
        setHydrating(value) { hydrating = !!value; },

        initRowEditNav(hostSel, ref, okSel, overlaySel) {
            onKeys('rowedit:' + hostSel, e => {
                const host = qs(hostSel);
                if (!host || !host.contains(e.target) || e.defaultPrevented || composing(e)) return;
                if (e.key === 'Escape') {
                    e.preventDefault();
                    ref.invokeMethodAsync('OnRowEditCancel');
                } else if (e.key === 'Enter' && !e.ctrlKey && !e.altKey) {
                    if (e.target.matches(okSel)) {
                        e.preventDefault();
                        ref.invokeMethodAsync('OnRowEditOk');
                        return;
                    }
                    const row = host.querySelector('tr.ns-inline-editing');
                    if (!row || !row.contains(e.target)) return;
                    const inputs = Array.from(row.querySelectorAll('.ns-inline-cell')).map(c => focusable(c)).filter(Boolean);
                    const i = inputs.findIndex(x => x === e.target || x.contains(e.target));
                    e.preventDefault();
                    const next = inputs[e.shiftKey ? i - 1 : i + 1];
                    if (next) next.focus(); else if (!e.shiftKey && qs(okSel)) qs(okSel).focus();
                }
            });
            function focusable(cell) {
                return Array.from(cell.querySelectorAll(EDITABLE + ', [tabindex]')).find(usable) || null;
            }
        },
        disposeRowEditNav(hostSel) { offKeys('rowedit:' + hostSel); },
        /** Places the overlay (cancel/save buttons) under the row being edited, right-aligned. */
        positionRowEditOverlay(hostSel, overlaySel) {
            const host = qs(hostSel), overlay = qs(overlaySel), row = rowEditRow(hostSel);
            if (!host || !overlay || !row) return;
            const h = host.getBoundingClientRect(), r = row.getBoundingClientRect();
            const right = Math.min(r.right, h.right) - h.left;
            overlay.style.top = (r.bottom - h.top) + 'px';
            overlay.style.left = Math.max(0, right - overlay.offsetWidth) + 'px';
        },
        focusRowEditCellAtX(hostSel, clientX) {
            const row = rowEditRow(hostSel);
            if (!row) return;
            const cells = Array.from(row.querySelectorAll('td')).filter(td => td.querySelector('.ns-inline-cell'));
            const hit = cells.find(td => { const b = td.getBoundingClientRect(); return clientX >= b.left && clientX < b.right; });
            focusInput(hit || cells[0]);
        },
        focusRowEditError(hostSel, colId) {
            const row = rowEditRow(hostSel);
            if (!row) return;
            focusInput(colId ? row.querySelector('.ns-inline-cell[data-col="' + esc(colId) + '"]') : row.querySelector('.ns-inline-cell'));
        },

        initRecordCursor(listSel, gridSel, ref, options) {
            const state = { ref, gridSel, exec: options && options.exec };
            cursors.set(listSel, state);
            const move = key => {
                const list = qs(listSel);
                if (!list) return;
                applyCursor(list, key);
                state.key = key;
                ref.invokeMethodAsync('OnRecordCursorMoved', key);
            };
            state.click = e => {
                const list = qs(listSel);
                const tr = list && list.contains(e.target) && e.target.closest('tr');
                const k = tr && tr.querySelector('[data-rowkey]');
                if (k) move(k.getAttribute('data-rowkey'));
            };
            document.addEventListener('click', state.click);
            onKeys('cursor:' + listSel, e => {
                const list = qs(listSel);
                if (!list || !e.target.closest || !e.target.closest(gridSel) || isTyping(e.target)
                    || e.defaultPrevented || e.altKey || e.ctrlKey || e.metaKey) return;
                const rows = cursorRows(list);
                if (!rows.length) return;
                const i = Math.max(0, rows.findIndex(r => r.key === state.key));
                const current = rows[i].key;
                const selectMode = list.getAttribute('data-cursor-select') === '1';
                switch (e.key) {
                    case 'ArrowUp': move(rows[Math.max(0, i - 1)].key); break;
                    case 'ArrowDown': move(rows[Math.min(rows.length - 1, i + 1)].key); break;
                    case 'Home': move(rows[0].key); break;
                    case 'End': move(rows[rows.length - 1].key); break;
                    case ' ':
                        if (!selectMode) return;
                        ref.invokeMethodAsync('OnRecordToggle', current);
                        break;
                    case 'Enter':
                        if (selectMode) {
                            // Checks the cursor row and moves on; past the last row, on to the exec button.
                            const next = rows[i + 1];
                            if (next) applyCursor(list, state.key = next.key);
                            ref.invokeMethodAsync('OnRecordCheckMove', current, next ? next.key : current, !next && !!state.exec);
                        } else {
                            ref.invokeMethodAsync('OnRecordActivate', current);
                        }
                        break;
                    default: return;
                }
                e.preventDefault();
            });
        },
        applyRecordCursor(listSel, key) {
            const list = qs(listSel);
            const state = cursors.get(listSel);
            if (state) state.key = key;
            if (list) applyCursor(list, key);
        },
        focusRecordCursorHost(gridSel) {
            const el = qs(gridSel);
            if (!el) return;
            if (!el.hasAttribute('tabindex')) el.tabIndex = -1;
            el.focus({ preventScroll: true });
        },
        focusRecordExec(execSel) {
            const el = qs(execSel);
            if (el) el.focus();
        },
        disposeRecordCursor(listSel) {
            const state = cursors.get(listSel);
            if (state) document.removeEventListener('click', state.click);
            cursors.delete(listSel);
            offKeys('cursor:' + listSel);
        },

        /** Alt+S search, Alt+N new, Alt+F filter, Alt+P permission (those in enable). */
        initListShortcuts(rootSel, ref, options) {
            const map = { s: 'search', n: 'new', f: 'filter', p: 'permission' };
            onKeys('list:' + rootSel, e => {
                const root = qs(rootSel);
                if (!root || !shown(root) || coveredByDialog(root) || !e.altKey || e.ctrlKey || e.metaKey || e.shiftKey) return;
                const action = map[(e.code || '').replace('Key', '').toLowerCase()];
                if (!action || !(options.enable || []).includes(action)) return;
                e.preventDefault();
                if (action !== 'search') {
                    ref.invokeMethodAsync('OnListHotkey', action);
                    return;
                }
                const box = root.querySelector(options.search) || qs(options.search);
                if (!box) return;
                const input = box.matches(EDITABLE) ? box : Array.from(box.querySelectorAll(EDITABLE)).find(usable);
                if (input) { input.focus(); if (input.select) input.select(); }
                else { const b = box.querySelector('button'); if (b) b.click(); }
            });
        },
        disposeListShortcuts(rootSel) { offKeys('list:' + rootSel); },

        initModalGridKeys(rootSel, ref, options) {
            const keys = { ArrowUp: 'row-up', ArrowDown: 'row-down', PageUp: 'row-pageup', PageDown: 'row-pagedown', Home: 'row-home', End: 'row-end', Enter: 'submit', Escape: 'close' };
            onKeys('modal:' + rootSel, e => {
                const root = qs(rootSel);
                const t = e.target;
                if (!root || e.defaultPrevented || composing(e) || e.ctrlKey || e.metaKey) return;
                if (!root.contains(t) && t !== document.body) return;
                const typing = isTyping(t);
                let action;
                if (e.altKey) {
                    if (e.code === 'KeyN') action = 'new';
                    else if (e.code === 'KeyS' && options.searchPrimary) {
                        const primary = qs(options.searchPrimary);
                        const target = primary && primary.contains(t) && options.searchSecondary ? qs(options.searchSecondary) : primary;
                        if (target) { e.preventDefault(); target.focus(); }
                        return;
                    }
                } else {
                    action = keys[e.key];
                    if (typing && (action === 'row-home' || action === 'row-end')) return;
                    if (action === 'close' && typing && !options.escCloseFromText) return;
                    if (action === 'submit' && t.tagName === 'BUTTON') return;
                }
                if (!action || !(options.enable || []).includes(action)) return;
                e.preventDefault();
                ref.invokeMethodAsync('OnModalGridHotkey', action);
            });
        },
        disposeModalGridKeys(rootSel) { offKeys('modal:' + rootSel); },

        /** Enter / Shift+Enter move between the editable cells; past the last one, on to bulk save. */
        initBulkNav(gridSel, ref, saveSel) {
            onKeys('bulk:' + gridSel, e => {
                if (e.key !== 'Enter' || e.defaultPrevented || composing(e) || e.ctrlKey || e.altKey) return;
                const t = e.target;
                if (saveSel && t.matches && t.matches(saveSel)) {
                    e.preventDefault();
                    ref.invokeMethodAsync('OnBulkSaveRequested');
                    return;
                }
                const grid = qs(gridSel);
                if (!grid || !grid.contains(t) || t.tagName === 'BUTTON') return;
                const points = bulkPoints(grid);
                const i = points.findIndex(p => p === t || p.contains(t));
                if (i < 0) return;
                e.preventDefault();
                const next = points[e.shiftKey ? i - 1 : i + 1];
                if (next) next.focus();
                else if (!e.shiftKey && qs(saveSel)) qs(saveSel).focus();
            });
        },
        disposeBulkNav(gridSel) { offKeys('bulk:' + gridSel); },
        /** Focuses the first editable cell, or with errorFirst the first cell of the first error. */
        focusBulkCell(gridSel, errorFirst) {
            const grid = qs(gridSel);
            if (!grid) return;
            const scope = errorFirst && grid.querySelector('td.ns-bulk-cell-error, tr.nsj-bulk-error');
            const target = bulkPoints(scope || grid)[0] || (scope && bulkPoints(grid)[0]);
            if (target) { target.focus(); target.scrollIntoView({ block: 'nearest' }); }
        },

        /** Alt+key shortcuts for the whole window: options.shortcuts = [{ shiftKey, key, action }]. */
        initGlobalShortcuts(id, ref, options) {
            onKeys('global:' + id, e => {
                if (!e.altKey || e.ctrlKey || e.metaKey || e.defaultPrevented) return;
                const pressed = (e.code || '').replace('Key', '').toLowerCase();
                const hit = (options.shortcuts || []).find(s => s.key.toLowerCase() === pressed && !!s.shiftKey === e.shiftKey);
                if (!hit) return;
                e.preventDefault();
                ref.invokeMethodAsync('OnGlobalShortcut', hit.action);
            });
        },
        disposeGlobalShortcuts(id) { offKeys('global:' + id); },

        /** Visibility of each header column of the grid nearest to the anchor element. */
        getColumnVisibilityFromAnchor(anchor) {
            let el = anchor, table = null;
            while (el && !table) {
                el = el.parentElement;
                table = el && el.querySelector('table');
            }
            if (!table) return [];
            return Array.from(table.querySelectorAll('thead tr:first-child th')).map(th => shown(th) && getComputedStyle(th).display !== 'none');
        },

        scrollGridRowIntoView(gridSel, rowSel) {
            const grid = qs(gridSel);
            const row = grid && grid.querySelector(rowSel);
            if (row) row.scrollIntoView({ block: 'nearest' });
        },
        /** Scrolls only inside the container (its innermost scroll box holding the target) to show the target. */
        scrollIntoViewWithin(containerSel, targetSel) {
            const box = qs(containerSel);
            const t = box && box.querySelector(targetSel);
            if (!t) return;
            let c = t.parentElement;
            while (c !== box && !(c.scrollHeight > c.clientHeight && /auto|scroll/.test(getComputedStyle(c).overflowY))) c = c.parentElement;
            const cb = c.getBoundingClientRect(), tb = t.getBoundingClientRect();
            if (tb.top < cb.top) c.scrollTop -= cb.top - tb.top;
            else if (tb.bottom > cb.bottom) c.scrollTop += Math.min(tb.bottom - cb.bottom, tb.top - cb.top);
        },

        /** Selects the text of the focused input. */
        selectActive() {
            const a = document.activeElement;
            if (a && typeof a.select === 'function') a.select();
        }
    };
})();
